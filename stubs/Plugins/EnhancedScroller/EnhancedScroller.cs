// Stand-in for the EnhancedScroller plug-in (EnhancedUI.EnhancedScroller): a recycling vertical list whose cells a delegate supplies.
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
        /// <summary>Views with the same identifier are recycled for one another.</summary>
        public string cellIdentifier;
        [NonSerialized] public int cellIndex, dataIndex;
        [NonSerialized] public bool active;

        /// <summary>Called by EnhancedScroller.RefreshActiveCellViews; subclasses redraw their data here.</summary>
        public virtual void RefreshCellView() { }
    }

    /// <summary>
    /// Cells are laid out top to bottom (size from the delegate, `spacing` between them) in a "Container"
    /// child; only cells inside the scroller's rect [ScrollPosition, ScrollPosition + height] have views.
    /// </summary>
    public class EnhancedScroller : MonoBehaviour
    {
        public enum TweenType
        {
            immediate, linear, spring,
            easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
            easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
            easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
            easeInCirc, easeOutCirc, easeInOutCirc, easeInBounce, easeOutBounce, easeInOutBounce,
            easeInBack, easeOutBack, easeInOutBack, easeInElastic, easeOutElastic, easeInOutElastic
        }

        public float spacing;
        public IEnhancedScrollerDelegate Delegate { get; set; }

        RectTransform container;
        float[] starts = { 0f };
        float position;
        readonly List<EnhancedScrollerCellView> activeViews = new List<EnhancedScrollerCellView>();
        readonly List<EnhancedScrollerCellView> recycled = new List<EnhancedScrollerCellView>();

        public int NumberOfCells { get { return starts.Length - 1; } }
        float ViewSize { get { var rt = GetComponent<RectTransform>(); return rt != null ? rt.rect.height : 0f; } }
        float ContentSize { get { return NumberOfCells == 0 ? 0f : starts[NumberOfCells] - spacing; } }

        /// <summary>
        /// Only this setter and JumpToDataIndex, which goes through it, scroll this stub; the
        /// plug-in also scrolls when the user drags its ScrollRect, which this stub neither
        /// requires nor reads.
        /// </summary>
        public float ScrollPosition
        {
            get { return position; }
            set { position = Mathf.Clamp(value, 0f, Mathf.Max(0f, ContentSize - ViewSize)); Layout(); }
        }

        /// <summary>Asks the delegate for the cells again and shows those at scrollPositionFactor (0 top .. 1 bottom).</summary>
        public void ReloadData(float scrollPositionFactor = 0f)
        {
            foreach (var v in activeViews) Recycle(v);
            activeViews.Clear();
            int n = Delegate.GetNumberOfCells(this);
            starts = new float[n + 1];
            for (int i = 0; i < n; i++) starts[i + 1] = starts[i] + Delegate.GetCellViewSize(this, i) + spacing;
            ScrollPosition = scrollPositionFactor * Mathf.Max(0f, ContentSize - ViewSize);
        }

        /// <summary>A recycled view with the prefab's cellIdentifier, or a new copy of the prefab.</summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            var v = recycled.Find(c => c.cellIdentifier == cellPrefab.cellIdentifier);
            if (v == null) return Instantiate(cellPrefab, Container);
            recycled.Remove(v);
            v.gameObject.SetActive(true);
            return v;
        }

        public void RefreshActiveCellViews() { foreach (var v in activeViews) v.RefreshCellView(); }

        /// <summary>Scrolls so the cell's point cellOffset (0 top .. 1 bottom) lies at the scroller's point scrollerOffset.</summary>
        public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true,
            TweenType tweenType = TweenType.immediate, float tweenTime = 0f, Action jumpComplete = null)
        {
            float size = starts[dataIndex + 1] - starts[dataIndex] - spacing;
            float target = starts[dataIndex] + cellOffset * size - scrollerOffset * ViewSize - (useSpacing && dataIndex > 0 ? spacing : 0f);
            if (tweenType == TweenType.immediate || tweenTime <= 0f)
            {
                ScrollPosition = target;
                if (jumpComplete != null) jumpComplete();
                return;
            }
            float from = position;
            bool spring = tweenType == TweenType.spring;
            new Tweener(tweenTime, this, null, (k, n) => ScrollPosition = from + (target - from) * (spring ? Spring(k) : k))
                .SetEase(tweenType == TweenType.linear || spring ? Ease.Linear : (Ease)Enum.Parse(typeof(Ease), tweenType.ToString().Substring(4)))
                .OnComplete(() => { if (jumpComplete != null) jumpComplete(); });
        }

        static float Spring(float t)
        {
            return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
        }

        RectTransform Container
        {
            get
            {
                if (container != null) return container;
                var go = new GameObject("Container");
                container = go.AddComponent<RectTransform>();
                container.SetParent(transform, false);
                container.anchorMin = new Vector2(0f, 1f); container.anchorMax = Vector2.one; container.pivot = new Vector2(0.5f, 1f);
                return container;
            }
        }

        /// <summary>
        /// This stub lays cells out top to bottom only; the plug-in also offers a horizontal scroll
        /// direction and looping, and this stub has neither.
        /// </summary>
        void Layout()
        {
            var c = Container;
            c.sizeDelta = new Vector2(0f, ContentSize);
            c.anchoredPosition = new Vector2(0f, position);
            float end = position + ViewSize;
            foreach (var v in activeViews.ToArray())
                if (!Visible(v.dataIndex, end)) { Recycle(v); activeViews.Remove(v); }
            for (int i = 0; i < NumberOfCells; i++)
            {
                if (!Visible(i, end) || activeViews.Exists(v => v.dataIndex == i)) continue;
                var view = Delegate.GetCellView(this, i, i);
                view.dataIndex = view.cellIndex = i;
                view.active = true;
                var rt = view.GetComponent<RectTransform>() ?? view.gameObject.AddComponent<RectTransform>();
                rt.SetParent(c, false);
                rt.anchorMin = new Vector2(0f, 1f); rt.anchorMax = Vector2.one; rt.pivot = new Vector2(0.5f, 1f);
                rt.sizeDelta = new Vector2(0f, starts[i + 1] - starts[i] - spacing);
                rt.anchoredPosition = new Vector2(0f, -starts[i]);
                activeViews.Add(view);
            }
        }

        bool Visible(int i, float end) { return starts[i + 1] - spacing > position && starts[i] < end; }

        void Recycle(EnhancedScrollerCellView v)
        {
            v.active = false;
            v.gameObject.SetActive(false);
            recycled.Add(v);
        }
    }
}
