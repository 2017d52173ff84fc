/*
 * Maps each swipe direction to its opposite on the same axis.
 */
namespace Stimuli
{
    public static class SwipeTargetDirectionExtensions
    {
        /// <summary>The opposite direction along the same axis.</summary>
        public static SwipeTargetDirection Invert(this SwipeTargetDirection direction)
        {
            switch (direction)
            {
                case SwipeTargetDirection.Right:
                    return SwipeTargetDirection.Left;
                case SwipeTargetDirection.Left:
                    return SwipeTargetDirection.Right;
                case SwipeTargetDirection.Up:
                    return SwipeTargetDirection.Down;
                case SwipeTargetDirection.Down:
                    return SwipeTargetDirection.Up;
                default:
                    // Any value outside the four named directions comes back unchanged rather than
                    // throwing; for the four, inverting twice returns the original.
                    return direction;
            }
        }
    }
}
