// Stand-in for UnityEngine's 2D physics: axis-aligned box colliders, point queries and trigger-enter messages.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> enabledColliders = new List<Collider2D>();
        public Vector2 offset;
        public bool isTrigger;

        void OnEnable() { enabledColliders.Add(this); FrameRunner.Ensure(); }
        void OnDisable() { enabledColliders.Remove(this); }

        internal abstract Vector2 localSize { get; }

        // World-space box: centred on the transform point of the offset, sized by the lossy scale (rotation ignored).
        public Bounds bounds
        {
            get
            {
                var s = Vector3.Scale(localSize, transform.lossyScale);
                return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 0f));
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            var b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 localSize { get { return size; } }
    }

    public static class Physics2D
    {
        static readonly HashSet<KeyValuePair<Collider2D, Collider2D>> touching = new HashSet<KeyValuePair<Collider2D, Collider2D>>();

        static bool Live(Collider2D c) { return c && c.isActiveAndEnabled; }

        /// <summary>The first active collider whose box holds the point, or null.</summary>
        public static Collider2D OverlapPoint(Vector2 point)
        {
            foreach (var c in Collider2D.enabledColliders) if (Live(c) && c.OverlapPoint(point)) return c;
            return null;
        }

        // Once a frame: pairs of boxes on different objects, one a trigger, that start to overlap get
        // OnTriggerEnter2D(other) sent to the components of both objects.
        internal static void Step()
        {
            var live = Collider2D.enabledColliders.FindAll(Live);
            var now = new HashSet<KeyValuePair<Collider2D, Collider2D>>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if ((!a.isTrigger && !b.isTrigger) || a.gameObject == b.gameObject) continue;
                    Bounds ba = a.bounds, bb = b.bounds;
                    if (ba.min.x > bb.max.x || bb.min.x > ba.max.x || ba.min.y > bb.max.y || bb.min.y > ba.max.y) continue;
                    var pair = new KeyValuePair<Collider2D, Collider2D>(a, b);
                    now.Add(pair);
                    if (touching.Contains(pair)) continue;
                    Send(a, b);
                    if (Live(a) && Live(b)) Send(b, a);
                }
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Send(Collider2D to, Collider2D other)
        {
            foreach (var c in to.gameObject.GetComponents<MonoBehaviour>())
                if (c && Live(to)) EngineLoop.Invoke(c, "OnTriggerEnter2D", other);
        }
    }
}
