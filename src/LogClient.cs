/*
 * TCP client for a log monitor that frames each sent message with a four-byte length counting
 * itself. Connect opens the socket on a short-lived thread and, once connected, starts a receive
 * thread. That thread reads frames, parses each one as JSON and hands the commands to
 * LogSender.Receive. Send writes from the caller's thread on the same socket. The shared flag
 * mIsThreadRunning gates both directions, so when a frame is rejected or Dispose runs, sending
 * stops as well.
 */
using LitJson;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class LogClient:IDisposable
{
    /// <summary>
    /// Set true only after the background connect succeeds, and false when the receive thread
    /// exits.
    /// </summary>
    public bool Connected { set; get; }
    /// <summary>
    /// Shared by Send and the receive loop; clearing it stops both.
    /// </summary>
    private bool mIsThreadRunning = true;
    private string ip;
    private int port;
    private Socket mSocket;
    private Thread mReciveThread = null;

    public void Init(string ip,int port)
    {
        this.ip = ip;
        this.port = port;
    }

    public void Connect()
    {
        if (Connected)
        {
            // Skips a second attempt while a connection is live; a still-pending attempt has not
            // yet set Connected, so a repeated call starts another attempt.
            return;
        }
        try
        {
            _l.l("开始连接:{0}:{1}", ip, port);
            IPAddress ipAddress = IPAddress.Parse(ip);
            IPEndPoint ipEndpoint = new IPEndPoint(ipAddress, port);
            Connected = false;
            if (mSocket != null)
            {
                mSocket.Close();
            }
            Socket socket = mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // The blocking connect runs on its own thread so that Connect returns at once; success
            // becomes visible only later, through Connected.
            Thread connectThread = new Thread(
                delegate () {
                    try
                    {
                        socket.Connect(ipEndpoint);
                        mIsThreadRunning = true;
                        Connected = true;
                        mReciveThread = new Thread(new ThreadStart(RunReceiveThread));
                        mReciveThread.Start();
                        _l.w("日志监控连接成功:{0}:{1}", ip, port);
                        _l.isPrint = true;
                    }
                    catch (Exception)
                    {
                        _l.w("日志监控连接失败：{0}:{1}", ip, port);
                    }
                }
                );
            connectThread.Start();
        }
        catch (Exception ex)
        {
            _l.w("日志监控连接失败：{0}:{1}", ip, port);
        }
    }

    public bool Send(byte[] datas)
    {
        if (datas == null)
        {
            return false;
        }

        if (!mIsThreadRunning)
        {
            return false;
        }
        // The caller reserves the first four bytes, which are overwritten here with the total
        // length in the platform's byte order, e.g. a 30-byte JSON body gives a 34-byte array
        // whose prefix holds 34.
        byte[] packetLengthBytes = BitConverter.GetBytes(datas.Length);
        for (int i = 0; i < sizeof(int); i++)
        {
            datas[i] = packetLengthBytes[i];
        }
        mSocket.Send(datas, 0, datas.Length, SocketFlags.None);
        return true;
    }

    private void RunReceiveThread()
    {
        while (true)
        {
            Thread.Sleep(1);
            if (!mIsThreadRunning)
            {
                break;
            }
            try
            {
                byte[] packetData = new byte[sizeof(int)];
                if (mSocket == null || !mSocket.Connected)
                {
                    break;
                }
                int receiveNum = mSocket.Receive(packetData);
                if (receiveNum == sizeof(int))
                {
                    // The prefix counts itself, so the payload size is that value minus four, e.g.
                    // a prefix of 34 leaves 30 bytes to read.
                    int packetSize = BitConverter.ToInt32(packetData, 0) - sizeof(int);
                    if (packetSize > 0)
                    {
                        packetData = new byte[packetSize];
                        int receivePacketSize = 0;
                        do
                        {
                            // Reads into the rest of the buffer until the whole payload has
                            // arrived, since one Receive may return only part of it.
                            receiveNum = mSocket.Receive(packetData, receivePacketSize, (packetSize - receivePacketSize), SocketFlags.None);
                            receivePacketSize += receiveNum;
                            if (receivePacketSize == packetSize)
                            {
                                if (ReceiveData(packetData))
                                {
                                    break;
                                }
                                else
                                {
                                    // A payload without an Action key stops the receive thread
                                    // and, through the shared flag, Send as well.
                                    mIsThreadRunning = false;
                                    break;
                                }
                            }
                            Thread.Sleep(5);
                        }
                        while (mIsThreadRunning && receiveNum > 0);
                    }
                    else
                    {
                        _l.e("接受信息位数不对");
                        break;
                    }
                }
                else if (receiveNum == 0)
                {
                    // The monitor closed the connection.
                    break;
                }
            }
            catch (Exception ex)
            {
            }
        }
        Connected = false;
        _l.e("日志接收线程退出");
    }

    private bool ReceiveData(byte[] data)
    {
        JsonData jsonData = JsonMapper.ToObject(Encoding.UTF8.GetString(data));
        // Only JSON objects that carry Action are accepted; Data is re-serialised to a JSON string
        // for LogSender to map onto its own types.
        if (_v.isNotNull(jsonData) && jsonData.ContainsKey("Action"))
        {
            LogProtocalData receiveData = new LogProtocalData();
            receiveData.Action = (string)jsonData["Action"];
            receiveData.Data = jsonData["Data"].ToJson();
            try
            {
                // Errors from the handler are logged, and the packet still counts as accepted.
                LogSender.Instance.Receive(receiveData);
            }catch (Exception ex)
            {
                _l.e(ex);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// The receive thread is aborted first. The socket is shut down only if it is still connected,
    /// and closed either way.
    /// </summary>
    public void Dispose()
    {
        try
        {
            mIsThreadRunning = false;
            if (mReciveThread != null && mReciveThread.IsAlive)
            {
                mReciveThread.Abort();
                mReciveThread = null;
            }
            if (mSocket == null)
            {
                return;
            }
            if (mSocket.Connected)
            {
                mSocket.Shutdown(SocketShutdown.Both);
            }
            mSocket.Close();
            _l.l("socket close.");
        }
        catch (Exception ex)
        {
            _l.e(ex);
        }
    }
}
