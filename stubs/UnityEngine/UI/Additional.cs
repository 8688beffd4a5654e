// Stand-in for the infinite-scroll UI asset the game imports as UnityEngine.UI.Additional (the asset can't be had
// here), written from its callers. An adapter (a plain object the game news up) says which indices exist, makes
// item objects and binds data to them; a controller keeps a window of bound items around an index under its
// ScrollRect's content, reusing unbound items. ScrollPaginator reports the page it is moved to.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI.Additional
{
    public abstract class InfiniteAdapter
    {
        public InfiniteController Controller { get; internal set; }

        public abstract bool IsValidIndex(int index);

        public virtual int GetTypeByIndex(int index)
        {
            return 0;
        }

        public virtual GameObject InstantiatePrefab(GameObject prefab)
        {
            return Object.Instantiate(prefab);
        }

        public abstract void BindItem(GameObject itemObject, int index, int type);

        public abstract void UnbindItem(GameObject itemObject, int index, int type);
    }

    // Items are laid in a row along the axis, one item extent apart, item i at i extents from the content's
    // origin. Without sizes (no layout ran) every valid index is bound.
    public abstract class InfiniteController : MonoBehaviour
    {
        private struct Item
        {
            public GameObject obj;
            public int index;
            public int type;
        }

        // One item prefab per item type (the adapter's GetTypeByIndex); a type without a prefab gets no items.
        public GameObject[] prefabs;

        [SerializeField] private ScrollRect scroll;

        private InfiniteAdapter adapter;
        private int firstIndex;
        private readonly List<Item> items = new List<Item>();
        private readonly Dictionary<int, Stack<GameObject>> pool = new Dictionary<int, Stack<GameObject>>();

        public InfiniteAdapter Adapter
        {
            get => adapter;
            set
            {
                Clear();
                adapter = value;
                if (value != null)
                {
                    value.Controller = this;
                }
            }
        }

        public ScrollRect Scroll
        {
            get
            {
                if (scroll == null)
                {
                    scroll = GetComponent<ScrollRect>();
                }
                return scroll;
            }
        }

        // (1, 0) for a horizontal list, (0, -1) for a vertical one (items go down, the content moves up).
        protected abstract Vector2 Axis { get; }

        public void Initiate(int index)
        {
            ToIndex(index, false);
        }

        public void ToTop()
        {
            ToIndex(0, false);
        }

        // Scrolls so that the item at index is at the start of the view, and binds the items around it.
        public void ToIndex(int index, bool animated)
        {
            firstIndex = index;
            var content = Content;
            if (content != null)
            {
                float distance = index * ItemExtent(0);
                var position = content.anchoredPosition;
                content.anchoredPosition = new Vector2(Axis.x != 0f ? -Axis.x * distance : position.x,
                    Axis.y != 0f ? -Axis.y * distance : position.y);
            }
            Reset();
        }

        // Unbinds every item and binds the window again (the adapter's data changed).
        public void Reset()
        {
            Clear();
            Fill();
        }

        // Binds the shown items again so they show current data.
        public void Invalidate()
        {
            Reset();
        }

        private RectTransform Content
        {
            get
            {
                var view = Scroll;
                return view != null && view.content != null ? view.content : transform as RectTransform;
            }
        }

        private GameObject Prefab(int type)
        {
            return prefabs != null && type >= 0 && type < prefabs.Length ? prefabs[type] : null;
        }

        private float ItemExtent(int type)
        {
            var prefab = Prefab(type);
            var rect = prefab != null ? prefab.GetComponent<RectTransform>() : null;
            return rect == null ? 0f : Extent(rect);
        }

        private float Extent(RectTransform rect)
        {
            return Axis.x != 0f ? rect.rect.width : rect.rect.height;
        }

        // How many items fill the view (plus one partly shown), 0 when sizes are unknown.
        private int VisibleCount()
        {
            var view = Scroll != null && Scroll.viewport != null ? Scroll.viewport : transform as RectTransform;
            float item = ItemExtent(0);
            float extent = view != null ? Extent(view) : 0f;
            return item > 0f && extent > 0f ? Mathf.CeilToInt(extent / item) + 1 : 0;
        }

        private void Fill()
        {
            if (adapter == null)
            {
                return;
            }
            int visible = VisibleCount();
            int from = firstIndex;
            while (adapter.IsValidIndex(from - 1) && (visible == 0 || from > firstIndex - 1))
            {
                from--;
            }
            for (int index = from; adapter.IsValidIndex(index) && (visible == 0 || index < firstIndex + visible); index++)
            {
                Bind(index);
            }
        }

        private void Bind(int index)
        {
            int type = adapter.GetTypeByIndex(index);
            GameObject obj;
            if (pool.TryGetValue(type, out var free) && free.Count > 0)
            {
                obj = free.Pop();
                obj.SetActive(true);
            }
            else
            {
                var prefab = Prefab(type);
                if (prefab == null)
                {
                    return;
                }
                obj = adapter.InstantiatePrefab(prefab);
                obj.transform.SetParent(Content);
            }
            obj.transform.SetAsLastSibling();
            var rect = obj.GetComponent<RectTransform>();
            if (rect != null)
            {
                float distance = index * ItemExtent(type);
                rect.anchoredPosition = new Vector2(Axis.x * distance, Axis.y * distance);
            }
            items.Add(new Item { obj = obj, index = index, type = type });
            adapter.BindItem(obj, index, type);
        }

        private void Clear()
        {
            foreach (var item in items)
            {
                if (item.obj == null)
                {
                    continue;
                }
                adapter.UnbindItem(item.obj, item.index, item.type);
                item.obj.SetActive(false);
                if (!pool.TryGetValue(item.type, out var free))
                {
                    pool[item.type] = free = new Stack<GameObject>();
                }
                free.Push(item.obj);
            }
            items.Clear();
        }
    }

    public class HorizontalInfiniteController : InfiniteController
    {
        protected override Vector2 Axis => new Vector2(1f, 0f);
    }

    public class VerticalInfiniteController : InfiniteController
    {
        protected override Vector2 Axis => new Vector2(0f, -1f);
    }

    // Reports the page it is moved to through OnPageSelected (a UnityEvent<int>; UniRx's AsObservable reads it).
    public class ScrollPaginator : MonoBehaviour
    {
        public UnityEvent<int> OnPageSelected = new UnityEvent<int>();

        private int selectedPageIndex;

        public void MoveToIndex(int index, bool instant)
        {
            if (index == selectedPageIndex)
            {
                return;
            }
            selectedPageIndex = index;
            OnPageSelected.Invoke(index);
        }

        // Makes the current position page 0 again, without reporting it.
        public void ResetSelectedPageIndex()
        {
            selectedPageIndex = 0;
        }

        // Pages are not measured here (no layout runs), so there is nothing to update.
        public void UpdatePageSize()
        {
        }
    }
}
