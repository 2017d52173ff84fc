/*
 * Receives adjusted float values or no-adjustment notices, and supplies the starting value.
 */
namespace Vision
{
    public interface IAlgorithmListener
    {
        void AdjustParameter(float newValue);
        void NoAdjustment();
        float GetParameterStartValue();
    }
}
