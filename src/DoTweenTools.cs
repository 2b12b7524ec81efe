/*
 * Static helpers, exposed to Lua, that build DOTween tweens and sequences on GameObjects,
 * materials, canvas groups and plain numbers, and report back through Lua callbacks. Most helpers
 * create the tween, apply ease, loops and delay as given, and attach an OnComplete that calls the
 * Lua function with the target and a caller-supplied param. Passing asSequence true leaves that
 * callback off, so the tween can be appended to a Sequence from CreateSequence, whose own
 * completion callback fires instead. Tof and Toi drive a captured local value and stream it to Lua
 * with a flag of 0 while running and 1 at the end.
 */
using UnityEngine;
using UnityEngine.Playables;
using DG.Tweening;
using XLua;
using UnityEngine.UI;

[LuaCallCSharp]
public class DoTweenTools {
    // 移动Chess
    public static Tweener DOLocalMove(GameObject go, Vector3 endValue, float time, LuaFunction completeHander, object param, Ease easeType)
    {
        // No SetUpdate call here, unlike the scale and rotation helpers, so this move uses
        // DOTween's default update settings.
        Tweener localMove = go.transform.DOLocalMove(endValue, time);
        localMove.SetEase(easeType);
        // The Lua callback receives the GameObject and param, and a null handler makes completion
        // silent.
        localMove.OnComplete(() =>
        {
            if(completeHander!=null)
                completeHander.Call(go, param);
        });
        return localMove;
    }
    // 移动Chess
    public static Tweener DOMove(GameObject go, Vector3 endValue, float time, LuaFunction completeHander, object param, Ease easeType)
    {
        Tweener tweener = go.transform.DOMove(endValue, time);
        tweener.SetEase(easeType);
        tweener.OnComplete(() =>
        {
            if (completeHander != null)
                completeHander.Call(go, param);
        });
        return tweener;
    }
    // 缩放物体
    public static Tweener DOScale(GameObject go, Vector3 endValue, float time, LuaFunction completeHander = null,
    object param = null, Ease easeType = Ease.Linear, int loop = 0, int loopType = (int)LoopType.Restart,
    bool asSequence = false, float delay = 0)
    {
        Tweener tweener = go.transform.DOScale(endValue, time);
        tweener.SetUpdate(true);
        tweener.SetEase(easeType);
        // loopType is an int so Lua can pass the LoopType value directly, and a loop count of -1
        // repeats forever.
        tweener.SetLoops(loop, (LoopType)loopType);
        tweener.SetDelay(delay);
        // When the tween is meant for a Sequence, no OnComplete is attached and completion is left
        // to the Sequence's callback.
        if (!asSequence)
        {
            tweener.OnComplete(() =>
            {
                if (completeHander != null)
                    completeHander.Call(go, param);
            });
        }
        return tweener;
    }
    // 旋转物体
    public static Tweener DORotation(GameObject go, Vector3 endValue, float time, LuaFunction completeHander = null,
    object param = null, Ease easeType = Ease.Linear, int loop = 0, int loopType = (int)LoopType.Restart,
    bool asSequence = false, float delay = 0, int rotateMode = 0)
    {
        // Rotates in local Euler angles. rotateMode is an int cast to RotateMode, so the default 0
        // selects RotateMode.Fast.
        Tweener tweener = go.transform.DOLocalRotate(endValue, time, (RotateMode)rotateMode);
        tweener.SetUpdate(true);
        tweener.SetEase(easeType);
        tweener.SetLoops(loop, (LoopType)loopType);
        tweener.SetDelay(delay);
        if (!asSequence)
        {
            tweener.OnComplete(() =>
            {
                if (completeHander != null)
                    completeHander.Call(go, param);
            });
        }
        return tweener;
    }
    // 单次震动物体
    public static Tweener DOShakePosition(GameObject go, float time, LuaFunction completeHander = null,
    object param = null, float strength = 1, int vibrato = 10, bool asSequence = false,
    float delay = 0)
    {
        // Shakes the world position around its current value, where strength is the largest offset
        // and vibrato the number of shakes.
        Tweener tweener = go.transform.DOShakePosition(time, strength, vibrato);
        tweener.SetUpdate(true);
        tweener.SetDelay(delay);
        if (!asSequence)
        {
            tweener.OnComplete(() =>
            {
                if (completeHander != null)
                    completeHander.Call(go, param);
            });
        }
        return tweener;
    }
    // 变色
    public static Tweener DOColor(Material mat, Color endValue, float time, LuaFunction completeHander = null,
    object param = null, bool asSequence = false, float delay = 0)
    {
        Tweener tweener = mat.DOColor(endValue, time);
        tweener.SetUpdate(true);
        tweener.SetDelay(delay);
        if (!asSequence)
        {
            tweener.OnComplete(() =>
            {
                // Completion passes the material, not a GameObject, as the first argument.
                if (completeHander != null)
                    completeHander.Call(mat, param);
            });
        }
        return tweener;
    }
    // 2个float值变化
    public static Tweener Tof(float fFrom, float fTo, float fDuration, LuaFunction onUpdate = null, Ease easeType = Ease.Linear)
    {
        float fValue = fFrom;
        // The tween writes into fValue, a captured local, rather than into any object. The lambdas
        // keep that local alive for as long as the tween holds them.
        Tweener tweener = DOTween.To(() => { return fValue; }, x => { fValue = x; }, fTo, fDuration);
        tweener.SetEase(easeType);
        tweener.SetUpdate(true);
        if (onUpdate != null)
        {
            tweener.OnUpdate(() =>
            {
                // Each update sends the current value to Lua with flag 0.
                onUpdate.Call(fValue, 0);
            });
        }
        tweener.OnComplete(() =>
        {
            // Sets the exact end value before the final call, so the last value Lua receives is
            // fTo, flagged 1.
            fValue = fTo;
            if (onUpdate != null)
            {
                onUpdate.Call(fValue, 1);
            }
        });
        return tweener;
    }
    // 2个int值变化
    public static Tweener Toi(int iFrom, int iTo, float fDuration, LuaFunction onUpdate = null, Ease easeType = Ease.Linear)
    {
        int iValue = iFrom;
        // Same as Tof but uses DOTween's int overload, so the values passed to Lua are whole
        // numbers.
        Tweener tweener = DOTween.To(() => { return iValue; }, x => { iValue = x; }, iTo, fDuration);
        tweener.SetEase(easeType);
        tweener.SetUpdate(true);
        if (onUpdate != null)
        {
            tweener.OnUpdate(() =>
            {
                onUpdate.Call(iValue, 0);
            });
        }
        tweener.OnComplete(() =>
        {
            iValue = iTo;
            if (onUpdate != null)
            {
                onUpdate.Call(iValue, 1);
            }
        });
        return tweener;
    }
    // 创建动线
    public static AnimationCurve CreateAnimationCurve(int count, float[] times, float[] values,
        float[] inTangents = null, float[] outTangents = null)
    {
        // Each supplied array must hold exactly count entries. Tangent arrays may be null, in
        // which case those tangents keep what the two-argument Keyframe constructor set. On a
        // mismatch an error is logged and null is returned, so callers must check the result.
        if (count != times.Length || count != values.Length ||
            (inTangents != null && count != inTangents.Length) ||
            (outTangents != null && count != outTangents.Length))
        {
            _l.e("DoTweenTools.CreateAnimationCurve 关键帧数量与传入参数数量不匹配，请检查参数");
            return null;
        }
        Keyframe[] keyFrames = new Keyframe[count];
        for (int i = 0; i < count; i++)
        {
            // Keyframe is a struct, so the tangents are written through the array element itself
            // rather than a copy.
            keyFrames[i] = new Keyframe(times[i], values[i]);
            if (inTangents != null)
            {
                keyFrames[i].inTangent = inTangents[i];
            }
            if (outTangents != null)
            {
                keyFrames[i].outTangent = outTangents[i];
            }
        }
        return new AnimationCurve(keyFrames);
    }

