/*
 * Fades an Image's alpha in a cosine wave of the given period, leaving its RGB unchanged.
 * Initialize caches the Image and the start time that CallAction needs.
 */
using RALNOFEN.MonoUtility.Interpolation;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class OscillateImageAlpha : IContinuousAction<GameObject>
{
  private readonly float period;
  private readonly float startingPhase;

  private float startTime;

  private Image image;

  public OscillateImageAlpha (float period, float startingPhase = 0f)
  {
    this.period = period;
    this.startingPhase = startingPhase;
    startTime = 0f;
    image = null;
  }

  void IContinuousAction<GameObject>.Initialize(GameObject gameObject, float time)
  {
    image = gameObject.GetComponent<Image>();
    startTime = time;
  }

  void IContinuousAction<GameObject>.CallAction(float time)
  {
    Color c = image.color;
    // The alpha runs from 0 to 1. With phase 0 it starts fully transparent and is opaque at half
    // the period.
    c.a = .5f - .5f * (float)System.Math.Cos(startingPhase + 2.0 * System.Math.PI * (time - startTime) / period);
    image.color = c;
  }

}
