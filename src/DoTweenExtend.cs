/*
 * Extension methods, exposed to Lua, that move a Transform along curves computed in C#. Each one
 * tweens a float parameter from 0 to 1 over the duration, and on every update it evaluates the
 * curve at that value and writes the position. The Bézier variants copy the x and y of their
 * points when called and force z to 0. The spiral variant samples the object's position on its
 * first update, and the spline variant walks equal slices of t between consecutive points. All but
 * the step-path variant ignore Unity's time scale, and the step-path variant wraps DOTween's own
 * path tween so Lua is called at each waypoint.
 */
using UnityEngine;
using DG.Tweening;
using XLua;

[LuaCallCSharp]
public static class DoTweenExtend
{
    /// <summary>
    /// Quadratic Bézier on one axis: (1-t)²a + 2t(1-t)b + t²c. At t=0.5 with a=0, b=10, c=0 this
    /// gives 0 + 0.5·10 + 0 = 5.
    /// </summary>
    private static float bezierat3(float a, float b, float c, float t)
    {
        return (Mathf.Pow(1 - t, 2) * a + 2 * t * (1 - t) * b + Mathf.Pow(t, 2) * c);
    }
    /// <summary>
    /// 三点二阶贝塞尔曲线
    /// </summary>
    public static Tweener DOBezier3(this Transform transform, Vector3[] controlPoints, float duration)
    {
        // Needs at least three points, and only the first three are read. Only their x and y are
        // used, because the setter writes z as 0.
        Vector3 startPos = controlPoints[0];
        Vector3 control = controlPoints[1];
        Vector3 endPos = controlPoints[2];
        float xa = startPos.x;
        float xb = control.x;
        float xc = endPos.x;
        float ya = startPos.y;
        float yb = control.y;
        float yc = endPos.y;
        float tFrom = 0f;
        // The getter always yields 0, so the tween drives t from 0 to 1. At each step the setter
        // recomputes the position from the captured coordinates.
        Tweener tweener = DOTween.To(
            () => tFrom,
            t => transform.position = new Vector3(bezierat3(xa, xb, xc, t), bezierat3(ya, yb, yc, t), 0),
            1, duration);
        // Updates ignore Unity's time scale, so the motion keeps going while time is scaled or
        // paused.
        tweener.SetUpdate(true);
        return tweener;
    }

    /// <summary>
    /// 三点二阶贝塞尔曲线
    /// </summary>
    public static Tweener DOLocalBezier3(this Transform transform, Vector3[] controlPoints, float duration)
    {
        // Same as DOBezier3 but writes localPosition, so the points are taken in the parent's
        // space.
        Vector3 startPos = controlPoints[0];
        Vector3 control = controlPoints[1];
        Vector3 endPos = controlPoints[2];
        float xa = startPos.x;
        float xb = control.x;
        float xc = endPos.x;
        float ya = startPos.y;
        float yb = control.y;
        float yc = endPos.y;
        float tFrom = 0f;
        Tweener tweener = DOTween.To(
            () => tFrom,
            t => transform.localPosition = new Vector3(bezierat3(xa, xb, xc, t), bezierat3(ya, yb, yc, t), 0),
            1, duration);
        tweener.SetUpdate(true);
        return tweener;
    }

    /// <summary>
    /// Cubic Bézier on one axis: (1-t)³a + 3t(1-t)²b + 3t²(1-t)c + t³d. At t=0 it gives a, and at
    /// t=1 it gives d.
    /// </summary>
    private static float bezierat4(float a, float b, float c, float d, float t)
    {
        return (Mathf.Pow(1 - t, 3) * a + 3 * t * (Mathf.Pow(1 - t, 2)) * b + 3 * Mathf.Pow(t, 2) * (1 - t) * c + Mathf.Pow(t, 3) * d);
    }

