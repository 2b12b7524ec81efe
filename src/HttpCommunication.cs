/*
 * Implements ICommunication over plain HTTP: each Send posts one body to the URL built from
 * ServerData in Init and blocks until the reply is parsed. Connect opens nothing and only reports
 * success. Parsed instructions and failure notices go either to a per-call callback, passed
 * through NotifyCenter.Instance.runUiThread, or directly to the IReceptor given to Init, so Init
 * must come before Connect and Send.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using XLua;

class HttpCommunication : ICommunication
{


    /// <summary>
    /// Milliseconds, used as each request's Timeout. Stays 5000 until Connect supplies another
    /// value.
    /// </summary>
    private int _connectTimeout = 5000;

 

    private ServerData _serverInfo;
    private string _url;
    private IReceptor _receptor;

    /// <summary>
    /// No connection is made. The success instruction goes to the receptor at once, on the calling
    /// thread, with a null message.
    /// </summary>
    public void Connect(int connectTimeout)
    {
        _connectTimeout = connectTimeout;
        InstructData data = NetConstants.Make(NetConstants.MODULE_SYS, NetConstants.ACTION_HTTP_CONNECT_SUCCESS);
        data.message = null;
        _receptor.ReceiveData(data);
    }

    public void CannelConnect()
    {

    }
    public void Init(ServerData serverInfo, IReceptor receptor)
    {
        _serverInfo = serverInfo;
        _url = _serverInfo.GenHttpUrl();
        _l.l("init net info:{0}", _url);
        _receptor = receptor;
    }

    public bool Send(byte model, short action, IoBuffer sendData)
    {
        return Send(model, action, sendData, null);
    }

    /// <summary>
    /// Reports a failure in the same shape as a reply: an instruction for the original model and
    /// action whose message is a NoticeMssage with code 3 and a fixed retry text. It is routed the
    /// same way as Send's results.
    /// </summary>
    private void ErrorHandle(byte model, short action, Callback<Message> callback)
    {
        var newData = NetConstants.Make(model, action);
        newData.message = NoticeMssage.Make(3, "网络连接失败或连接超时，请重试。");
        if (_v.isNotNull(callback))
        {
            NotifyCenter.Instance.runUiThread(() => {
                callback.Invoke(newData.message);
            });
        } else
        {
            _receptor.ReceiveData(newData);
        }
    }


    public void Dispose()
    {
        
    }

    /// <summary>
    /// Returns true only when the reply body parsed. Every failure path, including timeouts and
    /// other exceptions, calls ErrorHandle once and returns false.
    /// </summary>
    public bool Send(byte model, short action, IoBuffer sendData, Callback<Message> callback)
    {
        try
        {
            MemoryStream stream = new MemoryStream();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_url);
            request.ContentType = "application/x-www-form-urlencoded";
            request.Timeout = _connectTimeout;
            request.Method = "POST";
            request.ContentLength = sendData.Length;
            Stream reqSteam = request.GetRequestStream();

            if (_v.isNull(reqSteam))
            {
                _l.w("url connect fail.");
                ErrorHandle(model, action, callback);
                return false;
            }
            // 写入内容
            reqSteam.Write(sendData.DataBuffer, 0, sendData.Length);
            reqSteam.Close();
            reqSteam.Dispose();
            
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            if (_v.isNull(response))
            {
                _l.w("response get fail.");
                ErrorHandle(model, action, callback);
                return false;
            }

            // GetResponse already throws for 4xx and 5xx statuses, which reaches the catch; this
            // branch handles any other reply that is not 200.
            if (((response.StatusCode) != HttpStatusCode.OK))
            {
                response.Close();
                ErrorHandle(model, action, callback);
                return false;
            }
            else
            {

                reqSteam = response.GetResponseStream();
                long contentLength = response.ContentLength;
                // Same chunk sizing as the collector upload: the declared length capped at 8192
                // bytes, or 32 when the length is unknown.
                int readNum = contentLength > 0 ? (int)Math.Min(contentLength, 8192L) : 32;

                byte[] readBuffer = new byte[readNum];
                int num = 0;
                while ((num = reqSteam.Read(readBuffer, 0, readNum)) > 0)
                {
                    stream.Write(readBuffer, 0, num);
                }
                reqSteam.Close();
                reqSteam.Dispose();
                byte[] bin = stream.ToArray();
                //拿到数据buffer
                var data = new IoBuffer(0);
                data.PutData(bin, 0);
                var msgLen = data.GetInt32();
                stream.Dispose();

                ProtocolData protocolData = NetConstants.Make();
                if (protocolData.Parse(data))
                {
                    // Each parsed instruction is delivered separately, so with a callback there is
                    // one callback call per instruction. The foreach variable is new on each
                    // iteration, so each queued lambda sees its own instruction.
                    foreach (var instructData in protocolData.data)
                    {
                        if (_v.isNotNull(callback))
                        {
                            NotifyCenter.Instance.runUiThread(()=> {
                                callback.Invoke(instructData.message);
                            });
                        } else
                        {
                            _receptor.ReceiveData(instructData);
                        }
                        
                        
                    }
                }
                else
                {
                    ErrorHandle(model, action, callback);
                    return false;
                }
                

            }
        }
        catch (Exception ex)
        {
            _l.e(ex);
            ErrorHandle(model, action, callback);
            return false;
        }
        return true;
    }
}
