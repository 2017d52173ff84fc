namespace RALNOFEN.MonoUtility.Interpolation
{
    /// <summary>
    /// An action that a lerp channel calls on every frame of its run with the fraction of the run
    /// done, from 0 to 1 (the last call is always 1); it starts with <see cref="Initialize"/>.
    /// </summary>
    public interface ILerpAction<T>
    {
        void Initialize(T target);

        void CallAction(float t);
    }
}
