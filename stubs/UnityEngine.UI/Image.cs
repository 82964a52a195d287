// Stand-in for the Unity UI package (UnityEngine.UI): Image — keeps its sprite and fill; sizes computed from the sprite.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutElement
    {
        // Unity's canvas default: 100 reference pixels per unit.
        private const float ReferencePixelsPerUnit = 100f;

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        /// <summary>Kept between 0 and 1.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public bool fillClockwise
        {
            get { return m_FillClockwise; }
            set { m_FillClockwise = value; }
        }

        /// <summary>Sprite pixels per canvas unit (the sprite's pixelsPerUnit against the canvas's 100).</summary>
        public float pixelsPerUnit
        {
            get { return m_Sprite != null ? m_Sprite.pixelsPerUnit / ReferencePixelsPerUnit : 1f; }
        }

        public virtual float preferredWidth
        {
            get { return m_Sprite != null ? m_Sprite.rect.width / pixelsPerUnit : 0f; }
        }

        public virtual float preferredHeight
        {
            get { return m_Sprite != null ? m_Sprite.rect.height / pixelsPerUnit : 0f; }
        }

        /// <summary>Sizes the RectTransform to the sprite's pixel size (anchors kept together, as Unity does).</summary>
        public override void SetNativeSize()
        {
            if (m_Sprite == null)
            {
                return;
            }

            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(preferredWidth, preferredHeight);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    /// <summary>The legacy UI text: keeps its text.</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
