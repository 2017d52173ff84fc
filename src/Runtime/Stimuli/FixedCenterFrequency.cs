/*
 * Supplies a fixed center frequency, returning whichever stored value the base store's GetValue
 * selects for target or standard.
 */
using UnityEngine;
using RALNOFEN.Parameters;

namespace Stimuli
{
	[DoubleFieldDisplay("Value", "Frequency", 1000, min: 0, max: 100000, "Hz")]
	[DoubleFieldDisplay("StandardValue", "Standard Frequency", 1000, min: 0, max: 100000, "Hz")]
	public class FixedCenterFrequency : SimpleDoubleValueStore, ICenterFrequency
	{
		double ICenterFrequency.GetCenterFrequency(bool target)
		{
			return GetValue(target);
		}
	}
}
