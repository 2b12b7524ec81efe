/*
 * Decides, for each asset bundle, whether to load it from the install package, from an earlier
 * download in the writable folder, or to fetch it from the server, and then downloads and checks
 * it. LoadCfg must run first: it fills three name-keyed tables (package copies, downloaded copies,
 * and the server's expected versions from res_crc.txt). NeedUpgrade compares these tables by CRC.
 * VerifyAndDownloadAssetsBundle builds the download queue, and DownloadResFile works through it
 * one file per recursive call. Each verified file is recorded in downloadRes.dat, and
 * ProgressHandle sends progress and errors either to caller callbacks or to ResourceDownloadUi.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
using UnityEngine.Assertions;
using UnityEngine.UI;
using ICSharpCode.SharpZipLib.Checksum;
using System.IO;
using System;
using XLua;
using System.Linq;

public class ResourceDownloadMgr
{
    private static ResourceDownloadMgr s_instance;
    public static ResourceDownloadMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new ResourceDownloadMgr();
            }
            return s_instance;
        }
    }

    static public void Dispose()
    {
        s_instance = null;
    }

    /// <summary>
    /// Bundles shipped inside the package, read from constRes.dat and keyed by bundle name.
    /// </summary>
    Dictionary<string, DynamicResData> packetConstResDatas = new Dictionary<string, DynamicResData>();
    /// <summary>
    /// Bundles already downloaded into WritablePath/resdata, persisted in downloadRes.dat by
    /// SaveDownloadCfg.
    /// </summary>
    Dictionary<string, DynamicResData> downloadResDatas = new Dictionary<string, DynamicResData>();
    /// <summary>
    /// The server's expected version of every bundle, built from res_crc.txt; its CRC is the
    /// reference the other two tables are compared against.
    /// </summary>
    Dictionary<string, DynamicResData> standardResDatas = new Dictionary<string, DynamicResData>();
    Dictionary<string, string> assetsBundleRealPath = new Dictionary<string, string>();

    /// <summary>
    /// URL prefix from res_crc.txt; DownloadResFile builds each URL as domain + Path + ResName.
    /// </summary>
    string domain;

    string lastSpeed = "";

    /// <summary>
    /// Calls exactly one of finish or error on the paths that end early. In FileSystem mode it does
    /// nothing but call finish. Because Dictionary.Add is used, a bundle name that appears twice in
    /// any source file throws.
    /// </summary>
    public IEnumerator LoadCfg(System.Action finish, System.Action error)
    {
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString())
        {
            finish();
            yield break;
        }

        _l.l("加载资源配置文件");
        var uri = new System.Uri(Path.Combine(Application.streamingAssetsPath, "constRes.dat"));
        bool isError = false;
        // The package list is decoded with CEnc.Dec before JSON parsing, while downloadRes.dat
        // below is read as plain JSON text.
        yield return FileUtils.Instance.onloadData(uri.AbsoluteUri, (path, bytes) =>
        {
            CEnc.Dec(ref bytes);
            List<DynamicResData> resDatas = JsonMapper.ToObject<List<DynamicResData>>(_c.ToStr(bytes));
            if (_v.isNotEmpty(resDatas))
            {
                packetConstResDatas.Clear();
                foreach (var item in resDatas)
                {
                    packetConstResDatas.Add(item.Name, item);
                }
            }
        },()=> { isError = true; });
        // Without the package table every later lookup would fail, so a missing or unreadable
        // constRes.dat is fatal.
        if (isError)
        {
            error();
            yield break;
        }
        _l.l("安装包资源配置数量:{0}", packetConstResDatas.Count);
        yield return null;

        isError = false;
        uri = new System.Uri(Path.Combine(FileUtils.Instance.WritablePath, "downloadRes.dat"));
        // A missing downloadRes.dat is normal before the first download, so it is only logged and
        // downloadResDatas stays as it was.
        yield return FileUtils.Instance.onloadData(uri.AbsoluteUri, (txt) =>
        {
            if (_v.isEmpty(txt))
            {
                return;
            }
            List<DynamicResData> resDatas = JsonMapper.ToObject<List<DynamicResData>>(txt);
            if(_v.isNotEmpty(resDatas))
            {
                downloadResDatas.Clear();
                foreach (var item in resDatas)
                {
                    downloadResDatas.Add(item.Name, item);
                }
            }
        },()=> { _l.l("未发现动态资源文件：" + uri.AbsoluteUri); });
        yield return null;

        string str = FileUtils.Instance.ReadFile(FileUtils.Instance.WritablePath + "res_crc.txt");

        // An empty res_crc.txt still ends in finish, but standardResDatas is not filled; in any
        // mode other than StreamingAssetsSystem, NeedUpgrade then reports every bundle as
        // undefined.
        if (_v.isEmpty(str))
        {
            _l.e("res_crc.txt内容为空");
            finish();
            yield break;
        }
        // The CRC32 of the whole text must match the ResCrc value that UpgradeMgr holds, so a
        // partly written or replaced file is rejected before its contents are trusted.
        string headCrc = CrcUtil.Crc32(str).ToString();
        string serverCrc = UpgradeMgr.Instance.DynamicCfg.ResCrc;
        if (serverCrc != headCrc)
        {
            _l.e("res_crc.txt Crc验证失败,server:{0},client:{1}", serverCrc, headCrc);
            error();
            yield break;
        }
        ResCrcTempData resCrc = JsonMapper.ToObject<ResCrcTempData>(str);
        if (resCrc == null)
        {
            _l.e("res_crc.txt 类型转换异常");
            error();
            yield break;
        }
        domain = resCrc.domain;

        standardResDatas.Clear();
        foreach (var item in resCrc.data)
        {
            DynamicResData data = new DynamicResData();
            data.Name = item.Name;
            data.ResName = item.FileName;
            data.Crc = item.FileCrc;
            data.Path = item.FilePath;
            data.Size = item.FileSize;
            standardResDatas.Add(data.Name, data);
        }
        finish();
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// 返回资源更新类型
    /// </summary>
    /// <param name="abName"></param>
    /// <param name="resData"></param>
    /// <returns></returns>
    int NeedUpgrade(string abName,out DynamicResData resData)
    {
        // Returns 0 when the local copy can be used, 1 when the server version must be downloaded,
        // and 2 when the bundle is unknown. Example: the server CRC is 123, there is no downloaded
        // entry, and the package CRC is 456, so the result is 1. When the result is 1, resData is
        // the server entry that DownloadResFile fetches.
        DynamicResData resdata;
        // In StreamingAssetsSystem mode only the package is consulted and nothing is ever
        // downloaded.
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.StreamingAssetsSystem.ToString())
        {
            packetConstResDatas.TryGetValue(abName, out resdata);
            resData = resdata;

            if (resdata == null)
            {
                _l.e("资源{0}不存在,请重新编译", abName);
                return 2;
            }

            return 0;
        }

        resData = null;
        DynamicResData standarddata = null;
        standardResDatas.TryGetValue(abName, out standarddata);
        if (standarddata == null)
        {
            _l.e("NeedUpgrade ab资源版本中未定义:{0}", abName);
            LuaTable luaTable = LuaMgr.Instance.Env.NewTable();
            // In the Deploy entrance the bundle name is left out of the message sent to Lua.
            luaTable.Set("msg", string.Format("资源{0}加载异常，请重试",
                GameMgr.RunModeData.Entrance == "Deploy" ? "" : abName));
            LuaMgr.Instance.Call2Lua("abDownloadError", luaTable);
            return 2;
        }
        resData = standarddata;
        downloadResDatas.TryGetValue(abName, out resdata);
        // A downloaded copy takes priority over the package copy, so the package is only checked
        // when nothing has been downloaded.
        if (resdata != null)
        {
            if (standarddata.Crc != resdata.Crc)
            {
                _l.l("资源:{0},服务端 crc:{1},本地 crc:{2}", abName, standarddata.Crc, resdata.Crc);
                return 1;
            }
        }
        else
        {
            DynamicResData packetConstData = null;
            packetConstResDatas.TryGetValue(abName, out packetConstData);
            if (packetConstData != null)
            {
                if (standarddata.Crc != packetConstData.Crc)
                {
                    _l.l("资源:{0},服务端 crc:{1},安装包内 crc:{2}", abName, standarddata.Crc, packetConstData.Crc);
                    return 1;
                }
            }
            else
            {
                _l.l("安装包内未找到资源:{0}", abName);
                return 1;
            }
        }

        return 0;
    }


    /// <summary>
    /// Returns bundles whose downloaded copy is out of date and that also exist in the package.
    /// Entries for which the package copy has since become the server's version are removed and
    /// their files deleted, so the package copy is used again.
    /// </summary>
    public List<string> GetNeedUpgradeRes()
    {
        List<string> needUpgrades = new List<string>();
        foreach (var kv in downloadResDatas)
        {
            if (standardResDatas.ContainsKey(kv.Key) == false)
                continue;

            DynamicResData data = kv.Value;
            DynamicResData standardData = standardResDatas[kv.Key];
            if (data.Crc != standardData.Crc)
            {
                needUpgrades.Add(kv.Key);
            }
        }

        List<string> needUpgradeDowloaded = new List<string>();
        foreach (var item in needUpgrades)
        {
            if (packetConstResDatas.ContainsKey(item))
            {
                needUpgradeDowloaded.Add(item);
            }
        }

        bool save = false;
        // Iterating backwards keeps RemoveAt from shifting entries that have not been visited yet.
        for (int i = needUpgradeDowloaded.Count - 1; i >= 0; i--)
        {
            string abName = needUpgradeDowloaded[i];
            if (standardResDatas.ContainsKey(abName)==false)
                continue;
            if (packetConstResDatas.ContainsKey(abName) == false)
                continue;

            var standard = standardResDatas[abName];
            var packetData = packetConstResDatas[abName];
            if (standard.Crc == packetData.Crc)
            {
                needUpgradeDowloaded.RemoveAt(i);
                var downloaded = downloadResDatas[abName];
                save = true;

                _l.w("服务端标准资源[{1}]和安装包内资源[{2}]一致,移除过时下载资源:{0}", standard.Name, standard.Crc, packetData.Crc);
                downloadResDatas.Remove(abName);
                string file = FileUtils.Instance.WritablePath + "resdata/" + downloaded.ResName;
                FileUtils.Instance.DelFile(file);
            }
        }

        // downloadRes.dat is rewritten only when something was removed, so it stays in step with
        // the deleted files.
        if (save)
        {
            SaveDownloadCfg();
        }

        return needUpgradeDowloaded;
    }

    /// <summary>
    /// Returns "" when no path applies, including FileSystem mode. No CRC comparison is made here:
    /// a downloaded copy is preferred whenever an entry exists, otherwise the package copy is used.
    /// </summary>
    public string GetRealFilePath(string abName)
    {
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString())
        {
            return "";
        }
        DynamicResData resdata = null;
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.StreamingAssetsSystem.ToString())
        {
            packetConstResDatas.TryGetValue(abName, out resdata);
            if (resdata == null)
            {
                _l.e("资源{0}不存在,请重新编译", abName);
                return "";
            }
            return FileUtils.Instance.StreamingAssetsPath + "resdata/" + resdata.ResName;
        }
        
        standardResDatas.TryGetValue(abName, out resdata);
        if (resdata == null)
        {
            _l.e("ab资源版本中未定义:{0}",abName);
            return "";
        }

        DynamicResData clientData = null;
        downloadResDatas.TryGetValue(abName, out clientData);
        if (clientData != null)
        {
            return FileUtils.Instance.WritablePath + "resdata/" + clientData.ResName;
        }
        else
        {
            DynamicResData packetConstData = null;
            packetConstResDatas.TryGetValue(abName, out packetConstData);
            if (packetConstData != null)
            {
                return FileUtils.Instance.StreamingAssetsPath + "resdata/" + packetConstData.ResName;
            }
        }

        return "";
    }

    /// <summary>
    /// The download queue. While it is non-empty, VerifyAndDownloadAssetsBundle treats a download
    /// as in progress; it is cleared on completion and on every error.
    /// </summary>
    List<DynamicResData> readyDownResFiles = new List<DynamicResData>();

    /// <summary>
    /// Index of the next queue entry to fetch; it is incremented before progress is reported, so
    /// reported indexes are 1-based.
    /// </summary>
    int downIndex = 0;
    long downTotalSize = 0;
    /// <summary>
    /// downingSize is the byte total of files that finished and passed verification;
    /// downingProgressSize adds the estimated bytes of the current file.
    /// </summary>
    long downingSize = 0;
    long downingProgressSize = 0;
    System.Action<VerifyAssetsBundleReturnType> downloadComplete;
    System.Action<string> failComplete;
    string[] readyVerifyAssetsBundleNames;
    long startTicks = 0;
    /// <summary>
    /// Downloads a single bundle inside the caller's coroutine. It clears every stored callback
    /// first, so progress and errors go to ResourceDownloadUi and no completion callback runs.
    /// </summary>
    public IEnumerator VerifyAssetsBundle(string assetsBundleName)
    {
        downIndex = 0;
        downTotalSize = 0;
        readyDownResFiles.Clear();
        downloadComplete = null; failComplete = null; m_downloadProgress = null; m_downloadErrorAction = null; m_startDownload = null;
        DynamicResData resData = null;
        if (NeedUpgrade(assetsBundleName, out resData) == 1)
        {
            readyDownResFiles.Add(resData);
            downTotalSize = resData.Size; downingSize = 0;
            _l.time("download resource","begin");
            yield return DownloadResFile();
        }
    }

    /// <summary>
    /// 计算需要下载资源的大小
    /// </summary>
    /// <returns></returns>
    public int CalNeedDownloadSize(string[] assetsBundleNames)
    {
        int size = 0;
        foreach (string abName in assetsBundleNames)
        {
            DynamicResData data = null;
            int type = NeedUpgrade(abName, out data);
            if (type == 1)
            {
                size += data.Size;
            }
        }
        return size;
    }
    /// <summary>
    /// 重置预更新的资源
    /// </summary>
    public void Reset()
    {
        readyDownResFiles.Clear();
    }

    /// <summary>
    /// complete receives NONE in FileSystem mode, FINISH when nothing needs downloading, and
    /// DOWNLOAD after the whole queue has downloaded and verified. On failure, failAction receives
    /// the bundle name in brackets, or "" in the Deploy entrance.
    /// </summary>
    public void VerifyAndDownloadAssetsBundle(string[] assetsBundleNames, System.Action<VerifyAssetsBundleReturnType> complete
        ,System.Action<string> failAction = null
        , System.Action startDownload = null
        , System.Action<string> downloadErrorAction = null
        , System.Action<int,int, float, string> downloadProgress =null)
    {
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString())
        {
            complete(VerifyAssetsBundleReturnType.NONE);
            return;
        }

        // A non-empty queue means another download is running. If any requested bundle still needs
        // fetching, the call returns without calling complete; otherwise the earlier download
        // already covered it.
        if (readyDownResFiles.Count > 0)
        {
            bool hasDownloadding = false;
            foreach (string abName in assetsBundleNames)
            {
                DynamicResData data = null;
                if (NeedUpgrade(abName, out data) == 1)
                {
                    hasDownloadding = true;
                    break;
                }
            }
            if (hasDownloadding)
            {
                _l.e("===================当前有资源正在下载中，请检查代码是否存在异常=========================");
                return;
            }
            else
            {
                _l.l("VerifyAssetsBundle Finished.=====");
                complete(VerifyAssetsBundleReturnType.FINISH);
            }
            return;
        }

        // The arguments are stored so that ReverifyAssetsBundle can repeat the same request and
        // ProgressHandle can reach the callbacks.
        downloadComplete = complete;
        failComplete = failAction;
        readyVerifyAssetsBundleNames = assetsBundleNames;
        m_downloadErrorAction = downloadErrorAction;
        m_downloadProgress = downloadProgress;
        m_startDownload = startDownload;

        downIndex = 0;
        downTotalSize = 0;
        readyDownResFiles.Clear();
        foreach (string abName in assetsBundleNames)
        {
            DynamicResData data = null;
            int type = NeedUpgrade(abName, out data);
            if (type == 1)
            {
                readyDownResFiles.Add(data);
            }
            else if (type == 2)
            {
                // One unknown bundle aborts the whole request before anything is downloaded.
                if (GameMgr.RunModeData.Entrance == "Deploy")
                {
                    failAction?.Invoke("");
                }
                else
                {
                    failAction?.Invoke("[" + abName + "]");
                }
                return;
            }
        }

        if (readyDownResFiles.Count > 0)
        {
            _l.l("=========================开始下载资源=========================");
            _l.time("download resource", "begin");
            // The built-in download window is shown only when the caller gives no start callback
            // of its own.
            if (startDownload == null)
            {
                ResourceDownloadUi.Show();
            }
            else
            {
                startDownload();
            }
            

            downIndex = 0;
            downTotalSize = 0;
            foreach (var item in readyDownResFiles)
            {
                downTotalSize += item.Size;
            }
            downingSize = 0;

            _l.l("下载文件数:{0},大小:{1}", readyDownResFiles.Count, _c.ToNetSize(downTotalSize));
            // The download runs on SchedulerMgr's coroutine runner, so this method returns before
            // it finishes.
            SchedulerMgr.Instance.StartCoroutine(DownloadResFile());
        }
        else
        {
            _l.l("VerifyAssetsBundle Finished.");
            complete(VerifyAssetsBundleReturnType.FINISH);
        }
    }


    /// <summary>
    /// 如果下载错误目前会继续下载，加个重新验证的接口
    /// </summary>
    public void ReverifyAssetsBundle()
    {
        Reset();
        VerifyAndDownloadAssetsBundle(readyVerifyAssetsBundleNames, downloadComplete, failComplete, m_startDownload, m_downloadErrorAction, m_downloadProgress);
    }

    private System.Action m_startDownload = null;
    private System.Action<int,int, float, string> m_downloadProgress = null;
    private System.Action<string> m_downloadErrorAction = null;

    /// <summary>
    /// Routes download events: errors go to failComplete and to an error callback or the error
    /// panel. Progress goes to the progress callback or the window, and FINISHED hides the window
    /// only when no custom progress callback was given. DOWNLOAD_FINISHED, sent after each file,
    /// has no branch here.
    /// </summary>
    public void ProgressHandle(DynamicResData cfgData, int index, DownloadEventType type, float progress, long downloadBytes)
    {
        if(type == DownloadEventType.DOWNLOAD_ERROR)
        {
            if (GameMgr.RunModeData.Entrance == "Deploy")
            {
                failComplete?.Invoke("");
            }
            else
            {
                failComplete?.Invoke("[" + cfgData.Name + "]");
            }

            if (m_downloadErrorAction == null)
            {
                ResourceDownloadUi.DownloadError(string.Format("资源[{0}]下载异常，请检查网络环境或点击确定重试", cfgData.Name));
            }
            else
            {
                m_downloadErrorAction(string.Format("资源[{0}]下载异常，请检查网络环境或点击确定重试", cfgData.Name));
            }
            return;
        }
        if (type == DownloadEventType.DOWNLOAD)
        {
            // Elapsed milliseconds since the current file started; startTicks is set one
            // millisecond early, so the divisor is at least 1 at the start.
            long time = DateTime.Now.TimeOfDay.Ticks / TimeSpan.TicksPerMillisecond - startTicks;

            // Bytes per millisecond times 1000 gives bytes per second; for example, 512000 bytes
            // in 250 ms gives 2048000. Rates below 1024 are shown as 1024.
            long downLoadSpeed = (long)((downloadBytes * 1.0 / time) * 1000);
            if (downLoadSpeed < 1024)
            {
                downLoadSpeed = 1024;
            }
            lastSpeed = _c.ToNetSize(downLoadSpeed);
             _l.l("type:{0},{2}/{3},pro:{1},speed:{4},{5}/{6}",
                    type, progress,
                    index, readyDownResFiles.Count, lastSpeed,
                    downingProgressSize,downTotalSize);
            if (m_downloadProgress == null)
            {
                ResourceDownloadUi.Update(index, readyDownResFiles.Count, progress, lastSpeed);
            }
            else
            {
                // The callback receives cumulative bytes across all queued files, cast to int.
                m_downloadProgress((int)downingProgressSize, (int)downTotalSize, progress, lastSpeed);
            }
            return;
        }
        if (type == DownloadEventType.FINISHED)
        {
            if (m_downloadProgress == null)
            {
                ResourceDownloadUi.Hide();
            }
        }
        
    }

    /// <summary>
    /// Fetches readyDownResFiles[downIndex] straight into WritablePath/resdata, checks its CRC,
    /// records it, then calls itself for the next entry. Every failure clears the queue and stops
    /// the chain.
    /// </summary>
    IEnumerator DownloadResFile()
    {
        DynamicResData downloadResData = readyDownResFiles[downIndex];

        int timeCount = 30;
        startTicks = DateTime.Now.TimeOfDay.Ticks / TimeSpan.TicksPerMillisecond - 1;
        downIndex++;
        string url = domain + downloadResData.Path + downloadResData.ResName;
        string localFileName = FileUtils.Instance.WritablePath + "resdata/" + downloadResData.ResName;
        _l.l("Download Resource, name:{0},url:{1},file name:{2}", downloadResData.Name, url, localFileName);

        using (UnityWebRequest uwr = new UnityWebRequest(url))
        {
            uwr.timeout = timeCount;
            DownloadHandlerFile downloadHandlerFile = new DownloadHandlerFile(localFileName);
            uwr.downloadHandler = downloadHandlerFile;
            var sendResult = uwr.SendWebRequest();
            int currentPro = 0;
            // Progress is reported only when the whole-number percentage changes, which limits UI
            // updates to about 100 per file.
            while (!sendResult.isDone)
            {
                if (uwr.downloadProgress > 0)
                {
                    int downloadPro = (int)(uwr.downloadProgress * 100);
                    if (downloadPro != currentPro)
                    {
                        currentPro = downloadPro;

                        // Bytes are estimated from the expected Size rather than from received
                        // bytes. For example, Size 200000 at progress 0.5 gives 100000; with
                        // 300000 already done and a total of 1000000, overall progress is 0.4.
                        int downloadedSize = (int)(downloadResData.Size * uwr.downloadProgress);
                        float progress = (downingSize + downloadedSize  * 1.0f) / downTotalSize;
                        downingProgressSize = downingSize + downloadedSize;
                        ProgressHandle(downloadResData, downIndex, DownloadEventType.DOWNLOAD, progress, (long)uwr.downloadedBytes);
                    }
                }

                yield return new WaitForEndOfFrame();
                // The error is checked after each frame as well as after completion, so a failure
                // stops polling immediately.
                if (uwr.isNetworkError || uwr.isHttpError)
                {
                    _l.e(uwr.error + ",code:" + uwr.responseCode);
                    ProgressHandle(downloadResData, downIndex, DownloadEventType.DOWNLOAD_ERROR, uwr.responseCode, 0);
                    readyDownResFiles.Clear();
                    yield break;
                }
            }
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                _l.e(uwr.error + ",1code:" + uwr.responseCode);
                ProgressHandle(downloadResData, downIndex, DownloadEventType.DOWNLOAD_ERROR, uwr.responseCode, 0);
                readyDownResFiles.Clear();
                yield break;
            }

            ProgressHandle(downloadResData, downIndex, DownloadEventType.DOWNLOAD_FINISHED, -1, 0);
        }

        // The CRC32 is computed over the saved file in 1 MB chunks and compared, as a decimal
        // string, with the server's Crc.
        FileStream fileStream = File.OpenRead(localFileName);
        byte[] eachBytes = new byte[1024 * 1024];
        int readLen = 0;
        Crc32 crc32 = new Crc32();
        do
        {
            readLen = fileStream.Read(eachBytes, 0, eachBytes.Length);
            crc32.Update(new ArraySegment<byte>(eachBytes, 0, readLen));
        }
        while (readLen == eachBytes.Length);
        fileStream.Close();

        if (crc32.Value.ToString() != downloadResData.Crc)
        {
            _l.e("ab:{2}, client:[{0}] != server:[{1}]", crc32.Value, downloadResData.Crc, downloadResData.Name);
            ProgressHandle(downloadResData, downIndex, DownloadEventType.DOWNLOAD_ERROR, 0, 0);
            readyDownResFiles.Clear();
            yield break;
        }

        // The entry is recorded only after the CRC matches, so downloadRes.dat never lists a file
        // that failed verification.
        SaveDownloadCfg(downloadResData);

        downingSize += downloadResData.Size;
        if (downIndex < readyDownResFiles.Count)
        {
            yield return DownloadResFile();
        }
        else
        {
            _l.l("=========================资源下载完成=========================");
            _l.time("download resource", "finished");
            ProgressHandle(downloadResData, downIndex,DownloadEventType.FINISHED, 0, 0);

            downloadComplete?.Invoke(VerifyAssetsBundleReturnType.DOWNLOAD);
            readyDownResFiles.Clear();
        }
    }

    /// <summary>
    /// Copies the entry into downloadResDatas, replacing any older version under the same name, and
    /// rewrites downloadRes.dat with the whole table.
    /// </summary>
    void SaveDownloadCfg(DynamicResData downloadResData)
    {
        DynamicResData newData = new DynamicResData();
        newData.Crc = downloadResData.Crc;
        newData.Name = downloadResData.Name;
        newData.Path = downloadResData.Path;
        newData.ResName = downloadResData.ResName;

        downloadResDatas[newData.Name] = newData;

        List<DynamicResData> resDatas = new List<DynamicResData>();
        resDatas.AddRange(downloadResDatas.Values);
        string text = JsonMapper.ToJson(resDatas);
        string saveFile = FileUtils.Instance.WritablePath + "downloadRes.dat";
        _l.l("Save DynamicRes:" + saveFile);
        FileUtils.Instance.WriteFile(saveFile, text);
    }

    /// <summary>
    /// Rewrites downloadRes.dat from the current table after entries were removed.
    /// </summary>
    void SaveDownloadCfg()
    {
        
        List<DynamicResData> resDatas = new List<DynamicResData>();
        resDatas.AddRange(downloadResDatas.Values);
        string text = JsonMapper.ToJson(resDatas);
        string saveFile = FileUtils.Instance.WritablePath + "downloadRes.dat";
        _l.l("Remove DynamicRes:" + saveFile);
        FileUtils.Instance.WriteFile(saveFile, text);
    }
}
