/*
 * Adapts the configured talker, callsign and transform selections to the target-track interfaces,
 * so callers asking for a talker, a callsign or a processed stream get whatever the chosen
 * selection object currently returns. Every interface member is an explicit implementation that
 * forwards to one of the three properties, so nothing is cached here and each property must be
 * assigned before its forwarding members are called.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli.SpatialRelease;
using Stimuli.Transforms;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace Stimuli.SpatialRelease
{
	public class TargetCRMPipesTrack : StimulusPropertyGroup, ITargetPipesTrack, ICommonTargetTrack
	{
		[AppendSelection(typeof(CustomRandomTalker), typeof(RandomTalker), typeof(FixedTalker))]
		public ITalkerSelection TalkerSelection { get; set; }

		[AppendSelection(typeof(FixedCallsign), typeof(RandomCallsign), typeof(CustomRandomCallsign))]
		public ICallsignSelection CallsignSelection { get; set; }

		[AppendSelection(typeof(TransformCollection))]
		public TransformCollection TargetTransforms { get; set; }

		TransformCollection ITargetPipesTrack.GetTargetTransforms() => TargetTransforms;
		
		bool ICommonTargetTrack.HasLevelRegulation() => TargetTransforms.HasLevelRegulation();

		Talker ICommonTargetTrack.GetTalker() => TalkerSelection.GetTalker();

		TalkerLanguage ICommonTargetTrack.GetTalkerLanguage() => TalkerSelection.GetTalkerLanguage();

		Callsign ICommonTargetTrack.GetCallsign() => CallsignSelection.GetCallsign();

		List<Talker> ICommonTargetTrack.GetTalkers() => TalkerSelection.GetTalkers();

		List<Callsign> ICommonTargetTrack.GetCallsigns() => CallsignSelection.GetCallsigns();
		
		/// <summary>
		/// The target flag is passed through unchanged; how it alters the result is decided inside
		/// the transform collection.
		/// </summary>
		IBGCStream ICommonTargetTrack.ApplyTransforms( IBGCStream inputStream, bool target ) => TargetTransforms.ApplyTransforms( inputStream, target );
	}
}
