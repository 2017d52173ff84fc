using RALNOFEN.MonoUtility.Interpolation;

/// <summary>
/// Fades a stimulus's contrast to a target over a lerp run, from a given contrast or (NaN) from the contrast it has
/// when the run starts.
/// </summary>
public class LerpStimulusContrast : ILerpAction<VisualStimulus>
{
    private readonly float endContrast;
    private readonly float initialContrast;

    private VisualStimulus stimulus;
    private float startContrast;

    public LerpStimulusContrast(float endContrast, float initialContrast = float.NaN)
    {
        this.endContrast = endContrast;
        this.initialContrast = initialContrast;
    }

    void ILerpAction<VisualStimulus>.Initialize(VisualStimulus target)
    {
        stimulus = target;
        startContrast = float.IsNaN(initialContrast) ? target.Contrast : initialContrast;
    }

    void ILerpAction<VisualStimulus>.CallAction(float t)
    {
        if (stimulus == null)
        {
            return;
        }
        stimulus.Contrast = startContrast + (endContrast - startContrast) * t;
    }
}
