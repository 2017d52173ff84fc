/*
 * One-method contract for being told the user clicked quit.
 */
namespace EvvoNex
{
    public interface IQuitPanelViewDelegate
    {
        void UserClickedQuit();
    }
}
