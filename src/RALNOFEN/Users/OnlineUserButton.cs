using System;
using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.Users
{
    /// <summary>
    /// One entry of the study user list: the user's name as a button that reports its selection,
    /// a delete button, an edit-session button shown while selected, and the session number.
    /// </summary>
    public class OnlineUserButton : MonoBehaviour
    {
        public Button deleteButton;
        public Button editSessionButton;

        [SerializeField]
        private Text userNameText;
        [SerializeField]
        private Text sessionText;
        [SerializeField]
        private Image background;
        [SerializeField]
        private Color normalColor = Color.white;
        [SerializeField]
        private Color highlightedColor = new Color(0.4f, 1f, 0f);

        public string UserName { get; private set; }

        /// <summary>Shows <paramref name="userData"/>'s user; a click on the entry calls <paramref name="selected"/> with it.</summary>
        public void Initialize(UserData userData, Action<OnlineUserButton> selected)
        {
            UserName = userData.UserName;
            userNameText.text = UserName;

            Button selectButton = GetComponent<Button>();
            if (selectButton == null)
            {
                selectButton = gameObject.AddComponent<Button>();
            }

            selectButton.onClick.AddListener(() => selected?.Invoke(this));
            editSessionButton.gameObject.SetActive(false);
            SetHighlighted(false);
        }

        public void SetHighlighted(bool highlighted)
        {
            background.color = highlighted ? highlightedColor : normalColor;
        }

        public void DeleteButtonVisibility(bool visible)
        {
            deleteButton.gameObject.SetActive(visible);
        }

        /// <summary>Shows the user's session number.</summary>
        public void changeSessionValue(int sessionNumber)
        {
            sessionText.text = "Session " + sessionNumber;
        }
    }
}
