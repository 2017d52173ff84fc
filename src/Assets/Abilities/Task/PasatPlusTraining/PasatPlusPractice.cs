/*
 * Holds practice-round state: a practice flag that starts true, correct and incorrect answer
 * counts, remedial and remedial-completed flags, and a session number.
 */
using UnityEngine;
using GeneralTask.Trial;
using GeneralTask.Algorithm;
using DG.Tweening;
using TMPro;
using UnityEngine.CrashReportHandler;

namespace PasatPlusTraining 
{
	public class PasatPlusPractice
	{
		private bool isPractice = true;
		private int incorrectPracticeAnswers;
		private int correctPracticeAnswers;
		private bool isRemedial;
		private bool hasCompletedRemedial;
		private int practiceSessionNumber;
	}
}
