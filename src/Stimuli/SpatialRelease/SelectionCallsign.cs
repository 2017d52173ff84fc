using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli.Transforms;
using System.Collections.Generic;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Charlie is 0 and Baron is 7. MAX (8) is the count, and new callsigns must go above it.
    /// </summary>
    public enum Callsign
    {
        Charlie,
        Ringo,
        Laker,
        Hopper,
        Arrow,
        Tiger,
        Eagle,
        Baron,
        MAX
    }

    /// <summary>
    /// Role of a track in a trial. There is no count member.
    /// </summary>
    public enum Classification
    {
        Target,
        Masker
    }

    /// <summary>
    /// The callsign selection.
    /// </summary>
    [PropertyGroupTitle("Callsign Selection")]
    public interface ICallsignSelection : IPropertyGroup
    {
        /// <summary>
        /// Returns one callsign. GetCallsigns returns the full list.
        /// </summary>
        Callsign GetCallsign();
        List<Callsign> GetCallsigns();
    }

    /// <summary>
    /// The color selection.
    /// </summary>
    [PropertyGroupTitle("Color Selection")]
    public interface IColorSelection : IPropertyGroup
    {
        SelectionColor GetSelectionColor();
        List<SelectionColor> GetSelectionColors();
    }

    /// <summary>
    /// The masking track.
    /// </summary>
    [PropertyGroupTitle("Masking Track")]
    public interface ICommonMaskingTrack : IPropertyGroup
    {
        /// <summary>
        /// Gets whether the track is enabled.
        /// </summary>
        /// <returns>Whether the track is enabled.</returns>
        bool GetEnabled();

        /// <summary>
        /// Gets whether the track participates in level regulation.
        /// </summary>
        /// <returns>Whether the track participates in level regulation.</returns>
        bool HasLevelRegulation();

        Talker GetTalker();

        /// <summary>
        /// Takes both the target track and a masking track, so the result can depend on what each
        /// of them already uses.
        /// </summary>
        Talker GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack);

        TalkerLanguage GetTalkerLanguage();

        Callsign GetCallsign();

        /// <summary>
        /// Takes both the target track and a masking track, so the result can depend on what each
        /// of them already uses.
        /// </summary>
        Callsign GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack);

        /// <summary>
        /// Applies transforms to an IBGCStream.
        /// </summary>
        /// <param name="inputStream">The IBGCStream to apply transforms to.</param>
        /// <param name="target">Whether or not the stream is the target track.</param>
        /// <returns>An IBGCStream with the applied transforms</returns>
        IBGCStream ApplyTransforms(IBGCStream inputStream, bool target);
    }

    /// <summary>
    /// The target track.
    /// </summary>
    [PropertyGroupTitle("Target Track")]
    public interface ICommonTargetTrack : IPropertyGroup
    {
        /// <summary>
        /// Gets whether this track participates in level regulation.
        /// </summary>
        /// <returns>Whether this track participates in level regulation.</returns>
        bool HasLevelRegulation();

        Talker GetTalker();

        Callsign GetCallsign();

        TalkerLanguage GetTalkerLanguage();

        /// <summary>
        /// Lists of talkers and callsigns, next to the single values from GetTalker and
        /// GetCallsign.
        /// </summary>
        List<Talker> GetTalkers();

        List<Callsign> GetCallsigns();

        /// <summary>
        /// Applies transforms to an IBGCStream.
        /// </summary>
        /// <param name="inputStream">The IBGCStream to apply transforms to.</param>
        /// <param name="target">Whether or not the stream is the target track.</param>
        /// <returns>An IBGCStream with the applied transforms</returns>
        IBGCStream ApplyTransforms(IBGCStream inputStream, bool target);
    }

    /// <summary>
    /// The callsign selection.
    /// </summary>
    [PropertyGroupTitle("Callsign Selection")]
    public interface IMaskerCallsignSelection : IPropertyGroup
    {
        /// <summary>
        /// Takes the common track interfaces, so it also accepts the pipes track variants.
        /// </summary>
        Callsign GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack);

        Callsign GetCallsign();
    }

    /// <summary>
    /// The color selection.
    /// </summary>
    [PropertyGroupTitle("Color Selection")]
    public interface IMaskerColorSelection : IPropertyGroup
    {
        /// <summary>
        /// Takes ITargetTrack and IMaskingTrack rather than the common interfaces, so pipes tracks
        /// cannot be passed here. The same holds for number generation.
        /// </summary>
        SelectionColor GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack);

        SelectionColor GetColor();
    }

    /// <summary>
    /// The number selection.
    /// </summary>
    [PropertyGroupTitle("Number Selection")]
    public interface IMaskerNumberSelection : IPropertyGroup
    {
        /// <summary>
        /// Needs ITargetTrack and IMaskingTrack, the track types that expose a number.
        /// </summary>
        SelectionNumber GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack);

        SelectionNumber GetNumber();
    }

    /// <summary>
    /// The talker selection.
    /// </summary>
    [PropertyGroupTitle("Talker Selection")]
    public interface IMaskerTalkerSelection : IPropertyGroup
    {
        /// <summary>
        /// Takes the common track interfaces, like callsign generation.
        /// </summary>
        Talker GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack);

        Talker GetTalker();

        TalkerLanguage GetTalkerLanguage();
    }

    /// <summary>
    /// Masking track with pipes transforms.
    /// </summary>
    [PropertyGroupTitle("Masking Track")]
    public interface IMaskingPipesTrack : ICommonMaskingTrack
    {
        /// <summary>
        /// Gets the masking track's pipe transforms.
        /// </summary>
        /// <returns>the masking track's pipe transforms</returns>
        TransformCollection GetMaskerTransforms();
    }

    /// <summary>
    /// The masking track.
    /// </summary>
    [PropertyGroupTitle("Masking Track")]
    public interface IMaskingTrack : ICommonMaskingTrack
    {
        /// <summary>
        /// Number and color members are declared here and not on ICommonMaskingTrack, so pipes
        /// masking tracks do not have them.
        /// </summary>
        SelectionNumber GetNumber();
        SelectionNumber GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
        SelectionColor GetColor();
        SelectionColor GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack);
    }

    /// <summary>
    /// The number selection.
    /// </summary>
    [PropertyGroupTitle("Number Selection")]
    public interface INumberSelection : IPropertyGroup
    {
        SelectionNumber GetSelectionNumber();
        List<SelectionNumber> GetSelectionNumbers();
    }

    /// <summary>
    /// Internal, so it cannot be seen outside this assembly.
    /// </summary>
    internal interface ISpatialReleaseLanguageUser
    {
        /// <summary>
        /// Determines whether the input language corresponds to the language used by this parameter
        /// </summary>
        /// <returns>Whether the language of this parameter equals the input</returns>
        bool GetUsesLanguage(TalkerLanguage language);
    }

    /// <summary>
    /// The talker selection.
    /// </summary>
    [PropertyGroupTitle("Talker Selection")]
    public interface ITalkerSelection : IPropertyGroup
    {
        /// <summary>
        /// Returns one talker. GetTalkers returns the list.
        /// </summary>
        Talker GetTalker();
        List<Talker> GetTalkers();

        TalkerLanguage GetTalkerLanguage();
    }

    /// <summary>
    /// The target track with pipes transforms.
    /// </summary>
    [PropertyGroupTitle("Target Track")]
    public interface ITargetPipesTrack : ICommonTargetTrack
    {
        /// <summary>
        /// Gets the target track's pipe transforms.
        /// </summary>
        /// <returns>The target track's transforms.</returns>
        TransformCollection GetTargetTransforms();
    }

    /// <summary>
    /// The target track.
    /// </summary>
    [PropertyGroupTitle("Target Track")]
    public interface ITargetTrack : ICommonTargetTrack
    {
        /// <summary>
        /// Color and number members are declared here and not on ICommonTargetTrack, so pipes
        /// target tracks do not have them.
        /// </summary>
        SelectionColor GetColor();
        SelectionNumber GetNumber();
        TransformCollection GetTargetTransforms();
        /// <summary>
        /// List forms of GetColor and GetNumber.
        /// </summary>
        List<SelectionColor> GetColors();
        List<SelectionNumber> GetNumbers();
    }

    /// <summary>
    /// Blue is 0 and Green is 3. MAX (4) is the count.
    /// </summary>
    public enum SelectionColor
    {
        Blue,
        Red,
        White,
        Green,
        MAX
    }

    /// <summary>
    /// Values start at 0, so _1 is 0 and _8 is 7. Casting to int gives one less than the number in
    /// the name, for example (int)SelectionNumber._5 == 4.
    /// </summary>
    public enum SelectionNumber
    {
        _1,
        _2,
        _3,
        _4,
        _5,
        _6,
        _7,
        _8,
        /// <summary>
        /// Sentinel equal to the number of values (8).
        /// </summary>
        MAX
    }

    /// <summary>
    /// Holds one target and exactly two maskers. As a struct it is copied on assignment, so setting
    /// a field on a copy leaves the source unchanged.
    /// </summary>
    public struct SpatialReleaseTrialInfo
    {
        public SpatialReleaseTrackInfo target;
        public SpatialReleaseTrackInfo masker1;
        public SpatialReleaseTrackInfo masker2;
    }

    /// <summary>
    /// Unlike SelectionNumber, the names start at _0, so the underlying value matches the digit in
    /// the name. MAX (8) is the count.
    /// </summary>
    public enum Talker
    {
        _0,
        _1,
        _2,
        _3,
        _4,
        _5,
        _6,
        _7,
        MAX
    }

    /// <summary>
    /// English is 0, Spanish is 1. MAX (2) is the count and not a language.
    /// </summary>
    public enum TalkerLanguage
    {
        English,
        Spanish,
        MAX
    }
}
