using System;
using TMPro;
using UnityEngine;

public class PasatSingleCue : MonoBehaviour {
	[SerializeField] private TMP_Text numberDisplay;
	private System.Random rand = new System.Random();

	public int CurrentCueNumber { get; private set; } = -1;
	public int LastCueNumber { get; private set; } = -1;
	private int lastSum = -1;
	private int minSum = -1;
	private int maxSum = -1;
	
	private const int MIN_SUM_FIRST_SET = 6;
	private const int MAX_SUM_FIRST_SET = 10;
	private const int MIN_SUM_SECOND_SET = 11;
	private const int MAX_SUM_SECOND_SET = 15;

	/// <summary>
	/// Randomly selects cue value <br/>
	/// Conditions are as follows: <br/>
	/// 1) The current cue value cannot be the same as the last cue value.
	/// 2) The sum of two cues cannot exceed a given threshold.
	/// 3) The sum cannot be the same as the last sum.
	/// </summary>
	/// <param name="problemSet">The set from which the cues are chosen.</param>
	/// <returns>The randomly selected cue value.</returns>
	public int GenerateCueNumber(PasatPlusEngine.TrialBlock problemSet) {
		// On the first call this sum is -2 from the two -1 defaults, which no valid pair can
		// match.
		lastSum = (LastCueNumber + CurrentCueNumber);
		LastCueNumber = CurrentCueNumber;
		if (problemSet == PasatPlusEngine.TrialBlock.round1) {
			minSum = MIN_SUM_FIRST_SET;
			maxSum = MAX_SUM_FIRST_SET;
		} else {
			minSum = MIN_SUM_SECOND_SET;
			maxSum = MAX_SUM_SECOND_SET;
		}
		// On the first call LastCueNumber is -1, so round1 only accepts a cue of 7 or 8. Other
		// blocks accept only 12 or 13.
		do {
			// The upper bound of Random.Next is exclusive, so round1 draws 1 to 8 and other blocks
			// draw 1 to 13.
			CurrentCueNumber = rand.Next(1, maxSum - 1);
		} while (LastCueNumber == CurrentCueNumber ||
			(LastCueNumber + CurrentCueNumber > maxSum) ||
			(LastCueNumber + CurrentCueNumber < minSum) ||
			lastSum == (LastCueNumber + CurrentCueNumber));
		
		numberDisplay.text = CurrentCueNumber.ToString();
		return CurrentCueNumber;
	}
	
	/// <param name="displayOn">
	/// Show the number on screen to be mentally manipulated.
	/// </param>
	public void DisplayNumber(bool displayOn) {
		numberDisplay.gameObject.SetActive(displayOn);
	}

	/// <summary>
	/// https://stackoverflow.com/questions/45808095/c-sharp-7-return-type-of-a-method-that-returns-multiple-values
	/// </summary>
	public (int, int) GetMinAndMaxAnswer() {
		// The answer range spans both sets, from 6 to 15.
		return (MIN_SUM_FIRST_SET, MAX_SUM_SECOND_SET);
	}

	public void Reset() {
		// After a reset, the next GenerateCueNumber behaves like a first call.
		CurrentCueNumber = -1;
		LastCueNumber = -1;
		lastSum = -1;
		minSum = -1;
		maxSum = -1;
	}
}
