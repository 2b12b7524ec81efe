/*
 * Queues records from any thread and uploads them from a background thread over HTTP. Collect
 * stamps each record with the local time and appends it to mSendData under a lock. The worker
 * thread started by Init wakes every five seconds, takes the whole queue, and posts it in batches
 * of up to 50 through SendData. SendData builds a JSON envelope, writes a CRC of the JSON plus
 * appSecret over the DEFAULT_MD5 text, and passes a form body to SendNet, a blocking
 * HttpWebRequest POST. Dispose stops the worker.
 */
using System.Collections.Generic;
using System.Threading;
using LitJson;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One queued record. SendData leaves the int, long and string value slots out of the upload when
/// they are zero or empty.
/// </summary>
public class CollectFlowData
{
    public string module;
    public int playerId;
    public string tag;
    public int ival;
    public string sval;
    public int ival1;
    public string sval1;
    public long lval;
    public string ext;
    /// <summary>
    /// Local time at the moment Collect ran, as 17-digit yyyyMMddHHmmssfff text, so a record keeps
    /// its own moment even when it is uploaded later.
    /// </summary>
    public string time;
}



public class CollectMgr : IDisposable
{

    private string appId = "";
    private string appSecret = "";
    private string collectWebsiteUrl;

    private static string DEFAULT_MD5 = "000000000000000";
    private static CollectMgr s_instance = null;
    private bool mIsThreadRunning;
    private Thread mSendThread;
    private List<CollectFlowData> mSendData = new List<CollectFlowData>();
    private CollectMgr() { }
    public static CollectMgr Instance => s_instance ?? (s_instance = new CollectMgr());

    /// <summary>
    /// Has no effect while the worker is running, so the first call's appId, appSecret and url stay
    /// in use until Dispose.
    /// </summary>
    public void Init(string appId, string appSecret, string url)
    {
        if (mIsThreadRunning)
        {
            return;
        }
        this.appId = appId;
        this.appSecret = appSecret;
        collectWebsiteUrl = url;
        StartWorking();
    }

    public void Collect(string module, string tag, int playerId)
    {
        Collect(module, tag, playerId, 0, "", 0, "", 0, "");
    }

    public void Collect(string module, string tag, int playerId, int ival)
    {
        Collect(module, tag, playerId, ival, "", 0, "", 0, "");
    }

    public void Collect(string module, string tag, int playerId, long lval)
    {
        Collect(module, tag, playerId, 0, "", 0, "", lval, "");
    }

    public void Collect(string module, string tag, int playerId, string sval)
    {
        Collect(module, tag, playerId, 0, sval, 0, "", 0, "");
    }

    /// <summary>
    /// Every shorter overload ends here with 0 or "" defaults. Only the list append is locked, so
    /// callers never wait on the network.
    /// </summary>
    public void Collect(string module, string tag, int playerId, int ival, string sval, int ival1, string sval1, long lval, string ext)
    {
        CollectFlowData data = new CollectFlowData { module = module, tag = tag, playerId = playerId, ival = ival, sval = sval, ival1 = ival1, sval1 = sval1, lval = lval, ext = ext, time = System.DateTime.Now.ToString("yyyyMMddHHmmssfff") };
        lock (mSendData)
        {
            mSendData.Add(data);
        }
    }

    public void StartWorking()
    {
        mIsThreadRunning = true;
        mSendThread = new Thread(new ThreadStart(RunSendThread));
        mSendThread.Start();
    }

