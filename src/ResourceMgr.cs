/*
 * Tracks asset bundles through three stages (queued, loading and loaded) and serves prefabs,
 * sprites, textures, audio clips, animation clips and script bytes out of the loaded ones.
 * LoadBundleAsync queues a loader in readyList. Each Update call starts queued loaders up to the
 * concurrency limit, polls them, and on completion files them in loadedList and indexes their
 * asset names into per-type maps from asset path to bundle name. The coroutine loaders skip the
 * queues and register straight into loadedList. Asset lookups lowercase the path, find its bundle
 * through those maps, then load synchronously or hand an ABAssetLoader to the per-frame poll; in
 * FileSystem run mode bundle loads report success at once and asset loads return null or do
 * nothing.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Playables;


public class ResourceMgr
{
    /// <summary>
    /// Created lazily by Instance on first access and reset to null by Dispose, so the next access
    /// after Dispose builds a manager whose lists and maps are all empty.
    /// </summary>
    private static ResourceMgr s_instance;
    public static ResourceMgr Instance
    {
        get
        {
            if (s_instance == null)
            {
                _l.l("初始化ResourceMgr");
                s_instance = new ResourceMgr();
            }
            return s_instance;
        }
    }

    /// <summary>
    /// Loaders created by LoadBundleAsync whose loading has not started; updateReady starts them
    /// and moves them to loadingList.
    /// </summary>
    private Dictionary<string, ABLoader> readyList;
    /// <summary>
    /// Loaders already started, polled every frame by updateLoad until they complete or fail.
    /// </summary>
    private Dictionary<string, ABLoader> loadingList;
    /// <summary>
    /// Bundles ready for asset loads, keyed by bundle name; every asset lookup needs its bundle in
    /// here, and unloading removes it.
    /// </summary>
    private Dictionary<string, ABLoader> loadedList;
    /// <summary>
    /// Scratch list of keys to remove after a dictionary loop, since removing inside foreach would
    /// throw; shared by updateLoad and updateReady, each of which clears it when done.
    /// </summary>
    private List<string> tempList;
    public const int MAX_LOAD_COUNT = 20;  //最大同时加载的ab资源限制

    /// <summary>
    /// Asset path to bundle name maps filled by cacheAllAssetNames; entries stay when a bundle is
    /// unloaded, so a later lookup fails at the loadedList check instead.
    /// </summary>
    private Dictionary<string, string> prefabs;
    private Dictionary<string, string> images;
    private Dictionary<string, string> audioClips;
    /// <summary>
    /// Script name to raw bytes, filled from the config file and from bytes assets inside bundles,
    /// read by LoadScript; a repeated name keeps the content written last.
    /// </summary>
    private Dictionary<string, byte[]> scriptContents;
    /// <summary>
    /// Async asset loads still in flight, polled by updateAssetLoader until they finish.
    /// </summary>
    private LinkedList<ABAssetLoader> assetLoaderList;

    public ResourceMgr()
    {
        readyList = new Dictionary<string, ABLoader>();
        loadingList = new Dictionary<string, ABLoader>();
        loadedList = new Dictionary<string, ABLoader>();
        tempList = new List<string>();
        prefabs = new Dictionary<string, string>();
        images = new Dictionary<string, string>();
        audioClips = new Dictionary<string, string>();
        scriptContents = new Dictionary<string, byte[]>();
        assetLoaderList = new LinkedList<ABAssetLoader>();
    }

    /// <summary>
    /// Drives all loading and has to be called once per frame by the owner. The order matters:
    /// updateLoad frees slots by moving finished loaders out of loadingList before updateReady
    /// refills them, so a slot freed this frame is reused in the same frame.
    /// </summary>
    public void Update()
    {
        try
        {
            updateLoad();
            updateReady();
            updateAssetLoader();
        }
        catch (Exception e)
        {
            // Any exception drops every queued and in-flight bundle load, keeps only bundles
            // already loaded, and reports to Lua through LoadResError; the dropped loaders get no
            // callback from here.
            Debug.LogError(e.StackTrace);
            
            loadingList.Clear();
            readyList.Clear();
            XLua.LuaTable luaData = LuaMgr.Instance.Env.NewTable();
            luaData.Set("pos", "[0x1]");
            LuaMgr.Instance.Call2Lua("LoadResError",luaData);
        }
    }

    void updateLoad()
    {
        if (loadingList.Count == 0)
            return;

        // Removal is deferred to the loop below through tempList because the dictionary cannot
        // change during foreach.
        foreach (KeyValuePair<string, ABLoader> kv in loadingList)
        {
            ABLoaderState state = kv.Value.UpdateState();

            // Assets are indexed before CallFinish so callbacks can already find them through
            // LoadPrefab and the other asset loaders.
            if (state == ABLoaderState.Complete)
            {
                loadedList[kv.Key] = kv.Value;
                tempList.Add(kv.Key);
                cacheAllAssetNames(kv.Value);
                kv.Value.CallFinish();
            }
            else if (state == ABLoaderState.Fail)
            {
                // A failed bundle leaves loadingList without entering loadedList, so a later
                // LoadBundleAsync for it builds a fresh loader; this branch calls no callbacks
                // itself and only notifies Lua.
                tempList.Add(kv.Key);
                XLua.LuaTable luaData = LuaMgr.Instance.Env.NewTable();
                luaData.Set("pos", "[0x2]");
                LuaMgr.Instance.Call2Lua("LoadResError",luaData);
                
            }
        }

        for (int i = 0; i < tempList.Count; i++)
        {
            loadingList.Remove(tempList[i]);
        }
        tempList.Clear();
    }

    /// <summary>
    /// Reads a packed script file into scriptContents. The layout is a 4-byte entry count, then for
    /// each entry a 4-byte name length, the name bytes, a 4-byte content length and the content
    /// bytes. Every length is stored big-endian, hence NetworkToHostOrder after each read:
    /// name-length bytes 00 00 00 0A become 10, and the next 10 bytes are the name. A zero or
    /// negative name length stops parsing but keeps the entries read so far, which readTimes counts
    /// for the log.
    /// </summary>
    public void cacheConfigEntity(string configPath)
    {
        if (File.Exists(configPath))
        {
            int index = 0;
            //读取写入的文件内容
            byte[] data = File.ReadAllBytes(configPath);
            //解析文件内容
            int totalLen = BitConverter.ToInt32(data, index);
            totalLen = IPAddress.NetworkToHostOrder(totalLen);
            index += 4;
            int readTimes = 0;
            for (int i = 0; i < totalLen; ++i)
            {
                int fileNameLen = BitConverter.ToInt32(data, index);
                fileNameLen = IPAddress.NetworkToHostOrder(fileNameLen);
                if (fileNameLen <= 0)
                {
                    _l.e("lua文件解析错误,index:" + index);
                    break;
                }
                index += 4;
                string fileName = Encoding.Default.GetString(data, index, fileNameLen);
                // 去除Assets.Modular前缀
                fileName = fileName.Replace("Assets.Modular.", "");
                index += fileNameLen;


                int contentLen = BitConverter.ToInt32(data, index);
                contentLen = IPAddress.NetworkToHostOrder(contentLen);
                index += 4;
                byte[] content = new byte[contentLen];
                Array.Copy(data, index, content, 0, contentLen);
                index += contentLen;

                ++readTimes;
                // The prefix-stripped name is the key that LoadScript callers must pass.
                scriptContents[fileName] = content;
            }
            _l.l(configPath + ",总文件数:" + totalLen + ",解析文件数:" + readTimes);
        }
        else
        {
            _l.l("后台配置文件不存在");
        }
    }

    /// <summary>
    /// Files every asset name of a freshly loaded bundle under that bundle's name. Prefab entries
    /// are overwritten, so the bundle loaded last wins a shared path, while png/jpg images and
    /// wav/mp3 audio keep the first bundle that listed them. Names ending in bytes are parsed as
    /// packed scripts.
    /// </summary>
    void cacheAllAssetNames(ABLoader loader)
    {
        string abName = loader.Name;
        foreach (string name in loader.GetAllAssetNames())
        {
            if (name.EndsWith("prefab"))
            {
                prefabs[name] = abName;
                _l.l("cache prefab named " + name);
            }
            else if (!images.ContainsKey(name) && (name.EndsWith("png") || name.EndsWith("jpg")))
            {
                images.Add(name, abName);
            }
            else if((name.EndsWith("wav") || name.EndsWith("mp3"))&& !audioClips.ContainsKey(name))
            {
                audioClips.Add(name, abName);
            }
            else if(name.EndsWith("bytes"))
            {
                //解析lua文件
                TextAsset luaAsset = loader.Bundle.LoadAsset<TextAsset>(name);
                // Same layout as cacheConfigEntity, but the lengths are read with BitConverter
                // alone, in the machine's byte order without NetworkToHostOrder, and names keep
                // any prefix.
                int index = 0;
                byte[] data = luaAsset.bytes;
                //解析文件内容
                int totalLen = BitConverter.ToInt32(data, index);
                index += 4;
                int readTimes = 0;
                for (int i = 0; i < totalLen; ++i)
                {
                    int fileNameLen = BitConverter.ToInt32(data, index);
                    if (fileNameLen <= 0)
                    {
                        _l.e("lua文件解析错误,index:" + index);
                        break;
                    }
                    index += 4;
                    string fileName = Encoding.Default.GetString(data, index, fileNameLen);
                    index += fileNameLen;
                
                
                    int contentLen = BitConverter.ToInt32(data, index);
                    index += 4;
                    byte[] content = new byte[contentLen];
                    Array.Copy(data, index, content, 0, contentLen);
                    index += contentLen;
                
                    ++readTimes;
                    scriptContents[fileName] = content;
                }
                _l.l(name + ",总文件数:" + totalLen + ",解析文件数:" + readTimes);
            }
        }
    }

    /// <summary>
    /// Starts queued loaders until more than MAX_LOAD_COUNT are loading. With 20 already loading,
    /// the first check passes because 20 is not above 20; one more starts, the count reaches 21 and
    /// the loop breaks, so up to 21 can be in flight. Keys are removed after the loop for the same
    /// enumeration reason as in updateLoad.
    /// </summary>
    void updateReady()
    {
        if (readyList.Count == 0)
            return;

        if (loadingList.Count > MAX_LOAD_COUNT)                 //限制当前加载的ab资源
            return;


        foreach (KeyValuePair<string, ABLoader> kv in readyList)
        {
            kv.Value.StartLoadAsync();
            loadingList[kv.Key] = kv.Value;
            tempList.Add(kv.Key);
            if (loadingList.Count > MAX_LOAD_COUNT)              //限制当前加载的ab资源
                break;
        }

        for (int i = 0; i < tempList.Count; i++)
        {
            readyList.Remove(tempList[i]);
        }
        tempList.Clear();
    }


    /// <summary>
    /// Loads several bundles and reports each completion through progress with a running count from
    /// 1 up to the array length, then calls finished once the count reaches that length. count is
    /// shared by all the lambdas, and the bool each lambda receives is ignored, so every reported
    /// completion counts. Completions can fire synchronously inside this loop when a bundle is
    /// already loaded or the mode is FileSystem. An empty array never reaches the check, so
    /// finished is not called.
    /// </summary>
    public void LoadBundlesAsync(string[] assetBundleNames, Action<int> progress, Action finished)
    {
        _l.l("开始异步加载ab");
        int count = 0;
        int allCount = assetBundleNames.Length;
        for (int i = 0; i < allCount; i++)
        {
            LoadBundleAsync(assetBundleNames[i],
                (b) =>
                {
                    _l.l("异步加载progress:{0}/{1}，{2}",count+1,allCount,assetBundleNames[count]);
                    count++;
                    progress(count);
                    if (count == allCount)
                    {
                        _l.l("异步加载ab完成");
                        finished.Invoke();
                    }
                });
        }
    }

    /// <summary>
    /// Reports success at once in FileSystem mode or for an already loaded bundle. Otherwise it
    /// queues a loader in readyList; updateReady starts it on a later Update, and updateLoad calls
    /// its callbacks through CallFinish once it completes.
    /// </summary>
    public void LoadBundleAsync(string assetBundleName, Action<bool> complete, Action<float> progress = null)
    {
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString())
        {
            complete(true);
            return;
        }
        
        if (loadedList.ContainsKey(assetBundleName))
        {
            complete(true);
            return;
        }

        // A bundle already queued or loading takes the new callbacks on its loader.
        ABLoader pending = null;
        if (readyList.TryGetValue(assetBundleName, out pending) || loadingList.TryGetValue(assetBundleName, out pending))
        {
            pending.AddCallback(complete, progress);
            return;
        }

        // Only a bundle unknown to all three lists gets a new loader, so repeated requests share
        // one loader instead of loading the bundle twice.
        string realFilePath = ResourceDownloadMgr.Instance.GetRealFilePath(assetBundleName);
        ABLoader loader = new ABLoader(assetBundleName, realFilePath, complete, progress);
        readyList.Add(assetBundleName, loader);
    }
    
    /// <summary>
    /// 同步下载和加载AB资源
    /// </summary>
    /// <param name="assetBundleName"></param>
    /// <returns></returns>
    public IEnumerator DownloadAndLoadBundle(string assetBundleName)
    {
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString())
        {
            yield break;
        }
        
        //1、先下载AB资源
        yield return ResourceDownloadMgr.Instance.VerifyAssetsBundle(assetBundleName);
        // Runs after the download step even when the bundle was already loaded. It loads
        // synchronously through StartLoadSync, bypassing readyList, loadingList and the
        // MAX_LOAD_COUNT limit, and the result is indexed and stored in loadedList with no
        // completion callback.
        if (!loadedList.ContainsKey(assetBundleName))
        {
            string realFilePath = ResourceDownloadMgr.Instance.GetRealFilePath(assetBundleName);
            //2、再加载AB资源
            ABLoader loader = new ABLoader(assetBundleName, realFilePath);
            yield return loader.StartLoadSync();
            _l.l("assetBundleName:{0}",assetBundleName);
            cacheAllAssetNames(loader);
            loadedList[assetBundleName] = loader;
        }
        // Every path except the FileSystem exit waits for the end of the frame before the
        // coroutine finishes.
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// 只加载AB资源
    /// </summary>
    /// <param name="assetBundleName"></param>
    /// <returns></returns>
    public IEnumerator LoadBundle(string assetBundleName)
    {
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString())
        {
            yield break;
        }
        
        // Same as DownloadAndLoadBundle without the download, so the file at the resolved path
        // must already be present.
        if (!loadedList.ContainsKey(assetBundleName))
        {
            string realFilePath = ResourceDownloadMgr.Instance.GetRealFilePath(assetBundleName);
            //2、再加载AB资源
            ABLoader loader = new ABLoader(assetBundleName, realFilePath);
            yield return loader.StartLoadSync();
            _l.l("assetBundleName:{0}",assetBundleName);
            cacheAllAssetNames(loader);
            loadedList[assetBundleName] = loader;
        }
        yield return new WaitForEndOfFrame();
    }
    
    /// <summary>
    /// 只加载AB资源
    /// </summary>
    /// <param name="assetBundleName"></param>
    /// <param name="realFilePath"></param>
    /// <returns></returns>
    public IEnumerator LoadBundle(string assetBundleName,string realFilePath)
    {
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString())
        {
            yield break;
        }

        // Loads from the given path instead of asking ResourceDownloadMgr to resolve one; an
        // already loaded name is kept and the path is ignored.
        if (!loadedList.ContainsKey(assetBundleName))
        {
            ABLoader loader = new ABLoader(assetBundleName, realFilePath);
            yield return loader.StartLoadSync();
            _l.l("assetBundleName:{0},realFilePath:{1}", assetBundleName, realFilePath);
            cacheAllAssetNames(loader);
            loadedList[assetBundleName] = loader;
        }
        yield return new WaitForEndOfFrame();
    }

    void updateAssetLoader()
    {
        for (LinkedListNode<ABAssetLoader> node = assetLoaderList.First, next; node != null; node = next)
        {
            // next is read before Remove because removing a node detaches it and clears its Next,
            // which would end the walk early.
            next = node.Next;
            AssetLoaderState state = node.Value.UpdateState();
            if (state == AssetLoaderState.Complete || state == AssetLoaderState.Fail)
            {
                assetLoaderList.Remove(node);
            }
        }
    }

    /// <summary>
    /// Returns null while the bundle is not in loadedList, including while it is still queued or
    /// loading.
    /// </summary>
    public ABLoader GetABLoader(string abName)
    {
        ABLoader loader = null;
        loadedList.TryGetValue(abName, out loader);
        return loader;
    }

    /// <summary>
    /// Synchronous prefab load: the lowercased path finds its bundle in prefabs, and that bundle
    /// must still be in loadedList. Returns null in FileSystem mode or on any miss; the
    /// ABAssetLoader is not tracked because its asset is returned directly.
    /// </summary>
    public GameObject LoadPrefab(string prefabPath)
    {
        if(GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString()) return null;

        string abName = "";
        // Lowercasing matches the keys taken from AssetBundle.GetAllAssetNames, which lists names
        // in lower case.
        prefabPath = prefabPath.ToLower();
        if (prefabs.ContainsKey(prefabPath))
        {
            abName = prefabs[prefabPath];
        }

        ABLoader loader = null;
        if (loadedList.ContainsKey(abName))
        {
            loader = loadedList[abName];
        }
        if (loader == null)
        {
            _l.e("LoadPrefab, bundle not find :" + prefabPath);
            return null;
        }
        
        ABAssetLoader assetLoader = new ABAssetLoader(prefabPath, loader.Bundle, null);
        return assetLoader.LoadAsset<GameObject>();
    }

    /// <summary>
    /// On a miss the callback gets null before this method returns, and in FileSystem mode it is
    /// never called. A found bundle starts an async load that updateAssetLoader polls each frame,
    /// and the lambda casts with as, so an asset that is not a GameObject arrives as null.
    /// </summary>
    public void LoadPrefabAsync(string prefabPath, Action<GameObject> complete = null)
    {
        if(GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString()) return;
        
        string abName = "";
        prefabPath = prefabPath.ToLower();
        
        if (prefabs.ContainsKey(prefabPath))
        {
            abName = prefabs[prefabPath];
        }

        ABLoader loader = null;
        if (loadedList.ContainsKey(abName))
        {
            loader = loadedList[abName];
        }

        if (loader == null)
        {
            complete?.Invoke(null);
            _l.e("LoadPrefab, bundle not find :" + prefabPath);
            return;
        }

        ABAssetLoader assetLoader = new ABAssetLoader(prefabPath, loader.Bundle,
            (go) => complete?.Invoke( go as GameObject));
        assetLoader.LoadAssetAsync<GameObject>();
        assetLoaderList.AddLast(assetLoader);
    }

    /// <summary>
    /// The Assets/ prefix is added before lowercasing, so a path such as ui/icon.png is looked up
    /// as assets/ui/icon.png in images.
    /// </summary>
    public Sprite LoadSprite(string path)
    {
        if (!path.StartsWith("Assets"))
        {
            path = "Assets/" + path;
        }
        if(GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString()) return null;

        string abName = "";
        path = path.ToLower();
        if (images.ContainsKey(path))
        {
            abName = images[path];
        }

        ABLoader loader = null;
        if (loadedList.ContainsKey(abName))
        {
            loader = loadedList[abName];
        }
        if(loader == null)
        {
            _l.e("LoadSprite, bundle not find :" + abName +",image:"+path);
            return null;
        }
        
        ABAssetLoader assetLoader = new ABAssetLoader(path, loader.Bundle, null);
        return assetLoader.LoadAsset<Sprite>();
    }

    /// <summary>
    /// Same lookup as LoadSprite; the callback receives null at once when the image or its bundle
    /// is missing, and receives nothing in FileSystem mode.
    /// </summary>
    public void LoadSpriteAsync(string path,Action<Sprite> complete = null)
    {
        if (!path.StartsWith("Assets"))
        {
            path = "Assets/" + path;
        }
        if(GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString()) return;
        
        string abName = "";
        path = path.ToLower();
        if (images.ContainsKey(path))
        {
            abName = images[path];
        }

        ABLoader loader = null;
        if (loadedList.ContainsKey(abName))
        {
            loader = loadedList[abName];
        }
        if(loader == null)
        {
            complete?.Invoke(null);
            _l.e("LoadSprite, bundle not find :" + abName +",image:"+path);
            return;
        }

        ABAssetLoader assetLoader = new ABAssetLoader(path, loader.Bundle, (asset) => complete?.Invoke( asset as Sprite));
        assetLoader.LoadAssetAsync<Sprite>();
        assetLoaderList.AddLast(assetLoader);
    }

    /// <summary>
    /// Reads the same images map as LoadSprite, so one png or jpg entry serves both Sprite and
    /// Texture2D requests, with the asset loaded as Texture2D here.
    /// </summary>
    public Texture2D LoadTexture2D(string path)
    {
        if (!path.StartsWith("Assets"))
        {
            path = "Assets/" + path;
        }
        if(GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString()) return null;

        string abName = "";
        path = path.ToLower();
        if (images.ContainsKey(path))
        {
            abName = images[path];
        }

        ABLoader loader = null;
        if (loadedList.ContainsKey(abName))
        {
            loader = loadedList[abName];
        }
        if(loader == null)
        {
            _l.e("LoadTexture2D, bundle not find :" + abName);
            return null;
        }
        ABAssetLoader assetLoader = new ABAssetLoader(path, loader.Bundle, null);
        return assetLoader.LoadAsset<Texture2D>();
    }

    /// <summary>
    /// The callback takes Texture while the result is cast to Texture2D, so a load that yields no
    /// Texture2D reports null.
    /// </summary>
    public void LoadTexture2DAsync(string path,Action<Texture> complete = null)
    {
        if (!path.StartsWith("Assets"))
        {
            path = "Assets/" + path;
        }
        if(GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString()) return;

        string abName = "";
        path = path.ToLower();
        if (images.ContainsKey(path))
        {
            abName = images[path];
        }

        ABLoader loader = null;
        if (loadedList.ContainsKey(abName))
        {
            loader = loadedList[abName];
        }
        if(loader == null)
        {
            _l.e("LoadTexture2D, bundle not find :" + abName);
            complete?.Invoke(null);
            return;
        }

        ABAssetLoader assetLoader = new ABAssetLoader(path, loader.Bundle,
            (asset) => complete?.Invoke(asset as Texture2D));
        assetLoader.LoadAssetAsync<Texture2D>();
        assetLoaderList.AddLast(assetLoader);
    }

    /// <summary>
    /// Audio paths get no Assets/ prefix, so callers pass the full asset path; case does not matter
    /// because it is lowercased.
    /// </summary>
    public AudioClip LoadAudioClip(string path)
    {
        if(GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString()) return null;

        string abName = "";
        path = path.ToLower();
        if (audioClips.ContainsKey(path))
        {
            abName = audioClips[path];
        }

        ABLoader loader = null;
        if (loadedList.ContainsKey(abName))
        {
            loader = loadedList[abName];
        }
        if(loader == null)
        {
            _l.e("LoadTexture2D, bundle not find :" + abName);
            return null;
        }
        ABAssetLoader assetLoader = new ABAssetLoader(path, loader.Bundle, null);
        return assetLoader.LoadAsset<AudioClip>();
    }

    /// <summary>
    /// Tracks the async clip load in assetLoaderList like the other async loaders; misses report
    /// null at once.
    /// </summary>
    public void LoadAudioClipAsync(string path, Action<AudioClip> complete = null)
    {
        if(GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString()) return;

        string abName = "";
        path = path.ToLower();
        if (audioClips.ContainsKey(path))
        {
            abName = audioClips[path];
        }

        ABLoader loader = null;
        if (loadedList.ContainsKey(abName))
        {
            loader = loadedList[abName];
        }
        if(loader == null)
        {
            _l.e("LoadTexture2D, bundle not find :"+abName);
            complete?.Invoke(null);
            return;
        }

        ABAssetLoader assetLoader = new ABAssetLoader(path, loader.Bundle,
            (asset) => complete?.Invoke(asset as AudioClip));
        assetLoader.LoadAssetAsync<AudioClip>();
        assetLoaderList.AddLast(assetLoader);
    }

    /// <summary>
    /// Bypasses the name maps: the lowercased abPath is used directly as the bundle key, and
    /// clipName selects a sub-asset of the asset at fbxPath, which is passed through unchanged.
    /// </summary>
    public AnimationClip LoadSubAnimtionClip(string abPath, string fbxPath, string clipName)
    {
        if(GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString()) return null;

        abPath = abPath.ToLower();
        if (loadedList.ContainsKey(abPath))
        {
            ABLoader loader = loadedList[abPath];
            ABAssetLoader assetLoader = new ABAssetLoader(fbxPath, loader.Bundle, null);
            return assetLoader.LoadSubAsset<AnimationClip>(clipName);
        }
        _l.e("LoadAnimtionClip, clip not find :" + abPath);
        return null;
    }

    public void LoadSubAnimtionClipAsync(string abPath, string fbxPath, 
        string clipName,Action<AnimationClip> complete = null)
    {
        if(GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString()) return;

        abPath = abPath.ToLower();
        if (loadedList.ContainsKey(abPath))
        {
            ABLoader loader = loadedList[abPath];
            ABAssetLoader assetLoader = new ABAssetLoader(fbxPath, loader.Bundle,(asset)=>complete?.Invoke(asset as AnimationClip));
            assetLoader.LoadSubAssetAsync<AnimationClip>(clipName);
            assetLoaderList.AddLast(assetLoader);
            return;
        }
        // Reaching here means the bundle is not loaded, and the callback receives null
        // immediately.
        complete?.Invoke(null);
        _l.e("LoadAnimtionClip, clip not find :" + abPath);
        return;
    }

    /// <summary>
    /// Returns an empty array rather than null for an unknown name, so callers always get an array;
    /// valid names are the keys stored by cacheConfigEntity and cacheAllAssetNames.
    /// </summary>
    public byte[] LoadScript(string fileName)
    {
        if (scriptContents.ContainsKey(fileName))
        {
            return scriptContents[fileName];
        }
        _l.e("lua 文件不存在:"+fileName);
        return new byte[0];
        
    }

    /// <summary>
    /// Unloads each named bundle in turn; names not in loadedList are skipped.
    /// </summary>
    public void UnloadBundle(string[] abs)
    {
        foreach (var item in abs)
        {
            UnloadBundle(item);
        }
    }

    /// <summary>
    /// Only loaded bundles are affected; a bundle still queued or loading stays there and enters
    /// loadedList when it completes.
    /// </summary>
    public void UnloadBundle(string item)
    {
        if (loadedList.ContainsKey(item))
        {
            loadedList[item].Unload();
            loadedList.Remove(item);
        }
    }

    /// <summary>
    /// Keys are collected first and removed after the loop because loadedList cannot change while
    /// it is enumerated; entries holding a null loader are neither unloaded nor removed.
    /// </summary>
    public void UnLoadAllBundle()
    {
        List<string> keys = new List<string>();

        foreach (KeyValuePair<string,ABLoader> kv in loadedList)
        {
            if (kv.Value != null)
            {
                keys.Add(kv.Key);
                _l.l("unload ab name:" + kv.Key);
                kv.Value.Unload();
            }
        }

        foreach (string key in keys)
        {
            loadedList.Remove(key);
        }
    }

    /// <summary>
    /// Unloads every loaded bundle and drops the singleton; queued and in-flight loaders are left
    /// untouched.
    /// </summary>
    public static void Dispose()
    {
        if(s_instance != null) s_instance.UnLoadAllBundle();
        s_instance = null;
    }


    /// <summary>
    /// Checks only whether an image path is listed in images, with the same Assets/ prefix and
    /// lowercasing as LoadSprite. A listed image whose bundle has since been unloaded still returns
    /// true, and FileSystem mode always returns false.
    /// </summary>
    public bool isExistImg(string path)
    {
        if(_v.isEmpty(path))return false;
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.FileSystem.ToString())
        {
            return false;
        }

        //Images/Accessories/700108.png
        if (!path.StartsWith("Assets"))
        {
            path = "Assets/" + path;
        }
        path = path.ToLower();
        bool isExist = images.ContainsKey(path);
        
        return isExist;
    }
}
