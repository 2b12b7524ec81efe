/// <summary>
/// Message id 3, version 1, with a single string field uiTag numbered 1.
/// </summary>
[MessageAttribute(3, 1)]
class HeartRequest : Message
{
    [MessageField(1, WireFormat.WIRETYPE_LENGTH_DELIMITED, "")]
    public string uiTag = "";

    public HeartRequest() : base(3, 1)
    {
    }
}
