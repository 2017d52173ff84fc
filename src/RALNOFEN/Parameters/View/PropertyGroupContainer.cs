using System;
using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.Parameters.View
{
    /// <summary>
    /// The frame of one property group in the editor: a title box (its title and the dropdown of the classes that
    /// may fill its slot) above the frame holding its property widgets. Built in code by <see cref="WidgetFactory"/>.
    /// </summary>
    public class PropertyGroupContainer : MonoBehaviour
    {
        [NonSerialized] public GameObject titleBox;
        [NonSerialized] public Text label;
        [NonSerialized] public Dropdown options;
        [NonSerialized] public GameObject propertyFrame;
    }
}
