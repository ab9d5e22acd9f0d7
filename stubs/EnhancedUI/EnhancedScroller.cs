// Stand-in for EnhancedUI's EnhancedScroller (EnhancedUI, EnhancedUI.EnhancedScroller). Compiled with src/ (Game.csproj),
// since its cells derive from src/'s EnhancedScrollerCellView. ReloadData asks the delegate for every cell (count,
// size, view) and keeps the views, laid one after the other from the top, under the scroller's Container; the views
// of the last load are recycled.
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI
{
    public class SmallList<T>
    {
        readonly List<T> data = new List<T>();
        public int Count => data.Count;
        public T this[int i] => data[i];
        public void Add(T item) => data.Add(item);
        public void Clear() => data.Clear();
    }
}

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScroller : MonoBehaviour
    {
        readonly List<EnhancedScrollerCellView> active = new List<EnhancedScrollerCellView>();
        readonly List<EnhancedScrollerCellView> recycled = new List<EnhancedScrollerCellView>();
        RectTransform container;

        public IEnhancedScrollerDelegate Delegate { get; set; }
        /// <summary>The object that holds the cell views (made under the scroller on first use).</summary>
        public RectTransform Container
        {
            get
            {
                if (container == null)
                {
                    container = (RectTransform)new GameObject("Container").transform;
                    container.SetParent(transform, false);
                }
                return container;
            }
        }

        public void ReloadData()
        {
            foreach (var v in active) { v.active = false; v.gameObject.SetActive(false); recycled.Add(v); }
            active.Clear();
            float offset = 0;
            for (int i = 0, n = Delegate.GetNumberOfCells(this); i < n; i++)
            {
                float size = Delegate.GetCellViewSize(this, i);
                var view = Delegate.GetCellView(this, i, i);
                view.cellIndex = i; view.dataIndex = i; view.active = true;
                view.transform.SetParent(Container, false);
                view.transform.localPosition = new Vector3(0, -offset, 0);
                view.gameObject.SetActive(true);
                active.Add(view);
                offset += size;
            }
        }

        /// <summary>A recycled view of the prefab's cellIdentifier, or a new copy of the prefab.</summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            var view = recycled.Find(v => v != null && v.cellIdentifier == cellPrefab.cellIdentifier);
            if (view != null) { recycled.Remove(view); return view; }
            view = Instantiate(cellPrefab.gameObject, Container).GetComponent<EnhancedScrollerCellView>();
            view.name = cellPrefab.name;
            return view;
        }
    }
}
