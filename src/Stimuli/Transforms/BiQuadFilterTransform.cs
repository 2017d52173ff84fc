/*
 * Two spectral filter transforms. BiQuadFilterTransform accepts only mono input and sends it to
 * one of four BiQuad filter extensions, chosen by FilterType. The critical frequency comes from
 * the selected ICriticalFrequency, and QualityFactor and RMSBehavior are passed along unchanged.
 * ButterworthFIRFilter builds FIR bandpass coefficients for the input's sampling rate and
 * convolves the stream with them.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Parameters;
using Stimuli.Transforms.Filters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// Provides an <see cref="IStimulusTransform"/> which applies a q filter of the specified
    /// type to the underlying stimulus.  
    /// </summary>
    [PropertyChoiceTitle("BiQuad Filter", "Q Filter")]
    [PropertyChoiceInfo("Apply a spectral filter to the underlying stimulus, characterized by the Quality Factor.  For Bandpass filters, Q is the Critical Frequency divided by the -3db bandwidth.  A Lowpass filter with a Q of 2^(-0.5), or ~0.7071, is a 2nd order Butterworth Filter.  Lower Q filters have a slower rolloff.")]
    [EnumDropdownDisplay("FilterType", "Filter Type", 0, "SimpleFilterTypeChoices")]
    [DoubleFieldDisplay("QualityFactor", "Quality Factor", 0.70710678118, 0, 100000, "Hz")]
    [EnumDropdownDisplay("RMSBehavior", "RMS Behavior", 0, "GetRMSBehaviorChoices")]
    public class BiQuadFilterTransform : TransformBase
    {
        [DisplayInputField("FilterType")]
        public SimpleFilterType FilterType { get; set; }

        /// <summary>
        /// The critical frequency is read from this object at each ApplyTransform, through
        /// GetCriticalFrequency.
        /// </summary>
        [AppendSelection(typeof(FixedCriticalFrequency), typeof(RovingCriticalFrequency), typeof(ControlledCriticalFrequency))]
        public ICriticalFrequency CriticalFrequency { get; set; }

        [DisplayInputField("QualityFactor")]
        public double QualityFactor { get; set; }
        /// <summary>
        /// QualityFactorKey is tied to the same "QualityFactor" key as the value property above it,
        /// as are the three Key properties of the FIR filter.
        /// </summary>
        [DisplayInputFieldKey("QualityFactor")]
        public string QualityFactorKey { get; set; }

        [DisplayInputField("RMSBehavior")]
        public TransformRMSBehavior RMSBehavior { get; set; }

        protected override IBGCStream ApplyTransform(IBGCStream inputStream)
        {
            // A stream with any channel count other than one throws, and the error carries this
            // group's path.
            if (inputStream.Channels != 1)
            {
                throw new RALNOFEN.Parameters.Exceptions.ParameterizedCompositionException($"QFilters can only be applied to Mono streams.  Input stream has {inputStream.Channels} channels", this.GetGroupPath(false));
            }

            switch (FilterType)
            {
                case SimpleFilterType.Bandpass:
                    // Every branch passes the same three arguments; only the filter shape differs.
                    return inputStream.BiQuadBandpassFilter(CriticalFrequency.GetCriticalFrequency(), QualityFactor, RMSBehavior);
                case SimpleFilterType.Highpass:
                    return inputStream.BiQuadHighpassFilter(CriticalFrequency.GetCriticalFrequency(), QualityFactor, RMSBehavior);
                case SimpleFilterType.Lowpass:
                    return inputStream.BiQuadLowpassFilter(CriticalFrequency.GetCriticalFrequency(), QualityFactor, RMSBehavior);
                case SimpleFilterType.Notch:
                    return inputStream.BiQuadNotchFilter(CriticalFrequency.GetCriticalFrequency(), QualityFactor, RMSBehavior);
                default:
                    // A FilterType value outside the four handled cases throws.
                    throw new Exception($"Unsupported FilterType: {FilterType}");
            }
        }

        /// <summary>
        /// The order of this list sets the order of the dropdown, and each entry pairs the enum's
        /// integer value with its display name.
        /// </summary>
        public static List<ValueNamePair> SimpleFilterTypeChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int) SimpleFilterType.Bandpass, SimpleFilterType.Bandpass.ToDisplayName()),
                new ValueNamePair((int) SimpleFilterType.Highpass, SimpleFilterType.Highpass.ToDisplayName()),
                new ValueNamePair((int) SimpleFilterType.Lowpass, SimpleFilterType.Lowpass.ToDisplayName()),
                new ValueNamePair((int) SimpleFilterType.Notch, SimpleFilterType.Notch.ToDisplayName()),
            };
        }
    }

    /// <summary>
    /// Provides an <see cref="IStimulusTransform"/> which applies a butterworth fir filter
    /// to the underlying stimulus.
    /// </summary>
    [PropertyChoiceTitle("Butterworth FIR Bandpass")]
    [PropertyChoiceInfo("Applies an FIR butterworth bandpass filter to the signal.")]
    [IntFieldDisplay("FilterOrder", "Filter Order", 510, 2, 1000000)]
    [DoubleFieldDisplay("LowerCutOff", "Lower Cut-Off", 1681.793, 0.01, 100000, "Hz")]
    [DoubleFieldDisplay("UpperCutOff", "Upper Cut-Off", 2378.414, 0.01, 100000, "Hz")]
    public class ButterworthFIRFilter : TransformBase
    {
        [DisplayInputField("FilterOrder")]
        public int FilterOrder { get; set; }

        [DisplayInputField("LowerCutOff")]
        public double LowerCutOff { get; set; }

        [DisplayInputField("UpperCutOff")]
        public double UpperCutOff { get; set; }

        [DisplayInputFieldKey("FilterOrder")]
        public string FilterOrderKey { get; set; }
        [DisplayInputFieldKey("LowerCutOff")]
        public string LowerCutOffKey { get; set; }
        [DisplayInputFieldKey("UpperCutOff")]
        public string UpperCutOffKey { get; set; }

        protected override IBGCStream ApplyTransform(IBGCStream inputStream)
        {
            // The coefficients depend on the input's sampling rate, so the same order and cut-offs
            // give different coefficients at different rates. This class has no channel-count
            // check.
            var coefficients = RALNOFEN.Mathematics.FIRFilters.FIRButterworth.BandpassCoefficients(FilterOrder, LowerCutOff, UpperCutOff, inputStream.SamplingRate);
            return inputStream.Convolve(coefficients);
        }
    }
}
