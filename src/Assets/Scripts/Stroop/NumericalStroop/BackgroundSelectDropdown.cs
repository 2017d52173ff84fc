/*
 * Swaps the sprite and tint of a UI Image whenever the TMP_Dropdown on the same GameObject
 * changes. Awake finds the dropdown and subscribes a listener. Each change then reads the
 * dropdown's current index and maps it to one of six serialized sprites, or to no sprite for index
 * 0 and for any unmapped index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NumericalStroop
{
    // Changing the sprite and color of the background based on dropdown results
    public class BackgroundSelectDropdown : MonoBehaviour
    {
        [SerializeField] private Image background;
        [SerializeField] private Sprite room;
        [SerializeField] private Sprite sunset;
        [SerializeField] private Sprite sky;
        [SerializeField] private Sprite castle;
        [SerializeField] private Sprite fantasy;
        [SerializeField] private Sprite autumn;

        /// <summary>
        /// Fetched in Awake from this GameObject, so the component needs a TMP_Dropdown beside it,
        /// or adding the listener in Awake throws.
        /// </summary>
        private TMP_Dropdown dropdown;

        /// <summary>
        /// Dark gray tint for the plain background with no sprite. Pictures get the lighter gray
        /// below, which dims them because an Image multiplies its sprite by its color.
        /// </summary>
        private Color defaultBackgroundColor = new Color(0.2862745f, 0.2862745f, 0.2862745f);
        private Color pictureBackgroundColor = new Color(0.5882353f, 0.5882353f, 0.5882353f);

        private void Awake()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            // The listener ignores the index the event passes and rereads dropdown.value in the
            // handler.
            dropdown.onValueChanged.AddListener( delegate { HandleDropDownValueChange(); });
        }

        private void HandleDropDownValueChange()
        {
            switch (dropdown.value)
            {
                // Default background
                case 0:
                    background.sprite = null;
                    background.color = defaultBackgroundColor;
                    break;
                // Room
                case 1:
                    background.sprite = room;
                    background.color = pictureBackgroundColor;
                    break;
                // Sunset
                case 2:
                    background.sprite = sunset;
                    background.color = pictureBackgroundColor;
                    break;
                // Sky
                case 3:
                    background.sprite = sky;
                    background.color = pictureBackgroundColor;
                    break;
                // Castle
                case 4:
                    background.sprite = castle;
                    background.color = pictureBackgroundColor;
                    break;
                // Fantasy
                case 5:
                    background.sprite = fantasy;
                    background.color = pictureBackgroundColor;
                    break;
                // Autumn
                case 6:
                    background.sprite = autumn;
                    background.color = pictureBackgroundColor;
                    break;
                // Bad Value
                default:
                    background.sprite = null;
                    background.color = defaultBackgroundColor;
                    Debug.Log($"Dropdown value {dropdown.value} not found.");
                    break;
            }
        }
    }
}
