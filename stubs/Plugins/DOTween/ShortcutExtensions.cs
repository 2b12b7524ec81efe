// Stand-in for DOTween's shortcut extensions (DG.Tweening): Transform moves, scale, rotation, shake and paths, Material colour.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener Vector(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            Vector3 from = Vector3.zero;
            return new Tweener(duration, target, () => from = get(), (k, n) => set(from + (end - from) * (k + n)));
        }

        /// <summary>
        /// DOTween's DOMove and DOLocalMove also take a snapping argument, which this stub lacks.
        /// </summary>
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration)
        {
            return Vector(t, () => t.position, v => t.position = v, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration)
        {
            return Vector(t, () => t.localPosition, v => t.localPosition = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return Vector(t, () => t.localScale, v => t.localScale = v, endValue, duration);
        }

        /// <summary>Fast turns each Euler angle the short way; FastBeyond360 goes straight to the given angles; the AxisAdd modes add them.</summary>
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // In this stub both AxisAdd modes simply add endValue to the local Euler angles,
            // whereas DOTween's WorldAxisAdd adds the rotation around world axes.
            Vector3 from = Vector3.zero, delta = Vector3.zero;
            return new Tweener(duration, t, () =>
            {
                from = t.localEulerAngles;
                if (mode == RotateMode.Fast)
                    delta = new Vector3(Mathf.DeltaAngle(from.x, endValue.x), Mathf.DeltaAngle(from.y, endValue.y), Mathf.DeltaAngle(from.z, endValue.z));
                else delta = mode == RotateMode.FastBeyond360 ? endValue - from : endValue;
            }, (k, n) => t.localEulerAngles = from + delta * (k + n));
        }

        /// <summary>Shakes localPosition through vibrato·duration random offsets that fade out, ending where it began.</summary>
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10)
        {
            // This stub has no randomness, snapping or fadeOut parameters and always fades the
            // shake out, unlike DOTween's DOShakePosition, which takes all three.
            var rnd = new System.Random();
            int n = Math.Max(2, (int)(vibrato * duration));
            var offsets = new Vector3[n + 1];
            for (int i = 1; i < n; i++)
            {
                var dir = new Vector3((float)rnd.NextDouble() * 2 - 1, (float)rnd.NextDouble() * 2 - 1, (float)rnd.NextDouble() * 2 - 1);
                offsets[i] = dir.normalized * strength * (1f - (float)i / n);
            }
            Vector3 origin = Vector3.zero;
            return new Tweener(duration, t, () => origin = t.localPosition, (k, loop) =>
            {
                float f = Mathf.Clamp01(k) * n;
                int i = Math.Min((int)f, n - 1);
                t.localPosition = origin + Vector3.Lerp(offsets[i], offsets[i + 1], f - i);
            }).SetEase(Ease.Linear);
        }

        /// <summary>
        /// pathMode and gizmoColor are accepted but ignored here, whereas DOTween uses gizmoColor
        /// to draw the path in the editor's scene view.
        /// </summary>
        public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            return Path(t, () => t.position, v => t.position = v, path, duration, pathType, resolution);
        }

        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            return Path(t, () => t.localPosition, v => t.localPosition = v, path, duration, pathType, resolution);
        }

        /// <summary>
        /// Moves at constant speed along the path from the current position through the waypoints (straight
        /// lines, or a Catmull-Rom curve sampled `resolution` times per segment). Waypoint 0 is the start;
        /// OnWaypointChange gets the index of the last waypoint reached.
        /// </summary>
        static Tweener Path(Transform t, Func<Vector3> get, Action<Vector3> set, Vector3[] waypoints, float duration, PathType type, int resolution)
        {
            var points = new List<Vector3>();
            var length = new List<float>();
            var wpLength = new float[waypoints.Length + 1];
            Vector3 shift = Vector3.zero;
            int current = -1;
            Tweener tw = null;
            tw = new Tweener(duration, t, () =>
            {
                points.Clear(); length.Clear();
                var wp = new Vector3[waypoints.Length + 1];
                wp[0] = get();
                Array.Copy(waypoints, 0, wp, 1, waypoints.Length);
                shift = wp[wp.Length - 1] - wp[0];
                int res = type == PathType.Linear ? 1 : Math.Max(1, resolution);
                for (int s = 0; s < wp.Length - 1; s++)
                    for (int k = 0; k < res; k++)
                    {
                        Vector3 p0 = wp[Math.Max(s - 1, 0)], p1 = wp[s], p2 = wp[s + 1], p3 = wp[Math.Min(s + 2, wp.Length - 1)];
                        points.Add(res == 1 ? p1 : CatmullRom(p0, p1, p2, p3, (float)k / res));
                    }
                points.Add(wp[wp.Length - 1]);
                length.Add(0f);
                for (int i = 1; i < points.Count; i++) length.Add(length[i - 1] + Vector3.Distance(points[i - 1], points[i]));
                for (int i = 0; i < wp.Length; i++) wpLength[i] = length[i * res];
            }, (k, loops) =>
            {
                float d = Mathf.Clamp01(k) * length[length.Count - 1];
                int i = 0;
                while (i < points.Count - 2 && length[i + 1] < d) i++;
                float seg = length[i + 1] - length[i];
                set(Vector3.LerpUnclamped(points[i], points[i + 1], seg > 0 ? (d - length[i]) / seg : 1f) + shift * loops);
                int reached = 0;
                while (reached < wpLength.Length - 1 && wpLength[reached + 1] <= d + 1e-4f) reached++;
                if (reached != current) { current = reached; if (tw.onWaypointChange != null) tw.onWaypointChange(reached); }
            });
            return tw;
        }

        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (t * t) + (3f * p1 - p0 - 3f * p2 + p3) * (t * t * t));
        }

        public static Tweener DOColor(this Material m, Color endValue, float duration)
        {
            Color from = Color.black;
            return new Tweener(duration, m, () => from = m.color, (k, n) => m.color = from + (endValue - from) * (k + n));
        }
    }
}
