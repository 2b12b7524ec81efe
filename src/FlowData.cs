/// <summary>
/// 资源流量统计数据
/// </summary>
public class FlowData
{
    /// <summary>
    /// Payload of the "Flow" action, holding up and down counts as the caller gives them.
    /// </summary>
    public int up { get; set; }
    public int down { get; set; }
}
