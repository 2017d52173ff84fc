/*
 * Shows a quit button and asks for confirmation before quitting. Present does nothing unless
 * canQuit is true and viewElements is set; otherwise it keeps the callback and builds a new view
 * with itself as delegate. The button leads to a confirm/cancel dialog: Confirm runs the callback
 * and then dismisses the view, while Cancel leaves the panel showing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.UI.Dialogs;

namespace EvvoNex
{
public class QuitPanel: IQuitPanelViewDelegate
{

  private QuitPanelViewElements _viewElements;
  private QuitPanelView _view;

  private Action _confirmedQuit;

  public void Present(
    bool canQuit,
    QuitPanelViewElements viewElements,
    Action confirmedQuit
  )
  {
    if(!canQuit) return;
    if(viewElements == null) return;

    _confirmedQuit = confirmedQuit;
    CreateView();
    _view.Present(viewElements);
  }

  public void Dismiss()
  {
    // Before any Present there is no view, so this does nothing.
    _view?.Dismiss();
  }

  private void CreateView()
  {
    _view = new QuitPanelView() {
      viewDelegate = this
    };
  }

  public void UserClickedQuit()
  {
    ConfirmQuit();
  }

  private void ConfirmQuit()
  {
    ModalDialog.ShowSimpleModal(
      ModalDialog.Mode.ConfirmCancel,
      "Confirm Quit",
      "Are you sure you want to quit?",
      response => {
        switch(response){
          case ModalDialog.Response.Confirm:
          {
            ConfirmedQuit();
            break;
          }
          case ModalDialog.Response.Cancel:
          {
            break;
          }
          default:
          {
            Debug.LogError($"Unexpected ModalDialog.Response: {response}");
            break;
          }
        }
      }
    );
  }

  private void ConfirmedQuit()
  {
    _confirmedQuit?.Invoke();
    Dismiss();
  }

}
}
