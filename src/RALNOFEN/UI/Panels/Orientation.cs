namespace RALNOFEN.UI.Panels
{
    /// <summary>An end of a panel <see cref="Axis"/>.</summary>
    public enum Orientation
    {
        /// <summary>The end the axis points to (top of a vertical axis, right of a horizontal one).</summary>
        Superior = 0,

        /// <summary>The opposite end.</summary>
        Inferior
    }
}
