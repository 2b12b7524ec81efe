/*
 * Provides one lazily created FileUtils, exposed to Lua, for file access in a Unity game. It
 * resolves relative names against GameMgr.Instance.SearchPaths and remembers each hit in
 * m_fullPathCache, which GetFullPath and GetLuaFullPath share. It keeps the bytes of loaded Lua
 * scripts in luaFileCache and a running total of their size, and clearFilePath empties both
 * caches. Loading, image and download methods wrap UnityWebRequest as coroutines that report only
 * through the callbacks passed in. The remaining methods copy, delete, read and write files and
 * directories through System.IO.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.Networking;
using XLua;

/// <summary>
/// XLua's LuaCallCSharp marks the class for Lua access, and members tagged BlackList are left out
/// of what Lua can call.
/// </summary>
[LuaCallCSharp(GenFlag.No)]
public class FileUtils
{
    /// <summary>
    /// An entry is added only when a search finds the file, so a name that is not found is searched
    /// again on every call.
    /// </summary>
    private Dictionary<string, string> m_fullPathCache = new Dictionary<string, string>();
    /// <summary>
    /// Keys are the names callers choose, not file paths, and a key mapped to null is a slot that
    /// GetCacheLuaFile fills on first use.
    /// </summary>
    private Dictionary<string, byte[]> luaFileCache = new Dictionary<string, byte[]>();
    /// <summary>
    /// Grows by each content length stored in GetCacheLuaFile and shrinks in RemoveCacheLuaFile, so
    /// it tracks the bytes held in luaFileCache.
    /// </summary>
    private long cacheLuaFileSize = 0;

    private static FileUtils s_instance;

    /// <summary>
    /// Each base path ends in "/", so callers can append a relative name to it directly.
    /// </summary>
    private string _writePath = "";
    private string _dataPath = "";
    private string _streamingAssetsPath = "";
    static string _unityPath;
    static string _projectPath;

    /// <summary>
    /// The constructor is private, so Instance is the only way to get an object.
    /// </summary>
    FileUtils()
    {
        _writePath = Application.persistentDataPath + "/";
        _dataPath = Application.dataPath + "/";
        _streamingAssetsPath = Application.streamingAssetsPath + "/";
    }

    public static FileUtils Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new FileUtils();
            }
            return s_instance;
        }
    }
    public static string UnityPath
    {
        get
        {
            if (string.IsNullOrEmpty(_unityPath))
            {
                // Gives the folder above Assets, with a trailing separator because the input ends
                // in "/"; for example, a dataPath of /Game/Assets yields /Game/.
                _unityPath = new DirectoryInfo(Application.dataPath + "/../").FullName;
            }
            return _unityPath;
        }
    }
    public static string ProjectPath
    {
        get
        {
            if (string.IsNullOrEmpty(_projectPath))
            {
                // Goes up one level further than UnityPath: a dataPath of /Work/Game/Assets yields
                // /Work/.
                _projectPath = new DirectoryInfo(Application.dataPath + "/../../").FullName;
            }
            return _projectPath;
        }
    }

    public void clearFilePath()
    {
        m_fullPathCache.Clear();
        luaFileCache.Clear();
    }

    [BlackList]
    public byte[] GetCacheLuaFile(string cachefileName,string fullName)
    {
        // There are three cases: a filled entry is returned as it is, a null entry is loaded and
        // filled, and a missing key is loaded and added.
        if (luaFileCache.ContainsKey(cachefileName))
        {
            var content = luaFileCache[cachefileName];
            if (content == null)
            {
                content = GetBytesFromFile(fullName);
                if (content == null)
                    return null;
                // EndsWith("luac") matches any name that ends in those letters; only those
                // contents pass through ZipUtil.unzip before caching.
                if (fullName.EndsWith("luac"))
                    content = ZipUtil.unzip(content);
                luaFileCache[cachefileName] = content;
                int currentLength = content.Length;
                cacheLuaFileSize += currentLength;
                _l.l("cache Lua File Size:{0},add:{1}", ToNetSize(cacheLuaFileSize), ToNetSize(currentLength));
            }
            return content;
        }
        else
        {
            var content = GetBytesFromFile(fullName);
            if (content == null)
                return null;
            if (fullName.EndsWith("luac"))
                content = ZipUtil.unzip(content);
            // Does the same as the null-slot branch but logs nothing, and a file that is not found
            // adds no entry, so a later call reads the disk again.
            luaFileCache[cachefileName] = content;
            int currentLength = content.Length;
            cacheLuaFileSize += currentLength;
            return content;
        }
    }

    public void RemoveCacheLuaFile(string cachefileName)
    {
        if (luaFileCache.ContainsKey(cachefileName))
        {
            var content = luaFileCache[cachefileName];
            // A null slot counts as zero bytes, so removing a key that was never filled leaves the
            // total unchanged.
            int currentLength = content == null ? 0 : content.Length;
            cacheLuaFileSize -= currentLength;
            luaFileCache.Remove(cachefileName);
        }
    }

    public string GetFullPath(string filename)
    {
        // Names that start with "/" are treated as already complete and skip both the cache and
        // the search.
        if (filename.StartsWith("/"))
            return filename;
        if (m_fullPathCache.ContainsKey(filename))
            return m_fullPathCache[filename];
        // Search paths are tried in order, and the first one that holds the file wins, so their
        // order sets the priority.
        foreach (string searchPath in GameMgr.Instance.SearchPaths)
        {
            // The search path and name are joined without a separator, so each search path must
            // end in one; Trim only strips whitespace at the two ends.
            string fullPath = (searchPath + filename).Trim();
            if (File.Exists(fullPath))
            {
                m_fullPathCache.Add(filename, fullPath);
                return m_fullPathCache[filename];
            }
        }
        // A name that is not found comes back unchanged, which callers cannot tell apart from a
        // resolved path.
        return filename;
    }

    /// <summary>
    /// The bytes overload passes both the path and the data to handler; failhandle runs on a
    /// request error or on an empty body.
    /// </summary>
    public IEnumerator onloadData(string path, Action<string, byte[]> handler, Action failhandle = null)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(path))
        {
            // Yielding the operation resumes the coroutine only once the request has finished.
            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                _l.e("onloadData path:"+path+",msg:"+request.error);
                if (_v.isNotNull(failhandle))
                {
                    failhandle();
                }
                // yield break leaves before the end-of-frame wait, so only the success and
                // empty-body paths wait a frame.
                yield break;
            }
            byte[] data = request.downloadHandler.data;
            if (data==null||data.Length==0)
            {
                if (_v.isNotNull(failhandle))
                {
                    failhandle();
                }
            }
            else
            {
                handler(path, data);
            }
        }
        // Runs after the using block has disposed the request, so the callback has already run by
        // the time this frame wait starts.
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// The text overload gives handler only the decoded text, and a null or empty body counts as a
    /// failure.
    /// </summary>
    public IEnumerator onloadData(string path, Action<string> handler, Action failhandle = null)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(path))
        {
            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                _l.e(request.error);
                if (_v.isNotNull(failhandle))
                {
                    failhandle();
                }
                yield break;
            }
            var content = request.downloadHandler.text;
            if (string.IsNullOrEmpty(content))
            {
                if (_v.isNotNull(failhandle))
                {
                    failhandle();
                }
            }
            else
            {
                handler(content);
            }
        }
        yield return new WaitForEndOfFrame();
    }

    public IEnumerator onloadImage(string path, Action<string, Texture2D> handler, Action failhandle = null)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(path))
        {
            // Passing true to DownloadHandlerTexture keeps the texture readable from script after
            // download.
            DownloadHandlerTexture texDl = new DownloadHandlerTexture(true);
            request.downloadHandler = texDl;
            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                // Both failure branches call DelFile on the same path string before failhandle
                // runs.
                DelFile(path);
                _l.e(request.error);
                if (_v.isNotNull(failhandle))
                {
                    failhandle();
                }
                yield break;
            }
            var texture = texDl.texture;
            if (texture == null)
            {
                DelFile(path);
                if (_v.isNotNull(failhandle))
                {
                    failhandle();
                }
            }
            else
            {
                handler(path, texture);
            }
        }
        yield return new WaitForEndOfFrame();
    }


    /// <summary>
    /// This overload also reports progress; process may be null, while handler is called without a
    /// null check.
    /// </summary>
    public IEnumerator onloadData(string path, Action<int> process, Action<string, byte[]> handler, Action failhandle = null)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(path))
        {
            var ao = request.SendWebRequest();
            // Progress is reported as a whole percent, 0 to 100, each frame until the request is done.
            while (!ao.isDone)
            {
                process?.Invoke((int)(request.downloadProgress * 100));
                yield return null;
            }

            if (request.isNetworkError || request.isHttpError)
            {
                _l.e(request.error);
                if (_v.isNotNull(failhandle))
                {
                    failhandle();
                }
                yield break;
            }
            byte[] data = request.downloadHandler.data;
            if (data==null||data.Length==0)
            {
                if (_v.isNotNull(failhandle))
                {
                    failhandle();
                }
            }
            else
            {
                handler(path, data);
            }
        }
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// exists is set to true at entry and is cleared only when no search path holds the file, so a
    /// cache hit reports true.
    /// </summary>
    public string GetLuaFullPath(string filename, ref bool exists)
    {
        exists = true;
        if (m_fullPathCache.ContainsKey(filename))
            return m_fullPathCache[filename];
        // The run mode is stored as a string, so it is compared against the enum member's name.
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.VirtualSystem.ToString())
        {
            // For example, "ui/main" becomes "ui_main"; if Md5Util returns "ab12…", the name
            // becomes "ab12….luac" and is looked up as "script/ab/ab12….luac" under each search
            // path.
            var lname = filename.Replace("/", "_");
            lname = Md5Util.GetFromString(lname) + ".luac";
            lname = lname.Substring(0, 2) + "/" + lname;
            foreach (string searchPath in GameMgr.Instance.SearchPaths)
            {
                string fullPath = (searchPath + "script/" + lname).Trim();
                if (File.Exists(fullPath))
                {
                    m_fullPathCache.Add(filename, fullPath);
                    return m_fullPathCache[filename];
                }
            }
        }
        else
        {
            foreach (string searchPath in GameMgr.Instance.SearchPaths)
            {
                string fullPath = (searchPath + filename).Trim();
                if (File.Exists(fullPath))
                {
                    m_fullPathCache.Add(filename, fullPath);
                    return m_fullPathCache[filename];
                }
            }
        }
        // On a miss the name is returned unchanged and is not cached, so the next call searches
        // again.
        exists = false;
        _l.l("GetLuaFullPath file not exists:" + filename);
        return filename;
    }

    public byte[] GetBytesFromFile(string filename)
    {
        // A missing file gives null rather than an exception, and GetCacheLuaFile and
        // GetStringFromFile rely on that null.
        if (!File.Exists(filename))
        {
            _l.l("GetBytesFromFile file not exists:" + filename);
            return null;
        }
        // Opened for reading only, sharing reads, so read-only files and files open elsewhere load.
        FileStream file = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
        // The buffer is sized to the whole file and filled with a single Read call.
        byte[] buffer = new byte[file.Length];
        file.Read(buffer, 0, buffer.Length);
        file.Close();
        return buffer;
    }

    public string GetStringFromFile(string filename)
    {
        byte[] ret = GetBytesFromFile(filename);
        // A missing file gives an empty string, so an empty file and a missing file look the same
        // to callers.
        if (ret == null)
            return "";
        return Encoding.UTF8.GetString(ret);
    }

    public string WritablePath
    {
        get
        {
            return _writePath;
        }
    }

    public string DataPath
    {
        get
        {
            return _dataPath;
        }
    }

    public string StreamingAssetsPath
    {
        get
        {
            return _streamingAssetsPath;
        }
    }

    /// <summary>
    /// Returns how many files were copied; filterExt filters files at each level, while
    /// subdirectories are always entered.
    /// </summary>
    public int CopyPath(string src, string des, string filterExt)
    {
        int updateCount = 0;
        DirectoryInfo spath = new DirectoryInfo(src);
        DirectoryInfo[] dics = spath.GetDirectories();
        FileInfo[] files = spath.GetFiles(filterExt);

        // A directory with no subfolders and no matching files returns 0 without creating des.
        if (dics.Length == 0 && files.Length == 0)
        {
            return updateCount;
        }

        if (!Directory.Exists(des))
        {
            Directory.CreateDirectory(des);
        }

        foreach (DirectoryInfo dic in dics)
        {
            string newSrc = dic.FullName;
            // Names are appended directly, so des must end in a separator: with des "out/" and a
            // subfolder "a", files go to "out/a/".
            string newDes = des + dic.Name + "/";
            updateCount += CopyPath(newSrc, newDes, filterExt);
        }

        foreach (FileInfo file in files)
        {
            updateCount++;
            // Passing true lets an existing file at the destination be overwritten.
            file.CopyTo(des + file.Name, true);
        }
        return updateCount;
    }

    /// <summary>
    /// Empties the directory but keeps the directory itself.
    /// </summary>
    public void DeleteDic(string path)
    {
        DeleteDic(path, false);
    }

    /// <summary>
    /// Name matching is exact and case-sensitive. A matching directory is deleted whole and not
    /// searched further, while others are searched recursively.
    /// </summary>
    public void FindAndDelPath(string path, string delName)
    {
        DirectoryInfo info = new DirectoryInfo(path);
        foreach (DirectoryInfo item in info.GetDirectories())
        {
            if (item.Name.Equals(delName))
            {
                DeleteDic(item.FullName, true);
            }
            else
            {
                FindAndDelPath(item.FullName, delName);
            }
        }

        foreach (FileInfo file in info.GetFiles())
        {
            if (file.Name.Equals(delName))
            {
                file.Delete();
            }
        }
    }

    /// <summary>
    /// A path that does not exist is ignored; otherwise subfolders are removed recursively, then
    /// files, then the folder itself if delSelf is set.
    /// </summary>
    public void DeleteDic(string path, bool delSelf)
    {
        DirectoryInfo info = new DirectoryInfo(path);
        if (info.Exists)
        {
            foreach (DirectoryInfo item in info.GetDirectories())
            {
                item.Delete(true);
            }

            foreach (FileInfo file in info.GetFiles("*.*"))
            {
                file.Delete();
            }
            if (delSelf)
            {
                info.Delete(true);
            }
        }
    }

    /// <summary>
    /// Works bottom-up: children are handled first, so a parent whose subfolders were all removed
    /// is empty when it is checked. Returns false whether or not anything was deleted.
    /// </summary>
    public bool DeleteEmptyDic(string path)
    {
        DirectoryInfo info = new DirectoryInfo(path);
        if (info.Exists)
        {
            foreach (DirectoryInfo item in info.GetDirectories())
            {
                DeleteEmptyDic(item.FullName);
            }
            if ((info.GetFiles().Length == 0) &&
                (info.GetDirectories().Length == 0))
            {
                info.Delete(true);
            }
        }
        return false;
    }

    /// <summary>
    /// A directory that does not exist counts as empty.
    /// </summary>
    public bool isEmptyDic(string path)
    {
        DirectoryInfo info = new DirectoryInfo(path);
        if (info.Exists)
        {
            if ((info.GetFiles().Length != 0) ||
                (info.GetDirectories().Length != 0))
            {
                return false;
            }
        }
        return true;
    }
    public void CreateDic(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    public bool ExistFile(string strPath)
    {
        return File.Exists(strPath);
    }

    public void DelFile(string strPath)
    {
        File.Delete(strPath);
    }

    public bool ExistDir(string strPath)
    {
        return Directory.Exists(strPath);
    }

    /// <summary>
    /// File.WriteAllText creates the file or replaces its contents.
    /// </summary>
    public void WriteFile(string fileName, string content)
    {
        File.WriteAllText(fileName, content);
    }
    /// <summary>
    /// 读取本地文本
    /// </summary>
    public string ReadFile(string fileName)
    {
        // A missing file gives an empty string rather than an exception.
        string file = "";
        if (ExistFile(fileName))
        {
            file = File.ReadAllText(fileName);

        }

        return file;
    }

    /// <summary>
    /// 写入本地文本
    /// </summary>
    public void WriteFileEnc(string fileName, string content)
    {
        // Bytes from _c.ToByte are changed in place by CEnc.Enc before writing. ReadFileEnc undoes
        // this with CEnc.Dec and then _c.ToStr, so the two methods must stay paired.
        var bt = _c.ToByte(content);
        CEnc.Enc(ref bt);
        File.WriteAllBytes(fileName, bt);
    }

    public string ReadFileEnc(string fileName)
    {
        if (ExistFile(fileName))
        {
            var bt = File.ReadAllBytes(fileName);
            CEnc.Dec(ref bt);
            return _c.ToStr(bt);
        }
        return "";
    }
    /// <summary>
    /// For example, 512 gives "512B", 1536 gives "1.50KB", and 3145728 gives "3.00MB"; the decimal
    /// mark follows the current culture.
    /// </summary>
    public string ToNetSize(long byteSize)
    {
        string sizeStr = "";
        if (byteSize < 1024)
        {
            sizeStr = string.Format("{0}B", byteSize);
        }
        else if (byteSize >= 1024 && byteSize < 1024 * 1024)
        {
            sizeStr = string.Format("{0:0.00}KB", (double)byteSize / 1024);
        }
        else
        {
            sizeStr = string.Format("{0:0.00}MB", (double)byteSize / 1024 / 1024);
        }
        return sizeStr;
    }

    public void SaveTextureToFile(Texture2D texture, string savePath)
    {
        // The texture is always saved as PNG, whatever extension savePath has.
        byte[] bytes = texture.EncodeToPNG();
        File.WriteAllBytes(savePath, bytes);
    }

    public IEnumerator DownloadFile(int timeout, string downloadUrl, string currentResLocalFileName, Action<int> processHandler, Action<bool> retAction)
    {
        // At net level 2 the timeout in seconds grows by half and is truncated to an int: 10
        // becomes 15, and 7 becomes 10.
        if (LuaCall.AppNetLevel() == 2)
        {
            timeout = (int)(timeout * 1.5);
        }
        using (UnityWebRequest uwr = new UnityWebRequest(downloadUrl))
        {
            uwr.timeout = timeout;
            // DownloadHandlerFile writes the body straight to currentResLocalFileName instead of
            // keeping it in memory.
            DownloadHandlerFile dhFile = new DownloadHandlerFile(currentResLocalFileName);
            uwr.downloadHandler = dhFile;
            var ao = uwr.SendWebRequest();
            int currentPro = 0;
            while (!ao.isDone)
            {
                // Progress is sent only when it is above zero and has changed by a whole percent,
                // so processHandler never receives 0 and is not called twice with the same value.
                if (uwr.downloadProgress > 0)
                {
                    int downloadPro = (int)(uwr.downloadProgress * 100);
                    if (downloadPro != currentPro)
                    {
                        currentPro = downloadPro;
                        processHandler.Invoke(currentPro);
                    }
                }
                yield return new WaitForEndOfFrame();
                // Errors are checked every frame while the request is running, so retAction(false)
                // fires as soon as an error appears rather than after completion.
                if (uwr.isNetworkError || uwr.isHttpError)
                {
                    _l.e("timeout:"+timeout+",msg:"+uwr.error + ",code:" + uwr.responseCode + ",url" + downloadUrl);
                    retAction(false);
                    yield break;
                }
            }
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                _l.e("timeout:" + timeout + ",msg:" + uwr.error + ",1code:" + uwr.responseCode + ",url" + downloadUrl);
                retAction(false);
                yield break;
            }
            _l.l("timeout:" + timeout + ",download success:{0}", downloadUrl);
        }
        // retAction(true) runs after the using block has disposed the request.
        retAction(true);
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Path.Combine adds separators, so unlike CopyPath the destination needs no trailing slash. A
    /// missing source does nothing, and existing files are overwritten.
    /// </summary>
    public void CopyFolder(string sourcePath, string destPath)
    {
        if (Directory.Exists(sourcePath))
        {
            if (!Directory.Exists(destPath))
            {
                try
                {
                    Directory.CreateDirectory(destPath);
                }
                catch (Exception e)
                {
                    // A failure to create the directory is rethrown as a plain Exception that
                    // keeps only the original message, prefixed by a note that creating the target
                    // directory failed.
                    throw new Exception("创建目标目录失败：" + e.Message);
                }
            }

            // 先来复制文件
            List<string> files = new List<string>(Directory.GetFiles(sourcePath));
            files.ForEach(file =>
            {
                string destFile = Path.Combine(destPath, Path.GetFileName(file));
                File.Copy(file, destFile, true); // true代表可以覆盖同名文件
            });

            // 在复制文件夹，递归
            List<string> folders = new List<string>(Directory.GetDirectories(sourcePath));
            folders.ForEach(folder =>
            {
                string destfolder = Path.Combine(destPath, Path.GetFileName(folder));
                CopyFolder(folder, destfolder);
            });
        }
    }
}
