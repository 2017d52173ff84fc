namespace RALNOFEN.UI.Panels
{
    /// <summary>
    /// How the menu manager brings a new panel on screen. The forward modes swipe the old screen out to the
    /// axis's inferior end and the new panel in from its superior end; the backward modes swipe the other way.
    /// </summary>
    public enum ShowPanelMode
    {
        /// <summary>Forward swipe to a new panel.</summary>
        InstantSwap = 0,

        /// <summary>Forward swipe, opening an editor or a task.</summary>
        PushToEditor,

        /// <summary>Backward swipe, returning from an editor.</summary>
        PopFromEditor,

        /// <summary>Forward swipe, going back to the calling panel.</summary>
        PopToCaller,

        /// <summary>Backward swipe, coming back from the calling panel.</summary>
        PopFromCaller,

        /// <summary>No swipe: the panel shows at once.</summary>
        InstantPop
    }
}
