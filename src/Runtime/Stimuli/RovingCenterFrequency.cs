/*
 * Supplies a roving center frequency by returning the randomizing base property's current
 * DoubleValue. The bounds, central value and roving settings are exposed as editable fields.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, nameof(GenerationParameters.GenFreq123))]
	[DoubleFieldDisplay("LowerBound", "Center Frequency Lower Bound", 900, min: 1, max: 100000, "Hz")]
	[DoubleFieldDisplay("UpperBound", "Center Frequency Upper Bound", 1111, min: 1, max: 100000, "Hz")]
	[DoubleFieldDisplay("CentralValue", "Center Frequency Central Value", 1000, min: 1, max: 100000, "Hz")]
	[DoubleFieldDisplay("RovingRadius", "Center Frequency Roving Radius", 100, min: 0, max: 100000, "Hz")]
	[DoubleFieldDisplay("RovingRadialFactor", "Center Frequency Roving Radial Factor", 2, min: 1, max: 100000, "")]
	public class RovingCenterFrequency : RandomizingDoubleProperty, ICenterFrequency
	{
		/// <summary>
		/// The target flag is ignored, so target and standard read the same current value.
		/// </summary>
		double ICenterFrequency.GetCenterFrequency(bool target)
		{
			return DoubleValue;
		}
	}
}
