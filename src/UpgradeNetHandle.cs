/*
 * Builds the two upgrade requests, version and gateway, and sends each through WebHttpSender with
 * the caller's callback. The version request reads versions from UpgradeMgr's EntranceConfig and
 * DynamicCfg, so UpgradeMgr.Init and Start must have set those first.
 */
using LitJson;
using System;

public class UpgradeNetHandle
{
    /// <summary>
    /// Reports the whole-package version from EntranceConfig and the resource, data and config
    /// versions from the persisted DynamicCfg, together with platform, channel and device
    /// identifiers.
    /// </summary>
    public void RequestVersion(Action<WebHttpResponseData> responseCallback)
	{
		WebHttpRequestData requestData = new WebHttpRequestData();
		requestData.Action = "version";

		// 检查一下版本和资源
		requestData.Add("clientVer", UpgradeMgr.Instance.EntranceConfig.ClientVer); //整包版本号
		requestData.Add("resVer", UpgradeMgr.Instance.DynamicCfg.ResVer);           //资源版本号
		requestData.Add("dbVer", UpgradeMgr.Instance.DynamicCfg.DbVer);           //数据版本号
		requestData.Add("cfgVer", UpgradeMgr.Instance.DynamicCfg.CfgVer);             //配置版本号
		requestData.Add("platform", GameMgr.Instance.Platform);                   //平台
		requestData.Add("channel", PlatformUtil.Instance.getChannel());           //渠道

		requestData.Add("deviceId", PlatformUtil.Instance.getDeviceId());
		requestData.Add("imei", PlatformUtil.Instance.getImei());
		requestData.Add("mac", PlatformUtil.Instance.getLocalMac());
		requestData.Add("androidId", PlatformUtil.Instance.getAndroidId());
		requestData.Add("productTag", GamesCfgUtil.Instance.getGameTag());
        // In the Unity editor, a configured RunModeData.DeviceId is added again under deviceId,
        // after the platform value.
        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor)
        {
            if (_v.isNotEmpty(GameMgr.RunModeData.DeviceId))
            {
                requestData.Add("deviceId", GameMgr.RunModeData.DeviceId);
            }
        }

		// 签名
		string sha1 = PlatformUtil.Instance.getPackageSha1();
		// The package signature hash is sent with colons removed, and a null hash is sent as an
		// empty string.
		if (sha1 != null)
		{
			requestData.Add("sha1", sha1.Replace(":", ""));
		}
		else
		{
			requestData.Add("sha1", "");
		}

		requestData.Add("build", LuaCall.GetBuildTime());
        WebHttpSender.SendNet(requestData, responseCallback);
	}


	public void RequestGateway(Action<WebHttpResponseData> responseCallback)
	{
		WebHttpRequestData requestData = new WebHttpRequestData();
		requestData.Action = "gateway";

		// Sends the gateway tag currently held in DynamicCfg, along with the device id and the
		// unmodified package hash.
		requestData.Add("tag", UpgradeMgr.Instance.DynamicCfg.GatewayServer.Tag);
		requestData.Add("deviceId", PlatformUtil.Instance.getDeviceId());
		requestData.Add("sha1", PlatformUtil.Instance.getPackageSha1());

		WebHttpSender.SendNet(requestData, responseCallback);
	}
}
