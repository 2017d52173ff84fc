/*
 * Implements IViewPodCalibration with no data: the date query returns fixed text, the frequency
 * and level queries return new empty collections, and the largest error is zero.
 */
using System.Collections.Generic;

namespace Pod
{
	public class ViewNoPodCalibration : IViewPodCalibration
	{
		public string GetCalibrationDate()
		{
			return "No Calibration";
		}
		
		public SortedSet<double> GetFrequencies(FrequencySource frequencySource)
		{
			return new SortedSet<double>();
		}

		public List<(string levelText, string dataText1, string dataText2)> GetLevels(FrequencySource frequencySource, double selectedFrequency)
		{
			return new List<(string left, string right, string error)>();
		}

		public double GetLargestError(FrequencySource frequencySource, double selectedFrequency)
		{
			return 0.0;
		}
	}
}