    /// <summary>
    /// 四点三阶贝塞尔曲线
    /// </summary>
    public static Tweener DOBezier4(this Transform transform, Vector3[] controlPoints, float duration)
    {
        // Needs at least four points: start, two controls and end. The result's z is always 0.
        Vector3 startPos = controlPoints[0];
        Vector3 control1 = controlPoints[1];
        Vector3 control2 = controlPoints[2];
        Vector3 endPos = controlPoints[3];
        float xa = startPos.x;
        float xb = control1.x;
        float xc = control2.x;
        float xd = endPos.x;
        float ya = startPos.y;
        float yb = control1.y;
        float yc = control2.y;
        float yd = endPos.y;
        float tFrom = 0f;
        Tweener tweener = DOTween.To(
            () => tFrom,
            t => transform.position = new Vector3(bezierat4(xa, xb, xc, xd, t), bezierat4(ya, yb, yc, yd, t), 0),
            1, duration);
        tweener.SetUpdate(true);
        return tweener;

    }

    /// <summary>
    /// 四点三阶贝塞尔曲线
    /// </summary>
    public static Tweener DOLocalBezier4(this Transform transform, Vector3[] controlPoints, float duration)
    {
        // Local-space version of DOBezier4, with all four points read in parent space.
        Vector3 startPos = controlPoints[0];
        Vector3 control1 = controlPoints[1];
        Vector3 control2 = controlPoints[2];
        Vector3 endPos = controlPoints[3];
        float xa = startPos.x;
        float xb = control1.x;
        float xc = control2.x;
        float xd = endPos.x;
        float ya = startPos.y;
        float yb = control1.y;
        float yc = control2.y;
        float yd = endPos.y;
        float tFrom = 0f;
        Tweener tweener = DOTween.To(
            () => tFrom,
            t => transform.localPosition = new Vector3(bezierat4(xa, xb, xc, xd, t), bezierat4(ya, yb, yc, yd, t), 0),
            1, duration);
        tweener.SetUpdate(true);
        return tweener;
    }

    /// <summary>
    /// 阿基米德
    /// </summary>
    /// <param name="circleCenter">圆心</param>
    private static Vector2 archimedes(Vector2 circleCenter, float radius, float angle, float speed, float t)
    {
        // 当前旋转角度
        float fAngle = Mathf.Deg2Rad * (angle + t * radius * speed);
        // 圆心-当前点距离
        float R = radius - t * radius;
        // At t=0 the point sits at the full radius and the start angle. As t goes to 1 the
        // distance shrinks linearly to 0 while the angle grows by t·radius·speed degrees. With
        // radius 5 and speed 72, the object turns 360 degrees while spiralling into the centre.
        float fx = R * Mathf.Cos(fAngle);
        float fy = R * Mathf.Sin(fAngle);
        return circleCenter + new Vector2(fx, fy);
    }
    /// <summary>
    /// 阿基米德
    /// </summary>
    /// <param name="circleCenter">圆心</param>
    /// <param name="speed">移速</param>
    /// <param name="duration">持续时间</param>
    public static Tweener DOArchimedes(this Transform transform, Vector3 circleCenter, float speed, float duration)
    {
        // radius and angle stay unset until the first update. They are therefore measured from
        // where the object is when the tween first runs, not when this method is called.
        bool isInited = false;
        float radius = 0f;
        float angle = 0;
        float fFrom = 0;
        Tweener tweener = DOTween.To(
        () => fFrom,
        t =>
        {
            if (!isInited)
            {
                isInited = true;
                Vector3 currPos = transform.position;
                // 圆心-当前点距离
                radius = Vector2.Distance(currPos, circleCenter);
                // 当前点与圆心夹角 
                Vector2 dir = (currPos - circleCenter).normalized;
                // Vector2.Angle returns 0..180 whichever side the point is on, so points below the
                // centre are mirrored into 180..360. A point straight below gives 90, which
                // becomes 270.
                angle = Vector2.Angle(Vector2.right, dir);
                if (currPos.y < circleCenter.y)
                {
                    angle = 360 - angle;
                }
            }
            Vector2 pos = archimedes(circleCenter, radius, angle, speed, t);
            // z is forced to 0, so any depth the object had is dropped.
            transform.position = new Vector3(pos.x, pos.y, 0);
        },
       1, duration);
        tweener.SetUpdate(true);
        return tweener;
    }

