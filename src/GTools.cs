/*
 * Static helpers exposed to Lua through the xLua [LuaCallCSharp] attribute, covering strings,
 * files, Chinese ID numbers, the scene hierarchy, movement, procedural meshes and angles. Most
 * methods read only their arguments. The shared state is lockFile, which serializes addTextToTxt
 * appends, and the drawTargetObject cache that updateShadowBuffer fills on its first call.
 * trackTarget and throwTarget give SchedulerMgr a per-frame closure under the moving object's
 * instance ID, and stop that same key when the move ends. writeFileFromString calls ensureFolders
 * before writing so parent directories exist.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using XLua;

[LuaCallCSharp]
public class GTools {

	/// <summary>
	/// Shared monitor for addTextToTxt, so appends from several threads in this process run one at
	/// a time.
	/// </summary>
	private static System.Object lockFile = new System.Object();
	/// <summary>
	/// 截取字符串
	/// </summary>
	/// <param name="str"></param>
	/// <param name="startIndex">起始位置</param>
	/// <param name="length">需要截取的长度</param>
	/// <returns></returns>
	public static string subStringByLength(string str, int startIndex, int length) {
		// String.Substring throws when startIndex or length reach past the end; nothing is clamped
		// here.
		return str.Substring(startIndex, length);
	}

	/// <summary>
	/// 截取字符串中间内容
	/// </summary>
	/// <param name="source">原字符串</param>
	/// <param name="startStr">字符串左界限，不包括该标识</param>
	/// <param name="endStr">字符串右界限，不包括该标识</param>
	/// <returns></returns>
	public static string subBetweenString(string source, string startStr, string endStr) {
		// A null or empty source returns null, and so does any case where a given marker is not
		// found (the final return).
		if(source == null || source.Length <= 0) {
			return null;
		}
		int startIndex = -1;
		int startMarkLength = 0;
		if(startStr != null) {
			startIndex = source.IndexOf(startStr);
			startMarkLength = startStr.Length;
		} else {
			//左界限为null,则截取界限起始位置为左侧头部
			startIndex = 0;
		}
		// With startStr null, startIndex is 0 and startMarkLength stays 0, so the slice starts at
		// the head of the source.
		if(startIndex > -1) {
			if(endStr == null) {
				if(startStr != null) {
					return source.Substring(startIndex + startMarkLength);
				}
				return source;
			} else {
				// The end marker is searched only after the start marker; for "a[bc]d" with "["
				// and "]", startIndex is 1, the marker length is 1 and endIndex is 4, giving
				// Substring(2, 2) = "bc".
				int endIndex = source.IndexOf(endStr, startIndex + startMarkLength);
				if(endIndex > -1) {
					if(startStr != null) {
						return source.Substring(startIndex + startMarkLength, endIndex - (startIndex + startMarkLength));
					}
					return source.Substring(0, endIndex);
				}
			}
		}
		return null;
	}
	
	public static string[] splitString(string s, string charsStr) {
		// Every character of charsStr is a separate delimiter, and pieces are trimmed with
		// whitespace-only pieces dropped, so "a, b,, c" split on "," gives ["a", "b", "c"].
		char[] chars = charsStr.ToCharArray();
		string[] strs = s.Split(chars, StringSplitOptions.RemoveEmptyEntries);
		List<string> list = new List<string>();
		foreach (string str in strs) {
			if (str.Length > 0) {
				string strim = str.Trim();
				if (strim.Length > 0) {
					list.Add(strim);
				}
			}
		}
		return list.ToArray();
	}
	/// <summary>
	/// 返回一个空的List<string>
	/// </summary>
	/// <returns></returns>
	public static List<string> getEmptyListString() {
		return new List<string>();
	}

    public static int getArrayLength(string[] array) {
        return array.Length;
    }

	/// <summary>
	/// 是否有中文
	/// </summary>
	/// <param name="str"></param>
	/// <returns></returns>
	public static bool isHaveChinese(string str) {
		// Any char code above 255 counts, not only CJK characters; null, empty and "null" strings
		// return false.
		if (isNull(str))
			return false;
 
		char[] chars = str.ToCharArray();
		for (int i = 0; i < chars.Length; i++)
		{
			char b = chars[i];
			if (b > 255) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 是否有特殊字符
	/// </summary>
	/// <param name="str"></param>
	/// <returns></returns>
	public static bool isHaveSpecial(string str) {
		if (string.IsNullOrEmpty(str))
			return false;
		char[] chars = str.ToCharArray();
		foreach(char c in chars) {
			// Only CJK ideographs in 0x4E00–0x9FA5, ASCII letters and ASCII digits pass; the first
			// other character, including a space or underscore, returns true.
			if (c >= 0x4E00 && c <= 0x9FA5)
				continue;
			else if (c >= 'a' && c <= 'z')
				continue;
			else if (c >= 'A' && c <= 'Z')
				continue;
			else if (c >= '0' && c <= '9')
				continue;

			return true;
		}
		return false;
	}

    public static bool isNull(string str) {
        // The literal "null" in any letter case is treated like a missing value, so "NULL" and ""
        // both give true.
        if (str == null || str.Length <= 0 || (str.Length == 4 && str.Equals("null", StringComparison.OrdinalIgnoreCase))) {
            return true;
        }
        return false;
    }
	/// <summary>
	/// 验证是否是数字
	/// </summary>
	/// <param name="str"></param>
	/// <returns></returns>
	public static bool checkAllNumber(string str) {
        // Only ASCII digits are accepted, so a sign or decimal point ("-1", "1.5") fails, and so
        // does any string isNull accepts.
        if (isNull(str))
			return false;
		char[] chars = str.ToCharArray();
		foreach(char c in chars) {
			if (c >= '0' && c <= '9')
				continue;
			return false;
		}
		return true;
	}

	/// <summary>
	/// 是否同时含有字母和数字
	/// </summary>
	/// <param name="str"></param>
	/// <returns></returns>
	public static bool isLettersAndNumbers(string str) {
		if (string.IsNullOrEmpty(str))
			return false;
		Boolean isHaveLetter = false;
		Boolean isHaveNumber = false;
		char[] cs = str.ToCharArray();
		// Characters that are neither ASCII digits nor ASCII letters are ignored, so "a1!" returns
		// true and "abc" returns false.
		foreach(char c in cs) {
			if (c >= '0' && c <= '9') {
				isHaveNumber = true;
			} else if (c >= 'A' && c <= 'Z') {
				isHaveLetter = true;
			} else if (c >= 'a' && c <= 'z') {
				isHaveLetter = true;
			}
		}
		if (isHaveLetter && isHaveNumber)
			return true;
		return false;
	}

	
	/// <summary>
	/// 格式化字符串
	/// </summary>
	/// <param name="format"></param>
	/// <param name="param"></param>
	/// <returns></returns>
	public static string stringFormat(string format, params object[] param) {
		// A null argument array becomes an empty one, so String.Format receives no arguments; the
		// format must then contain no placeholders or Format throws.
		if (param == null) {
			param = new object[]{};
		}
		return String.Format(format, param);
	}

	/// <summary>
	/// 验证文件是否存在
	/// </summary>
	/// <param name="filePath"></param>
	/// <returns></returns>
	public static bool fileIsExists(string filePath) {
		return File.Exists(filePath);
	}

	public static void deleteFile(string filePath) {
		File.Delete(filePath);
	}
	public static void ensureFolders(string path) {
		try {
			if (!Directory.Exists(path)) {
				_l.l("GTools 将创建目录 " + path);
				path = path.Replace('\\', '/');
				string[] parents = path.Split(new char[]{'/'});
				// The last path segment is treated as a file name and never created, so
				// "a/b/c.txt" creates "a" and then "a/b"; a directory path needs a trailing slash
				// for its final folder to be made.
				for (int i = 0; i < (parents.Length - 1); i++) {
					string curPath = parents[i];
					// Rebuilds the prefix by prepending the earlier segments, e.g. i = 1 yields
					// "a/b".
					if (i > 0) {
						for (int j = i - 1; j >= 0; j--) {
							curPath = parents[j] + "/" + curPath;
						}
					}
					// A leading slash leaves an empty first segment, which is skipped; later
					// prefixes still start with "/".
					if (curPath == string.Empty) {
						continue;
					}
					if (!Directory.Exists(curPath)) {
						Directory.CreateDirectory(curPath);
					}
				}
			}
		} catch(Exception e) {
			// Failures are logged through _l.e and not rethrown, so the caller continues as if the
			// folders exist.
			_l.e(e);
		}
	}

	public static void createFile(string path) {
		File.Create(path).Close();
	}

	public static void writeFileFromString(string str, string filePath)
	{
		// A null or empty string writes nothing and creates no file.
		if (str != null && str.Length > 0)
		{
			// The file path itself is passed, relying on ensureFolders to skip its last segment.
			GTools.ensureFolders(filePath);
			File.WriteAllText(filePath, str);
		}
	}

	public static FileInfo getFileInfo(string filePath) {
		FileInfo file = new FileInfo(filePath);
		// Returns null rather than a FileInfo when the file is missing.
		if (!file.Exists) {
			return null;
		}
		return file;
	}
	public static string readTxtFile(string filePath) {
		if (GTools.fileIsExists(filePath)) {
			return File.ReadAllText(filePath);
		} else {
			// A missing file reads as an empty string, the same as an existing empty file.
			return string.Empty;
		}
	}

	public static bool isFileNotEmpty(string filePath) {
		FileInfo fi = new FileInfo(filePath);

		if (!fi.Exists || fi.Length == 0) {
			return false;
		}
		return true;
	}


	/// <summary>
	/// 添加文件内容
	/// </summary>
	/// <param name="path"></param>
	/// <param name="fileName"></param>
	/// <param name="content"></param>
	public static void addTextToTxt(string path, string fileName, string content) {
		RuntimePlatform pla = Application.platform;
		// Any exception in this block is caught and discarded, so a failed append leaves no trace.
		try	{
			// Appends are serialized through lockFile so concurrent calls in this process do not
			// interleave their writes.
			lock (lockFile) {
				DirectoryInfo folder = new DirectoryInfo(path);
				if (!folder.Exists) {
					Directory.CreateDirectory(folder.FullName);
				}
				FileInfo fi = new FileInfo(path + "/" + fileName);
				StreamWriter sw = null;
				// Appends when the file exists, otherwise creates it.
				if (fi.Exists) {
					sw = fi.AppendText();
				} else {
					sw = fi.CreateText();
				}
				sw.Write(content);
				sw.Close();
				sw.Dispose();
			}
		} catch (Exception ) {}
	}
	/// <summary>
	/// 校验身份证是合法
	/// </summary>
	/// <param name="idNumber"></param>
	/// <returns></returns>
	public static Boolean checkIDCard(string idNumber) {
		// Only lengths 18 and 15 are checked; any other length returns false.
		if (idNumber.Length == 18) {
			return CheckIDCard18(idNumber);
		}
		else if (idNumber.Length == 15) {
			return IsIDCard15(idNumber);
		}
		return false;
	}

	// 15位身份证验证
	public static bool IsIDCard15(string Id)
	{
		var isNum = long.TryParse(Id, out var res);
		// The whole ID must parse as a long of at least 10^14, which rules out a leading zero and
		// negative values.
		if (!isNum || Math.Pow(10, 14) > res) return false;
		// The first two characters must occur somewhere in this list string.
		if ("11x22x35x44x53x12x23x36x45x54x13x31x37x46x61x14x32x41x50x62x15x33x42x51x63x21x34x43x52x64x65x71x81x82x91".IndexOf(Id.Remove(2)) == -1) return false;
		//获取出生日期
		string birth = Id.Substring(6, 6).Insert(4, "-").Insert(2, "-");
		DateTime time = new DateTime();
		if (DateTime.TryParse(birth, out time) == false) return false;
		return true;
	}

	// 18位身份证验证
	public static bool CheckIDCard18(string idNumber)
	{
		long n = 0;
		// The first 17 characters must form a number of at least 10^16, and the full ID must parse
		// once 'x' or 'X' becomes '0', so a letter is allowed only as the last character.
		if (long.TryParse(idNumber.Remove(17), out n) == false
			|| Math.Pow(10, 16) > n 
			|| long.TryParse(idNumber.Replace('x', '0').Replace('X', '0'), out n) == false
		) {
			return false;			
		}//数字验证
		if ("11x22x35x44x53x12x23x36x45x54x13x31x37x46x61x14x32x41x50x62x15x33x42x51x63x21x34x43x52x64x65x71x81x82x91".IndexOf(idNumber.Remove(2)) == -1) {
			return false;
		}//省份验证
		// Insert(6) runs before Insert(4): "19900101" becomes "199001-01" and then "1990-01-01",
		// which DateTime.TryParse must accept.
		string birth = idNumber.Substring(6, 8).Insert(6, "-").Insert(4, "-");
		DateTime time = new DateTime();
		if (DateTime.TryParse(birth, out time) == false) {
			return false;
		}//生日验证
		string[] arrVarifyCode = "1,0,x,9,8,7,6,5,4,3,2".Split(',');
		string[] Wi = "7,9,10,5,8,4,2,1,6,3,7,9,10,5,8,4,2".Split(',');
		char[] Ai = idNumber.Remove(17).ToCharArray();
		int sum = 0;
		for (int i = 0; i < 17; i++) {
			// Each of the first 17 digits is multiplied by its weight in Wi and the products are
			// summed.
			sum += int.Parse(Wi[i]) * int.Parse(Ai[i].ToString());
		}
		int y = -1;
		// The remainder of sum / 11 (0–10) indexes arrVarifyCode, so remainder 2 selects "x"; the
		// last character is lowercased first, so "X" also matches.
		Math.DivRem(sum, 11, out y);
		if (arrVarifyCode[y] != idNumber.Substring(17, 1).ToLower()) {
			return false;
		}//校验码验证
		return true;//符合GB11643-1999标准
	}

	/// <summary>
	/// 获取字符串长度(中文长度)
	/// </summary>
	/// <param name="str"></param>
	/// <returns></returns>
	public static int strLenChiniese(string str) {
		//每个字符满足中文正则的长度加2，否则加1
		int length = 0;
		//如果等于null或者是个空字符串”“,那就返回这个初值零
		if (string.IsNullOrEmpty(str))
			return length;
		//逐个字符检查是否为中文
		List<char> ListRegex = new List<char>(str.ToCharArray());
		foreach (char c in ListRegex) {
			// The pattern matches a one-character string only when it lies in U+4E00–U+9FA5, so
			// "ab中" counts 1 + 1 + 2 = 4.
			if (System.Text.RegularExpressions.Regex.IsMatch(c.ToString(), "^[\\u4e00-\\u9fa5]{0,}$"))
				length += 2;
			else
				length += 1;
		}
		return length;
	}

	/// <summary>
	/// 验证是否全是汉字
	/// </summary>
	/// <param name="strName"></param>
	/// <returns></returns>
	public static bool isChinese(string strName) {
		// Every character must fall in U+4E00–U+9FA5; an empty string returns true.
		char[] ch = strName.ToCharArray();
		for (int i = 0; i < ch.Length; i++) {
			char c = ch[i];
			if (!System.Text.RegularExpressions.Regex.IsMatch(c.ToString(), "^[\\u4e00-\\u9fa5]{0,}$")) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// 判断某物体是否在某个摄像机的视野范围内
	/// </summary>
	/// <param name="camera">摄像机变量</param>
	/// <param name="position">物体的世界坐标</param>
	/// <returns>
	/// 在视野内返回true,不在返回false
	/// </returns>

	public static bool isInCameraView(Camera camera, Vector3 position) {
		var screenPoint = camera.WorldToViewportPoint(position);
		// Viewport bounds are exclusive, so a point exactly on a screen edge counts as outside,
		// and z > 0 keeps points behind the camera out.
		if (screenPoint.z > 0f && screenPoint.x > 0f && screenPoint.x < 1f
			&& screenPoint.y > 0f && screenPoint.y < 1f) {
			return true;
		}
		return false;
	}

	public static Color getHexToRGBA(string strColor) {
		Color color = new Color();

		// A string that ColorUtility cannot parse yields white instead of an error.
		bool isSucess = ColorUtility.TryParseHtmlString(strColor, out color);
		if (!isSucess) {
			color = Color.white;
		}
		return color;
	}

	/// <summary>
	/// 查找子对象
	/// </summary>
	/// <param name="parent">Parent.</param>
	/// <param name="name">Name.</param>
	public static GameObject findChildGameObject(GameObject parent, string name)
    {
        if (!parent) {
            return null;
        }
        // Breadth-first search that starts from the direct children, so the parent itself is never
        // matched and the shallowest child with the name wins; names compare ignoring case.
        Queue<Transform> queueHierarchy = new Queue<Transform>();
        foreach (Transform trans in parent.transform)
        {
            queueHierarchy.Enqueue(trans);
        }
        
        while (queueHierarchy.Count > 0) {
            Transform tr = queueHierarchy.Dequeue();
            if (tr.name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                return tr.gameObject;
            }
            foreach (Transform trChildren in tr) {
                queueHierarchy.Enqueue(trChildren);
            }
        }
        return null;
    }

    public static GameObject[] getChildrens(GameObject go) {
        List<GameObject> list = new List<GameObject>();
        // Only direct children are returned, not deeper descendants.
        foreach (Transform tr in go.transform)
        {
            list.Add(tr.gameObject);
        }

        return list.ToArray();
    }

    /// <summary>
    /// 销毁子对象
    /// </summary>
    /// <param name="go">GameObject(父)</param>
    public static void destroyChildrens(GameObject go) {
        List<GameObject> list = new List<GameObject>();
        // Children are collected first and destroyed afterwards, because DestroyImmediate removes
        // them at once and would shift the GetChild indices inside this loop.
        for (int i = 0; i < go.transform.childCount; i++)
        {
            Transform tr = go.transform.GetChild(i);
            tr.gameObject.SetActive(false);
            list.Add(tr.gameObject);
        }
        if (list.Count > 0)
        {
            for (int i = 0; i < list.Count; i++)
            {
                GameObject.DestroyImmediate(list[i]);
			}
        }
    }

    public static void destroyChildByName(GameObject go, string name) {
        List<GameObject> list = new List<GameObject>();
        for (int i = 0; i < go.transform.childCount; i++) {
            Transform tr = go.transform.GetChild(i);
            // Matches by name prefix; Destroy is deferred by Unity, so SetActive(false) hides the
            // children right away.
            if (tr.name.StartsWith(name)) {
                tr.gameObject.SetActive(false);
                list.Add(tr.gameObject);
            }
        }
        if (list.Count > 0) {
            for (int i = 0; i < list.Count; i++) {
                GameObject.Destroy(list[i]);
            }
        }
    }


	public static void trackTarget(GameObject go, GameObject goTarget, LuaTable settingData, Action<bool> callBack) {
		// Missing keys fall back to defaults: zero offset, stop distance 0.5, speed 20 and no
		// rotation.
		Vector3 deviation = settingData.ContainsKey("deviation") ? settingData.Get<Vector3>("deviation") : Vector3.zero;
		float minDis = settingData.ContainsKey("minDis") ? settingData.Get<float>("minDis") : 0.5f;
		float moveSpeed = settingData.ContainsKey("moveSpeed") ? settingData.Get<float>("moveSpeed") : 20f;
		bool lookAt = settingData.ContainsKey("lookAt") ? settingData.Get<bool>("lookAt") : false;
        // The scheduler key is the object's instance ID string, which is the same key every Stop
        // call below uses.
        SchedulerMgr.Instance.CreateScheduler(go.GetInstanceID().ToString(),0,0,0, () => {
			if (go) {
				float deltaTime = Time.deltaTime;
				Vector3 pos1 = go.transform.position;
				Vector3 pos2 = goTarget.transform.position + deviation;
				Vector3 dir = (pos2 - pos1).normalized;
				float dis = (pos2 - pos1).sqrMagnitude;
				// Squared distances are compared, so minDis 0.5 ends the move once the squared gap
				// drops below 0.25.
				if (dis < minDis * minDis) {
					SchedulerMgr.Instance.Stop(go.GetInstanceID().ToString());
					callBack(true);
				} else {
                    if (lookAt) {
						go.transform.localRotation = Quaternion.LookRotation(dir);
                    }
                    Vector3 moveDitance = dir * moveSpeed * deltaTime;
                    // If this frame's step would pass the target, the object is placed on it and
                    // the move ends; with minDis 0.1, speed 20 and deltaTime 0.02 the step is 0.4,
                    // so a gap of 0.3 snaps.
                    if (moveDitance.sqrMagnitude > (pos1 - pos2).sqrMagnitude) {
                        go.transform.position = pos2;
                        SchedulerMgr.Instance.Stop(go.GetInstanceID().ToString());
                        callBack(true);
                    } else {
                        go.transform.position += moveDitance;
                    }
				}
			} else {
				// A destroyed object ends the move and reports false.
				SchedulerMgr.Instance.Stop(go.GetInstanceID().ToString());
				callBack(false);
			}
		});
    }

	public static void throwTarget(GameObject go, Vector3 targetPoint, LuaTable settingData, Action callBack) {
		Vector3 point1 = new Vector3(go.transform.position.x, 0, go.transform.position.z);
		float curHeight = go.transform.position.y;
		Vector3 point2 = new Vector3(targetPoint.x, 0, targetPoint.z);
		Vector2 point22 = new Vector2(targetPoint.x, targetPoint.z);
		Vector3 direction = (point2 - point1).normalized;

		//参数设置
		float throwHeight = settingData.ContainsKey("throwHeight") ? settingData.Get<float>("throwHeight") : 3f;
		float minDis = settingData.ContainsKey("minDis") ? settingData.Get<float>("minDis") : 0.5f;
		// With gravity's absolute value, t1 is the rise time to throwHeight, speedUp the launch
		// speed 2h/t1, and t2 the fall from throwHeight to 0; for height 1, throwHeight 3 and
		// gravity -9.8, t1 ≈ 0.639, speedUp ≈ 6.26 and t2 ≈ 0.782, so a 10-unit throw moves at
		// about 7.04 per second horizontally.
		float gravity = settingData.ContainsKey("gravity") ? settingData.Get<float>("gravity") : -9.8f;

		//在竖直方向投掷的时间
		float t1 = Mathf.Sqrt(2 * (throwHeight - curHeight) / Mathf.Abs(gravity));
		//在竖直方向投掷的初速度
		float speedUp = (2 * Mathf.Abs(throwHeight - curHeight)) / t1;

		//从最高点处下落的时间
		float t2 = Mathf.Sqrt(2 * throwHeight / Mathf.Abs(gravity));

		//总时间
		float t = t1 + t2;

		//水平方向的速度
		float moveSpeed = (point2 - point1).magnitude / t; 
        SchedulerMgr.Instance.CreateScheduler(go.GetInstanceID().ToString(), 0, 0, 0, () => {

			float deltaTime = Time.deltaTime;

			// The landing test runs before moving, so the tick that first reaches y ≤ 0 still
			// applies that position, and an object starting at or below y = 0 stops on its first
			// tick.
			if (go.transform.position.y <= 0) {
				SchedulerMgr.Instance.Stop(go.GetInstanceID().ToString());
				callBack();
				return;
			}

			Vector3 position = go.transform.position + direction * moveSpeed * deltaTime;
			// Vertical speed is updated by gravity before height, each scaled by deltaTime, while
			// horizontal speed stays constant.
			speedUp += gravity * deltaTime;
			curHeight += speedUp * deltaTime;
			position.y = curHeight;
			go.transform.position = position;
		});
		
    }

	public static Mesh DrawSectorMesh(float radius, float fillPercent = 1f, int segements = 100) {
		float perangle = Mathf.PI * 2 / segements;//计算出每片的弧度
		// The slice count is truncated; e.g. 100 segments at fillPercent 0.25 give 25 slices, 26
		// vertices (center plus rim points) and 75 triangle indices.
		int segmentsFull = (int)(segements * fillPercent); //按填充比例计算的片数

		float currentAngle = 0;//先假设起始角度为0
		//初始化数组
		Vector3[] vertics = new Vector3[segmentsFull + 1];
		int[] triangs = new int[segmentsFull * 3];
		vertics[0] = Vector3.zero;//第一个点为起始位置

		int vlen = vertics.Length;//记录一下数组长度
		for(int i = 1 ; i < vlen ; i ++ )//下一个点以当前点的角度底数来处理，由于是水平，所以以x,z推测出下一个点位置
		{
			vertics[i] = new Vector3(Mathf.Cos(currentAngle) * radius, 0f, Mathf.Sin(currentAngle) * radius);
			currentAngle += perangle;
		}

		int tlen = triangs.Length;//记录一下数组长度
		// The loop stops one triangle short, filling fan triangles (k, 0, k+1) and leaving the
		// last triple for the closing step.
		for(int j = 0, k = 1; j < tlen - 3; j += 3, k++){//剩下的如何处理呢，其实就是计算

			triangs[j] = k;
			triangs[j + 1] = 0;
			triangs[j + 2] = k + 1;
		}

		//start： 如果填充比例是1 则开为收口 让网格闭合
		if (fillPercent == 1f) {
			triangs[tlen - 3] = vlen - 1; //最后一个角度
			triangs[tlen - 2] = 0;
			triangs[tlen - 1] = 1;
		}
		//end：

		Mesh mesh = new Mesh();
		mesh.vertices = vertics;
		mesh.triangles = triangs;
		return mesh;
	}

	public static Mesh DrawRingMesh(float radius, float ringWidth = 0.5f, int segements = 100) {
		float per = Mathf.PI * 2 / segements;//计算出每片的弧度
		float innerRadius = radius - ringWidth;//内环的半径
		float currentAngle = 0;//初始角度
		// Each angle adds an inner and an outer vertex, so 100 segments give 200 vertices and 600
		// indices, two triangles per quad.
		int vlen = segements * 2;
		Vector3[] varts = new Vector3[vlen];
		int tlen = segements * 2 * 3;
		int[] triangs = new int[tlen];

		for(int i = 0; i < vlen ; i+=2 )//i，i+1 存储一个小扇形的两条边，然后计算时i+2,i+3 为下一个扇形的两条边
		{
			varts[i] = new Vector3(Mathf.Cos(currentAngle) * innerRadius, 0f, Mathf.Sin(currentAngle) * innerRadius);
			varts[i+1] = new Vector3(Mathf.Cos(currentAngle) * radius, 0f, Mathf.Sin(currentAngle) * radius);
			currentAngle += per;
		}

		int k = 0;
		// Each quad joins pair k, k+1 to pair k+2, k+3; the loop stops before the last quad, which
		// must wrap around to pair 0, 1.
		for(int j = 0; j < tlen - 6 ; j+=6, k+=2)//每次递增6个，k为varts数组的下标记录
		{
			triangs[j] = k + 1;
			triangs[j + 1] = k;
			triangs[j + 2] = k + 3;

			triangs[j + 3] = k;
			triangs[j + 4] = k + 2;
			triangs[j + 5] = k + 3;
		}

		// Closes the ring by joining the last inner/outer pair to the first pair.
		triangs[tlen - 6] = vlen - 1;
		triangs[tlen - 5] = vlen - 2;
		triangs[tlen - 4] = 1;
		triangs[tlen - 3] = 1;
		triangs[tlen - 2] = vlen - 2;
		triangs[tlen - 1] = 0;

		Mesh mesh = new Mesh();
		mesh.vertices = varts;
		mesh.triangles = triangs;
		return mesh;
		
	}

    //自定义配置长宽
    public static Mesh DrawRectangleMesh(float length, float width) {
        //初始化数组
        Vector3[] vertics = new Vector3[4];
        int[] triangs = new int[6];

        // Corners lie on the XZ plane centered on the origin, spanning ±length/2 on x and ±width/2
        // on z.
        vertics[0] = new Vector3(length / 2, 0f, width / 2);
        vertics[1] = new Vector3(length / 2, 0f, -width / 2);
        vertics[2] = new Vector3(-length / 2, 0f, width / 2);
        vertics[3] = new Vector3(-length / 2, 0f, -width / 2);

        triangs[0] = 0;
        triangs[1] = 3;
        triangs[2] = 2;
        triangs[3] = 0;
        triangs[4] = 1;
        triangs[5] = 3;

        Mesh mesh = new Mesh();
        mesh.vertices = vertics;
        mesh.triangles = triangs;
        return mesh;
    }

    public static bool isGameObjectValid(GameObject go) {
    	if (go) {
            return true;
    	}

        return false;
    }

	public static Vector2 transformWorldPosToScreenPos(Vector3 worldPos, Transform uiCanvas) {

		Vector2 screenPos = Vector2.zero;
		// Uses Camera.main, so a camera tagged as main must exist.
		Vector2 viewportPos = (Vector2)Camera.main.WorldToViewportPoint(worldPos);//获取和摄像机的距离比例

		RectTransform transformRect=uiCanvas.GetComponent<RectTransform>();//获取UI的投放区域

		// Viewport 0–1 is scaled by the canvas sizeDelta and shifted by half, giving coordinates
		// centered on the canvas; viewport (0.75, 0.5) on a 1920×1080 canvas gives (480, 0).
		Vector2 posUI=new Vector2(viewportPos.x*transformRect.sizeDelta.x-transformRect.sizeDelta.x*0.5f,viewportPos.y*transformRect.sizeDelta.y-transformRect.sizeDelta.y*0.5f);//获取最终位置=投影比例*屏幕大小-屏幕的一半大小【由于Unity的默认平面影射是（屏幕的一半，屏幕的一半到+-屏幕的一半处的，而屏幕的0~屏幕大小为零点到最大值，所以要减去屏幕的一半】

		return posUI;
		
	}

	public static void updateShadowBuffer() {
		// The component is looked up by scene path once and cached in drawTargetObject; later
		// calls reuse it while it is not null.
		if (drawTargetObject == null) {
			drawTargetObject = GameObject.Find("Scene3D").transform.Find("ShadowProjector").GetComponent<DynamicShadowProjector.DrawTargetObject>();
		}
		drawTargetObject.UpdateCommandBuffer();
	}

    private static DynamicShadowProjector.DrawTargetObject drawTargetObject = null;
    /// <summary>
    /// 创建具体rect的物体
    /// </summary>
    /// <param name="name"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public static GameObject createGameobjectWithRect(string name, Transform parent)
    {
        // Anchors stretch over the whole parent, and the pivot is at the bottom-left with zero
        // offset and size delta, so the new RectTransform fills its parent.
        GameObject go = new GameObject(name);
        RectTransform rt = go.AddComponent<RectTransform>();
        go.transform.SetParent(parent);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.pivot = Vector2.zero;
        rt.anchoredPosition = Vector3.zero;
        rt.sizeDelta = Vector2.zero;

        return go;
    }

    /// <summary>
    /// 是否在摄像机视野中
    /// </summary>
    /// <param name="camera"></param>
    /// <param name="bounds"></param>
    /// <returns></returns>
    public static bool IsBoundsInCameraSight(Camera camera, Bounds bounds)
    {
        // Tests the axis-aligned bounds against the camera's frustum planes, so partial overlap
        // counts as visible.
        var planes = GeometryUtility.CalculateFrustumPlanes(camera);

        return GeometryUtility.TestPlanesAABB(planes, bounds);
    }

    public static string Encrypt(string content, string key = "") {
		string strNew = "";
		// When _v.isEmpty(key) holds, the keyless DEncrypt overload is used; Decrypt below makes
		// the same choice, so both sides should pass the same key.
		if (_v.isEmpty(key)) {
			strNew = DEncrypt.Encrypt(content);
		} else {
			strNew = DEncrypt.Encrypt(content, key);
		}
		return strNew;
	}

	public static string Decrypt(string content, string key = "") {
		string strNew = "";
		if (_v.isEmpty(key)) {
			strNew = DEncrypt.Decrypt(content);
		} else {
			strNew = DEncrypt.Decrypt(content, key);
		}
		return strNew;
	}

	public static string ConvertTo36(string decimalText) {
		return Convert36.IntToi36(decimalText);
	}

	public static string ConvertTo10(string base36Text) {
		return Convert36.i36ToInt(base36Text);
	}

    /// <summary>
    /// 获得角度(0-360)
    /// </summary>
    /// <param name="pt1"></param>
    /// <param name="pt2"></param>
    /// <returns></returns>
    public static float getAngle(Vector3 pt1, Vector3 pt2)
    {
        float len = (pt1 - pt2).magnitude;
        if (len < 0.001f)
            return 0f;
        else
        {
            // 57.29578 converts radians to degrees, and acos of the x difference over the full 3D
            // distance gives 0–180°, negated when pt1.y > pt2.y; pt1 (0,0,0) and pt2 (0,-1,0) give
            // 90°, then -90°, then 270°.
            float ag = 57.29578f * Mathf.Acos((pt2.x - pt1.x) / len);
            if (pt1.y > pt2.y)
                ag = -ag;
            return angleF2Z(ag);
        }
    }
    /// <summary>
    /// Wraps by a single 360° step, so only inputs in -360..720 land in 0..360.
    /// </summary>
    public static float angleF2Z(float angle)
    {
        if (angle < 0)
            angle += 360f;
        else if (angle > 360f)
            angle -= 360f;
        return angle;
    }
    public static float getRotaAngle(float angle1, float angle2, float maxChange)
    {
        float sin0 = Mathf.Sin(Mathf.Deg2Rad * (angle1 - angle2));
        float sin1 = Mathf.Sin(Mathf.Deg2Rad * maxChange);
        float cos0 = Mathf.Cos(Mathf.Deg2Rad * (angle1 - angle2));
        // Moves angle1 toward angle2 by maxChange per call, and snaps to angle2 when the remaining
        // difference is within reach; angle1 30, angle2 0 and maxChange 10 give 20, while angle1 5
        // snaps to 0.
        if (cos0 > 0f && sin0 > -0.1f)
        {
            if (sin0 < sin1)
                angle1 = angle2;
            else if (sin0 > 0)
                angle1 -= maxChange;
            else
                angle1 += maxChange;
        }
        else
        {
            if (sin0 > 0)
                angle1 -= maxChange;
            else
                angle1 += maxChange;
        }
        return angle1;
    }
}
