/*
 * Holds a server's host and port and builds from them either a host:port string or a full HTTP or
 * HTTPS URL.
 */
using System;

public class ServerData
{
    public string Ip => _ip;

    public int Port => _port;

    private string _ip;

    private int _port;

    private CommunicationType _commType;

    private string _urlInterface;

    public ServerData(string ip, int port)
    {
        _ip = ip;
        _port = port;
    }

    public ServerData(string ip, int port, string url, CommunicationType commType)
    {
        _ip = ip;
        _port = port;
        _urlInterface = url;
        _commType = commType;
    }

    /// <summary>
    /// 生成http连接地址
    /// </summary>
    /// <returns></returns>
    public string GenHttpUrl()
    {
        // Any type other than HTTP gives https. The interface path is appended as is, so it needs
        // its own leading slash.
        if (_commType == CommunicationType.HTTP)
        {
            return String.Format("http://{0}:{1}{2}", _ip, _port, _urlInterface);
        }

        return String.Format("https://{0}:{1}{2}", _ip, _port, _urlInterface);
    }

    public string GetIpAndPort()
    {
        return String.Format("{0}:{1}", _ip, _port);
    }
}
