/*
 * Static logging and timing helpers. Each log method returns at once unless isPrint is set.
 * Otherwise it formats the message only when arguments are given and hands it to LogSender,
 * falling back to the Unity console when Msg returns false. time keeps the last clock reading per
 * key in currentTime and logs the gap since then. putAction and getAction measure elapsed time per
 * name in currentActionTime without logging.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XLua;

[LuaCallCSharp]
public class _l{

    /// <summary>
    /// Master switch for every logging method here, including the time logs and printBytes.
    /// </summary>
    public static bool isPrint = false;
    public static bool isDebug = false;
	private static Dictionary<string,long> currentTime = new Dictionary<string, long>();
    private static Dictionary<string, long> currentActionTime = new Dictionary<string, long>();
	public static void l(string content, params object[] args) {
		if (!isPrint) {
			return;
		}

		string showContent = content;
		// Without arguments the content is logged verbatim, so braces in it are not parsed as
		// placeholders.
		if (args.Length > 0) {
			showContent = string.Format(content, args);
		}

		if (!LogSender.Instance.Msg("Info", "system", showContent)) {
			Debug.Log(showContent);
		}
	}

	//自定义日志
	public static void ltag(string tag, string content, params object[] args) {
		if (!isPrint) {
			return;
		}

		string showContent = content;
		if (args.Length > 0) {
			showContent = string.Format(content, args);
		}

		if (!LogSender.Instance.Msg("Info", tag, showContent)) {
			Debug.Log(showContent);
		}
	}

	public static void w(string content, params object[] args) {
		if (!isPrint) {
			return;
		}

		string showContent = content;
		if (args.Length > 0) {
			showContent = string.Format(content, args);
		}
		if (!LogSender.Instance.Msg("Warning", "system", showContent)) {
			Debug.LogWarning(showContent);
		}
	}

	public static void e(string content, params object[] args) {
		if (!isPrint) {
			return;
		}

		string showContent = content;
		if (args.Length > 0) {
			showContent = string.Format(content, args);
		}
		if (!LogSender.Instance.Msg("Error", "system", showContent)) {
			Debug.LogError(showContent);
		}
	}

	public static void e(System.Exception e) {
		if (!isPrint) {
			return;
		}

		// Message and stack trace are joined on separate lines.
		string showContent = string.Format("{0}\r\n{1}", e.Message, e.StackTrace);
		if (!LogSender.Instance.Msg("Error", "system", showContent)) {
			Debug.LogError(showContent);
		}
	}

	public static void printBytes(byte[] data, int len) {
		StringBuilder str = new StringBuilder(20);
		str.Append("len:").Append(len);
		str.Append(",[");
		// Prints the first len bytes as decimal values, e.g. "len:3,[1,2,3,]"; len must not exceed
		// data.Length.
		for (int i = 0; i < len; ++i) {
			str.Append(data[i]).Append(",");
		}
		str.Append("]");
		l(str.ToString());
	}

	public static long time() {
		return time("sys");
	}

	public static long time(string msg) {
		return time(msg, "");
	}

	public static long time(string key, string msg) {
		// An empty key shares the "sys" slot with the parameterless overload.
		if (key.Equals("")) {
			key = "sys";
		}
		long now = _c.GetCurrentTime();
		long lastCalcTime = 0;
		// A new key starts at 0, so its first delta is the raw clock value rather than an
		// interval; storing now makes later calls measure from the previous call with the same
		// key.
		if (!currentTime.ContainsKey(key)) {
			currentTime.Add(key, 0);
		}
		lastCalcTime = currentTime[key];
		long delta = now - lastCalcTime;
		currentTime[key] = now;

		// The delta is divided by 1000 and shown as seconds; timing state still updates when
		// isPrint is off, and only the output is suppressed.
		l("[{3}] current time {0},use:{1} s--[{2}]", System.DateTime.Now.ToString("HH:mm:ss.fff"), (delta * 1f / 1000).ToString("0.000"), msg, key);

		return delta;
	}

    //纯数字计算耗时,不同的action名不会重复累加
    public static void putAction(string actionName) {
        long now = _c.GetCurrentTime();
        // Overwrites any earlier start for the name, so getAction measures from the latest
        // putAction.
        currentActionTime[actionName] = now;
    }

    public static long getAction(string actionName) {
        if (currentActionTime.ContainsKey(actionName)) {
            long now = _c.GetCurrentTime();
            return now - currentActionTime[actionName];
        }
        // A name that was never started reports 0.
        return 0;
    }

}
