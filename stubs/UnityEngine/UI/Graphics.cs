// Stand-in for Unity's UnityEngine.UI graphics (the engine can't be had here): Graphic, MaskableGraphic, Image
// and Text hold what would be drawn (colour, sprite, fill, text); nothing is rendered.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_RaycastTarget = true;
        [System.NonSerialized] private RectTransform m_RectTransform;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        private static Material s_DefaultMaterial;

        // Without a material of its own a graphic reads the shared default UI material, as in Unity.
        public virtual Material material
        {
            get
            {
                if (m_Material != null)
                {
                    return m_Material;
                }
                if (s_DefaultMaterial == null)
                {
                    s_DefaultMaterial = new Material { name = "Default UI Material" };
                }
                return s_DefaultMaterial;
            }
            set => m_Material = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        // The object's RectTransform; one is added if the object only has a plain Transform.
        public RectTransform rectTransform
        {
            get
            {
                if (m_RectTransform == null)
                {
                    m_RectTransform = GetComponent<RectTransform>();
                    if (m_RectTransform == null)
                    {
                        m_RectTransform = gameObject.AddComponent<RectTransform>();
                    }
                }
                return m_RectTransform;
            }
        }

        // Nothing is drawn, so there is no mesh or material to rebuild.
        public virtual void SetAllDirty()
        {
        }

        public virtual void SetNativeSize()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Type type
        {
            get => m_Type;
            set => m_Type = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        // The sprite's pixel size, at the canvas' 100 reference pixels per unit.
        public override void SetNativeSize()
        {
            if (m_Sprite == null)
            {
                return;
            }
            float scale = m_Sprite.pixelsPerUnit > 0f ? 100f / m_Sprite.pixelsPerUnit : 1f;
            rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width * scale, m_Sprite.rect.height * scale);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }

        public Font font
        {
            get => m_Font;
            set => m_Font = value;
        }

        public int fontSize
        {
            get => m_FontSize;
            set => m_FontSize = value;
        }
    }
}
