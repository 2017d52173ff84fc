// Stand-in for UnityEngine.UI.Slider (uGUI package): a value kept within 0..1 (Unity's default range).
namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        private float m_MinValue;
        private float m_MaxValue = 1f;
        private float m_Value;

        public virtual float value
        {
            get { return m_Value; }
            set { m_Value = ClampValue(value); }
        }

        private float ClampValue(float v)
        {
            return Mathf.Clamp(v, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
        }
    }
}
