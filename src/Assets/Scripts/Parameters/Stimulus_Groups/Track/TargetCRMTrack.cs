/*
 * Holds a target track built from talker, callsign, number, color and transform selections, each
 * exposed through explicit interface members that forward straight to the matching property. No
 * values are stored here, so every getter returns whatever the currently assigned selection object
 * yields for its own generation phase. A property left unset throws a null reference exception as
 * soon as its forwarding member is called.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli.SpatialRelease;
using Stimuli.Transforms;
using System.Collections.Generic;

namespace Stimuli.SpatialRelease
{
	public class TargetCRMTrack : StimulusPropertyGroup, ITargetTrack, ICommonTargetTrack
	{
		[AppendSelection(typeof(CustomRandomTalker), typeof(RandomTalker), typeof(FixedTalker))]
		public ITalkerSelection TalkerSelection { get; set; }

		[AppendSelection(typeof(FixedCallsign), typeof(RandomCallsign), typeof(CustomRandomCallsign))]
		public ICallsignSelection CallsignSelection { get; set; }

		/// <summary>
		/// Number and color selections are what this track adds over the pipes track, which offers
		/// only talker, callsign and transforms.
		/// </summary>
		[AppendSelection(typeof(RandomNumberSelection), typeof(FixedNumberSelection), typeof(CustomRandomNumberSelection))]
		public INumberSelection NumberSelection { get; set; }

		[AppendSelection(typeof(RandomColorSelection), typeof(FixedColorSelection), typeof(CustomRandomColorSelection))]
		public IColorSelection ColorSelection { get; set; }

		[AppendSelection(typeof(TransformCollection))]
		public TransformCollection TargetTransforms { get; set; }
		
		/// <summary>
		/// This returns the same collection that ApplyTransforms and HasLevelRegulation below use,
		/// so changes made through this reference affect both.
		/// </summary>
		TransformCollection ITargetTrack.GetTargetTransforms() => TargetTransforms;
		
		bool ICommonTargetTrack.HasLevelRegulation() => TargetTransforms.HasLevelRegulation();

		Talker ICommonTargetTrack.GetTalker() => TalkerSelection.GetTalker();

		TalkerLanguage ICommonTargetTrack.GetTalkerLanguage() => TalkerSelection.GetTalkerLanguage();

		Callsign ICommonTargetTrack.GetCallsign() => CallsignSelection.GetCallsign();

		SelectionColor ITargetTrack.GetColor() => ColorSelection.GetSelectionColor();

		SelectionNumber ITargetTrack.GetNumber() => NumberSelection.GetSelectionNumber();

		List<Talker> ICommonTargetTrack.GetTalkers() => TalkerSelection.GetTalkers();

		List<Callsign> ICommonTargetTrack.GetCallsigns() => CallsignSelection.GetCallsigns();

		List<SelectionColor> ITargetTrack.GetColors() => ColorSelection.GetSelectionColors();

		List<SelectionNumber> ITargetTrack.GetNumbers() => NumberSelection.GetSelectionNumbers();
		
		IBGCStream ICommonTargetTrack.ApplyTransforms( IBGCStream inputStream, bool target ) => TargetTransforms.ApplyTransforms( inputStream, target );
	}
}
