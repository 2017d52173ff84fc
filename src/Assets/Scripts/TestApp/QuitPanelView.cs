/*
 * Shows the quit panel's GameObject and routes its button to the delegate's UserClickedQuit.
 * Dismiss unhooks the button, drops the delegate and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvvoNex
{
public class QuitPanelView
{

  private QuitPanelViewElements _viewElements;

  public IQuitPanelViewDelegate viewDelegate;

  public void Present(QuitPanelViewElements viewElements)
  {
    _viewElements = viewElements;
    _viewElements.gameObject.SetActive(true);
    AddListeners();
  }

  public void Dismiss()
  {
    RemoveListeners();
    viewDelegate = null;
    _viewElements.gameObject.SetActive(false);
  }

  private void TappedQuit()
  {
    viewDelegate?.UserClickedQuit();
  }

  private void AddListeners()
  {
    // Clearing first stops a repeated Present from hooking TappedQuit twice.
    RemoveListeners();
    _viewElements.btnQuit.onClick.AddListener(TappedQuit);
  }

  private void RemoveListeners()
  {
    _viewElements.btnQuit.onClick.RemoveAllListeners();
  }

}
}
