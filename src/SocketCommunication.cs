/*
 * Implements a TCP channel that connects on a background thread, then runs a receive thread that
 * reads length-prefixed frames and hands decoded instructions to the receptor. Init must run
 * before Connect, which reads the server address from the stored ServerData. Connection success
 * and failures are sent to the receptor as system-module instructions through ErrorHandle.
 * ErrorHandle stays silent once Dispose has run or the server has announced a disconnect.
 * mIsThreadRunning is shared by callers, the connect thread and the receive thread: clearing it
 * makes Send refuse and the receive loop stop.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.IO;
using System;

internal class SocketCommunication : ICommunication, IDisposable
{
	private ServerData _serverInfo = null;
	private IReceptor _receptor = null;
	private Socket mSocket = null;
	private Thread mReciveThread = null;
	private bool mIsThreadRunning = true;
	/// <summary>
	/// Set by Dispose so that errors raised while the channel is deliberately shut down are not
	/// reported as failures.
	/// </summary>
	private bool mIsDispose = false;
	/// <summary>
	/// Set when the server sends its disconnect instruction, for the same reason: the close that
	/// follows is expected.
	/// </summary>
	private bool serverDiscoNet = false;
    /// <summary>
    /// Used as the socket's send and receive timeout; the connect wait is the separate argument to
    /// Connect.
    /// </summary>
    private int _connectTimeout = 5000;//5秒

	/// <summary>
	/// Resets all flags for a fresh attempt and creates a new IPv4 socket, then returns at once
	/// while another thread waits for the handshake.
	/// </summary>
	public void Connect(int connectTimeout)
	{
		_l.l("开始连接:{0}", _serverInfo.GetIpAndPort());
		serverDiscoNet = false;
		mIsThreadRunning = true;
		mIsDispose = false;
		// Accepts only a literal IP address; a parse error is thrown on the caller's thread,
		// outside the try block below.
		IPAddress ip = IPAddress.Parse(_serverInfo.Ip);
		IPEndPoint endPoint = new IPEndPoint(ip, _serverInfo.Port);
		mSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		// 创建一个线程来连接，不阻塞被调用线程
		Thread t = new Thread (delegate()
		{
			try {
                mSocket.SendTimeout = _connectTimeout;
                mSocket.ReceiveTimeout = _connectTimeout;
				var result = mSocket.BeginConnect(endPoint, null, null);

				// Waits up to connectTimeout milliseconds. If the handshake has not finished by
				// then, the socket is closed and a failure is reported.
				result.AsyncWaitHandle.WaitOne (connectTimeout, true);

				if (!result.IsCompleted) {
					mSocket.Close ();
					ErrorHandle (NetConstants.MODULE_SYS, NetConstants.ACTION_CONNECT_FAIL);
                    _l.l("连接失败==================");
				}
				else
                {
					if (mSocket.Connected)
					{
						mReciveThread = new Thread (new ThreadStart (RunReceiveThread));
						mReciveThread.Start ();

						// Success is announced through ErrorHandle with the connected action, so
						// it reaches the receptor the same way failures do.
						ErrorHandle (NetConstants.MODULE_SYS, NetConstants.ACTION_CONNECTED_IP);
                        _l.l("连接成功");
					}
					else
                    {
						mSocket.Close ();
						ErrorHandle (NetConstants.MODULE_SYS, NetConstants.ACTION_CONNECT_FAIL);
                        _l.l("连接失败==================");
					}
				}
			} catch (Exception ex) {
                _l.e(ex);
                _l.l("连接异常");
				ErrorHandle (NetConstants.MODULE_SYS, NetConstants.ACTION_CONNECT_FAIL);
			}
		});

		t.Start ();
	}

    /// <summary>
    /// Stops the receive thread and closes the socket like Dispose, but leaves mIsDispose unset.
    /// Failures from this channel, such as a connect attempt still waiting on its thread, are
    /// therefore still reported.
    /// </summary>
    public void CannelConnect()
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
                return;

            // A socket whose connection already dropped is closed too, so its handle is released.
            if (mSocket.Connected)
                mSocket.Shutdown(SocketShutdown.Both);
            mSocket.Close();
            _l.l("socket close.");
        }
        catch (System.Exception ex)
        {
            _l.e(ex);
        }
    }

    public void Init(ServerData serverInfo, IReceptor receptor)
	{
		this._serverInfo = serverInfo;
        _l.l("init net info:{0}:{1}",_serverInfo.Ip, _serverInfo.Port);
		this._receptor = receptor;
	}

	/// <summary>
	/// model and action are not used here; data must already hold a complete frame, and only its
	/// first Length bytes are sent.
	/// </summary>
	public bool Send(byte model, short action, IoBuffer data)
	{
		if (data == null)
			return false;
		if (!mIsThreadRunning) {
            _l.l("接收线程已停止");
			return false;
		}
		if (!mSocket.Connected) {
			_l.l ("socket已关闭");
			mIsThreadRunning = false;
			ErrorHandle (NetConstants.MODULE_SYS, NetConstants.ACTION_CONNECT_FAIL);
			return false;
		}
        NetSpeedCal.Instance.UpstreamFlow += data.Length;
        try
        {

			int count = mSocket.Send (data.DataBuffer, 0, data.Length, SocketFlags.None);

			// A zero count or an exception clears mIsThreadRunning, which also ends the receive
			// loop, and reports a failure.
			if (count <= 0) {
				_l.l ("socket 发送失败,count:" + count);
				mIsThreadRunning = false;
				ErrorHandle (NetConstants.MODULE_SYS, NetConstants.ACTION_CONNECT_FAIL);
				return false;
			}
        }
        catch (Exception ex)
        {
			_l.l ("socket 发送失败,msg:" + ex.Message);
			mIsThreadRunning = false;
			ErrorHandle (NetConstants.MODULE_SYS, NetConstants.ACTION_CONNECT_FAIL);
			return false;
        }

        return true;
	}

    /// <summary>
    /// The same failure notice is attached whatever action is passed in, including the connected
    /// action sent on success.
    /// </summary>
    private void ErrorHandle(byte model, short action)
    {
		if (mIsDispose || serverDiscoNet)//业务层主动调用dispose,不当错误处理
		{
			_l.l ("已释放或服务器主动断开,dispose:{0},serverDiscon:{1}", mIsDispose,serverDiscoNet);
			return;
		}
        InstructData instData = NetConstants.Make(model, action);
        instData.message = NoticeMssage.Make(3, "网络连接失败或连接超时，请重试。");
        _receptor.ReceiveData(instData);
    }
    private void RunReceiveThread()
    {
		
		// Records that a failure was already reported inside the loop, so the exit path does not
		// report it a second time.
		bool failureReported = false;

		while (true)
		{
            // The 1 ms pause between frames keeps the loop from spinning.
            Thread.Sleep(1);
			if (!mIsThreadRunning) {  
				break;
			}
			try
			{
				byte[] dataLen = new byte[4];
				if (mSocket == null || !mSocket.Connected) {
					break;
				}
				// The header may arrive in pieces; a read of 0 bytes means the peer closed the
				// connection, which ends the loop and is reported below.
				int readLen = 0, headLen;
				while (readLen < 4 && (headLen = mSocket.Receive (dataLen, readLen, 4 - readLen, SocketFlags.None)) > 0) {
					readLen += headLen;
				}
				if (readLen == 4) {
					// The length counts its own 4 header bytes: a value of 24 means 20 body bytes
					// follow.
					int contentSize = WireFormat.GetInt32 (dataLen, 0);
					contentSize = contentSize - 4;
					if (contentSize > 0) {
						_l.l ("receive byte:{0}", contentSize);
						// Reads in chunks no larger than the socket's receive buffer and at least
						// 1 byte, so a zero buffer size still makes progress.
						byte[] chunk = new byte[Math.Max (1, Math.Min (contentSize, mSocket.ReceiveBufferSize))];
						MemoryStream received = new MemoryStream (chunk.Length);
						int bodyReadLen = 0;
						int readCount = 0;
						do {
							readCount = mSocket.Receive (chunk,0,Math.Min (chunk.Length, contentSize-bodyReadLen),SocketFlags.None);
							received.Write (chunk, 0, readCount);
							bodyReadLen += readCount;

							if (bodyReadLen == contentSize) {
								byte[] data = received.ToArray ();
                                NetSpeedCal.Instance.DownstreamFlow += (contentSize + 4);
                                // ReceiveData returns false only when no receptor is set; that
                                // stops the thread, and the exit path then reports the failure.
                                if (!ReceiveData (data)) {
									mIsThreadRunning = false;
									break;
								}
								break;

							} else {
								// Clearing mIsThreadRunning during a partial body ends this wait
								// and drops the bytes read so far, as does a read of 0 bytes (the
								// peer closed), after which the next header read ends the loop.
								Thread.Sleep (5);
							}
						} while(mIsThreadRunning && readCount > 0);
					} else {
                        // A length of 4 or less means no body, which is treated as a broken
                        // stream: the failure is reported and the loop ends.
                        _l.l("接受信息位数不对");
						failureReported = true;
						ErrorHandle (NetConstants.MODULE_SYS, NetConstants.ACTION_CONNECT_FAIL);
						break;
					}
				} else {
					break;
				}
			}
			catch (Exception ex)
			{
				_l.l ("socket 异常"+ex.StackTrace+ DateTime.Now.ToString("HH:mm:ss.fff"));

				// An exception while the socket still reports Connected is only logged, and the
				// loop reads again; only a dropped connection on a running thread is reported.
				if (mIsThreadRunning && !mSocket.Connected) {
					failureReported = true;
                    _l.l("网络已断开，处理断线" + DateTime.Now.ToString("HH:mm:ss.fff"));
					ErrorHandle (NetConstants.MODULE_SYS, NetConstants.ACTION_CONNECT_FAIL);
				}
			}
		}
		mIsThreadRunning = false;
		_l.l ("网关接收线程退出"+ DateTime.Now.ToString("HH:mm:ss.fff"));
		// Covers every quiet exit, such as the peer closing or the socket closing underneath the
		// loop, with exactly one failure report unless the channel was disposed.
		if(!mIsDispose && !failureReported){//还没调用接收线程Dispose
			_l.l ("通讯未释放且没发送过断线处理"+ DateTime.Now.ToString("HH:mm:ss.fff"));
			ErrorHandle(NetConstants.MODULE_SYS, NetConstants.ACTION_CONNECT_FAIL);
		}
	}

    /// <summary>
    /// One body may decode into several instructions. Sync requests are answered here and not
    /// forwarded. Returns true even when the body fails to parse, in which case the body is
    /// dropped.
    /// </summary>
    private bool ReceiveData(byte[] data)
    {
        if (_v.isNotNull(_receptor))
        {
            IoBuffer io = new IoBuffer(0);
            io.PutData(data);
            ProtocolData protoData = NetConstants.Make();
            if (protoData.Parse(io))
            {
				foreach (InstructData instData in protoData.data) {
					
					if (instData.model == NetConstants.MODULE_SYS && instData.action == NetConstants.ACTION_SYNC) {
                            _l.l("net sign:{0}", instData.sessionid);
						SendSyncProtocol (instData.sessionid);
					} else if (instData.model == NetConstants.MODULE_SYS && instData.action == NetConstants.ACTION_SERVER_NET_DISCONNECT) {
						// Set before forwarding so that the close which follows the server's own
						// disconnect produces no failure report.
						serverDiscoNet = true;
						_receptor.ReceiveData (instData);
					} else {
						_receptor.ReceiveData (instData);
					}
				}
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Replies with the Md5Util hash of the server's session string plus SIGN_KEY, with the device
    /// id appended after a comma when one is set. The reply carries seq 1.
    /// </summary>
    private void SendSyncProtocol(string sign)
    {
        {
            InstructData instData = NetConstants.Make(NetConstants.MODULE_SYS, NetConstants.ACTION_SYNC);
            sign = Md5Util.GetFromString(sign + NetConstants.SIGN_KEY);

			if (_v.isNotEmpty (NetConstants.DEVICE_ID)) {
				sign = sign + "," + NetConstants.DEVICE_ID;
			}
            instData.sessionid = sign;
            ProtocolData protoData = NetConstants.Make();

            protoData.seq = 1;
            protoData.Add(instData);


            IoBuffer io = protoData.Gen();
            Send(instData.model, instData.action , io);
        }
    }

	/// <summary>
	/// mIsDispose is set first so that errors raised on other threads by the closing socket are not
	/// reported.
	/// </summary>
	public void Dispose()
	{
		mIsDispose = true;
		try
		{
			mIsThreadRunning = false;
			if (mReciveThread != null && mReciveThread.IsAlive)
			{
				mReciveThread.Abort();
				mReciveThread = null;
			}

			if (mSocket == null)
				return;

			if (mSocket.Connected)
				mSocket.Shutdown(SocketShutdown.Both);
			mSocket.Close();
			_l.l("socket close.");


		}
		catch (System.Exception ex)
		{
			_l.e(ex);
		}
	}

    /// <summary>
    /// This channel does not support sends with a response callback; callers must use the
    /// three-argument Send.
    /// </summary>
    public bool Send(byte model, short action, IoBuffer data, Callback<Message> callback)
    {
        throw new NotSupportedException();
    }
}
