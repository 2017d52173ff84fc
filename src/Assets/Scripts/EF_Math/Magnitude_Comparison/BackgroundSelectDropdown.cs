/*
 * Swaps a background Image between a plain grey fill and one of six picture sprites, following the
 * TMP_Dropdown on the same GameObject. Awake finds that dropdown and subscribes to it, so each
 * later selection sets the sprite and the colour together.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EvvoNexMagnitude
{
  public class BackgroundSelectDropdown : MonoBehaviour
  {
    [SerializeField] private Image background;
    
    [SerializeField] private Sprite room;
    [SerializeField] private Sprite sunset;
    [SerializeField] private Sprite sky;
    [SerializeField] private Sprite castle;
    [SerializeField] private Sprite fantasy;
    [SerializeField] private Sprite autumn;

    private TMP_Dropdown dropdown;

    /// <summary>
    /// Colours are built from 0–255 channel values scaled to Unity's 0–1 range. The plain fill (73)
    /// is darker than the tint used behind pictures (150).
    /// </summary>
    private Color defaultBackgroundColor = new Vector4(73f/255f, 73f/255f, 73f/255f, 1f);
    private Color pictureBackgroundColor = new Vector4(150f/255f, 150f/255f, 150f/255f, 1f);

    private void Awake()
    {
      dropdown = GetComponent<TMP_Dropdown>();

      // The passed index is ignored; the handler reads dropdown.value itself.
      dropdown.onValueChanged.AddListener((int a) => {HandleDropDownValueChange();});
    }

    private void HandleDropDownValueChange()
    {
      // Index 0, and any index above 6, clears the sprite and restores the plain colour. Indexes
      // 1–6 map to the sprites in field order.
      switch(dropdown.value)
      {
        case 0:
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
        Debug.Log($"Dropdown value {dropdown.value} not found.");
        break;
      }
    }
  }
}
