/// <summary>
/// Fixed configuration for the game selected by a tag containing "Jump": display name, platform and
/// skin tags, app and service identifiers, info-page URLs and the entrance server lists. Each
/// server builder returns a new EntranceConfig that takes its client version code and name from
/// PlatformUtil and starts its resource version at 0. The builders differ only in the server
/// addresses they add.
/// </summary>
class GameJump : GamesCfg
{
    public string getGameTag()
    {
        return "Jump";
    }

    public string getGameName()
    {
        return "最强跳一跳";
    }

    public string getPlatformTag()
    {
        return "shiwan";
    }

    /// <summary>
    /// Returns an empty string for the contained sub-game, as getModulesSkinTag and the ad getters
    /// below also do.
    /// </summary>
    public string getContainSubGame()
    {
        return "";
    }

    public string getSkinTag()
    {
        return "Default";
    }

    public string getModulesSkinTag()
    {
        return "";
    }

    /// <summary>
    /// Builds a fresh object on every call, so a caller may change the result without affecting
    /// later calls.
    /// </summary>
    public EntranceConfig getReleaseServerCfg()
    {

        EntranceConfig cfg = new EntranceConfig();
        cfg.ClientVer = PlatformUtil.Instance.getVersionCode();
        cfg.ClientVerStr = PlatformUtil.Instance.getVersionName();
        cfg.ResVer = 0;
        // The addresses are handed to AddServer as one array, in this order.
        cfg.AddServer(new string[] {
            "http://203.0.113.10:81/interface",
            "http://203.0.113.10:9000/interface"
        });
        return cfg;
    }

    public EntranceConfig getPreDeployServerCfg()
    {
        EntranceConfig cfg = new EntranceConfig();
        cfg.ClientVer = PlatformUtil.Instance.getVersionCode();
        cfg.ClientVerStr = PlatformUtil.Instance.getVersionName();
        cfg.ResVer = 0;
        cfg.AddServer(new string[] {
            "http://203.0.113.20:81/interface",
            "http://203.0.113.20:9000/interface"
        });
        return cfg;
    }

    public EntranceConfig getDeployServerCfg()
    {

        EntranceConfig cfg = new EntranceConfig();
        cfg.ClientVer = PlatformUtil.Instance.getVersionCode();
        cfg.ClientVerStr = PlatformUtil.Instance.getVersionName();
        cfg.ResVer = 0;
        // The deploy list holds three entries, one given by host name and two by address.
        cfg.AddServer(new string[] {
            "http://login.jumpgame.example:81/interface",
            "http://203.0.113.30:81/interface",
            
            "http://203.0.113.30:9000/interface"
        });
        return cfg;
    }

    /// <summary>
    /// The remaining getters return fixed identifiers and URLs that GamesCfgUtil passes through
    /// unchanged.
    /// </summary>
    public string getBundleId()
    {
        return "com.example.strongestjump";
    }

    public string getIosTeamId()
    {
        return "YOUR_IOS_TEAM_ID";
    }

    public string getWechatAppId()
    {
        return "YOUR_WECHAT_APP_ID";
    }

    public string getWechatAppLinks()
    {
        return "res.jumpgame.example";
    }

    public string getAlipayAppId()
    {
        return "YOUR_ALIPAY_APP_ID";
    }

    public string getUrlNotice()
    {
        return "http://www.jumpgame.example:81/open/notice/list";
    }

    public string getUrlUserService()
    {
        return "http://www.jumpgame.example:81/open/agreement/service";
    }

    public string getUrlUserPrivacy()
    {
        return "http://www.jumpgame.example:81/open/agreement/privacy";
    }

    public string getTouTiaoAppId()
    {
        return "YOUR_TOUTIAO_APP_ID";
    }

    public string getAdGdtName()
    {
        return "";
    }

    public string getAdGdtAppId()
    {
        return "";
    }

    public string getAdGdtVideoPosId()
    {
        return "";
    }

    public string getAdBuName()
    {
        return "";
    }

    public string getAdBuAppId()
    {
        return "";
    }

    public string getAdBuVideoPosId()
    {
        return "";
    }
}
