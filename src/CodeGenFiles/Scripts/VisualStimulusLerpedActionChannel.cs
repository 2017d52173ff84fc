/*
 * Specializes the lerped action channel for VisualStimulus components.
 */
using UnityEngine;


using RALNOFEN.MonoUtility.Interpolation;

public class VisualStimulusLerpedActionChannel : LerpedComponentActionChannel<VisualStimulus> { }
