/*
 * Gives Lua scripts, through xLua, static entry points into C#, most of which pass straight to an
 * engine-side singleton for resources, timers, messages, network, object pooling, scenes,
 * analytics or logging. Prefab loading and BindLua attach or reuse a LuaBehaviour and return its
 * Evn table to Lua. Message layouts are declared in steps: AddMessage registers an id, and the
 * AddMessage*Field calls then pass that same id to attach fields. sendMessage copies a Lua table
 * into a DefMessage before sending it. GrabCameraTexture renders cameras into a temporary render
 * texture and reads back a screen rectangle, usually one computed by RectTransformScreenRect,
 * while LuaSvrGameObject relays Unity's Update and OnDestroy to delegates Lua assigns.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using XLua;

/// <summary>
/// GenFlag.No means xLua reaches these members by reflection rather than through generated wrapper
/// code.
/// </summary>
[XLua.LuaCallCSharp(GenFlag.No)]
public class LuaCall 
{	
    public static GameObject GetLuaSvrProxyObj()
    {	
        return LuaMgr.Instance.getObj();
    }

    public static object AddComponent(GameObject obj, string classname)
	{	//组建挂载
		// Type.GetType with a plain name searches only this assembly and mscorlib, so types
		// elsewhere need an assembly-qualified name; an unresolved name yields null here.
		Type t = Type.GetType(classname);
		return obj.AddComponent(t);
	}

    public static object AddComponent(GameObject obj, Type classname)
	{	//组建挂载
		return obj.AddComponent(classname);
	}

	//加载多个ab资源包
	public static void LoadBundlesAsync(string[] bundleNames, System.Action<int> process, System.Action finished)
	{
		// Verification and download come first, and the load starts only inside their completion
		// callback, whatever retType it reports, so process and finished cover only the load
		// phase.
		ResourceDownloadMgr.Instance.VerifyAndDownloadAssetsBundle(bundleNames, (retType) =>
		{
			ResourceMgr.Instance.LoadBundlesAsync(bundleNames, process, finished);
        }, null, null, null, null);		
	}

	public static void UnloadBundle(string[] abs)
	{
		ResourceMgr.Instance.UnloadBundle(abs);
	}

	/// <summary>
	/// Unlike the overload above, this frees no named bundles but disposes both manager singletons,
	/// the download manager first.
	/// </summary>
	public static void UnloadBundle()
	{
		ResourceDownloadMgr.Dispose();
		ResourceMgr.Dispose();
	}

	public static GameObject LoadPrefab(String prefabName)
	{	//获取预制加载的对象
		try 
		{       
			// Unity names a clone "Name(Clone)"; removing the suffix gives the instance the plain
			// prefab name. Any exception, including a prefab that fails to load, is logged with
			// the name, and null is returned.
			GameObject prefabObj = UnityEngine.Object.Instantiate<GameObject>(ResourceMgr.Instance.LoadPrefab(prefabName));
			prefabObj.name = prefabObj.name.Replace("(Clone)", "");                
			return prefabObj;
		} 
		catch (Exception)
		{        
			_l.e("====================== LoadPrefab ERROR ====================== \n\n prefabName:        {0}\n\n", prefabName);
		}
		return null;
	}

    public static XLua.LuaTable LoadPrefab(string prefabName, string luaFile, XLua.LuaTable initParam)
	{	//获取预制加载的对象        	
		try
		{
			System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
			watch.Start();
			GameObject prefabObj = UnityEngine.Object.Instantiate<GameObject>(ResourceMgr.Instance.LoadPrefab(prefabName));
			prefabObj.name = prefabObj.name.Replace("(Clone)", "");
			long ms = watch.ElapsedMilliseconds;

			LuaBehaviour behaviourComp = null;
			// With an empty luaFile no behaviour is bound and the method returns null, yet the
			// instantiated prefab stays in the scene.
			if (!string.IsNullOrEmpty(luaFile))
			{				
				// An existing LuaBehaviour on the prefab is reused rather than duplicated, so
				// BindScript runs on whichever one is present.
				behaviourComp = prefabObj.GetComponent<LuaBehaviour>();
				if (behaviourComp == null)
				{
					behaviourComp = prefabObj.AddComponent<LuaBehaviour>();                    
				}
                behaviourComp.BindScript(luaFile, initParam);
			}

            long ss = watch.ElapsedMilliseconds;			

			if (_v.isNotNull(behaviourComp)) 
			{
				return behaviourComp.Evn;
			}
			return null;
		}
		catch (Exception)
		{			
			_l.e("====================== LoadPrefabWithScript ERROR ====================== \n\n prefabName:        {0} \n luaFile:        {1}\n\n", prefabName, luaFile);
		}		        
		return null;
	}

	/// <summary>
	/// Works like the script-binding LoadPrefab but on an existing object, with nothing
	/// instantiated; failures are logged with luaFile and give null.
	/// </summary>
	public static XLua.LuaTable BindLua(GameObject layer, string luaFile, XLua.LuaTable initParam)
    {                
        try
        {
			System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
			watch.Start();						
			long ms = watch.ElapsedMilliseconds;			
			LuaBehaviour behaviourComp = null;

			if (!string.IsNullOrEmpty(luaFile))
			{				
				behaviourComp = layer.GetComponent<LuaBehaviour>();
				if (behaviourComp == null)
				{
					behaviourComp = layer.AddComponent<LuaBehaviour>();                    
				}
                behaviourComp.BindScript(luaFile, initParam);
			}

			long ss = watch.ElapsedMilliseconds;			

			if (_v.isNotNull(behaviourComp)) 
			{
				return behaviourComp.Evn;
			}
			return null;
		}
		catch (Exception)
		{			
			_l.e("====================== BindLua ERROR ====================== \n\n luaFile:        {0} \n", luaFile);
		}		        
		return null;
	}

    /// <summary>
	/// 创建一个定时器
	/// </summary>
	/// <param name="_startInterval">延迟多少秒再开始计时器</param>
	/// <param name="_runCount">计时器执行的次数0为循环执行</param>
	/// <param name="_timeInterval">每次执行的间隔时间秒为单位，小于0时，0.01s作为最小单位来执行</param>
	/// <param name="_callback">到间隔时间后执行的回调,为function(currentCount) end</param>
	public static void SchedulerCreate(string name, float _startInterval = 0, int _runCount = 0, float _timeInterval = 1, SchedulerCallback _callback = null)
	{
		// The name given here is the one SchedulerStop takes to stop this timer.
		SchedulerMgr.Instance.CreateScheduler(name, _startInterval, _runCount, _timeInterval, _callback);
	}

	/// <summary>
	/// 停止一个计时器
	/// </summary>
	public static void SchedulerStop(string name)
	{
		SchedulerMgr.Instance.Stop(name);
	}

	/// <summary>
	/// 停止所有定时器
	/// </summary>
	public static void SchedulerStopAll()
	{
		SchedulerMgr.Instance.StopAll();
	}
	
	public static Sprite ResourcesSprite(string path)//获取指定路径的Sprite
	{
		return ResourceMgr.Instance.LoadSprite(path);
	}

    /// <summary>
    /// Makes the same call as ResourcesSprite, so both names give the same result.
    /// </summary>
    public static Sprite LoadSprite(string path)//获取指定路径的Sprite
    {
        return ResourceMgr.Instance.LoadSprite(path);
    }

    public static Texture2D LoadTexture(string path) 
	{
        return ResourceMgr.Instance.LoadTexture2D(path);
    }

	public static void LoadTextureFromLocalFile(string path, System.Action<string, Texture2D> callback)
	{
		// Passes null as failCallback.
		LoadTextureFromLocalFile(path, callback, null);
	}

	public static void LoadTextureFromLocalFile(string path, System.Action<string, Texture2D> callback, System.Action failCallback)
	{
		// The Uri constructor throws for relative or malformed strings, so path must be absolute.
		System.Uri uri = new System.Uri(path);
		if(_v.isNull(uri))
		{
			failCallback();
			return;
		}
        path = uri.AbsoluteUri;

		_l.l("LoadTextureFromLocalFile file {0}", path);
        // The image is loaded inside a coroutine started on GameMgr, and callback or failCallback
        // is invoked from that coroutine.
        GameMgr.Instance.StartCoroutine(FileUtils.Instance.onloadImage(path, callback, failCallback));
    }

	public static void SetUiTag(string uiTag)
    {
		NetConstants.CURRENT_UI_TAG = uiTag;
    }

	public static void SendUiTag (string uiTag) 
	{
		// Unlike SetUiTag, which only records the tag, this also sends a heartbeat at once.
		NetConstants.CURRENT_UI_TAG = uiTag;
		InstructionBrideg.Instance.SendHeart ();
	}

	public static string GetVersionStr() 
	{
		string entranceStr = "";
		// Any entrance other than "Deploy" is appended in parentheses.
		if (GameMgr.RunModeData.Entrance != "Deploy") 
		{				
			entranceStr =  " (" + GameMgr.RunModeData.Entrance + ")";			
		}
		// Placeholder order differs from argument order: with ClientVerStr "1.2.0", ResVer 5,
		// DbVer 3, CfgVer 7, build "12345678" and entrance "Dev", the result is "Ver:1.2.0-5.3.7
		// Build:12345678 (Dev)".
		return string.Format ("Ver:{0}-{2}.{3}.{4} Build:{1}{5}", UpgradeMgr.Instance.DynamicCfg.ClientVerStr, GetBuildTime(), 
			UpgradeMgr.Instance.DynamicCfg.ResVer, UpgradeMgr.Instance.DynamicCfg.DbVer, UpgradeMgr.Instance.DynamicCfg.CfgVer, entranceStr);
	}

	//添加消息结构 msgId 消息号 name 消息名字 version 版本号
	public static bool AddMessage(int msgId, string name, int version) 
	{
		MessageInfo msg = new MessageInfo ();
		msg.msgId = msgId;
		msg.name = name;
		msg.version = version;
		// Every definition registered from Lua uses DefMessage as its runtime type; the result of
		// AddMessageInfo is handed back to Lua.
		msg.type = typeof(DefMessage);				
		return MessageMgr.Instance.AddMessageInfo (msg);
	}

	//添加 Int 类型字段
	public static void AddMessageIntField(int msgId, string name, int index, int defaultVal) 
	{
		MessageFieldInfo field = new MessageFieldInfo ();
		field.name = name;
		field.index = index;
		field.fieldTag = (int)MessageFieldTag.INT;
		field.defaultIVal = defaultVal;
		MessageMgr.Instance.AddMessageFieldInfo (msgId, field);

	}

	//添加 long 类型字段
	public static void AddMessageLongField(int msgId, string name, int index, int defaultVal) 
	{
		MessageFieldInfo field = new MessageFieldInfo ();
		field.name = name;
		field.index = index;
		field.fieldTag = (int)MessageFieldTag.LONG;
		// The default arrives as an int and is stored in defaultIVal, so a long field's default is
		// limited to the int range.
		field.defaultIVal = defaultVal;
		MessageMgr.Instance.AddMessageFieldInfo (msgId, field);	
	}

	//添加 Int 类型字段
	public static void AddMessageSyintField(int msgId, string name, int index, int defaultVal) 
	{
		MessageFieldInfo field = new MessageFieldInfo ();
		field.name = name;
		field.index = index;
		// Differs from AddMessageIntField only in the SYNT tag; the int default is stored the same
		// way.
		field.fieldTag = (int)MessageFieldTag.SYNT;		
		field.defaultIVal = defaultVal;
		MessageMgr.Instance.AddMessageFieldInfo (msgId, field);
    }

	//添加 String 类型字段
	public static void AddMessageStringField(int msgId, string name, int index, string defaultVal) 
	{
		MessageFieldInfo field = new MessageFieldInfo ();
		field.name = name;
		field.index = index;
		field.fieldTag = (int)MessageFieldTag.STRING;
		field.defaultSVal = defaultVal;
        MessageMgr.Instance.AddMessageFieldInfo (msgId, field);
	}

	//添加 嵌套对象字段
	public static void AddMessageObjectField(int msgId, string name, int index, int fieldMsgId) 
	{
		MessageFieldInfo field = new MessageFieldInfo ();
		field.name = name;
		field.index = index;
		field.fieldTag = (int)MessageFieldTag.OBJECT;
        // The field gets no default value; fieldMsgId names the message definition used for the
        // nested object.
        field.msgId = fieldMsgId;
        MessageMgr.Instance.AddMessageFieldInfo (msgId, field);
    }

	//添加 嵌套对象集合字段
	public static void AddMessageListField(int msgId, string name, int index, int fieldMsgId) 
	{
		MessageFieldInfo field = new MessageFieldInfo ();
		field.name = name;
		field.index = index;
		field.fieldTag = (int)MessageFieldTag.LIST;
        // Like the object field, but the tag marks a collection whose elements use the fieldMsgId
        // definition.
        field.msgId = fieldMsgId;
        MessageMgr.Instance.AddMessageFieldInfo (msgId, field);
    }

	//添加 Int 类型数组字段
	public static void AddMessageIntArrayField(int msgId, string name, int index) 
	{
		MessageFieldInfo field = new MessageFieldInfo ();
		field.name = name;
		field.index = index;
		// Array fields take neither a default nor a nested message id.
		field.fieldTag = (int)MessageFieldTag.INT_ARRAY;
		MessageMgr.Instance.AddMessageFieldInfo (msgId, field);
	}

	//添加 String 类型数组字段
	public static void AddMessageStringArrayField(int msgId, string name, int index) 
	{
		MessageFieldInfo field = new MessageFieldInfo ();
		field.name = name;
		field.index = index;
		field.fieldTag = (int)MessageFieldTag.STRING_ARRAY;
		MessageMgr.Instance.AddMessageFieldInfo (msgId, field);
	}

	//添加 action别名
	public static void AddActionAlias(int isMod, int actionId, string name)
	{
		// Only 1 selects the mod alias table; any other value, including 0 or 2, registers a plain
		// alias.
		if (isMod == 1) 
		{
			MessageMgr.Instance.AddModAlias (actionId, name);
		} 
		else 
		{
			MessageMgr.Instance.AddAlias (actionId, name);
		}

	}

    //设置合并发送包间隔
    public static void SetMergePackectTime(int time) 
	{
		NetConstants.MERGE_PACKECT_TIME = time;
	}

	//添加合并发送操作
	public static void AddMergeSendAction(int action) 
	{
		NotifyCenter.Instance.AddSendLazyActionId (action);
	}


	//添加在C#层截取处理消息
	public static void AddCsharpHandleActionTag(int module, int action) 
	{
		NotifyCenter.Instance.AddActionTag (module, action);
	}

	//添加模块对应的服务器类型
	//module moduleid
	//serverType 服务器类型
	public static void AddModuleType(int moduleId, string serverType) 
	{
		NotifyCenter.Instance.PutModuleServer (moduleId, serverType);
	}

	//更新模块对应的服务器Tag
	public static void SyncModuleTag(string serverType, int serverTag) 
	{
		NotifyCenter.Instance.SyncModuleServerTag (serverType, serverTag);
	}

	//发送信息
	public static bool sendMessage(int module, int action, XLua.LuaTable msg) 
	{
		// This overload reads ver without checking that it exists; the callback overload falls
		// back to 1 when the key is absent.
		int ver = msg.Get<int> ("ver");
        DefMessage message = new DefMessage ();
		message.init (action, ver);
		// ConvCsharp copies the table's contents into the message, after which the table is
		// disposed, so Lua's table must not be used from C# again.
		message.ConvCsharp(msg);	
		NotifyCenter.Instance.Send (module, action, message);
        // Dispose releases the C# reference to the Lua table. Both overloads return true whatever
        // the send does.
        msg.Dispose ();
		return true;
	}

	//发送信息
	public static bool sendMessage(int module, int action, XLua.LuaTable msg, System.Action<XLua.LuaTable> callback) 
	{
		int ver = 1;
		if (msg.ContainsKey("ver")) 
		{
			ver = msg.Get<int> ("ver");
		}
        DefMessage message = new DefMessage ();
		message.init (action, ver);
		message.ConvCsharp(msg);	
		// The callback is attached before Send so it is already in place when the message is
		// queued.
		message.SetCallback (callback);
		NotifyCenter.Instance.Send (module, action, message);
        msg.Dispose ();
		return true;
	}


	public static void luaTableTest(string name, XLua.LuaTable msg)
	{
		// Logs the named sub-table's length, then every key, then each value at indices 1 to
		// Length read as a string.
		XLua.LuaTable list = msg.Get<XLua.LuaTable> (name);
		_l.l ("luaTableTest:" + list.Length);
		foreach (var item in list.GetKeys ()) 
		{
			_l.l ("item:" + item);	
		}
		for (int i = 1; i <= list.Length; i++) 
		{
			string v = list.Get<int, string> (i);
            _l.l("item:" + v);
        }
	
	}

	//lua日志
	public static void Log(string content) 
	{
		_l.l (content);
	}

	public static void Log(string tag, string content) 
	{
		_l.ltag (tag, content);
	}

	//lua警告
	public static void Warning(string content) 
	{
		_l.w (content);
	}

	//lua错误
	public static void Error(string content) 
	{
		content.Replace ("{", "{{");
		_l.e (content);
	}

	public static void SetLogMonitorName(string name)
	{
		// Passes the client name to the LogSender singleton.
		LogSender.Instance.logClientName(name);
	}

	//连网
	public static void Online() 
	{
		NotifyCenter.Instance.Online ();
	}

	//断网
	public static void Offline() 
	{
		NotifyCenter.Instance.Offline ();
	}

	//获取资源模式
    public static string GetRunMode()
    {
        // Returns the enum member name of the current resource mode.
        return GameMgr.RunModeData.ResourceMode.ToString();
    }

    //转跳下一个场景
    public static void Trun2NextScene(string sceneName, string sceneAbName,string loadingLayerAbName, string loadingTipMsg, string[] unbundleName)
    {
        _l.w("==========================Trun2NextScene:{0}==============================", sceneName);
        // The scene parameters travel through LoadingScene's static fields rather than coroutine
        // arguments, so they are set before Loading is started.
        LoadingScene.NextScene = sceneName;
		LoadingScene.LoadingLayerAbName = loadingLayerAbName;
		LoadingScene.LoadingTipMsg = loadingTipMsg;
        LoadingScene.SceneAbName = sceneAbName;
        LoadingScene.unbundleName = unbundleName;
        GameMgr.Instance.StartCoroutine(LoadingScene.Loading());		
	}

    //设置加载进度
    public static void SetLoadingProgress(int progress)
    {
        LoadingScene.SetProgress(progress);
    }

	public static void Logout()
	{
        _l.w("==========================Logout==============================");
        // Logout keeps GameMgr alive, RestartApp also disposes it before reloading, and ExitApp
        // disposes it and quits; the first two both head to "UpgradeScene".
        NotifyCenter.Instance.Logout();

        ReloadingScene.NextScene = "UpgradeScene";
		GameMgr.Instance.StartCoroutine(ReloadingScene.Logout());
    }

	//重启APP
	public static void RestartApp() 
	{
        _l.w("==============================RestartApp==============================");
        NotifyCenter.Instance.Logout();
        // The reload coroutine is started on the same GameMgr instance just disposed.
        GameMgr.Instance.Dispose();

        ReloadingScene.NextScene = "UpgradeScene";
        GameMgr.Instance.StartCoroutine(ReloadingScene.Logout());
    }

	//完全退出app
	public static void ExitApp() 
	{
		_l.l ("Application.Quit();");		
        NotifyCenter.Instance.Logout();
        GameMgr.Instance.Dispose ();
        // Application.Quit is ignored in the Unity editor, so there only the logout and dispose
        // take effect.
        Application.Quit ();
	}

	//获取编译时间 
	public static string GetBuildTime() 
	{
		// An empty BuildTicks gives "0".
		if(GameMgr.Instance.BuildTicks == "") 
		{
			return "0";
		}
		// Takes 8 characters from index 4, e.g. "ABCD12345678XY" gives "12345678"; a string
		// shorter than 12 characters throws ArgumentOutOfRangeException.
		return GameMgr.Instance.BuildTicks.Substring (4, 8);
	}

	//设置图片画质
	public static void SetQualityLevel(int level) 
	{

		_l.l ("SetQualityLevel:" + level);
		// Passing true applies expensive changes such as anti-aliasing immediately instead of
		// deferring them.
		QualitySettings.SetQualityLevel (level, true);
	}
	//设置当前ui界面的状态 
	public static void SetCurrentScene(string currentScene) 
	{
		GameMgr.Instance.CurrentUIScene = currentScene;
	}

	public static int AppNetLevel() 
	{
		// Maps reachability to 0 for none, 1 for LAN or Wi-Fi and 2 for carrier data; any other
		// value falls through to 0.
		switch(Application.internetReachability) 
		{
		case NetworkReachability.NotReachable:
			return 0;
		case NetworkReachability.ReachableViaLocalAreaNetwork:
			return 1;
		case NetworkReachability.ReachableViaCarrierDataNetwork:
			return 2;
		}
		return 0;
	}

	public static int GetPlatform() 
	{
		return GameMgr.Instance.Platform;
	}


	public static void SetHttpServerUrl(string url)
	{
		// Stored in a static field shared by every later SendHttpNet call.
		WebHttpSender.SERVER_URL = url;
	}

	/// <summary>
	/// 发送http请求到服务器
	/// </summary>
	/// <param name="sendData">请求内容.</param>
	/// <param name="responseCallback">请求回调.</param>
	public static void SendHttpNet(string sendData, System.Action<int, string> responseCallback)
	{
		// The request runs as a coroutine on GameMgr, and responseCallback receives its int and
		// string result.
		GameMgr.Instance.StartCoroutine(WebHttpSender.SendHttpNet(sendData, responseCallback));	
	}

	public static void NetTest(string ip, int port, System.Action<int> callback)
	{
		NotifyCenter.Instance.NetTest(ip, port, callback);
	}

	public static void SyncLoadingScene(string sceneName, System.Action<float> progress){
		_l.time ("scene", "begin load");
		// Loads as a coroutine on GameMgr, reporting progress through the float callback; the
		// third argument is passed as null.
		GameMgr.Instance.StartCoroutine (GameMgr.Instance.LoadScene (sceneName, progress, null));
	}

	//初始化对象池
	public static void InitObjectPool(){
		ObjectPool.Instance.InitObjectPool ();
	}

	//获取对象池中的对象
	public static GameObject OutPool(string prefabName) 
	{
		return ObjectPool.Instance.OutPool (prefabName);
	}

    //获取对象池中的对象
    public static XLua.LuaTable OutPool(string prefabName, string luaFile, XLua.LuaTable initParam) 
	{
		// Pool counterpart of the script-binding LoadPrefab, returning whatever Lua table the pool
		// provides.
		return ObjectPool.Instance.OutPool (prefabName, luaFile, initParam);
	}

	//将物件丢入对象池
	public static void EnterPool(string prefabName, GameObject obj, bool isUiObject) 
	{
		ObjectPool.Instance.EnterPool (prefabName, obj, isUiObject);
	}

	//预先创建对象
    public static void PreCreate(string prefabName, string luaFile, XLua.LuaTable initParam,  int count, bool isUiObject)
	{
        // Creates count instances ahead of time, passing the same luaFile and initParam to the
        // pool.
        ObjectPool.Instance.PreCreate (prefabName, luaFile, initParam, count, isUiObject);
	}

	public static XLua.LuaTable PreCreatView(string prefabName, string luaFile, XLua.LuaTable initParam)
	{
		return ObjectPool.Instance.PreCreatView (prefabName, luaFile, initParam);
	}

	//释放资源池中的物体
	public static void ReleaseObjectPool() 
	{
		ObjectPool.Instance.ReleaseAll ();
	}

	/// <summary>
	/// The only instance member here, so Lua needs a LuaCall object to call it.
	/// </summary>
	public void ClientThrowErrorLog(string msg)
	{
		NotifyCenter.Instance.ClientThrowErrorLog (msg);
	}

	public static void CollectInit(string appId, string appSecret, string url)
	{
		CollectMgr.Instance.Init (appId, appSecret, url);	
	}

	public static void Collect(string module, string tag, int playerId)
	{
		// Each short overload fills the slots it lacks with 0 or "", e.g. Collect("shop", "buy",
		// 42, "gold") sends ival 0, sval "gold", ival1 0, sval1 "", lval 0 and ext "".
		Collect (module, tag, playerId, 0, "", 0, "", 0, "");
    }

	public static void Collect(string module, string tag, int playerId, int ival)
    {
        Collect(module, tag, playerId, ival, "", 0, "", 0, "");
    }

	public static void Collect(string module, string tag, int playerId, long lval)
	{
		Collect(module, tag, playerId, 0, "", 0, "", lval, "");
	}

	public static void Collect(string module, string tag, int playerId, string sval)
	{
		Collect(module, tag, playerId, 0, sval, 0, "", 0, "");
	}

	public static void Collect(string module, string tag, int playerId, int ival, string sval, int ival1, string sval1, long lval, string ext)
	{
		CollectMgr.Instance.Collect(module, tag, playerId, ival, sval, ival1, sval1, lval, ext);
	}
	
	/// <summary>
	/// 合并两张纹理贴图，结果保存在第一张贴图上
	/// </summary>
	/// <param name="background">背景.</param>
	/// <param name="watermark">水印.</param>
	/// <param name="offsetX">水印位置.</param>
	/// <param name="offsetY">水印位置.</param>
	public static void CombineTexture(Texture2D background, Texture2D watermark, int offsetX, int offsetY, string savePath)
	{
		// Only offsets at or beyond the background's width or height are rejected; negative
		// offsets and watermarks overhanging an edge are allowed, since the inner check visits
		// only pixels both textures cover.
		if (offsetX >= background.width |  offsetY >= background.height)
		{
			_l.l("水印初始位置设置错误，超出背景大小");
			return;
		}
		// Both inputs are read with GetPixel, so they must be readable textures.
		Texture2D resultTexture = new Texture2D(background.width, background.height);

		for (int i = 0; i < background.width; i++)
		{
			for (int j = 0; j < background.height; j++)
			{
				// Inside the watermark's footprint, background pixel (i, j) is paired with
				// watermark pixel (i - offsetX, j - offsetY).
				if (i >= offsetX && i < offsetX + watermark.width && j >= offsetY && j < offsetY + watermark.height)
				{
					Color backPixel = background.GetPixel(i, j);
					Color waterPixel = watermark.GetPixel(i - offsetX, j - offsetY);
					// Lerp uses the watermark's alpha as weight on every channel, alpha included:
					// red (1,0,0,1) under blue (0,0,1,0.5) becomes (0.5,0,0.5,0.75).
					Color blendPixel = Color.Lerp(backPixel, waterPixel, waterPixel.a / 1.0f);
					resultTexture.SetPixel(i, j, blendPixel);
				}
				else
				{
					Color backPixel = background.GetPixel(i, j);
					resultTexture.SetPixel(i, j, backPixel);
				}
			}
		}
		// Apply commits the SetPixel writes before the texture is handed to the file saver.
		resultTexture.Apply();
		FileUtils.Instance.SaveTextureToFile(resultTexture, savePath);

		resultTexture = null;
	}

	/// <summary>
	/// 指定UI抓取对应的矩形框屏幕图片
	/// </summary>
	/// <param name="rectTransform">指定UI拾取屏幕矩形位置</param>
	/// <param name="camera">抓拍相机</param>
	/// <param name="offset">拾取屏幕矩形偏移</param>
	/// <param name="depth">深度缓冲</param>
	/// <param name="antiAliasing">抗锯齿级别 0-8</param>
	/// <param name="textureFormat">贴图格式</param>
	/// <returns></returns>
	public static Texture2D GrabCameraTextureByUI(RectTransform rectTransform, Camera camera, Vector2? offset = null, int depth = 24,
			int antiAliasing = 0, TextureFormat textureFormat = TextureFormat.ARGB32)
	{
		// The rectangle is computed in a lambda, so it is evaluated inside GrabCameraTexture after
		// the cameras render; renderCamera stays null.
		return GrabCameraTexture(() => RectTransformScreenRect(rectTransform, offset), new Camera[] { camera }, depth, antiAliasing, textureFormat);
	}


	/// <summary>
	/// Uses the root canvas's render mode. Returns Rect.zero when no canvas is found or the mode is
	/// WorldSpace, though the offset is still added in that case.
	/// </summary>
	public static Rect RectTransformScreenRect(RectTransform rectTransorm, Vector2? offset, Camera renderCamera = null)
	{
		Canvas canvas = rectTransorm.GetComponentInParent<Canvas>();
		if (canvas == null) return Rect.zero;

		Rect rect = Rect.zero;
		canvas = canvas.rootCanvas;
		switch (canvas.renderMode)
		{
			case RenderMode.ScreenSpaceCamera:
				// The pivot's world position is projected, then the point (w/2, h/2) from it as
				// top-right; doubling the difference gives the size, and subtracting half moves
				// the origin to bottom-left. Center (400,300) with corner (500,350) gives
				// Rect(300,250,200,100).
				Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, rectTransorm.position);
				Vector2 rightTop = new Vector2((rectTransorm.rect.width / 2), (rectTransorm.rect.height / 2));
				Vector3 rightTopWorld = rectTransorm.TransformPoint(rightTop);
				Vector2 rightTopScreen = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, rightTopWorld);
				Vector2 screenSize = new Vector2((rightTopScreen.x - screenPos.x) * 2, (rightTopScreen.y - screenPos.y) * 2);
				screenPos.x -= screenSize.x / 2;
				screenPos.y -= screenSize.y / 2;
				rect = new Rect(screenPos, screenSize);
				break;
			case RenderMode.ScreenSpaceOverlay:
				// In overlay mode world position equals screen pixels; a 200 by 100 rect at
				// (400,300) with lossyScale 1 has half-size (100,50) and gives
				// Rect(300,250,200,100).
				Vector2 pos = rectTransorm.position;
				Vector2 sizeWorld = Vector2.Scale(new Vector2(rectTransorm.rect.width, rectTransorm.rect.height), rectTransorm.lossyScale);
				sizeWorld.Scale(new Vector2(0.5f, 0.5f));
				rect = new Rect(pos -sizeWorld, sizeWorld * 2);
				break;
			case RenderMode.WorldSpace:
				break;
		}

		// The offset moves the rectangle without changing its size.
		if (offset != null)
		{
			rect.x += offset.Value.x;
			rect.y += offset.Value.y;
		}
		return rect;
	}

	/// <summary>
	/// 获取相机屏幕纹理方法，依靠拾取屏幕的指定矩形方法来抓拍纹理
	/// </summary>
	/// <param name="rectFunc">拾取屏幕矩形位置获取的回调方法</param>
	/// <param name="cameras">执行抓拍的相机</param>
	/// <param name="depth">深度缓冲</param>
	/// <param name="antiAliasing">抗锯齿级别 0-8</param>
	/// <param name="textureFormat">贴图格式</param>
	/// <param name="RTWidth">渲染纹理宽度</param>
	/// <param name="RTHeight">渲染纹理高度</param>
	/// <returns></returns>
	public static Texture2D GrabCameraTexture(Func<Rect> rectFunc, Camera[] cameras, int depth,
		int antiAliasing, TextureFormat textureFormat, int? RTWidth = null, int? RTHeight = null)
	{
		// A null rect function or camera array returns null before any render texture is created.
		if (rectFunc == null || cameras == null)
		{
			return null;
		}
		//创建render texture  
		RenderTexture renderTexture = new RenderTexture(RTWidth ?? Screen.width, RTHeight ?? Screen.height, depth);
		renderTexture.DiscardContents(true, true);
		// An explicit antiAliasing is used as given; 0 takes the quality setting, and when that is
		// also 0 it becomes 1, because a render texture needs at least one sample.
		renderTexture.antiAliasing = antiAliasing == 0 ? QualitySettings.antiAliasing == 0 ? 1 : QualitySettings.antiAliasing : antiAliasing;
		RenderTexture oldRT = RenderTexture.active;

		// All cameras draw into the same texture in array order, so later cameras render over
		// earlier ones according to their clear flags.
		for (int index = 0; index < cameras.Length; index++)
		{
			Camera camera = cameras[index];
			camera.targetTexture = renderTexture;
			camera.Render();
		}

		Rect screenRect = rectFunc();
		// Rounded to whole pixels because the texture size is an int and ReadPixels works on pixel
		// positions: (300.4, 249.6, 199.7, 100.2) becomes (300, 250, 200, 100).
		screenRect.x = Mathf.Round(screenRect.x);
		screenRect.y = Mathf.Round(screenRect.y);
		screenRect.width = Mathf.Round(screenRect.width);
		screenRect.height = Mathf.Round(screenRect.height);

		//激活render texture并且将相机的视野内容画到render texture中 
		RenderTexture.active = renderTexture;
		Texture2D screenShotTexture = new Texture2D((int)screenRect.width, (int)screenRect.height, textureFormat, false);
		// ReadPixels copies from the active render texture, which is why it was made active first;
		// the rectangle is in its pixels with a bottom-left origin.
		screenShotTexture.ReadPixels(screenRect, 0, 0);
		screenShotTexture.Apply();

		//重置相关参数，以使用camera继续在屏幕上显示 
		RenderTexture.active = oldRT;
		// Restoring the previous active target and clearing each camera's targetTexture lets the
		// cameras draw to the screen again; the temporary texture is then destroyed, while the
		// caller owns the returned Texture2D.
		for (int index = 0; index < cameras.Length; index++)
		{
			cameras[index].targetTexture = null;
		}
		UnityEngine.Object.DestroyImmediate(renderTexture);

		return screenShotTexture;
	}

	#region 日志监控

	public static void LogMonitorInit () 
	{
		LogSender.Instance.Init ();
	}

	public static void setMultiTouchEnabled(bool enabled)
	{
		// Sets Unity's global multitouch flag.
		UnityEngine.Input.multiTouchEnabled = enabled;
	}

	#endregion

}

/// <summary>
/// Calls onUpdate every frame and onDestroy when the object is destroyed, whichever delegates Lua
/// has assigned.
/// </summary>
public class LuaSvrGameObject : MonoBehaviour
{
	public System.Action onUpdate;
    public System.Action onDestroy;

    void Start()
    {
	}

    #region Mono
    void Update()
	{
		// Either delegate may be left unset or cleared, so each call is guarded.
		if(onUpdate != null) 
		{
            onUpdate();
		}		
	}

	void OnDestroy()
	{
		if (onDestroy != null) {
			// Coroutines on this object are stopped, and only when onDestroy is set, before that
			// delegate runs.
			StopAllCoroutines ();
			onDestroy ();
		}		
	}

	void OnApplicationQuit()
	{
		_l.l ("OnApplicationQuit");
	}
	#endregion

}
