// Stand-in for Unity's UnityEngine.UI layout components (the engine can't be had here): LayoutElement,
// LayoutGroup and its horizontal/vertical kinds, CanvasScaler and LayoutRebuilder hold their settings.
// Nothing is laid out automatically; a group can still report the preferred height of its children.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;

        public virtual float minWidth
        {
            get => m_MinWidth;
            set => m_MinWidth = value;
        }

        public virtual float minHeight
        {
            get => m_MinHeight;
            set => m_MinHeight = value;
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get => m_Padding;
            set => m_Padding = value;
        }

        // Padding plus the tallest active child (a child's height: its rect, or its LayoutElement's
        // minHeight when larger).
        public virtual float preferredHeight
        {
            get
            {
                float height = 0f;
                foreach (float child in ChildHeights())
                {
                    height = Mathf.Max(height, child);
                }
                return m_Padding.top + m_Padding.bottom + height;
            }
        }

        protected List<float> ChildHeights()
        {
            var heights = new List<float>();
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (!child.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var rect = child as RectTransform;
                float height = rect != null ? rect.rect.height : 0f;
                var element = child.GetComponent<LayoutElement>();
                if (element != null)
                {
                    height = Mathf.Max(height, element.minHeight);
                }
                heights.Add(height);
            }
            return heights;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;

        public float spacing
        {
            get => m_Spacing;
            set => m_Spacing = value;
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    // Children stack: padding plus every active child's height plus the spacing between them.
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override float preferredHeight
        {
            get
            {
                var heights = ChildHeights();
                float height = 0f;
                foreach (float child in heights)
                {
                    height += child;
                }
                if (heights.Count > 1)
                {
                    height += spacing * (heights.Count - 1);
                }
                return padding.top + padding.bottom + height;
            }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] private float m_MatchWidthOrHeight;

        public float matchWidthOrHeight
        {
            get => m_MatchWidthOrHeight;
            set => m_MatchWidthOrHeight = value;
        }
    }

    public static class LayoutRebuilder
    {
        // Nothing is laid out automatically here, so there is nothing to rebuild.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
