/*
 * Static helpers for app maintenance. They report network reachability as a small integer, wipe
 * stored prefs and the writable directory, and delete two cached config files. A coroutine reads
 * the packaged resource list, drops each downloaded resource whose name also appears in that list,
 * and rewrites the downloaded list. The methods share no state; each one works under
 * FileUtils.Instance.WritablePath. DelDownloadInPacket yields on its loads, so it must be started
 * as a coroutine, for example through GameMgr.StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class AppMgr
{
    /// <summary>
    /// Maps Application.internetReachability to an integer: carrier data gives 2, local area
    /// network gives 1, and anything else gives 0, including NotReachable.
    /// </summary>
    public static int AppNetLevel()
    {
        switch (Application.internetReachability)
        {
            case NetworkReachability.ReachableViaCarrierDataNetwork:
            {
                return 2;
            }
            case NetworkReachability.ReachableViaLocalAreaNetwork:
            {
                return 1;
            }
            default:
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Clears all PlayerPrefs and the writable directory. Returns true only when every step in the
    /// try block finishes. If anything throws, prefs are cleared again, the whole directory is
    /// removed recursively where it can be, and the method returns false.
    /// </summary>
    public static bool DelAllFile()
    {
        bool isnormal = false;
        try
        {
            PlayerPrefs.DeleteAll();
            FileUtils.Instance.DeleteDic(FileUtils.Instance.WritablePath);
            // If the directory still has content after DeleteDic, the recursive delete removes the
            // directory and everything under it.
            if (!FileUtils.Instance.isEmptyDic(FileUtils.Instance.WritablePath))
            {
                System.IO.Directory.Delete(FileUtils.Instance.WritablePath, true);
            }
            isnormal = true;
        }
        catch(Exception e)
        {
            PlayerPrefs.DeleteAll();
            // The inner try swallows a failure of this fallback delete, so the method returns
            // false instead of throwing.
            try { System.IO.Directory.Delete(FileUtils.Instance.WritablePath, true); } catch (Exception) { }
            isnormal = false;
        }

        return isnormal;
    }

    /// <summary>
    /// Deletes the two config files directly under WritablePath, joined by plain concatenation, so
    /// WritablePath needs a trailing separator. File.Delete does not throw for a missing file, so
    /// absent files still count as success. The method returns false only when a delete throws,
    /// after the exception is logged.
    /// </summary>
    public static bool DelCfgFile()
    {
        bool isNormal = false;
        try
        {
            System.IO.File.Delete(FileUtils.Instance.WritablePath + "constantCfgData.dat");
            System.IO.File.Delete(FileUtils.Instance.WritablePath + "dynamicCfgData.dat");
            isNormal = true;
        }
        catch (Exception e)
        {
            _l.e(e);
        }
        return isNormal;
    }

    /// <summary>
    /// 删除下载的资源文件，通过文件名
    /// </summary>
	public static IEnumerator DelDownloadInPacket(Action error)
    {
        // Keyed by resource Name; Dictionary.Add throws if either list holds a duplicate name.
        Dictionary<string, DynamicResData> packetConstResDatas = new Dictionary<string,DynamicResData>();
        
        Uri constresuri = new Uri(System.IO.Path.Combine(Application.streamingAssetsPath, "constRes.dat"));
        bool isError = false;
        yield return FileUtils.Instance.onloadData(constresuri.AbsoluteUri,
            delegate(string path, byte[] bytes)
            {
                // The bytes are passed by ref to CEnc.Dec before being turned into a string and
                // parsed as a JSON list.
                CEnc.Dec(ref bytes);
                List<DynamicResData> contents = JsonMapper.ToObject<List<DynamicResData>>(_c.ToStr(bytes));
                if (_v.isNotEmpty(contents))
                {
                    foreach (DynamicResData item in contents)
                    {
                        packetConstResDatas.Add(item.Name, item);
                    }
                }
            }, delegate() { isError = true; }
        );
        // Only a failure to read the packaged list aborts and calls error; a missing downloaded
        // list is just logged below, and the coroutine then ends with nothing deleted.
        if (isError)
        {
            error();
            yield break;
        }

        
        Dictionary<string, DynamicResData> downloadResDatas = new Dictionary<string, DynamicResData>();
        Uri downloadresuri = new Uri(System.IO.Path.Combine(FileUtils.Instance.WritablePath, "downloadRes.dat"));
        isError = false;
        yield return FileUtils.Instance.onloadData(downloadresuri.AbsoluteUri,
            delegate(string txt)
            {
                if (_v.isEmpty(txt))
                {
                    return;
                }
                List<DynamicResData> dresdatas = JsonMapper.ToObject<List<DynamicResData>>(txt);
                if (_v.isNotEmpty(dresdatas))
                {
                    foreach (DynamicResData item in dresdatas)
                    {
                        downloadResDatas.Add(item.Name, item);
                    }
                }
            },
            delegate()
            {
                _l.l("未发现动态资源文件：" + downloadresuri.AbsoluteUri);
            }
        );
        
        // Names are collected first because removing from a dictionary while enumerating it
        // throws. For example, downloaded {a, b} and packaged {b, c} deletes b's file and keeps a.
        if (downloadResDatas.Count > 0)
        {
            List<string> delNames = new List<string>();
            foreach (var item in downloadResDatas)
            {
                if (packetConstResDatas.ContainsKey(item.Key))
                {
                    delNames.Add(item.Key);
                }
            }
            if (delNames.Count > 0)
            {
                foreach (string item in delNames)
                {
                    // The entry is read before Remove because its ResName, not the key, names the
                    // file under resdata/.
                    DynamicResData dynamicRes = downloadResDatas[item];
                    bool isok = downloadResDatas.Remove(item);
                    string path = FileUtils.Instance.WritablePath + "resdata/" + dynamicRes.ResName;
                    FileUtils.Instance.DelFile(path);
                    _l.l("新安装包时，删除下载资源:{0},path:{1},{2}", item, path, isok);
                }

                // The remaining entries are written back as JSON, so the saved list no longer
                // names the deleted files. If nothing matched, the file is left untouched.
                List<DynamicResData> resDatas = new List<DynamicResData>();
                resDatas.AddRange(downloadResDatas.Values);
                string txt = JsonMapper.ToJson(resDatas);
                string saveFile = FileUtils.Instance.WritablePath + "downloadRes.dat";
                _l.l("DelDownloadInPacket DynamicRes:" + saveFile + "\r\n" + txt);
            
                FileUtils.Instance.WriteFile(saveFile, txt);
            }
        }



        yield return new WaitForEndOfFrame();
    }
}
