/*
 * Declares the reading-speed stage's editor fields: a label, a multi-line story text and a delay
 * in milliseconds.
 */
using RALNOFEN.Localization;
using RALNOFEN.Parameters;
using UnityEngine;
using System.Diagnostics;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Stimuli
{
	[PropertyChoiceTitle("EPEET: Reading Speed","ReadingSpeed", ChoiceRenderingModifier.Default)]
	[StringFieldDisplay("StageLabel", "Stage Label", "Reading Speed")]
	[MultiLineStringFieldDisplay("Story", "Story", "")]
	[IntFieldDisplay("Delay", "Delay", 250, 0, int.MaxValue, "ms")]
	public class ReadingSpeedStageInfo : GeneralBatteryStageInfo
	{
		[RALNOFEN.Parameters.DisplayInputField("Story")]
		public string Story { get; set; }

		/// <summary>
		/// Defaults to 250 ms; the attribute passes 0 as its lowest value and int.MaxValue as its
		/// highest.
		/// </summary>
		[RALNOFEN.Parameters.DisplayInputField("Delay")]
		public int Delay { get; set; }

		public override string DisplayStageTypeText => "Reading Speed";
		public override string DisplayText => StageLabel;
		public override string DisplayName => StageLabel;


	}
}
