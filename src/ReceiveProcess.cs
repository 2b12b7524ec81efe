/*
 * Delivers incoming instructions on one worker thread. ReceiveData appends to a locked list and
 * pulses it. The thread takes the oldest item, waits when the list is empty, and passes each
 * instruction in arrival order to the receptor's NotifyHandle. An instruction with action 0 acts
 * as the stop marker that Dispose queues.
 */
using System.Collections.Generic;
using System.Threading;
using System;

internal class ReceiveProcess : IDisposable
{
	private bool mIsThreadRunning = false;
    private Thread mReceiveThread;
    private List<InstructData> mReceiveData = new List<InstructData>();

    private IReceptor receptor;

    public ReceiveProcess(IReceptor receptor)
    {
        this.receptor = receptor;
    }

    public void StartWorking()
	{
		mIsThreadRunning = true;
		mReceiveThread = new Thread(RunReceiveThread);
		mReceiveThread.Start();
	}

    public void ReceiveData(InstructData instructData)
    {
        lock (mReceiveData)
        {
            mReceiveData.Add(instructData);
            System.Threading.Monitor.Pulse(mReceiveData);
        }
    }

	private void RunReceiveThread()
	{
		while (true)
		{
			if (!mIsThreadRunning)
			{
				_l.w("停止接收线程");
				break;
			}
			try
			{
                InstructData instructData = null;
                lock (mReceiveData)
                {
                    if (mReceiveData.Count > 0)
                    {
                        instructData = mReceiveData[0];
                        mReceiveData.RemoveAt(0);
                    }

                    if (instructData == null)
                    {
                        // Wait releases the lock until a Pulse arrives; continue then re-checks
                        // the running flag and the queue.
                        Monitor.Wait(mReceiveData);
                        continue;
                    }

                    if (instructData.action == 0)
                    {
                        _l.w("空数据，停止接收线程");
                        break;
                    }
                    // NotifyHandle runs while the lock is held, so ReceiveData callers block until
                    // the handler returns.
                    receptor.NotifyHandle(instructData);
                }
			}
			catch (Exception e)
			{
				_l.e(e);
			}
		}
        _l.l("ReceiveProcess stop.");
    }

    public void Dispose()
    {
        mIsThreadRunning = false;
        lock (mReceiveData)
        {
            mReceiveData.Add(new InstructData(0, 0));  //确保接收线程不会锁住
            System.Threading.Monitor.Pulse(mReceiveData);
        }
        // The short pause gives the thread a chance to take the marker and exit by itself before
        // Abort is used.
        Thread.Sleep(10);
        if (mReceiveThread != null && mReceiveThread.IsAlive)
        {
            mReceiveThread.Abort();
        }
    }
}
