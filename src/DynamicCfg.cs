/// <summary>
/// These are plain data holders for client, resource, database and config versions plus one gateway
/// endpoint. DynamicCfg creates its GatewayServer in the constructor, so InitUpdateGateway
/// overwrites the fields of that one object instead of replacing it. AddUpgradeServerTag adds one
/// to the tag with no upper bound.
/// </summary>
public class GatewayServer
{
    public int Tag { get; set; }
    public string Ip { get; set; }
    public int Port { get; set; }
}

public class DynamicCfg
{
    public string ClientVerStr { get; set; }
    public int ResVer { get; set; }
    public int DbVer { get; set; }
    public int CfgVer { get; set; }
    public int UpgradeServerTag { get; set; }

    public GatewayServer GatewayServer { get; set; }
    public string ResCrc { get; set; }

    public DynamicCfg()
    {
        GatewayServer = new GatewayServer();
    }

    public void AddUpgradeServerTag()
    {
        UpgradeServerTag++;
    }

    public void InitUpdateGateway(int tag, string ip,int port)
    {
        GatewayServer.Tag = tag;
        GatewayServer.Ip = ip;
        GatewayServer.Port = port;
    }
}
