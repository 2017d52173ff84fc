// Stand-in for UnityEngine.UI.Image (uGUI package): shows a sprite. Keeps sprite, override sprite, type, fill amount
// (clamped to 0..1 as in Unity) and preserveAspect, and the sprite that it rests with.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        private Sprite m_Sprite;
        private Sprite m_OverrideSprite;
        private Type m_Type = Type.Simple;
        private float m_FillAmount = 1f;
        private bool m_PreserveAspect;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                m_Sprite = value;
                SetAllDirty();
            }
        }

        // Reads back the sprite in use: the override when set, else the sprite.
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
            set
            {
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        // Host hook (not Unity API): the sprite that the image's scene or prefab gives it (none for one the code adds).
        public Sprite restingSprite { get; private set; }

        internal override void KeepRestingLook()
        {
            base.KeepRestingLook();
            restingSprite = overrideSprite;
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; SetVerticesDirty(); }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { m_PreserveAspect = value; SetVerticesDirty(); }
        }
    }
}
