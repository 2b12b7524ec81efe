/*
 * Converts resource run modes between ResourceRunMode values, their int codes and their names.
 * RunModeData holds startup settings that default to VirtualSystem mode.
 */
using System;

/**
 * 游戏启动模式
 */
public class RunModeConst
{
    public static string[] ResourceRunModeStr = { "无", "打包模式-AssetsBundle", "调试模式-StreamingAssets", "开发模式-AssetDatabase" };


    public static string ConvResourceRunMode(int index) {
        // Enum.ToObject accepts any int; an undefined index such as 9 comes back as the text "9".
        ResourceRunMode resourceRunMode = (ResourceRunMode)System.Enum.ToObject(typeof(ResourceRunMode), index);
        return resourceRunMode.ToString();
    }

    public static int ConvResourceRunMode(string  value)
    {
        // Null or empty maps to 0; an unknown or differently cased name makes Enum.Parse throw.
        if (string.IsNullOrEmpty(value)) {
            return 0;
        }
        return (int)Enum.Parse(typeof(ResourceRunMode), value);
    }
}

public class RunModeData
{
    public string ResourceMode { get; set; }
    public string Entrance { get; set; }
    // 游戏的标识
    public string GameTag { get; set; }
    // 本机的标识
    public string DeviceId { get; set; }
    public RunModeData() {
        ResourceMode = ResourceRunMode.VirtualSystem.ToString();
        Entrance = "";
        GameTag = "Eliminate";
        DeviceId = "";
    }
}
