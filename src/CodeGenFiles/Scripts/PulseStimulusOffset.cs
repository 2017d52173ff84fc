/*
 * Flips a stimulus's Offset by half a unit each time more than deltaTime has passed since the last
 * flip. It alternates between two values: 0 goes to -0.5 and back to 0, and 0.25 goes to -0.25 and
 * back. Initialize must run before CallAction.
 */
using RALNOFEN.MonoUtility.Interpolation;
using UnityEngine;
using UnityEngine.UI;

public class PulseStimulusOffset : IContinuousAction<VisualStimulus>
{
  private readonly float deltaTime;

  private float nextTime;
  private VisualStimulus visualStimulus;

  public PulseStimulusOffset(float deltaTime)
  {
    this.deltaTime = deltaTime;
    nextTime = 0f;
  }

  void IContinuousAction<VisualStimulus>.Initialize(VisualStimulus stim, float time)
  {
    this.visualStimulus = stim;
    this.nextTime = time + deltaTime;
  }

  void IContinuousAction<VisualStimulus>.CallAction(float time)
  {
    if (time > nextTime)
    {
      // The next flip is scheduled from this call's time, so a late call pushes every later flip
      // back.
      nextTime = time + deltaTime;

      float offset = visualStimulus.Offset;
      if (offset >= 0f)
      {
        offset -= 0.5f;
      }
      else
      {
        offset += 0.5f;
      }
      visualStimulus.Offset = offset;
    }
  }
}
