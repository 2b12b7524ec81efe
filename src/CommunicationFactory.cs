/*
 * Keeps one process-wide holder for two communication channels: a socket channel and an HTTP
 * channel. Create builds each channel from the server address and type and binds it to a receptor
 * for incoming data. Callers fetch the channels with get and getHttp, stop both with
 * CannelConnect, or release both with Dispose. Dispose also clears the shared instance, so the
 * next Instance read builds a fresh, empty holder. ErrorHandle reports an uninitialised-network
 * error through the instruction bridge rather than through a channel.
 */
using UnityEngine;
using System;

internal class CommunicationFactory : IDisposable
{
    private ICommunication _communication = null;
    private ICommunication _httpCommunication = null;

    private static CommunicationFactory s_instance = null;
    private CommunicationFactory()
    {
    }
    /// <summary>
    /// Created on first read and reset to null by Dispose, so a read after Dispose returns a new
    /// holder with no channels.
    /// </summary>
    public static CommunicationFactory Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new CommunicationFactory();
            }
            return s_instance;
        }
    }

    public void Create(string ip, int port, string urlInterface, CommunicationType commType, IReceptor receptor)
    {
        ServerData serverData = new ServerData(ip, port, urlInterface, commType);
         
        switch (commType)
        {
            // Both HTTP kinds share one slot, and each call replaces whatever that slot held with
            // a freshly initialised channel.
            case CommunicationType.HTTP:
            case CommunicationType.GWHTTP:
				_httpCommunication = new HttpCommunication();
				_httpCommunication.Init(serverData, receptor);
                break;
            case CommunicationType.SOCKET:
				// The old socket channel is disposed first so its receive thread and socket are
				// released. Because its dispose flag is then set, it sends no failure events while
				// it shuts down.
				if (_v.isNotNull(_communication))
                {
                    _l.l("reconnect communication.");
                    _communication.Dispose();
                }
                _communication = new SocketCommunication();
                _communication.Init(serverData, receptor);
                break;
            default:
                break;
        }
    }

    public ICommunication get()
    {
        return _communication;
    }
	public ICommunication getHttp()
	{
		return _httpCommunication;
	}

    public void Dispose()
    {
        s_instance = null;
		if (_v.isNotNull(_communication))
        {
            _communication.Dispose();
        }
		if (_v.isNotNull(_httpCommunication))
        {
			_httpCommunication.Dispose();
        }
    }
    public void CannelConnect()
    {
		if (_v.isNotNull(_communication))
        {
            _communication.CannelConnect();
        }
		if (_v.isNotNull(_httpCommunication))
        {
			_httpCommunication.CannelConnect();
        }
    }

    /// <summary>
    /// 通讯类异常处理
    /// </summary>
    public void ErrorHandle()
    {
        // Goes to InstructionBrideg directly, since no channel or receptor may exist when this is
        // needed.
        InstructData errorEvent = NetConstants.Make(NetConstants.MODULE_SYS, NetConstants.ACTION_SYS_ERROR);
        errorEvent.message = NoticeMssage.Make(100, "未初始化网络信息。");
        InstructionBrideg.Instance.ReceiveData(errorEvent);
    }
}
