/*
 * Round-trips the wire format through IoBuffer. Each test writes with the Put methods or Gen,
 * copies the bytes into a second IoBuffer with PutData, and reads them back with the matching Get
 * or Parse calls. The last test first registers message definitions with MessageMgr through
 * LuaCall.
 */
using Xunit;

public class ProtocolTests
{
    [Fact]
    public void InstructionWithMessageRoundTripsThroughGenAndParse()
    {
        // The nested NoticeMssage must come back as the same type, so Parse has to rebuild it,
        // mixed-script text included, from what Gen wrote.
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
        // Values sit around the 7-bit varint boundaries, such as 127 and 128. The signed set
        // covers zigzag values on both sides of zero, out to int.MinValue.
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

    [Fact]
    public void NestedBodiesOfAnotherIdAndUnknownFieldsAreSkippedSoLaterFieldsReadRight()
    {
        LuaCall.AddMessage(2301, "Item", 1);
        LuaCall.AddMessageIntField(2301, "id", 1, 0);
        LuaCall.AddMessage(2302, "Holder", 1);
        LuaCall.AddMessageObjectField(2302, "best", 1, 2301);
        LuaCall.AddMessageIntField(2302, "count", 5, 0);
        IoBuffer io = new IoBuffer(0);
        io.Put(1); io.Put(4);
        foreach (int field in new[] { 1, 2, 3 }) // best holding a Holder, unknown fields 2 (message) and 3 (list)
        {
            // The tag is the field number shifted left by 3, with the type in the low bits. Field
            // 1 gives 12, field 2 gives 20 and field 3, with type 5, gives 29. The closing count
            // field is 5 << 3 | 1 = 41, followed by 9.
            io.Put((byte)(field << 3 | (field == 3 ? 5 : 4))); io.PutInt16(0);
            if (field == 3) io.PutVarint(1);
            io.PutVarint(field == 1 ? 2302 : 2301);
            io.Put(1); io.Put(1); io.Put(1 << 3 | 1); io.PutVarint(7);
        }
        io.Put(5 << 3 | 1); io.PutVarint(9);

        IoBuffer read = new IoBuffer(0);
        read.PutData(io.DataBuffer);
        DefMessage holder = (DefMessage)MessageMgr.Instance.Get(2302).CreateMsg();
        bool parsed = holder.Parse(read);
        // The registered definitions are cleared before any assertion, so a failing assertion
        // cannot leave them behind for other tests.
        MessageMgr.Instance.Dispose();
        Assert.True(parsed);
        Assert.Equal(9, holder.values["count"]);
    }
}
