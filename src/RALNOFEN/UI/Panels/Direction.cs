namespace RALNOFEN.UI.Panels
{
    /// <summary>Which way a <see cref="ModePanelTranslator"/> moves its panel.</summary>
    public enum Direction
    {
        /// <summary>From its rest position out to an end of the axis: the panel leaves the screen.</summary>
        Up = 0,

        /// <summary>From an end of the axis in to its rest position: the panel arrives on the screen.</summary>
        Down
    }
}
