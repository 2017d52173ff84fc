/*
 * Defines the button and text colors for tabs and maps each TabButtonState to a button color and a
 * text color through two parallel switches. A new or changed state therefore needs both switches
 * edited to stay consistent. Nothing here changes at runtime.
 */
using UnityEngine;

namespace Theme
{
    public static class Tabs 
    {
        /// <summary>
        /// Hidden has no colors of its own and reuses the Disabled colors in both lookups. MAX
        /// falls to the default branches.
        /// </summary>
        public enum TabButtonState
        {
            Selected,
            Enabled,
            Disabled,
            Hidden,
            Flashing,
            MAX
        }

        public static readonly Color SelectedButtonColor = Color.black;
        public static readonly Color SelectedTextColor = new Color32(231, 231, 231, 255);

        public static readonly Color EnabledButtonColor = new Color32(30, 30, 30, 255);
        public static readonly Color EnabledTextColor = new Color32(231, 231, 231, 255);
        
        /// <summary>
        /// Alpha 100 of 255 makes disabled buttons about 39 percent opaque, while the disabled text
        /// stays fully opaque.
        /// </summary>
        public static readonly Color DisabledButtonColor = new Color32(171, 171, 171, 100);
        public static readonly Color DisabledTextColor = new Color32(142, 142, 142, 255);
        
        public static readonly Color HighlightButtonColor = Color.white;
        public static readonly Color HighlightTextColor = Color.black;

        public static Color GetButtonColor(TabButtonState state)
        {
            switch(state)
            {
                case TabButtonState.Selected: {                        
                    return SelectedButtonColor;
                }
                case TabButtonState.Enabled: {                       
                    return EnabledButtonColor;
                }
                case TabButtonState.Disabled: {                        
                    return DisabledButtonColor;
                }
                case TabButtonState.Hidden: {                        
                    return DisabledButtonColor;
                }
                case TabButtonState.Flashing: {
                    return HighlightButtonColor;
                }
                // An unknown state logs an error and returns the enabled color rather than
                // throwing.
                default: {
                    Debug.LogError(string.Format("Unexpected TabButtonState: {0}", state));
                    return EnabledButtonColor;
                }
            }
        }

        public static Color GetButtonTextColor(TabButtonState state)
        {
            switch (state)
            {
                case TabButtonState.Selected: {
                    return SelectedTextColor;
                }
                case TabButtonState.Enabled: {
                    return EnabledTextColor;
                }
                case TabButtonState.Disabled: {
                    return DisabledTextColor;
                }
                case TabButtonState.Hidden: {
                    return DisabledTextColor;
                }
                case TabButtonState.Flashing: {
                    return HighlightTextColor;
                }
                default: {
                    Debug.LogError(string.Format("Unexpected TabButtonState: {0}", state));
                    return EnabledButtonColor;
                }
            }
        }
    }
}
