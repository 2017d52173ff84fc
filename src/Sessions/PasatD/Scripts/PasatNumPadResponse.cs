using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PasatNumPadResponse : MonoBehaviour
{
    public string Response { get; private set; } = "";

    [SerializeField]
    List<PasatNumPadButton> numPadButtons = null;

	[SerializeField]
	TMP_Text inputDisplay;

	private void Awake()
	{
		// Submit reads buttonPress at click time, so it does not matter whether this Awake runs
		// before or after the button's Awake.
		foreach (var b in numPadButtons)
		{
			b.InitializeButton(NumPadButtonPressed);
		}
	}

	private bool buttonsEnabled = true;

	private void NumPadButtonPressed(TMP_Text text)
	{
		// Disabling the button scripts does not remove the onClick listener, so this flag is what
		// actually blocks input.
		if (!buttonsEnabled)
		{
			return;
		}
		// Digits are appended in order: pressing 1 then 2 gives "12". There is no length limit.
		Response += text.text;
		inputDisplay.text = Response;
	}

	public void PromptForAnswer()
    {
        // The "?" is display only; Response is unchanged.
        inputDisplay.text = "?";
    }

    public void ClearResponse()
    {
        Response = "";
        inputDisplay.text = Response;
    }

    /// <summary>
    /// Turn on and off all buttons.
    /// </summary>
    public void EnableAllButtons(bool enabled)
    {
        buttonsEnabled = enabled;
        foreach (var b in numPadButtons)
        {
            b.enabled = enabled;
        }
    }


    /// <summary>
    /// Check for a correct answer
    /// </summary>
    /// <param name="correctAnswer">The answer the participant was asked to give</param>
    /// <param name="answerLength">The responsive length</param>
    /// <returns>True if correct</returns>
    public bool CheckForAnswer(int correctAnswer, out int answerLength)
    {
        answerLength = Response.Length;

        // to deal with checks for ButtonIsOff which mean we don't care about the response.
        // only @ the end of each presentation block for PSLICT
        if (correctAnswer == -1)
        {
            return true;
        }

        // String comparison, so "07" does not count as 7.
        return correctAnswer.ToString() == Response;
    }
}
