/*
 * Drives the startup update flow. Init picks an entrance config. Start loads or seeds the
 * persisted DynamicCfg and asks the version server what to do, and ResponseVersion branches on the
 * returned status: continue loading, exit, download a new installer, or download resources and
 * restart. On the continue path a gateway address is fetched and probed over TCP, and UpgradeLayer
 * calls Finished through LoadFinished, which verifies and loads asset bundles and opens
 * LoginScene. State is shared through the singleton's DynamicCfg, which is written back to an
 * encrypted file whenever its JSON changes. Init must run before Start, and UpgradeLayer and
 * DialogLayer must be assigned by then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LitJson;
using UnityEngine;

public class UpgradeMgr {
	public EntranceConfig EntranceConfig { get; private set; }
	public DynamicCfg DynamicCfg { get; private set; }
	public UpgradeNetHandle UpgradeNetHandle { get; private set; }
	private GameObject Canvas;
	public UpgradeLayer UpgradeLayer { get; set; }
	public UpgradeDialogLayer DialogLayer { get; set; }

	public bool IsTester { get; set; }

	/// <summary>
	/// Status value from the last version response; Finished checks it so that status 2, which ends
	/// by exiting the app, does not start bundle loading.
	/// </summary>
	private int serverStatus;
	/// <summary>
	/// Number of resource files queued by the last status-4 response. It is reset to 0 when a
	/// response arrives and when all files finish, and ShowNotice's close callback reads it to
	/// decide whether to restart.
	/// </summary>
	private int subDownloadFileCount;
	/// <summary>
	/// Kept from a status-4 response so that the version numbers and cfgData it carries are applied
	/// only once every file has downloaded.
	/// </summary>
	private WebHttpResponseData versionResponseData;
	/// <summary>
	/// Progress points per resource file out of 70, by integer division; for 3 files it is 23, so
	/// the last file tops out at 10 + 69 = 79.
	/// </summary>
	private int resEveryPro;
	private int resCount;

	private static UpgradeMgr s_instance;
	public static UpgradeMgr Instance {
		get
		{
			if (s_instance == null)
				s_instance = new UpgradeMgr();
			return s_instance;
		}
	}

	public void Init()
	{
		// Path of the persisted DynamicCfg, needed by ReadDynamicCfgFile and WriteDynamicCfgFile,
		// so Init must precede Start.
		dynamicFilePath = FileUtils.Instance.WritablePath + "dynamicCfgData.dat";

		// An entrance already set in RunModeData wins; otherwise the platform value is used,
		// falling back to Deploy when it is empty.
		if (GameMgr.RunModeData.Entrance == "")
		{
			string entrance = PlatformUtil.Instance.getEntrance();
            if (_v.isEmpty(entrance)) {
                entrance = "Deploy";
            }
			GameMgr.RunModeData.Entrance = entrance;
		}

		// Local, or any value not matched below, leaves EntranceConfig unassigned.
		if (GameMgr.RunModeData.Entrance == "Local"){
			_l.w("无本地服务器配置");
		}
		else if (GameMgr.RunModeData.Entrance == "Release")
		{
			EntranceConfig = EntranceConfig.GenRelease();
		}
		else if (GameMgr.RunModeData.Entrance == "PreDeploy")
		{
			EntranceConfig = EntranceConfig.GenPreDeploy();
		}
		else if (GameMgr.RunModeData.Entrance == "Deploy")
		{
			EntranceConfig = EntranceConfig.GenDeploy();
		}

		_l.l("游戏入口：" + GameMgr.RunModeData.Entrance);

		Canvas = GameObject.Find("Canvas");

		UpgradeNetHandle = new UpgradeNetHandle();
	}

	public void Start()
	{
		// Resets the gateway retry budget so each Start allows up to three gateway requests again.
		connectGatewayCount = 0;
		UpgradeMgr.Instance.UpgradeLayer.ResetProgress();
		// UpgradeLayer calls Finished through this delegate once its progress completes.
		UpgradeMgr.Instance.UpgradeLayer.LoadFinished = new Action(Finished);
		UpgradeMgr.Instance.UpgradeLayer.GatewayFinished = false;
		// When no readable DynamicCfg file exists, a fresh one is seeded from the entrance config
		// and starts at the first upgrade server, tag 0.
		if (!ReadDynamicCfgFile())
		{
			DynamicCfg = new DynamicCfg();
			DynamicCfg.ResVer = EntranceConfig.ResVer;
			DynamicCfg.ClientVerStr = EntranceConfig.ClientVerStr;
			DynamicCfg.UpgradeServerTag = 0;
		}
		RequestVersion();
	}

	public void Finished()
	{
		_l.l("加载完成,准备主场景");
		GameMgr.Instance.StopAllCoroutines();

		// Status 2 ends with the exit notice, so no bundles are loaded.
		if (serverStatus == 2)
		{
			return;
		}

		SchedulerMgr.Instance.StartCoroutine(FinishPro());

	}

	/// <summary>
	/// Loads the config, verifies and downloads the needed bundles, loads them and then opens
	/// LoginScene; each callback-driven step is awaited by polling its flags every 0.05 seconds.
	/// </summary>
	private IEnumerator FinishPro()
	{
		bool bSuccess = true;
		bool bFail = false;

		// 先加载机台配置
		yield return ResourceDownloadMgr.Instance.LoadCfg(() => {
		}, () => {
			bSuccess = false;
		});

		// A config load failure shows a dialog that deletes the config file and restarts the app.
		if (!bSuccess)
		{
			CfgError("配置资源异常，请重新登录");
			yield break;
        }

		bSuccess = false;
		bFail = false;

		string skinTag = GamesCfgUtil.Instance.getSkinTag().ToLower();
		List<string> loadAssetBundleNames = new List<string> {
			"main/res/view/public_res.ab",
			"main/res/view/public_pfb.ab",
			"platform/res/audio_res.ab",
			"platform/res/font_res.ab",
			"platform/res/shaders_res.ab",
			"platform/res/view/base_res.ab",
			"platform/res/view/system_pfb.ab",
			"platform/res/view/system_res.ab",
			"scene/gamescene.ab",
			"scene/gameshakescene.ab",
			"scene/loginscene.ab",
			"scene/mainscene.ab",
			"modules/public_res.ab",
			"modules/public_pfb.ab",
			"skins/default/res/audio_res.ab",
			"skins/default/res/upgrade_res.ab",
			"skins/default/res/upgrade_pfb.ab",
			"skins/default/res/login_res.ab",
			"skins/default/res/login_pfb.ab",
			"upgrade/downloadlayer_res.ab",
			"upgrade/downloadlayer_pfb.ab",
			"script/configentity.ab",
			"script/frame.ab",
			"script/main.ab",
			"script/modules.ab",
			"script/platform.ab",
            "script/skins.ab",
            "script/games_slot.ab",
            "script/games_challenge.ab",
            "script/games_cave.ab",
        };

        // A non-default skin adds its own variants of the five default skin bundles; the default
        // ones stay in the list as well.
        if (skinTag != "default")
        {
			List<string> skinAssetBundle = new List<string> {
				"skins/" + skinTag + "/res/audio_res.ab",
				"skins/" + skinTag + "/res/upgrade_res.ab",
				"skins/" + skinTag + "/res/upgrade_pfb.ab",
				"skins/" + skinTag + "/res/login_res.ab",
				"skins/" + skinTag + "/res/login_pfb.ab",
			};
			loadAssetBundleNames.AddRange(skinAssetBundle);
		}

		// 加载最新的字段
		List<string> missingFiles = ResourceDownloadMgr.Instance.GetNeedUpgradeRes();
		// Bundles reported as needing an upgrade are appended unless already listed, so no name is
		// requested twice.
		if (missingFiles.Count > 0)
		{
			foreach (string file in missingFiles)
			{
				if (!loadAssetBundleNames.Contains(file))
				{
					loadAssetBundleNames.Add(file);
				}
			}
		}

		VerifyAssetsBundleReturnType returnType = VerifyAssetsBundleReturnType.NONE;

		// 检测文件是否更新
		ResourceDownloadMgr.Instance.VerifyAndDownloadAssetsBundle(loadAssetBundleNames.ToArray(),
					(VerifyAssetsBundleReturnType returnAssetType) => {
						// 校验成功
						returnType = returnAssetType;
						bSuccess = true;
					}, (string msg) => {
						bFail = true;
					}, () =>
					{
						UpgradeMgr.Instance.UpgradeLayer.ResetProgress();
					}, (string msg) =>
					{
						CfgError(msg);
					}, (int index, int count, float pro, string speed) =>
					{
						UpgradeMgr.Instance.UpgradeLayer.updateUi(index, count, pro, speed);
					});

		// Waits for the success callback, while the failure callback ends the whole coroutine.
		while (!bSuccess)
		{
			if (bFail)
			{
				yield break;
			}
			yield return new WaitForSeconds(0.05f);
		}

		if (returnType == VerifyAssetsBundleReturnType.DOWNLOAD) {
			UpgradeMgr.Instance.UpgradeLayer.SetMsg("加载登录场景中");
		}

		// 加载AB包
		bSuccess = false;
		bFail = false;
		_l.time("load ab", "start");

		int abCount = loadAssetBundleNames.Count;
		int msgIndex = 0;

		// Completion sets bSuccess, which the loop below polls before the config data is cached.
		ResourceMgr.Instance.LoadBundlesAsync(loadAssetBundleNames.ToArray(), (int index) => {
			double progress = 90.0 * index / abCount;
			if (msgIndex > 5)
			{
				msgIndex = 0;
			}
			msgIndex++;
		}, () => {
			bSuccess = true;
			_l.time("load ab", "end");
		});

		while(!bSuccess)
		{
			yield return new WaitForSeconds(0.05f);
		}
        //加载配置文件信息
        ResourceMgr.Instance.cacheConfigEntity(FileUtils.Instance.WritablePath + DynamicCfg.DbVer + ".bytes");

        // The config data cached above is named after DynamicCfg.DbVer, which ResponseVersion
        // updates from the server before this runs.
        yield return new WaitForSeconds(0.1f);
        //进入游戏登录界面
        yield return GameMgr.Instance.LoadScene("LoginScene", (float pro) => { }, () => { });
    }

	/// <summary>
	/// Returns true only when the file exists, its decrypted text starts with a brace and parses to
	/// an object. On success the raw text is kept in dynamicCfgStr so that an unchanged config is
	/// not rewritten.
	/// </summary>
	private bool ReadDynamicCfgFile()
	{
		if (FileUtils.Instance.ExistFile(dynamicFilePath))
		{
			string content = FileUtils.Instance.ReadFileEnc(dynamicFilePath);
			if (_v.isEmpty(content) || !content.StartsWith("{"))
			{
				_l.e("DynamicCfg error");
				return false;
			}
			DynamicCfg = JsonMapper.ToObject<DynamicCfg>(content);
			if (DynamicCfg == null)
			{
				_l.e("DynamicCfg convert error.");
				return false;
			}
			dynamicCfgStr = content;
			_l.l("读取动态配置文件:" + dynamicCfgStr);
			return true;
		}
		else
		{
			_l.l("未发现动态配置文件：" + dynamicFilePath);
			return false;
		}
	}

	public void WriteDynamicCfgFile()
	{
		string str = JsonMapper.ToJson(DynamicCfg);
		// Skips the write when the serialized JSON equals what was last read or written, so
		// repeated calls do no file I/O.
		if (dynamicCfgStr == str)
		{
			return;
		}
		dynamicCfgStr = str;
		_l.l("保存动态配置文件:" + str);
		FileUtils.Instance.WriteFileEnc(dynamicFilePath, str);
	}

	private void RequestVersion()
	{
		// UpgradeServerTag selects which of the entrance's upgrade servers is used;
		// ResponseVersion advances it on each failure.
		WebHttpSender.SERVER_URL = EntranceConfig.GetUrl(DynamicCfg.UpgradeServerTag);
		_l.l("当前入口地址:" + WebHttpSender.SERVER_URL);
		UpgradeNetHandle.RequestVersion(ResponseVersion);
	}

	/// <summary>
	/// Delayed retry, used after the user dismisses the connection-failure dialog.
	/// </summary>
	IEnumerator RequestVersion(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		UpgradeMgr.Instance.UpgradeLayer.SetBarSpeed(1f);
		RequestVersion();
		yield return new WaitForEndOfFrame();
	}

	string dynamicFilePath = "";
	string dynamicCfgStr = "";

	bool isCfg = true;
	public bool hasNotice { get; set; }

	public string NoticeMsg { get; set; }

	private void ResponseVersion(WebHttpResponseData responseData)
	{
		// A Ret of 0 is handled as a failed request, and the next upgrade server is tried until
		// the tag reaches UpgradeServers.Count. For example, starting at tag 0 with 3 servers,
		// tags 0, 1 and 2 are tried before the retry dialog appears.
		if (responseData.Ret == 0)
		{
			_l.l("ResponseVersion:" + DynamicCfg.UpgradeServerTag);
			DynamicCfg.AddUpgradeServerTag();
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("网络异常，正在重试中", 8);
			if (DynamicCfg.UpgradeServerTag < EntranceConfig.UpgradeServers.Count)
			{
				RequestVersion();
				return;
			}
			_l.l("网络连接失败或连接超");
			// Confirming resets to the first server and retries after one second, with the
			// coroutine started on UpgradeLayer.
			DialogLayer.ShowPop("网络连接失败或连接超时，请重试。", () =>{
				UpgradeMgr.Instance.UpgradeLayer.ResetProgress();
				DynamicCfg.UpgradeServerTag = 0;
				UpgradeMgr.Instance.UpgradeLayer.SetBarSpeed(0.2f);
				UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("正在重试中，请稍候", 10);
				UpgradeMgr.Instance.UpgradeLayer.StartCoroutine(RequestVersion(1));
			});
			return;
		}

		// A monitor address in the response is stored in PlayerPrefs as JSON before LogSender is
		// initialised.
		if (responseData.ContainsKey("ip"))
		{
			string ip = responseData.GetS("ip");
			int port = responseData.GetI("port");
			PlayerPrefs.SetString("monitor", "{\"ip\":\"" + ip + "\",\"port\":" + port + "}");
			LogSender.Instance.Init();
		}

		// Persists DynamicCfg as it stands, including the server tag that just answered, which
		// RequestVersion uses on the next Start.
		WriteDynamicCfgFile();
		subDownloadFileCount = 0;

		serverStatus = responseData.GetI("status");

		// Notice state is cleared on every response, and an empty notice counts as none.
		hasNotice = false;
		string notice = "";
		NoticeMsg = "";
		if (responseData.ContainsKey("notice"))
		{
			notice = responseData.GetS("notice");
			NoticeMsg = notice;
		}

        if (_v.isNotEmpty(notice)) {
            hasNotice = true;
        }

		if (serverStatus == 1)
		{
			// A non-zero stored gateway port counts as already known, so no gateway request is
			// made.
			if (DynamicCfg.GatewayServer.Port == 0)
			{
				RequestGateway();
				UpgradeMgr.Instance.UpgradeLayer.SetBarSpeed(2f);
			}
			else
			{
				UpgradeMgr.Instance.UpgradeLayer.SetBarSpeed(5f);
				UpgradeMgr.Instance.UpgradeLayer.GatewayFinished = true;
			}
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("当前为最新版本，正在加载场景", 100);
			// With a notice, NoticeFinished stays false until the notice is closed.
			if (hasNotice)
            {
				UpgradeMgr.Instance.UpgradeLayer.NoticeFinished = false;
				DialogLayer.ShowNotice(notice, () => {
					UpgradeMgr.Instance.UpgradeLayer.NoticeFinished = true;
					UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("正在加载场景", 100);
				});
				DialogLayer.BtnCountdown(3);
			}
            else
            {
				UpgradeMgr.Instance.UpgradeLayer.NoticeFinished = true;
            }

            if (responseData.ContainsKey("cfgData"))
			{
				string cfgData = responseData.GetS("cfgData");
				// 存储下来
				SaveCfgData(cfgData);
			}

			// On this path the version numbers from the response are applied and saved right away.
			DynamicCfg.CfgVer = responseData.GetI("cfgVer");
			DynamicCfg.DbVer = responseData.GetI("dbVer");
			DynamicCfg.ResVer = responseData.GetI("resVer");
			DynamicCfg.ClientVerStr = responseData.GetS("clientVerStr");

			WriteDynamicCfgFile();
			IsTester = responseData.GetI("tester") == 1;
		}
		else if (serverStatus == 2)
		{
            // Status 2 shows the notice and exits the app when it is closed.
            UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("", 95);
			UpgradeMgr.Instance.UpgradeLayer.SetBarSpeed(5f);
			DialogLayer.ShowNotice(notice, () =>
			{
				LuaCall.ExitApp();
			});
		}
		else if (serverStatus == 3)
		{
			// 有新版本
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("发现新版本", 90);
			UpgradeMgr.Instance.UpgradeLayer.SetBarSpeed(3f);

			string fileUrl = responseData.GetS("fileUrl");

			JsonData installFile = responseData.Get("installFile");
			// With installFile the installer is downloaded in-app; otherwise fileUrl is opened in
			// the browser.
			if (installFile != null)
			{
				DialogLayer.ShowDownload(notice, fileUrl, () =>
				{
					// 下载
					if (!DownloadInstallerMgr.Instance.isDownLoadFinished)
					{
						PlatformUtil.Instance.toast("正在加载中");
						_l.l("正在下载中");
						return;
					}

					int size = _c.ToInt(installFile["size"]);
					DownloadInstallerMgr.Instance.downloadRes(_c.ToStr(installFile["urlPath"]) + _c.ToStr(installFile["path"]),
						_c.ToStr(installFile["name"]), size, _c.ToLong(installFile["crc"]), DownloadApkHandle);

					// Reset so that DownloadApkHandle takes a new start time for the speed figure.
					startTicks = 0;

					UpgradeMgr.Instance.UpgradeLayer.ResetProgress();
					DownloadInstallerMgr.Instance.start();

					UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("开始加载", 1);
					DialogLayer.BtnNoticeSure.gameObject.SetActive(false);
					DialogLayer.BtnNoticeOpen.gameObject.SetActive(false);
				});

			}
			else
			{
				DialogLayer.ShowDownload(notice, () =>
				{
					_l.l("跳转到网页 下载地址:" + fileUrl);
					WebUtil.OpenBrowserUrl(fileUrl);
				});

			}
		}
		else if (serverStatus == 4)
		{
            // 有新资源
            int resPro = 70;
            // Resource download progress spans 10 to 80, with 70 points split evenly among the
            // files.
            List<JsonData> resDatas = responseData.GetList("resDatas");
			resCount = resDatas.Count;
			resEveryPro = resPro / resCount;

			DownloadMgr.Instance.ready();
			int size = 0;
			foreach (JsonData fileData in resDatas)
			{
				int resSize = _c.ToInt(fileData["size"]);
				size += resSize;
				DownloadMgr.Instance.addResFile(_c.ToStr(fileData["urlPath"]) + _c.ToStr(fileData["path"]), 
					_c.ToStr(fileData["name"]), resSize, _c.ToLong(fileData["crc"]), _c.ToInt(fileData["isCfg"]));
			}
			subDownloadFileCount = resDatas.Count;

			// The response is kept so its versions are committed only when DownloadResHandle sees
			// FINISHED; an interrupted download leaves the old versions on disk.
			versionResponseData = responseData;
			// Starts the download at the end of the frame, then shows the notice if there is one.
			GameMgr.Instance.StartCoroutine(BeginDown(notice));
		}
	}

	IEnumerator BeginDown(string notice) {
		yield return new WaitForEndOfFrame();
		DownloadMgr.Instance.download(DownloadResHandle);
		ShowNotice(notice);
        yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Maps each file's stage to 10 + resEveryPro * index plus a stage fraction: 0.8 * progress
	/// while downloading, 0.8 when downloaded, 0.9 while verifying, 0.95 while unzipping and 1 when
	/// handled. With resEveryPro 10 and index 2, half downloaded gives 34 and handled gives 40.
	/// </summary>
	private void DownloadResHandle(ResCfgData cfgData, int index, DownloadEventType type, float progress)
	{
		resIndex = index + 1;
		_l.l("-------------------  index:{0},type:{1},progress:{2}  -------------------", index, type, progress);
		if (type == DownloadEventType.DOWNLOAD)
		{
            resProCount = (int)(10 + resEveryPro * index + resEveryPro * 0.8 * progress);
			int resSize = cfgData.size;
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress(string.Format("正在加载资源中({0}/{1})", resIndex, resCount), resProCount);
		}
		else if (type == DownloadEventType.DOWNLOAD_FINISHED)
		{
            resProCount = (int)(10 + resEveryPro * index + resEveryPro * 0.8);
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress(string.Format("资源加载完成({0}/{1})", resIndex, resCount), resProCount);
		}
		else if (type == DownloadEventType.DOWNLOAD_ERROR)
		{
			// Download, CRC and unzip errors show a retry dialog that starts again from the
			// version request.
			GameMgr.Instance.StartCoroutine(DownResError("加载", cfgData.name));
		}
		else if (type == DownloadEventType.VERIFY_CRC)
		{
            resProCount = (int)(10 + resEveryPro * index + resEveryPro * 0.9);
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress(string.Format("正在验证资源中({0}/{1})", resIndex, resCount), resProCount);
		}
		else if (type == DownloadEventType.CRC_ERROR)
		{
			GameMgr.Instance.StartCoroutine(DownResError("验证", cfgData.name));
		}
		else if (type == DownloadEventType.UNZIP)
		{
            resProCount = (int)(10 + resEveryPro * index + resEveryPro * 0.95);
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress(string.Format("资源解压中({0}/{1})", resIndex, resCount), resProCount);
		}
		else if (type == DownloadEventType.UNZIP_ERROR)
		{
			GameMgr.Instance.StartCoroutine(DownResError("解压", cfgData.name));
		}
		else if (type == DownloadEventType.SINGLE_HANDLED)
		{
            resProCount = (int)(10 + resEveryPro * index + resEveryPro);
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress(string.Format("资源处理完成({0}/{1})", resIndex, resCount), resProCount);
		}
		else if (type == DownloadEventType.FINISHED)
		{
			UpgradeMgr.Instance.UpgradeLayer.SetBarSpeed(2f);
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("全部资源处理完成", 100);

			// Only now are the version numbers and cfgData from the stored response applied.
			if (versionResponseData.ContainsKey("cfgData"))
			{
				string cfgDataStr = versionResponseData.GetS("cfgData");
				// 存储下来
				SaveCfgData(cfgDataStr);
			}
			DynamicCfg.CfgVer = versionResponseData.GetI("cfgVer");
			DynamicCfg.DbVer = versionResponseData.GetI("dbVer");
			DynamicCfg.ResVer = versionResponseData.GetI("resVer");
			DynamicCfg.ClientVerStr = versionResponseData.GetS("clientVerStr");

			// The CRC of res_crc.txt is stored as a string in DynamicCfg.ResCrc.
			long resCrc = CrcUtil.Crc32(FileUtils.Instance.ReadFile(FileUtils.Instance.WritablePath + "res_crc.txt"));
			DynamicCfg.ResCrc = resCrc + "";
			WriteDynamicCfgFile();

            _l.l("-  下载完成 this.isCfg:{0}, this.hasNotice:{1} -", isCfg, hasNotice);

			// Cleared so that ShowNotice's close callback, if the notice is still open, triggers
			// the restart.
			subDownloadFileCount = 0;
			if (hasNotice)
			{
				// When DialogLayer.btnClickAction is null the restart begins now. Otherwise the
				// notice gets a 3-second countdown, and its close callback does the restart.
				if (DialogLayer.btnClickAction == null) {
					GameMgr.Instance.StartCoroutine(ShowResetAppTip());
				}
                else
                {
					DialogLayer.BtnCountdown(3);
				}
			}
			else
			{
				GameMgr.Instance.StartCoroutine(ShowResetAppTip());
			}
		}
	}

	private int resIndex = 1;
	private int resProCount = 10;
	private long startTicks = 0;
	/// <summary>
	/// Installer download progress maps directly to 0 to 100, with speed computed as bytes so far
	/// over elapsed milliseconds.
	/// </summary>
	private void DownloadApkHandle(ResCfgData cfgData, DownloadEventType type, float progress, long downloadBytes)
	{
		_l.l("-------------------  type:{0},progress:{1}  -------------------", type, progress);
		if (type == DownloadEventType.DOWNLOAD)
		{
            resProCount = (int)(100f * progress);
			int size = cfgData.size;

			if (startTicks == 0)
			{
				// Subtracting 1 makes the first sample's elapsed time at least 1 ms, so that
				// sample does not divide by zero.
				startTicks = DateTime.Now.TimeOfDay.Ticks / TimeSpan.TicksPerMillisecond - 1;
			}
			long time = DateTime.Now.TimeOfDay.Ticks / TimeSpan.TicksPerMillisecond - startTicks;
			long speed = (long)((downloadBytes * 1.0 / time) * 1000);
			// Time of day wraps at midnight, which can make the elapsed time negative; in that
			// case the speed is shown as 0.
			if (speed < 0) {
				speed = 0;
			}
			_l.l("time:{0}, size:{1},speed:{2}", time, downloadBytes, _c.ToNetSize(speed));
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress(string.Format("安装包下载中，{0}/{1}  -  {3}/S", _c.ToNetSize(size * progress), _c.ToNetSize(size), resProCount, _c.ToNetSize(speed)), resProCount);
		}
		else if (type == DownloadEventType.DOWNLOAD_FINISHED)
		{
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress(string.Format("安装包下载完成,100%"), 100);
		}
		else if (type == DownloadEventType.DOWNLOAD_ERROR)
		{
			GameMgr.Instance.StartCoroutine(DownApkError("下载", cfgData.name));
		}
		else if (type == DownloadEventType.VERIFY_CRC)
		{
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress(string.Format("正在验证安装包"), 100);
		}
		else if (type == DownloadEventType.CRC_ERROR)
		{
			GameMgr.Instance.StartCoroutine(DownApkError("验证", cfgData.name));
		}
		else if (type == DownloadEventType.FINISHED)
		{
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("验证成功，开始安装", 100);
			// Installs from temp.apk in the writable path.
			string path = FileUtils.Instance.WritablePath + "temp.apk";
			PlatformUtil.Instance.installPackage(path);
		}
	}

	/// <summary>
	/// Shows the notice only when the response had one; closing it triggers the restart only when
	/// no resource files are pending.
	/// </summary>
	private void ShowNotice(string notice)
	{
		if (hasNotice)
		{
			DialogLayer.ShowNotice(notice, () => {
				if (subDownloadFileCount == 0) {
					GameMgr.Instance.StartCoroutine(ShowResetAppTip());
				}
			});
		}
	}

	/// <summary>
	/// Retry reruns the whole version request rather than just the failed file.
	/// </summary>
	IEnumerator DownResError(string typeStr, string resName) {
		DialogLayer.ShowPop(typeStr + "资源[" + resName + "]异常，点击确定重试", () => {
			RequestVersion();
		});
		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Retry restarts the same installer download with fresh timing and progress.
	/// </summary>
	IEnumerator DownApkError(string typeStr, string resName) {
		DialogLayer.ShowPop(typeStr +"安装包[" + resName + "]异常，点击确定重试", () => {
			startTicks = 0;
			UpgradeMgr.Instance.UpgradeLayer.ResetProgress();
			DownloadInstallerMgr.Instance.start();
		});
		yield return new WaitForEndOfFrame();
	}

	private void SaveCfgData(string cfgData)
	{
		// cfgData from the server is stored encrypted in constantCfgData.dat.
		string filePath = FileUtils.Instance.WritablePath + "constantCfgData.dat";
		FileUtils.Instance.WriteFileEnc(filePath, cfgData);
	}


	//======================================请求网关
	private int connectGatewayCount = 0;
	/// <summary>
	/// Up to three gateway requests are made per Start, shown at 91, 92 and 93 percent. A fourth
	/// call gives up but still sets GatewayFinished, so loading continues to the login scene.
	/// </summary>
	private void RequestGateway()
	{
		if (DynamicCfg.GatewayServer.Port != 0)
		{
			UpgradeMgr.Instance.UpgradeLayer.GatewayFinished = true;
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("网络连接成功，正在加载场景", 95);
			return;
		}
		_l.l("RequestGateway,connectGatewayCount:" + connectGatewayCount);
		connectGatewayCount++;
		if (connectGatewayCount > 3)
		{
			_l.e("网关连接失败也跳转到登录界面，从登录界面继续测试网关连接");
			UpgradeMgr.Instance.UpgradeLayer.GatewayFinished = true;
			PlatformUtil.Instance.toast("网关服务器连接失败");
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("网关连接失败，正在加载场景", 95);
			return;
		}
		if (connectGatewayCount == 1)
		{
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("正在连接网关中，请稍候", 90 + connectGatewayCount);
		}
		else
		{
			UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("网关连接失败，正在重试中", 90 + connectGatewayCount);
		}
		UpgradeNetHandle.RequestGateway(ResponseGateway);
	}

	private void ResponseGateway(WebHttpResponseData responseData)
	{
		// Ret 0 is a failed response. A dialog code shows the server message and exits the app,
		// and anything else clears the port and retries, which uses up the retry budget.
		if (responseData.Ret == 0)
		{
			if (responseData.Code == "dialog")
			{
				DialogLayer.ShowPop(responseData.Msg, () => {
					LuaCall.ExitApp();
				});
			}
			else
			{
				DynamicCfg.GatewayServer.Port = 0;
				RequestGateway();
			}
			return;
		}

		int tag = responseData.GetI("tag");
		string ip = responseData.GetS("ip");
		int port = responseData.GetI("port");

		// The new gateway is recorded before it is probed, and it is saved to file only if the TCP
		// probe succeeds.
		DynamicCfg.InitUpdateGateway(tag, ip, port);

		GameMgr.Instance.StartCoroutine(NetTest(ip, port, (int ret) => {
			if (ret == 1) {
				UpgradeMgr.Instance.UpgradeLayer.GatewayFinished = true;
				WriteDynamicCfgFile();
				UpgradeMgr.Instance.UpgradeLayer.ChangeProgress("网络连接成功，正在加载场景", 95);
			} else {
				// A failed probe clears the port so that RequestGateway does not treat it as
				// known.
				DynamicCfg.GatewayServer.Port = 0;
				RequestGateway();
			}
		}));
	}

	/// <summary>
	/// Probes ip:port with a TCP connect, waiting at most one second. It reports 1 on connect, and
	/// 0 on timeout, refusal or any exception such as an unparsable IP.
	/// </summary>
	public IEnumerator NetTest(string ip, int port, Action<int> callback)
	{
		yield return new WaitForEndOfFrame();
		try
		{
			_l.l("开始网络连接测试:{0}:{1}=========", ip, port);
			IPAddress ipAd = IPAddress.Parse(ip);//解析IP地址
			IPEndPoint point = new IPEndPoint(ipAd, port);

			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.SendTimeout = 2000;
			socket.ReceiveTimeout = 2000;

			IAsyncResult result = socket.BeginConnect(point, null, null);
			result.AsyncWaitHandle.WaitOne(1000, true);
			if (!result.IsCompleted)
			{
				callback(0);
				socket.Close();
				_l.l("网络连接测试:{0}:{1}===================================失败！！！！", ip, port);
			}
			else {
				if (socket.Connected)
				{
					callback(1);
					_l.l("网络连接测试:{0}:{1},{2}==============成功", ip, port, socket.Connected);
					socket.Close();
				}
				else
				{
					callback(0);
					socket.Close();
					_l.l("网络连接测试:{0}:{1}===================================失败！！！！", ip, port);
				}
			}
		}
		catch (Exception e)
		{
			_l.e(e);
			_l.l("网络连接测试:{0}:{1}===================================失败！！！！", ip, port);
			callback(0);
		}
		yield return new WaitForEndOfFrame();
	}

	//======================================end请求网关

	IEnumerator ShowResetAppTip()
	{
		// Waits a frame, then unloads bundles and restarts the app, either directly or after a
		// confirm dialog with a 3-second countdown, depending on isCfg.
		yield return new WaitForEndOfFrame();
		if (isCfg) {
			LuaCall.UnloadBundle();
			LuaCall.RestartApp();
		} else {
			DialogLayer.ShowPop("更新完成，请重新启动游戏", () =>
			{
				LuaCall.UnloadBundle();
				LuaCall.RestartApp();
			});

			DialogLayer.BtnPopCountdown(3);
		}

		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Confirming deletes the config file through AppMgr and restarts the app.
	/// </summary>
	private void CfgError(string msg) {
		DialogLayer.ShowPop(msg, () => {
			AppMgr.DelCfgFile();
			LuaCall.RestartApp();
		});
	}

}
