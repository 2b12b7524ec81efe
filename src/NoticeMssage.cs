/*
 * Message id 10, version 1, carrying an integer code as field 1 and a description string as field
 * 2. Make builds one typed as a plain Message, and DefMessage's callback turns it into a Lua
 * table.
 */
using System.Text;

/// <summary>
/// 提示消息
/// </summary>
[MessageAttribute(10, 1)]
public class NoticeMssage : Message
{
    [MessageField(1, WireFormat.WIRETYPE_VARINT, 0)]
    public int code;

    [MessageField(2, WireFormat.WIRETYPE_LENGTH_DELIMITED, "")]
    public string description = "";

    public NoticeMssage() : base(10, 1)
    {
        this.code = 0;
        this.description = "";
    }

    public static Message Make(int code, string msg)
    {
        NoticeMssage noticeMssage = new NoticeMssage();
        noticeMssage.code = code;
        noticeMssage.description = msg;
        return noticeMssage;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        // Code 5 with description text formats as code:5,description:text.
        sb.Append("code:").Append(this.code).Append(",");
        sb.Append("description:").Append(this.description);
        return sb.ToString();
    }
}
