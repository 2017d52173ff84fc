namespace ZENTANOR
{
    public static class TransitionEasing
    {
        /// <summary>
        /// The ease curve of a transition; each value plays as the DOTween ease of the same name.
        /// </summary>
        public enum Ease
        {
            Linear
        }
    }
}