    /// <summary>
    /// Each pass copies and clears the shared list inside the lock, then does the slow HTTP work
    /// outside it, so Collect can keep appending meanwhile. Records added during a send wait for
    /// the next pass.
    /// </summary>
    private void RunSendThread()
    {
        while (true)
        {
            if (!mIsThreadRunning)
            {
                _l.w($"停止发送线程");
                return;
            }
            if (_v.isEmpty(appId)) { continue; }
            try
            {

                List<CollectFlowData> sendData = null;
                lock (mSendData)
                {
                    if (mSendData.Count > 0)
                    {
                        sendData = new List<CollectFlowData>();
                        sendData.AddRange(mSendData);
                        mSendData.Clear();
                    }
                }
                if (_v.isNotNull(sendData))
                {

                    // Splits the snapshot into chunks of at most 50. With 120 queued records,
                    // SendData runs for 50, then 50, then the remaining 20.
                    List<CollectFlowData> collect = new List<CollectFlowData>();
                    for (int i = 0; i < sendData.Count; i++)
                    {
                        collect.Add(sendData[i]);
                        if (collect.Count >= 50)
                        {
                            SendData(collect);
                            collect = new List<CollectFlowData>();
                        }
                    }
                    if (collect.Count > 0)
                    {
                        SendData(collect);
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception ends only the current pass. Records already taken from the queue
                // are not put back, and the loop goes on after the pause.
                _l.e(ex);
            }
            System.Threading.Thread.Sleep(5 * 1000);
        }
    }


    /// <summary>
    /// Envelope keys: i is appId, s is the checksum slot, t is the send time, a is the fixed action
    /// collect, and d holds the flows list. Inside each flow, module is sent under the key type.
    /// </summary>
    void SendData(List<CollectFlowData> datas)
    {

        Dictionary<string, object> sendData = new Dictionary<string, object>();


        var t = System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
        sendData.Add("i", appId);
        sendData.Add("s", DEFAULT_MD5);
        sendData.Add("t", t);
        sendData.Add("a", "collect");

        Dictionary<string, object> d = new Dictionary<string, object>();
        sendData.Add("d", d);
        List<object> flows = new List<object>();
        d.Add("flows", flows);
        foreach (var data in datas)
        {
            Dictionary<string, object> flow = new Dictionary<string, object>();
            flow.Add("playerId", data.playerId);
            flow.Add("type", data.module);
            flow.Add("tag", data.tag);
            flow.Add("time", data.time);
            // Optional values are added only when set, so an ival of 0 or an empty sval looks the
            // same to the receiver as a missing one.
            if (_v.isNotEmpty(data.sval1))
            {
                flow.Add("sval1", data.sval1);
            }
            if (_v.isNotEmpty(data.sval))
            {
                flow.Add("sval", data.sval);
            }
            if (_v.isNotEmpty(data.ext))
            {
                flow.Add("ext", data.ext);
            }
            if (data.ival != 0)
            {
                flow.Add("ival", data.ival);
            }
            if (data.ival1 != 0)
            {
                flow.Add("ival1", data.ival1);
            }
            if (data.lval != 0)
            {
                flow.Add("lval", data.lval);
            }
            flows.Add(flow);
        }
        var str = JsonMapper.ToJson(sendData);

        // The CRC is taken over the JSON while s still holds DEFAULT_MD5, with appSecret appended.
        // The result then replaces every occurrence of that text, so the hash covers the payload
        // as it was serialized with the constant in place.
        str = str.Replace(DEFAULT_MD5, CrcUtil.Crc32(str + appSecret) + "");

        str = "data=" + str;
        var back = SendNet(str);
        _l.l("collect receive data:" + back);

    }
    
    /// <summary>
    /// Blocking POST with a 3-second timeout. Returns the response body as UTF-8 text, or an empty
    /// string for a null stream or response, a non-OK status, or any exception.
    /// </summary>
    private string SendNet(string data)
    {
        try
        {
            _l.l("collect send data:" + data);
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            byte[] send = Encoding.UTF8.GetBytes(data);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(collectWebsiteUrl);
            request.ContentType = "application/x-www-form-urlencoded";
            request.Timeout = 3000;
            request.Method = "POST";
            request.ContentLength = send.Length;
            System.IO.Stream reqSteam = request.GetRequestStream();
            if (_v.isNull(reqSteam))
            {
                _l.w("url connect fail.");
                return "";
            }
            // 写入内容
            reqSteam.Write(send, 0, send.Length);
            reqSteam.Close();
            reqSteam.Dispose();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            if (_v.isNull(response))
            {
                _l.w("response get fail.");
                return "";
            }

            if (((response.StatusCode) != HttpStatusCode.OK))
            {
                response.Close();
                return "";
            }
            else
            {

                reqSteam = response.GetResponseStream();
                long contentLength = response.ContentLength;
                // The chunk size follows the declared length capped at 8192, or is 32 when the
                // length is unknown or zero: 20000 gives 8192, -1 gives 32. Reading continues
                // until the stream ends whatever the chunk size.
                int readNum = contentLength > 0 ? (int)Math.Min(contentLength, 8192L) : 32;
                byte[] readBuffer = new byte[readNum];
                int num = 0;
                while ((num = reqSteam.Read(readBuffer, 0, readNum)) > 0)
                {
                    stream.Write(readBuffer, 0, num);
                }
                reqSteam.Close();
                reqSteam.Dispose();
                var rs = Encoding.UTF8.GetString(stream.ToArray());
                stream.Dispose();
                
                return rs;
            }

        }
        catch (Exception ex)
        {
            _l.e(ex);
        }
        return "";
    }
    /// <summary>
    /// Clears the running flag, then aborts the worker if it is still alive, because a worker
    /// asleep or inside a send would only see the flag at its next loop check.
    /// </summary>
    public void Dispose()
    {
        mIsThreadRunning = false;
        if (mSendThread != null && mSendThread.IsAlive)
        {
            mSendThread.Abort();
        }
    }
}
