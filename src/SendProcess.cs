/*
 * Sends outgoing instructions on one worker thread, mirroring ReceiveProcess. The send method
 * stamps the session id and queues the instruction. The thread sends instructions in queue order
 * through a SendAdapte, and an instruction with action 0 stops it. Dispose queues that marker,
 * disposes the wrappers, which also stops the lazy merge thread, and then aborts the thread if it
 * is still alive.
 */
using System.Collections.Generic;
using System.Threading;
using System;

internal class SendProcess : IDisposable
{
	private bool mIsThreadRunning = false;
	private Thread mSendThread;
    private List<InstructData> mSendData = new List<InstructData>();
	private ISendWrapper sendWrapper;

    public SendProcess()
    {
        sendWrapper = new SendAdapte();
    }
	public void StartWorking()
	{
		mIsThreadRunning = true;
		mSendThread = new Thread(RunSendThread);
		mSendThread.Start();	
	}

	public void send(InstructData instructData)
	{
		// The session id is taken when the instruction is queued, not when it is sent.
		instructData.sessionid = NetConstants.SESSION_ID;
		lock (mSendData)
		{
		 	mSendData.Add(instructData);
		    System.Threading.Monitor.Pulse(mSendData);
		}
	}

	private void RunSendThread()
	{
		while (true)
		{
			Thread.Sleep(1);
			if (!mIsThreadRunning)
			{
				_l.w("停止发送线程");
				break;
			}
			try
			{
				InstructData instructData = null;
				lock (mSendData)
				{
					if (mSendData.Count > 0)
					{
						instructData = mSendData[0];
						mSendData.RemoveAt(0);

					}

					if (instructData == null)
					{
						// Wait releases the lock until send or Dispose pulses the list.
						Monitor.Wait(mSendData);
						continue;
					}

                    if (instructData.action == 0)
                    {
                        _l.w("空数据，停止发送线程");
                        break;
                    }
					// The send runs inside the lock, so send callers wait while an instruction is
					// handed to its wrapper.
					SendDataTransit(instructData);
				}

			}
			catch (Exception e)
			{
				_l.e(e);
			}
		}
		_l.l("SendProcess stop.");


	}

    public bool SendDataTransit(InstructData instructData)
    {
		return sendWrapper.Send(instructData);
    }


	public void Dispose()
	{
		mIsThreadRunning = false;
        // 加入空数据,
        lock (mSendData)
        {
            mSendData.Add(new InstructData(0, 0));  //确保发送线程不会锁住
            System.Threading.Monitor.Pulse(mSendData);
        }
		sendWrapper.Dispose();
		Thread.Sleep(10);
		if (mSendThread != null && mSendThread.IsAlive)
		{
		mSendThread.Abort();
		}
	}
}
