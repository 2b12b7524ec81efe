using System;
//Generate from ProtoTest.proto
//Do not modify it manually

[MessageAttribute(2001, 1)]
internal class LoginRequest : Message
{
	/// <summary>
	/// The second argument 2 is WireFormat.STRING. The attribute ids match the base constructor.
	/// </summary>
	[MessageField(1, 2, "")]
	public String token = "";
	[MessageField(2, 2, "")]
	public String platform = "";//平台

	public LoginRequest()
		: base(2001, 1)
	{
	}

}
