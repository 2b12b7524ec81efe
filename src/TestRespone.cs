using System;
using UnityEngine;
//Generate from ProtoTest.proto
//Do not modify it manually

[MessageAttribute(902, 1)]
internal class TestRespone : Message
{
	/// <summary>
	/// Wire types used: 3 is SYINT, 1 is INT, 2 is STRING.
	/// </summary>
	[MessageField(1, 3, 0)]
	public int status;
	[MessageField(3, 1, 0)]
	public int memberId;
	[MessageField(2, 2, "")]
	public String sessionId = "";

	public TestRespone()
		: base(902, 1)
	{
	}

}
