// Stand-in for UnityEngine.UI.Selectable (uGUI package): base of the interactive controls. Keeps interactable and the
// colour block (Unity's defaults); a pointer down on an interactable control selects it in the current EventSystem.
// It requires a RectTransform here (Unity leaves that to the scene), so placeholder controls have a rect.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        private bool m_Interactable = true;
        private ColorBlock m_Colors = DefaultColors();
        private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                m_Interactable = value;
                EventSystem system = EventSystem.current;
                if (!value && system != null && system.currentSelectedGameObject == gameObject)
                {
                    system.SetSelectedGameObject(null);
                }
            }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        // The target graphic is set in the editor, normally to the control's own Image; that is what is found here.
        public Image image
        {
            get
            {
                if (m_TargetGraphic == null)
                {
                    m_TargetGraphic = GetComponent<Image>();
                }
                return m_TargetGraphic as Image;
            }
            set { m_TargetGraphic = value; }
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system != null)
            {
                system.SetSelectedGameObject(gameObject);
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                Select();
            }
        }

        private static ColorBlock DefaultColors()
        {
            return new ColorBlock
            {
                normalColor = new Color32(255, 255, 255, 255),
                highlightedColor = new Color32(245, 245, 245, 255),
                pressedColor = new Color32(200, 200, 200, 255),
                selectedColor = new Color32(245, 245, 245, 255),
                disabledColor = new Color32(200, 200, 200, 128),
            };
        }
    }
}
