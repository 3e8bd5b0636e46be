// Replacement for the LoopScrollRect package: a scroll list that keeps only the cells in view.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// This replacement reads no drag, scroll-wheel or touch input and has no inertia or elastic
    /// overscroll, unlike the package's scroll rect; the content moves only when code sets
    /// verticalNormalizedPosition or calls RefillCells.
    /// </summary>
    public abstract class LoopScrollRect : UIBehaviour
    {
        // Each cell is a copy of prefab under content, sent ScrollCellIndex(row index).
        public GameObject prefab;
        public int totalCount;
        public RectTransform content;

        protected float threshold = 0;
        protected int directionSign = -1;
        protected GridLayoutGroup m_GridLayout;
        protected int itemTypeStart = 0;
        protected int itemTypeEnd = 0;
        protected Bounds m_ContentBounds;
        protected Bounds m_ViewBounds;

        readonly List<RectTransform> cells = new List<RectTransform>();
        readonly List<int> rowCounts = new List<int>();
        readonly List<float> rowSizes = new List<float>();
        float contentSize;

        protected abstract float GetSize(RectTransform item);
        protected abstract float GetDimension(Vector2 vector);
        protected abstract Vector2 GetVector(float value);
        protected abstract bool UpdateItems(Bounds viewBounds, Bounds contentBounds);

        protected RectTransform viewRect => GetComponent<RectTransform>();

        protected float contentSpacing => m_GridLayout != null ? GetDimension(m_GridLayout.spacing) : 0;

        protected int contentConstraintCount =>
            m_GridLayout != null && m_GridLayout.constraint == GridLayoutGroup.Constraint.FixedColumnCount
                ? Mathf.Max(1, m_GridLayout.constraintCount) : 1;

        // Distance the content has moved forward (down the list) from the first cell kept.
        float scroll
        {
            get => -directionSign * GetDimension(content.anchoredPosition);
            set => content.anchoredPosition = GetVector(-directionSign * value);
        }

        float viewSize
        {
            get
            {
                var r = viewRect;
                float s = GetDimension(r.rect.size);
                return s > 0 ? s : GetDimension(r.sizeDelta);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (content != null) m_GridLayout = content.GetComponent<GridLayoutGroup>();
        }

        protected virtual void LateUpdate()
        {
            if (content != null) Sync();
        }

        public float verticalNormalizedPosition
        {
            get
            {
                float avg = AverageRow(), span = Rows(totalCount) * avg - viewSize;
                if (span <= 0) return 1;
                return Mathf.Clamp01(1 - (itemTypeStart / contentConstraintCount * avg + scroll) / span);
            }
            set
            {
                if (cells.Count == 0) RefillCells();
                float avg = AverageRow(), span = Rows(totalCount) * avg - viewSize;
                if (avg <= 0 || span <= 0) return;
                float target = (1 - Mathf.Clamp01(value)) * span;
                int row = Mathf.Min((int)(target / avg), Mathf.Max(0, Rows(totalCount) - 1));
                RefillCells(row * contentConstraintCount);
                scroll = target - row * avg;
                Sync();
            }
        }

        public void RefillCells(int offset = 0)
        {
            RemoveAll();
            if (content == null) return;
            m_GridLayout = content.GetComponent<GridLayoutGroup>();
            int n = contentConstraintCount;
            offset = Mathf.Clamp(offset, 0, Mathf.Max(0, totalCount - 1));
            itemTypeStart = itemTypeEnd = offset - offset % n;
            scroll = 0;
            Sync();
        }

        protected float NewItemAtStart()
        {
            if (itemTypeStart <= 0 || prefab == null) return 0;
            int n = Mathf.Min(contentConstraintCount, itemTypeStart);
            for (int k = 1; k <= n; k++)
                cells.Insert(0, NewCell(itemTypeStart - k, true));
            itemTypeStart -= n;
            float size = Measure(cells[0]);
            rowCounts.Insert(0, n);
            rowSizes.Insert(0, size);
            contentSize += size;
            scroll += size;
            return size;
        }

        protected float NewItemAtEnd()
        {
            if (itemTypeEnd >= totalCount || prefab == null) return 0;
            int n = Mathf.Min(contentConstraintCount, totalCount - itemTypeEnd);
            int first = cells.Count;
            for (int k = 0; k < n; k++)
                cells.Add(NewCell(itemTypeEnd + k, false));
            itemTypeEnd += n;
            float size = Measure(cells[first]);
            rowCounts.Add(n);
            rowSizes.Add(size);
            contentSize += size;
            return size;
        }

        // A row goes only once it is wholly out of view.
        protected float DeleteItemAtStart()
        {
            if (rowCounts.Count == 0 || rowSizes[0] > scroll) return 0;
            float size = rowSizes[0];
            int n = rowCounts[0];
            for (int k = 0; k < n; k++) Destroy(cells[k].gameObject);
            cells.RemoveRange(0, n);
            rowCounts.RemoveAt(0);
            rowSizes.RemoveAt(0);
            itemTypeStart += n;
            contentSize -= size;
            scroll -= size;
            return size;
        }

        protected float DeleteItemAtEnd()
        {
            int last = rowCounts.Count - 1;
            if (last < 0 || contentSize - rowSizes[last] - scroll < viewSize) return 0;
            float size = rowSizes[last];
            int n = rowCounts[last];
            for (int k = cells.Count - n; k < cells.Count; k++) Destroy(cells[k].gameObject);
            cells.RemoveRange(cells.Count - n, n);
            rowCounts.RemoveAt(last);
            rowSizes.RemoveAt(last);
            itemTypeEnd -= n;
            contentSize -= size;
            return size;
        }

        RectTransform NewCell(int idx, bool atStart)
        {
            GameObject go = Instantiate(prefab, content);
            if (atStart) go.transform.SetAsFirstSibling();
            else go.transform.SetAsLastSibling();
            if (!go.activeSelf) go.SetActive(true);
            go.SendMessage("ScrollCellIndex", idx);
            return go.GetComponent<RectTransform>();
        }

        float Measure(RectTransform cell)
        {
            float size = GetSize(cell);
            return size > 0 ? size : Mathf.Max(1, GetDimension(cell.sizeDelta));
        }

        int Rows(int count) => (count + contentConstraintCount - 1) / contentConstraintCount;

        float AverageRow() => rowSizes.Count == 0 ? 0 : contentSize / rowSizes.Count;

        void RemoveAll()
        {
            foreach (var c in cells) Destroy(c.gameObject);
            cells.Clear();
            rowCounts.Clear();
            rowSizes.Clear();
            contentSize = 0;
            itemTypeEnd = itemTypeStart;
        }

        // Adds and drops cells until the view is covered, keeping the list's ends inside the view.
        void Sync()
        {
            for (int guard = 0; guard < 10000; guard++)
            {
                UpdateBounds();
                bool changed = UpdateItems(m_ViewBounds, m_ContentBounds);
                changed |= Clamp();
                if (!changed) break;
            }
            UpdateBounds();
        }

        bool Clamp()
        {
            float p = scroll, h = viewSize;
            if (itemTypeEnd >= totalCount && contentSize - p < h) p = contentSize - h;
            if (itemTypeStart <= 0 && p < 0) p = 0;
            if (p == scroll) return false;
            scroll = p;
            return true;
        }

        void UpdateBounds()
        {
            float s = directionSign, pos = GetDimension(content.anchoredPosition);
            m_ViewBounds = AxisBounds(0, s * viewSize);
            m_ContentBounds = AxisBounds(pos, pos + s * contentSize);
        }

        Bounds AxisBounds(float a, float b)
        {
            Vector2 center = GetVector((a + b) / 2), size = GetVector(Mathf.Abs(b - a));
            return new Bounds(new Vector3(center.x, center.y, 0), new Vector3(size.x, size.y, 0));
        }
    }
}
