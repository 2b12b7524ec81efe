/*
 * Keeps one log file under FileUtils' writable path and appends messages to it, each followed by a
 * timestamped separator line. The file is reset on the first write of the process, not at
 * construction.
 */
using System;

using System.IO;
using UnityEngine;

public class SingleLogMgr
{
    private bool inited = false;
    private string logFilePath = "";

    private static SingleLogMgr s_instance;
    
    private SingleLogMgr (){ }

    public static SingleLogMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new SingleLogMgr ();
            }

            return s_instance;
        }
    }
    public void Init()
    {

        // Deletes any earlier file and creates an empty one; Dispose closes the handle so
        // AppendText can open the file afterwards.
        logFilePath = FileUtils.Instance.WritablePath + "log.txt";
        FileUtils.Instance.DelFile(logFilePath);
        File.Create(logFilePath).Dispose();
        _l.l("single log path:"+ logFilePath);
    }
    public void WriteLog(Exception e)
    {
        try
        {
            string msgStr = string.Format("{0}\r\n{1}", e.Message, e.StackTrace);
            WriteLog(msgStr);
        }
        catch (Exception err)
        {
            _l.e(err);
        }
    }
    public void WriteLog(string msg)
    {
        try
        {
            if (!inited)
            {
                // Set before Init runs, so Init is attempted only once even if it throws.
                inited = true;
                Init();
            }
            using (StreamWriter sw = File.AppendText(logFilePath)) {
                sw.Write(msg);
                sw.WriteLine("\r\n" + "======================" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "======================\r\n");
                sw.Flush();
            }
        }
        catch (Exception e)
        {
            _l.e(e);
        }
    }
}
