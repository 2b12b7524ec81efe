/*
 * Chooses the game configuration by tag and forwards every GamesCfg method to it, so callers get a
 * single entry point. The constructor first resolves the tag: in the editor it reads a text file
 * beside the Unity project or falls back to a default, and on a device it asks PlatformUtil. It
 * then picks the matching implementation, and the getters only delegate to it. Each read of
 * Instance runs that resolution again.
 */
using System;
using UnityEngine;
using XLua;

[LuaCallCSharp()]
public class GamesCfgUtil : GamesCfg
{

    /// <summary>
    /// The selected configuration; it stays null when the tag does not contain "Jump".
    /// </summary>
    private GamesCfg gamesCfg;
    static GamesCfgUtil s_instance;
    public string gameTag = "";

    private GamesCfgUtil()
    {
        // Swaps the "UnityClient/Assets" tail of the data path for the file name, e.g.
        // /proj/UnityClient/Assets becomes /proj/GameTag.txt.
        string gameTagFilePath = Application.dataPath.Replace("UnityClient/Assets", "GameTag.txt");
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            if (System.IO.File.Exists(gameTagFilePath))
            {
                // The file text is used exactly as read, so a trailing newline stays in the tag;
                // the Contains check below tolerates it.
                gameTag = System.IO.File.ReadAllText(gameTagFilePath);
            }
            else
            {
                gameTag = "Jump";
            }
        }
        else
        {
            // Outside the two editor platforms the tag comes from PlatformUtil.
            gameTag = PlatformUtil.Instance.getGameTag();
        }

        if (gameTag.Contains("Jump"))
        {
            gamesCfg = new GameJump();
        }
    }

    public static GamesCfgUtil Instance
    {
        get
        {
            // Constructs a new object on each access, repeating the file read or platform query.
            return new GamesCfgUtil();
        }
    }
    public string getGameTag()
    {
        return gamesCfg.getGameTag();
    }

    public string getGameName()
    {
        return gamesCfg.getGameName();
    }

    public string getPlatformTag()
    {
        return gamesCfg.getPlatformTag();
    }

    public string getContainSubGame()
    {
        return gamesCfg.getContainSubGame();
    }

    public string getSkinTag()
    {
        return gamesCfg.getSkinTag();
    }

    public string getModulesSkinTag()
    {
        return gamesCfg.getModulesSkinTag();
    }

    public EntranceConfig getReleaseServerCfg()
    {
        return gamesCfg.getReleaseServerCfg();
    }

    public EntranceConfig getPreDeployServerCfg()
    {
        return gamesCfg.getPreDeployServerCfg();
    }

    public EntranceConfig getDeployServerCfg()
    {
        return gamesCfg.getDeployServerCfg();
    }

    public string getBundleId()
    {
        return gamesCfg.getBundleId();
    }

    public string getIosTeamId() {
        return gamesCfg.getIosTeamId();
    }

    public string getWechatAppId()
    {
        return gamesCfg.getWechatAppId();
    }

    public string getWechatAppLinks()
    {
        return gamesCfg.getWechatAppLinks();
    }

    public string getAlipayAppId()
    {
        return gamesCfg.getAlipayAppId();
    }

    public string getUrlNotice()
    {
        return gamesCfg.getUrlNotice();
    }

    public string getUrlUserService()
    {
        return gamesCfg.getUrlUserService();
    }

    public string getUrlUserPrivacy()
    {
        return gamesCfg.getUrlUserPrivacy();
    }

    public string getTouTiaoAppId()
    {
        return gamesCfg.getTouTiaoAppId();
    }

    public string getAdGdtName()
    {
        return gamesCfg.getAdGdtName();
    }

    public string getAdGdtAppId()
    {
        return gamesCfg.getAdGdtAppId();
    }

    public string getAdGdtVideoPosId()
    {
        return gamesCfg.getAdGdtVideoPosId();
    }

    public string getAdBuName()
    {
        return gamesCfg.getAdBuName();
    }

    public string getAdBuAppId()
    {
        return gamesCfg.getAdBuAppId();
    }

    public string getAdBuVideoPosId()
    {
        return gamesCfg.getAdBuVideoPosId();
    }
}