    // 创建序列
    public static Sequence CreateSequence(LuaFunction completeHander, object param, object obj)
    {
        // The completion handler gets obj and param, so the caller chooses what Lua sees as the
        // target.
        Sequence tweener = DOTween.Sequence();
        tweener.OnComplete(() =>
        {
            if (completeHander != null)
                completeHander.Call(obj, param);
        });
        return tweener;
    }
    // 加入序列
    public static void SeAppendTw(Sequence se, Tweener tw)
    {
        // Append places tw after everything already in se, so the order of calls sets the order of
        // play.
        se.Append(tw);
    }
    // 停止tweener
    public static void KillTweener(Tweener tw)
    {
        tw.Kill();
    }
    // 添加回调事件
    public static void CallFunC(Sequence se, LuaFunction completeHander, object param)
    {
        // Inserts the callback at the current end of the sequence. Unlike the other handlers, it
        // passes only param.
        se.AppendCallback(() =>
        {
            if (completeHander != null)
                completeHander.Call(param);
        });
    }
    // 曲线运动 start-第一个控制点-end
    public static Tweener DOCurve(GameObject go, Vector3 start, Vector3 control, Vector3 end,
                float time, LuaFunction completeHander = null,
                object param = null, PathType pathType = PathType.CatmullRom,
                PathMode pathMode = PathMode.Full3D,
                int resolution = 10, Color? gizmoColor = null)
    {
        // Three points; with the default CatmullRom path type the object passes through the
        // control point rather than being pulled toward it.
        Vector3[] path = new Vector3[]
        {
            start,control,end
        };
        Tweener tweener = go.transform.DOPath(path, time, pathType, pathMode, resolution, gizmoColor);
        tweener.OnComplete(() =>
        {
            if (completeHander != null)
                completeHander.Call(go, param);
        });
        return tweener;
    }

    // 曲线运动 start-第一个控制点-end
    public static Tweener DOLocalCurve(GameObject go, Vector3 start, Vector3 control, Vector3 end,
                float time, LuaFunction completeHander = null,
                object param = null, PathType pathType = PathType.CatmullRom,
                PathMode pathMode = PathMode.Full3D,
                int resolution = 10, Color? gizmoColor = null)
    {
        Vector3[] path = new Vector3[]
        {
            start,control,end
        };
        // Local-space version of DOCurve, with the points taken relative to the parent.
        Tweener tweener = go.transform.DOLocalPath(path, time, pathType, pathMode, resolution, gizmoColor);
        tweener.OnComplete(() =>
        {
            if (completeHander != null)
                completeHander.Call(go, param);
        });
        return tweener;
    }
    public static Tweener DOAlpha(CanvasGroup cg, float endAlpha, float time)
    {
        // Returns a bare tween on the group's alpha with no ease, update mode or callback set
        // here, so DOTween's defaults apply.
        return DOTween.To(() => { return cg.alpha; }, x => { cg.alpha = x; }, endAlpha, time);
    }
}
