// Stand-in for UnityEngine's Transform and RectTransform: hierarchy and positions computed through the parent chain.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] Transform parentT;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        internal virtual void CopyLocalFrom(Transform o) { lp = o.lp; lr = o.lr; ls = o.ls; }

        public virtual Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }
        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentT == null ? lr : parentT.rotation * lr; }
            set { lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls); } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = lr * Vector3.Scale(ls, p) + localPosition;
            return parentT == null ? v : parentT.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = (parentT == null ? p : parentT.InverseTransformPoint(p)) - localPosition;
            v = Quaternion.Inverse(lr) * v;
            return new Vector3(ls.x != 0 ? v.x / ls.x : 0, ls.y != 0 ? v.y / ls.y : 0, ls.z != 0 ? v.z / ls.z : 0);
        }
        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            Vector3 wp = position, wl = lossyScale; Quaternion wr = rotation;
            bool was = gameObject.activeInHierarchy;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var pl = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(pl.x != 0 ? wl.x / pl.x : 0, pl.y != 0 ? wl.y / pl.y : 0, pl.z != 0 ? wl.z / pl.z : 0);
            }
            if (was != gameObject.activeInHierarchy) EngineLoop.Activate(gameObject, !was);
        }
        internal void SetParentRaw(Transform p)
        {
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
        }

        List<Transform> Siblings
        {
            get
            {
                if (parentT != null) return parentT.children;
                var roots = new List<Transform>();
                foreach (var go in EngineLoop.objects) if (go.transform.parentT == null) roots.Add(go.transform);
                return roots;
            }
        }
        public int GetSiblingIndex() { return Siblings.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place in this stub; Unity reorders it among the scene's root
            // objects.
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this);
        }

        // Finds a descendant by a path of child names separated by '/'.
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part == "") continue;
                var next = t.children.Find(c => c.name == part);
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    // Position is the pivot point; world units are screen pixels for UI.
    public sealed class RectTransform : Transform
    {
        Vector2 anchorMinV = new Vector2(0.5f, 0.5f), anchorMaxV = new Vector2(0.5f, 0.5f), anchoredPos, sizeDeltaV = new Vector2(100f, 100f), pivotV = new Vector2(0.5f, 0.5f);

        internal override void CopyLocalFrom(Transform o)
        {
            var r = o as RectTransform;
            if (r == null) { base.CopyLocalFrom(o); return; }
            lr = r.lr; ls = r.ls; lp = r.lp;
            anchorMinV = r.anchorMinV; anchorMaxV = r.anchorMaxV; anchoredPos = r.anchoredPos; sizeDeltaV = r.sizeDeltaV; pivotV = r.pivotV;
        }

        Rect ParentRect { get { var p = parent as RectTransform; return p != null ? p.rect : new Rect(); } }
        // The point in the parent's space that anchoredPosition is measured from.
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var a = new Vector2(anchorMinV.x + (anchorMaxV.x - anchorMinV.x) * pivotV.x, anchorMinV.y + (anchorMaxV.y - anchorMinV.y) * pivotV.y);
                return pr.min + Vector2.Scale(pr.size, a);
            }
        }
        public override Vector3 localPosition
        {
            get { var v = AnchorReference + anchoredPos; return new Vector3(v.x, v.y, lp.z); }
            set { anchoredPos = (Vector2)value - AnchorReference; lp.z = value.z; }
        }
        public Vector2 anchoredPosition { get { return anchoredPos; } set { anchoredPos = value; } }
        public Vector2 sizeDelta { get { return sizeDeltaV; } set { sizeDeltaV = value; } }
        public Vector2 anchorMin { get { return anchorMinV; } set { anchorMinV = value; } }
        public Vector2 anchorMax { get { return anchorMaxV; } set { anchorMaxV = value; } }
        public Vector2 pivot { get { return pivotV; } set { pivotV = value; } }
        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentRect.size, anchorMaxV - anchorMinV) + sizeDeltaV;
                return new Rect(-pivotV.x * size.x, -pivotV.y * size.y, size.x, size.y);
            }
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }
}
