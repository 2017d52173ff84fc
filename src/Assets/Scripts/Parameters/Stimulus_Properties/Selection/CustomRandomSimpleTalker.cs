/*
 * Picks one talker at random from the subset enabled by eight per-talker flags, and redraws at the
 * study, block or trial boundary according to GenerationFrequency. InitiatePhase performs the
 * draws, and the ITalkerSelection getter reads back the slot that this frequency uses. Block draws
 * go to a per-thread value and trial and study draws go to a shared field. With Unknown the getter
 * draws afresh on each call. Candidates are rebuilt from the flag array on every draw, so toggling
 * a flag takes effect at the next draw.
 */
using System.Collections.Generic;
using System.Threading;
using RALNOFEN.Parameters;
using Stimuli.SpatialRelease;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Random Talker", "CustomRandomSimpleTalker", 0)]
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
	[BoolDisplay("Talker0", "Talker 0 (Male)", true)]
	[BoolDisplay("Talker1", "Talker 1 (Male)", true)]
	[BoolDisplay("Talker2", "Talker 2 (Male)", true)]
	[BoolDisplay("Talker3", "Talker 3 (Male)", true)]
	[BoolDisplay("Talker4", "Talker 4 (Female)", true)]
	[BoolDisplay("Talker5", "Talker 5 (Female)", true)]
	[BoolDisplay("Talker6", "Talker 6 (Female)", true)]
	[BoolDisplay("Talker7", "Talker 7 (Female)", true)]
	[EnumDropdownDisplay("TalkerLanguage", "Language", 0, "GetLanguages")]
	public class CustomRandomSimpleTalker : RandomizingStimulusPropertyGroup, ITalkerSelection
	{
		[DisplayInputField("GenerationFrequency")]
		public GenerationPhase GenerationFrequency { get; set; }

		/// <summary>
		/// Each TalkerN property reads and writes one slot of the Talkers array, indexed by the
		/// enum value, so the flags and the candidate list built from them always agree.
		/// </summary>
		[DisplayInputField("Talker0")]
		public bool Talker0
		{
			get => Talkers[(int)Talker._0];
			set => Talkers[(int)Talker._0] = value;
		}

		[DisplayInputField("Talker1")]
		public bool Talker1
		{
			get => Talkers[(int)Talker._1];
			set => Talkers[(int)Talker._1] = value;
		}

		[DisplayInputField("Talker2")]
		public bool Talker2
		{
			get => Talkers[(int)Talker._2];
			set => Talkers[(int)Talker._2] = value;
		}

		[DisplayInputField("Talker3")]
		public bool Talker3
		{
			get => Talkers[(int)Talker._3];
			set => Talkers[(int)Talker._3] = value;
		}

		[DisplayInputField("Talker4")]
		public bool Talker4
		{
			get => Talkers[(int)Talker._4];
			set => Talkers[(int)Talker._4] = value;
		}

		[DisplayInputField("Talker5")]
		public bool Talker5
		{
			get => Talkers[(int)Talker._5];
			set => Talkers[(int)Talker._5] = value;
		}

		[DisplayInputField("Talker6")]
		public bool Talker6
		{
			get => Talkers[(int)Talker._6];
			set => Talkers[(int)Talker._6] = value;
		}

		[DisplayInputField("Talker7")]
		public bool Talker7
		{
			get => Talkers[(int)Talker._7];
			set => Talkers[(int)Talker._7] = value;
		}
		
		[DisplayInputField("TalkerLanguage")]
		public TalkerLanguage TalkerLanguage { get; set; }
		
		// Technically not necessary, thus far only present for a consistent InputField
		public static List<RALNOFEN.Parameters.ValueNamePair> GetLanguages()
		{
			// Serves the language dropdown, whose attribute names this method by string. Only
			// English and Spanish are offered, each paired with its display name.
			return new List<ValueNamePair>() {
				new ValueNamePair((int)TalkerLanguage.English, TalkerLanguage.English.ToDisplayName()),
				new ValueNamePair((int)TalkerLanguage.Spanish, TalkerLanguage.Spanish.ToDisplayName()),
			};
		}

		private readonly bool[] Talkers = new bool[(int)Talker.MAX];
		/// <summary>
		/// Block-level draws are kept per thread. A thread that has not run InitiatePhase(Block)
		/// reads Talker.MAX here.
		/// </summary>
		private readonly ThreadLocal<Talker> _threadLocalTalker = new ThreadLocal<Talker>(() => Talker.MAX);
		private Talker _talker = Talker.MAX;

		private List<Talker> GetTalkers()
		{
			List<Talker> talkers = new List<Talker>();
			for ( Talker talker = Talker._0; talker < Talker.MAX; talker++ )
			{
				if ( Talkers[(int)talker] )
				{
					talkers.Add( talker );
				}
			}

			return talkers;
		}

		private Talker GetRandomValue()
		{
			return GetTalkers().GetRandomElement(Randomizer);
		}

		public override void InitiatePhase( GenerationPhase phase )
		{
			switch ( phase )
			{
				case GenerationPhase.Unknown:
					break;
				case GenerationPhase.Block:
					if ( phase == GenerationFrequency )
					{
						_threadLocalTalker.Value = GetRandomValue();
					}

					break;
				case GenerationPhase.Trial:
					if ( phase == GenerationFrequency )
					{
						_talker = GetRandomValue( );
					}

					break;
				case GenerationPhase.Study:
					// The study phase draws whatever GenerationFrequency is, so _talker holds a
					// real talker even when trial draws are switched off.
					_talker = GetRandomValue();
					break;
				default:
					Debug.LogError( $"Unexpected GenerationPhase value: {phase}" );
					break;
			}
		}

		List<Talker> ITalkerSelection.GetTalkers() => GetTalkers();

		Talker ITalkerSelection.GetTalker()
		{
			switch ( GenerationFrequency )
			{
				case GenerationPhase.Unknown:
					// With Unknown frequency nothing is stored, so two calls within one trial may
					// return different talkers.
					return GetRandomValue();
				case GenerationPhase.Block:
					return _threadLocalTalker.Value;
				case GenerationPhase.Trial:
				case GenerationPhase.Study:
					return _talker;
				default:
					Debug.LogError($"Unexpected GenerationPhase value: {GenerationFrequency}");
					return _talker;
			}
		}

		TalkerLanguage ITalkerSelection.GetTalkerLanguage() => TalkerLanguage;
	}
}
