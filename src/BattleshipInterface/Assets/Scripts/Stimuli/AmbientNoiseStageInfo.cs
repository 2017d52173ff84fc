/*
 * Measures ambient noise power from audio samples. AmbientNoiseStageInfo holds the recording
 * Duration, a chosen IMonitorBand and a Power output, and each band type turns samples into one
 * corrected level. Both bands decompose the samples with PowerSpectralDensity.Decompose, average
 * the finite bins in a range and pass the result to AudiometricCalibration.GetCorrectedMicLevel.
 * The broadband form covers every bin from index 2, and the narrowband form covers only the bins
 * around a center frequency.
 */
using System;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Localization;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    [PropertyChoiceTitle("Ambient Noise Measurement", "AmbientNoise")]
    [PropertyChoiceInfo("Assess the level of ambient noise")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Ambient Noise Measurement")]
    [DoubleFieldDisplay("Duration", "Recording Duration", 3, 0, 60, "s")]
    [StringFieldDisplay("Power", "Power", Keys.AmbientNoiseStage_Output_Power)]
    public class AmbientNoiseStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("Duration")]
        public double Duration { get; set; }

        [AppendSelection(typeof(BroadMonitorBand), typeof(NarrowMonitorBand))]
        public IMonitorBand MonitorBand { get; set; }

        [OutputField("Power")]
        public double Power { get; set; }

        [DisplayOutputFieldKey("Power")]
        public string PowerKey { get; set; }

        public override string DisplayStageTypeText
        {
            get { return "AmbientNoise"; }
        }

        public override string DisplayText
        {
            get { return this.StageLabel; }
        }

        public override string DisplayName
        {
            get { return this.StageLabel; }
        }
    }


    [PropertyChoiceTitle("Broadband", "")]
    public class BroadMonitorBand : CommonPropertyGroup, IMonitorBand
    {
        public double GetPower(float[] samples)
        {
            double[] psd = PowerSpectralDensity.Decompose(samples);
            double median = 0;
            int count = 0;
            // Bins 0 and 1 are skipped. NaN and infinite values are left out of both the sum and
            // the count, so if none remain, count is 0 and the division gives NaN.
            for(int i = 2; i < psd.Length; i++)
            {
                if(!double.IsNaN(psd[i]) && !double.IsInfinity(psd[i]))
                {
                    median += psd[i];
                    count++;
                }
            }

            median /= count;

            median = AudiometricCalibration.GetCorrectedMicLevel(median);

            return median;
        }
    }

    [PropertyChoiceTitle("Narrowband", "")]
    [DoubleFieldDisplay("Frequency", "Center Frequency", 2000, 1, 100000, "Hz")]
    [DoubleFieldDisplay("Bandwidth", "Bandwidth", 1, 0, 100000, "octaves")]
    public class NarrowMonitorBand : CommonPropertyGroup, IMonitorBand
    {
        [DisplayInputField("Frequency")]
        public double Frequency { get; set; }

        [DisplayInputField("Bandwidth")]
        public double Bandwidth { get; set; }

        public double GetPower(float[] samples)
        {
            double[] psd = PowerSpectralDensity.Decompose(samples);

            // The band spans Bandwidth octaves around Frequency on a log scale. The defaults of
            // 2000 Hz and 1 octave give lo = 2000 / √2 ≈ 1414 Hz and hi ≈ 2828 Hz.
            double lo = Frequency * Math.Pow(2, -Bandwidth / 2);
            double hi = Frequency * Math.Pow(2, Bandwidth / 2);

            // Flooring the low edge and ceiling the high edge widen the range outward to whole
            // bins.
            int bin_lo = (int)Math.Floor(FrequencyDomain.GetComplexFrequencySample(psd.Length * 2, lo));
            int bin_hi = (int)Math.Ceiling(FrequencyDomain.GetComplexFrequencySample(psd.Length * 2, hi));

            // The clamps start the range at index 2 or later, keep it at least one bin wide and
            // keep it within the array. For example, if both edges map to bin 5, the loop reads
            // only bin 5. If bin_lo is at or beyond psd.Length, no bin is read and the average is
            // NaN.
            bin_lo = Math.Max(2, bin_lo);
            if(bin_lo >= bin_hi)
                bin_hi = bin_lo + 1;
            bin_hi = Math.Min(bin_hi, psd.Length);
            
            double median = 0;
            int count = 0;
            for(int i = bin_lo; i < bin_hi; i++)
            {
                if(!double.IsNaN(psd[i]) && !double.IsInfinity(psd[i]))
                {
                    median += psd[i];
                    count++;
                }
            }
            
            median /= count;

            median = AudiometricCalibration.GetCorrectedMicLevel(median, Frequency);

            return median;
        }
    }
}
