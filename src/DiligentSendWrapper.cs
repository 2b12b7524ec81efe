/*
 * Two ISendWrapper strategies. DiligentSendWrapper frames each instruction alone and sends it at
 * once. Instructions that carry a ResponseCallback go through the HTTP communication with that
 * callback, and all others go through the default communication. LazySendWrapper only queues
 * instructions; a background thread wakes every MERGE_PACKECT_TIME and sends everything queued
 * since the last wake as one frame. Both number frames from the shared NetConstants.PROTOCOL_INDEX
 * and add to the NetSpeedCal counters.
 */
using System.Collections.Generic;
using System.Threading;
using System;


internal class DiligentSendWrapper : ISendWrapper
{

    public bool Send(InstructData instructData)
    {
        ProtocolData protocolData = NetConstants.Make();
        // The sequence counter is shared with LazySendWrapper, so frames from both strategies take
        // numbers from one series.
        protocolData.seq = NetConstants.PROTOCOL_INDEX++;
        protocolData.Add(instructData);
        IoBuffer buffer = protocolData.Gen();
        NetSpeedCal.Instance.SendProtocolCount++;
        NetSpeedCal.Instance.SendInstructCount++;

        // Whether the instruction has a response callback decides the transport: HTTP with the
        // callback, or the default connection.
        if (_v.isNotNull(instructData.message.ResponseCallback))
        {
            ICommunication communication = CommunicationFactory.Instance.getHttp();
            if (_v.isNotNull(communication))
            {
               return communication.Send( instructData.model, instructData.action, buffer, instructData.message.ResponseCallback);

            }
            else
            {
                    // Without an HTTP transport the caller's callback is still invoked, on the UI
                    // thread, with an error notice, and Send then returns false.
                    NotifyCenter.Instance.runUiThread(() =>
                    {
                        instructData.message.ResponseCallback(
                            NoticeMssage.Make(100, "未初始化网络信息。")
                        );
                    });
            }
        }
        else
        {
            ICommunication communication = CommunicationFactory.Instance.get();
            if (_v.isNotNull(communication))
            {
              return  communication.Send( instructData.model, instructData.action, buffer);
            }
            else
            {
                // When there is no default transport, ErrorHandle is called and the method falls
                // through to return false.
                CommunicationFactory.Instance.ErrorHandle();
            }
        }

        return false;
    }

    public void Dispose()
    {
    }
}
public class LazySendWrapper : ISendWrapper
{
	private bool mIsThreadRunning = false;
	private Thread mergeThread;
	private List<InstructData> sendData = new List<InstructData>();

    public LazySendWrapper()
    {
        mIsThreadRunning = true;
        mergeThread = new Thread(RunSendThread);
        mergeThread.Start();
    }
    public bool Send(InstructData instructData)
	{
		lock (sendData)
		{
			sendData.Add(instructData);
		}
		// Returns true as soon as the instruction is queued; the actual send happens later on the
		// merge thread, so its outcome does not reach the caller.
		return true;
	}
	private void RunSendThread()
	{
		while (true)
		{
			// The thread sleeps before each check, so instructions queued during one interval
			// leave together in one frame.
			Thread.Sleep(NetConstants.MERGE_PACKECT_TIME);
			if (!mIsThreadRunning)
			{
				_l.w("停止发送线程");
				break;
			}
			try
			{
				List<InstructData> batch = null;
				lock (sendData)
				{
					// Copying and clearing in one locked step puts every instruction into exactly
					// one batch; Send calls made after this step go into the next batch.
					if (sendData.Count > 0)
					{
						batch = new List<InstructData>();
						batch.AddRange(sendData);
						sendData.Clear();
					}

					if (_v.isNotNull(batch))
					{
						// RealSend runs while the lock is still held, so Send callers block until
						// the batch has been handed to the transport.
						RealSend(batch);
					}
				}

			}
			catch (Exception e)
			{
				_l.e(e);
			}
		}
		_l.l("LazySendWrapper stop.");
	}

	private void RealSend(List<InstructData> datas)
	{
		ProtocolData protocolData = NetConstants.Make();
		protocolData.seq = NetConstants.PROTOCOL_INDEX++;
		protocolData.data = datas;
		IoBuffer buffer = protocolData.Gen();

		ICommunication communication = CommunicationFactory.Instance.get();
		if (_v.isNotNull(communication))
		{
			// Model and action are passed as 0 because the frame holds many instructions rather
			// than one.
			communication.Send( 0, 0, buffer);
		}
		else
		{
			CommunicationFactory.Instance.ErrorHandle();
		}
        // The counters are bumped even when no transport exists; the instruction count grows by
        // the batch size.
        NetSpeedCal.Instance.SendProtocolCount++;
        NetSpeedCal.Instance.SendInstructCount += datas.Count;
    }

    public void Dispose()
    {
        mIsThreadRunning = false;
        try
        {
            mergeThread.Abort();
        }
        catch (Exception e)
        {
            _l.e(e);
        }
    }
}