    /// <summary>
    /// 给定一个 t ∈ [0, 1) 通过插值控制点求解当前位置
    /// </summary>
    private static Vector3 cardinalSplineAt(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float tension, float t)
    {
        // Cardinal spline basis, where s = (1 - tension)/2 scales the tangents. Tension 0 gives s
        // = 0.5, the Catmull-Rom case. Tension 1 gives s = 0, so the path runs straight from p1 to
        // p2 with eased speed. The four weights sum to 1 for any t: t=0 returns p1 and t=1 returns
        // p2.
        float t2 = t * t;
        float t3 = t2 * t;

        float s = (1f - tension) / 2f;
        float b1 = s * (-t3 + 2f * t2 - t);
        float b2 = s * (-t3 + t2) + (2f * t3 - 3f * t2 + 1);
        float b3 = s * (t3 - 2f * t2 + t) + (-2f * t3 + 3f * t2);
        float b4 = s * (t3 - t2);

        float x = p0.x * b1 + p1.x * b2 + p2.x * b3 + p3.x * b4;
        float y = p0.y * b1 + p1.y * b2 + p2.y * b3 + p3.y * b4;
        float z = p0.z * b1 + p1.z * b2 + p2.z * b3 + p3.z * b4;

        return new Vector3(x, y, z);
    }
    private static int getControlPointAtIndex(Vector3[] controlPoints, int index)
    {
        // Clamps the index into 0..Length-1, so the end segments reuse the first or last point as
        // their missing neighbour.
        return Mathf.Min(controlPoints.Length - 1, Mathf.Max(index, 0));
    }

    /// <summary>
    /// N阶贝塞尔/样条曲线
    /// </summary>
    public static Tweener DOCatmullRom(this Transform transform, Vector3[] controlPoints, float tension, float duration)
    {

        // N points split t into N-1 equal slices, however far apart the points are; 5 points give
        // deltaT 0.25.
        float deltaT = 1.0f / (controlPoints.Length - 1);
        float fFrom = 0;
        Tweener tweener = DOTween.To(
        () => fFrom,
        t =>
        {
            // Picks the segment and its local parameter. With deltaT 0.25 and t 0.6, p = 2 and lt
            // = (0.6 - 0.5)/0.25 = 0.4, so the curve runs between points 2 and 3 with 1 and 4 as
            // neighbours. At t = 1, p = 4 and lt = 0, which yields the last point.
            int p = Mathf.FloorToInt(t / deltaT);
            float lt = (t - deltaT * p) / deltaT;

            Vector3 p0 = controlPoints[getControlPointAtIndex(controlPoints, p - 1)];
            Vector3 p1 = controlPoints[getControlPointAtIndex(controlPoints, p)];
            Vector3 p2 = controlPoints[getControlPointAtIndex(controlPoints, p + 1)];
            Vector3 p3 = controlPoints[getControlPointAtIndex(controlPoints, p + 2)];

            Vector3 pos = cardinalSplineAt(p0, p1, p2, p3, tension, lt);

            // Unlike the Bézier variants, this writes the full 3D world position.
            transform.position = pos;
        },
       1, duration);
        tweener.SetUpdate(true);
        return tweener;
    }

    /// <summary>
    /// 散步路线
    /// </summary>
    public static Tweener DOStepPath(this Transform transform, Vector3[] path, float time,
        LuaFunction stepHander = null, object param = null,
    PathType pathType = PathType.CatmullRom, PathMode pathMode = PathMode.Full3D,
    int resolution = 10, Color? gizmoColor = null)
    {
        // Moves in local space through DOTween's own path tween. At each waypoint change the Lua
        // handler receives the GameObject and param, and the waypoint index is not passed on.
        Tweener tweener = transform.DOLocalPath(path, time, pathType, pathMode, resolution, gizmoColor);
        tweener.OnWaypointChange((index) =>
        {
            if (stepHander != null)
                stepHander.Call(transform.gameObject, param);
        });
        return tweener;
    }
}
