using System;
//Generate from ProtoTest.proto
//Do not modify it manually

[MessageAttribute(901, 1)]
internal class TestRequest : Message
{
	/// <summary>
	/// Same layout as LoginRequest. Only the message id, 901, differs.
	/// </summary>
	[MessageField(1, 2, "")]
	public String token = "";
	[MessageField(2, 2, "")]
	public String platform = "";//平台

	public TestRequest()
		: base(901, 1)
	{
	}

}
