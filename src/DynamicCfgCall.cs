/*
 * Static bridge that lets Lua read and change the upgrade state held by UpgradeMgr and GameMgr.
 * Readers copy current values into fresh Lua tables built from the shared LuaMgr environment, so
 * later changes do not show up in a table already handed out. The resource-version writers persist
 * their change through WriteDynamicCfgFile, while RepairGame changes only the in-memory client
 * version.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

[LuaCallCSharp()]
public class DynamicCfgCall
{
    public static String GetEntrance()
    {
        return GameMgr.RunModeData.Entrance;
    }

    public static void ClearGateway()
    {
        // Replaces the gateway with a new default GatewayServer rather than clearing its fields,
        // so GetGateway afterwards reads that object's default Tag, Ip and Port.
        UpgradeMgr.Instance.DynamicCfg.GatewayServer = new GatewayServer();
    }

    public static LuaTable GetGateway()
    {
        LuaTable gateway = LuaMgr.Instance.Env.NewTable();
        GatewayServer server = UpgradeMgr.Instance.DynamicCfg.GatewayServer;
        gateway.Set<string, int>("Tag", server.Tag);
        gateway.Set<string, string>("Ip", server.Ip);
        gateway.Set<string, int>("Port", server.Port);
        return gateway;
    }

    public static LuaTable GetDynamicCfg()
    {
        LuaTable dynamic = LuaMgr.Instance.Env.NewTable();
        // ClientVer comes from EntranceConfig, unlike the other three versions, which come from
        // DynamicCfg.
        dynamic.Set<string, int>("ClientVer", UpgradeMgr.Instance.EntranceConfig.ClientVer);
        dynamic.Set<string, int>("ResVer", UpgradeMgr.Instance.DynamicCfg.ResVer);
        dynamic.Set<string, int>("DbVer", UpgradeMgr.Instance.DynamicCfg.DbVer);
        dynamic.Set<string, int>("CfgVer", UpgradeMgr.Instance.DynamicCfg.CfgVer);
        dynamic.Set<string, int>("Platform", GameMgr.Instance.Platform);
        dynamic.Set<string, string>("Channel", PlatformUtil.Instance.getChannel());
        dynamic.Set<string, string>("DeviceId", PlatformUtil.Instance.getDeviceId());
        return dynamic;
    }
    public static void FallbackResVer()
    {
        // Steps the resource version back by one and writes it out, e.g. 5 becomes 4.
        UpgradeMgr.Instance.DynamicCfg.ResVer--;
        UpgradeMgr.Instance.WriteDynamicCfgFile();
    }

    public static void ResetResVer()
    {
        UpgradeMgr.Instance.DynamicCfg.ResVer = 0;
        UpgradeMgr.Instance.WriteDynamicCfgFile();
    }

    public static void RepairGame()
    {
        UpgradeMgr.Instance.EntranceConfig.ClientVer--;
    }

    public static Boolean IsTester()
    {
        return UpgradeMgr.Instance.IsTester;
    }

    public static String GetNoticeMsg()
    {
        return UpgradeMgr.Instance.NoticeMsg;
    }

    public static void ShowScreenLog()
    {
        if (GameMgr.Instance.Reporter)
        {
            GameMgr.Instance.Reporter.doShow();
        }
        else
        {
            Debug.LogWarning("未找到屏幕日志");
        }
    }
}
