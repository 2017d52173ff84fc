using UnityEngine;
using UnityEngine.UI;

namespace EvvoNex
{
/// <summary>
/// QuitPanelView replaces the button's code-added listeners on each Present.
/// </summary>
public class QuitPanelViewElements: MonoBehaviour
{

  // view elements - assigned within Unity

  public Button btnQuit;
}
}
