namespace RALNOFEN.MonoUtility.Interpolation
{
    /// <summary>
    /// An action that a lerp channel calls on every frame of its run, given the current time
    /// (<c>Time.time</c>); it starts with <see cref="Initialize"/> at the time the run begins.
    /// </summary>
    public interface IContinuousAction<T>
    {
        void Initialize(T target, float time);

        void CallAction(float time);
    }
}
