using Xunit;

public class ProtocolTests
{
    [Fact]
    public void InstructionWithMessageRoundTripsThroughGenAndParse()
    {
        InstructData sent = new InstructData(10, 5) { sessionid = "s-1", message = NoticeMssage.Make(7, "维护中 maintenance") };
        byte[] frame = sent.Gen().DataBuffer;

        IoBuffer io = new IoBuffer(0);
        io.PutData(frame);
        InstructData read = new InstructData();
        Assert.True(read.Parse(io));

        Assert.Equal(10, read.model);
        Assert.Equal(5, read.action);
        Assert.Equal("s-1", read.sessionid);
        NoticeMssage notice = Assert.IsType<NoticeMssage>(read.message);
        Assert.Equal(7, notice.code);
        Assert.Equal("维护中 maintenance", notice.description);
    }

    [Fact]
    public void VarintsKeepTheirValuesAtTheEdges()
    {
        IoBuffer io = new IoBuffer(0);
        int[] ints = { 0, 1, 127, 128, 300, int.MaxValue };
        int[] signed = { 0, -1, 1, -64, 64, 1 << 29, -(1 << 29), 1 << 30, int.MaxValue, -(1 << 30) - 1, int.MinValue };
        foreach (int v in ints) io.PutVarint(v);
        foreach (int v in signed) io.PutVarintZipzap(v);
        io.putVarlong(long.MaxValue);
        io.putVarlong(-2L);

        IoBuffer read = new IoBuffer(0);
        read.PutData(io.DataBuffer);
        foreach (int v in ints) Assert.Equal(v, read.GetVarint());
        foreach (int v in signed) Assert.Equal(v, read.GetVarintZipzap());
        Assert.Equal(long.MaxValue, read.GetVarlong());
        Assert.Equal(0L, read.GetVarlong());
    }
}
