/*
 * Draws a callsign at random from every value from Charlie up to, but not including, MAX,
 * optionally leaving out the one drawn last, and keeps it until the next draw. InitiatePhase
 * always redraws when a study starts and redraws when a trial starts only if GenerationFrequency
 * is Trial. GetCallsign just returns the stored value.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;
using Stimuli.SpatialRelease;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle( "Random Callsign", "", 0 )]
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
	[BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
	public class RandomCallsign : RandomizingStimulusPropertyGroup, ICallsignSelection
	{
		[DisplayInputField("GenerationFrequency")]
		public GenerationPhase GenerationFrequency { get; set; }
		
		[DisplayInputField("ExcludePrevious")]
		public bool ExcludePrevious { get; set; }

		/// <summary>
		/// Starts as MAX, which GetCallsign returns until the first phase draw. No candidate equals
		/// MAX, so the first exclusion removes nothing.
		/// </summary>
		private Callsign _callsign = Callsign.MAX;

		private List<Callsign> GetCallsigns()
		{
			List<Callsign> talkers = new List<Callsign>();
			for ( Callsign callsign = Callsign.Charlie; callsign < Callsign.MAX; callsign++ )
			{
				talkers.Add(callsign);
			}

			return talkers;
		}
		
		private Callsign GetRandomValue()
		{
			List<Callsign> callsigns = GetCallsigns();
			if ( ExcludePrevious )
			{
				callsigns.Remove(_callsign);
			}
			return callsigns.GetRandomElement( Randomizer );
		}

		public override void InitiatePhase(GenerationPhase phase)
		{
			switch ( phase )
			{
				case GenerationPhase.Study:
					_callsign = GetRandomValue();
					break;
				case GenerationPhase.Trial:
					if ( phase == GenerationFrequency )
					{
						_callsign = GetRandomValue();
					}

					break;
				case GenerationPhase.Unknown:
				case GenerationPhase.Block:
					break;
				default:
					Debug.LogError( $"Unexpected GenerationPhase value: {phase}" );
					break;
			}
		}

		List<Callsign> ICallsignSelection.GetCallsigns() => GetCallsigns();

		Callsign ICallsignSelection.GetCallsign() => _callsign;
	}
}
