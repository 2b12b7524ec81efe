/*
 * Computes static screen-fit values from the current Screen size against a 1334 by 750 design, in
 * landscape or portrait. One of the Init methods must run before the values are read.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenMgr
{
    public static float BgScaleRate { get; set; }
    //设计尺寸
    public static Rect DesignSize { get; set; }
    //设计屏幕比
    public static float DesignScreenRate { get; set; }
    //屏幕尺寸
    public static Rect ScreenSize { get; set; }
    //屏幕比
    public static float ScreenRate { get; set; }
    //屏幕类型 1==设计屏幕比  2>设计屏幕比 宽超出 3<设计屏幕比 长超出
    public static int ScreenType { get; set; }

    //是否长屏应用
    public static bool IsFullScreen { get; set; }

    public static void InitHorizontal()
    {
        //计算缩放比
        DesignSize = new Rect(0, 0, 1334, 750);
        DesignScreenRate = DesignSize.width / DesignSize.height;
        ScreenSize = new Rect(0, 0, Screen.width, Screen.height);
        ScreenRate = ScreenSize.width / ScreenSize.height;


        ScreenType = 1;
        if (ScreenRate > DesignScreenRate)
        {
            ScreenType = 2;
        }
        else if (ScreenRate < DesignScreenRate)
        {
            ScreenType = 3;
        }

        BgScaleRate = 1;
        //背景图最小缩放尺寸
        if (ScreenType == 2)
        {
            // Equal to ScreenRate / DesignScreenRate. A 2436x1125 screen has rate 2.165 against
            // 1.779, giving about 1.217, so GetBgSize returns about 1624x913.
            BgScaleRate = DesignSize.height / ScreenSize.height * ScreenSize.width / DesignSize.width;
        }
        else if (ScreenType == 3)
        {
            // Equal to DesignScreenRate / ScreenRate. A 2048x1536 screen, rate 1.333, gives about
            // 1.334.
            BgScaleRate = DesignSize.width / ScreenSize.width * ScreenSize.height / DesignSize.height;
        }

        // Checks the long-side-over-short-side ratio: 2436/1125 = 2.165 passes, while the design's
        // own 1.779 does not.
        IsFullScreen = ScreenRate >= 1.8;
    }
    public static void InitVertical()
    {
        DesignSize = new Rect(0, 0, 750, 1334);
        // Portrait mirrors landscape with height over width, so both ratios stay above 1 and
        // ScreenType keeps the same meaning for the long side.
        DesignScreenRate = DesignSize.height / DesignSize.width;
        ScreenSize = new Rect(0, 0, Screen.width, Screen.height);
        ScreenRate = ScreenSize.height / ScreenSize.width;


        ScreenType = 1;
        if (ScreenRate > DesignScreenRate)
        {
            ScreenType = 2;
        }
        else if (ScreenRate < DesignScreenRate)
        {
            ScreenType = 3;
        }
        BgScaleRate = 1;
        //背景图最小缩放尺寸
        if (ScreenType == 2)
        {
            BgScaleRate = DesignSize.width / ScreenSize.width * ScreenSize.height / DesignSize.height;
        }
        else if (ScreenType == 3)
        {
            BgScaleRate = DesignSize.height / ScreenSize.height * ScreenSize.width / DesignSize.width;
        }
        _l.l("DesignScreenRate:{0},ScreenRate:{1},ScreenType:{2},BgScaleRate:{3}", DesignScreenRate, ScreenRate, ScreenType, BgScaleRate);
        IsFullScreen = ScreenRate >= 1.8;
    }


    //设计尺寸下的背景size
    public static Vector2 GetBgSize()
    {
        // Background size in design units after scaling. It equals the design size while
        // ScreenType is 1.
        return new Vector2(DesignSize.width * BgScaleRate, DesignSize.height * BgScaleRate);
    }


}
