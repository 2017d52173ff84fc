/*
 * Swaps the sprite and tint of a background Image whenever the TMP dropdown on the same object
 * changes. Option 0 clears the sprite and uses a dark grey fill. Options 1 to 6 show one of six
 * inspector sprites over a lighter grey tint. Any other index falls back to the plain fill and
 * logs a message.
 */
using RALNOFEN.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class BackgroundSelectDropdown : MonoBehaviour
{
    [SerializeField]
    Image background;
    [SerializeField]
    Sprite room;
    [SerializeField]
    Sprite sunset;
    [SerializeField]
    Sprite sky;
    [SerializeField]
    Sprite castle;
    [SerializeField]
    Sprite fantasy;
    [SerializeField]
    Sprite autumn;

    /// <summary>
    /// Components are 0-255 values scaled to 0-1, so 73/255 is about 0.29 and 150/255 about 0.59;
    /// the Vector4 converts implicitly to Color.
    /// </summary>
    Color defaultBackgroundColor = new Vector4(73 / 255f, 73 / 255f, 73 / 255f, 1f);
    Color pictureBackgroundColor = new Vector4(150 / 255f, 150 / 255f, 150f / 255f, 1f);

    TMP_Dropdown dropdown;

    void Awake() {
        dropdown = GetComponent<TMP_Dropdown>();
        // The new index passed to the listener is ignored, and the handler reads dropdown.value
        // itself. The handler runs only on changes, so the starting background is whatever the
        // scene set.
        dropdown.onValueChanged.AddListener((int a) => HandleDropDownValueChange());
    }

    // Method handles what background is shown and color adjustments based on dropdown value
    void HandleDropDownValueChange() {

        switch (dropdown.value)
        {
            case 0:     // Blank statement
                background.sprite = null;
                background.color = defaultBackgroundColor;
                break;
            case 1:
                background.sprite = room;
                background.color = pictureBackgroundColor;
                break;
            case 2:
                background.sprite = sunset;
                background.color = pictureBackgroundColor;
                break;
            case 3:
                background.sprite = sky;
                background.color = pictureBackgroundColor;
                break;
            case 4:
                background.sprite = castle;
                background.color = pictureBackgroundColor;
                break;
            case 5:
                background.sprite = fantasy;
                background.color = pictureBackgroundColor;
                break;
            case 6:
                background.sprite = autumn;
                background.color = pictureBackgroundColor;
                break;
            default:
                background.sprite = null;
                background.color = defaultBackgroundColor;
                Debug.Log(string.Format("Dropdown value {0} not found.", dropdown.value));
                break;
        }
    }
}
