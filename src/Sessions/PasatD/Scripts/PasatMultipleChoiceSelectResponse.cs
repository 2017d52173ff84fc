using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PasatMultipleChoiceSelectResponse : MonoBehaviour
{
    public Image LastSelectedButtonBorder { get; set; }
    public string Response { get; private set; } = "";
    public string AnswerOptions { get; private set; } = "";

    [SerializeField]
    private Button[] multipleChoiceButtons = null;

    [SerializeField]
    private CanvasGroup canvasGroup = null;

    void Awake()
    {
        // This replaces the serialized reference with the CanvasGroup on this object. It is null
        // if there is none.
        canvasGroup = GetComponent<CanvasGroup>();
    }

	void Start()
	{
		foreach (Button mcb in multipleChoiceButtons)
		{
			// GetComponentsInChildren includes the button's own object. Index 1 is the second
			// Image found and is used as the selection border. Each button needs at least two
			// Images.
			Image[] buttonImages = mcb.GetComponentsInChildren<Image>();
			// The label is read at click time, so relabeling through PopulateMultipleChoiceAnswers
			// takes effect without rewiring.
			mcb.onClick.AddListener(() => ChangeResponseToButtonText(mcb.GetComponentInChildren<TMP_Text>().text, buttonImages[1]));
		}
	}

	/// <summary>
	/// Initialize the answerset and button prompts
	/// </summary>
	public void CreateAndPopulateButtonAnswers(int minAnswer, int maxAnswer)
    {

        PopulateMultipleChoiceAnswers((minAnswer, maxAnswer), multipleChoiceButtons);

    }

    /// <summary>
    /// Write the answer range onto the buttons
    /// </summary>
    private void PopulateMultipleChoiceAnswers((int MinValue, int MaxValue) answerRange, Button[] buttons)
    {

        // Needs at least max - min + 1 buttons. For example, min 2 and max 5 write "2" to "5" on
        // buttons 0 to 3. Any extra buttons keep their old text.
        for (int answer = answerRange.MinValue; answer <= answerRange.MaxValue; answer++)
        {
            string answerText = answer.ToString();
            Button responseButton = buttons[answer - answerRange.MinValue];

            // AnswerOptions is only appended to, so repeated calls accumulate. One call with 2..5
            // gives "2, 3, 4, 5, ".
            AnswerOptions += answerText + ", ";

            responseButton.GetComponentInChildren<TMP_Text>().text = answerText;
        }

    }

    public void EnableAllButtons(bool interactable)
    {
        foreach (Button b in multipleChoiceButtons)
        {
            b.interactable = interactable;
        }
    }


    /// <summary>
    /// Check for a correct answer
    /// </summary>
    /// <param name="correctAnswer">The answer the participant was asked to give</param>
    /// <param name="answerLength">The responsive length</param>
    /// <param name="response">The given response</param>
    public bool CheckForAnswerAndResetResponse(int correctAnswer, out int answerLength, out string response)
    {

        bool isCorrect;

        answerLength = Response.Length;
        // The out values are set before the early return, so they are filled for -1 too.
        response = Response;
        // to deal with checks for ButtonIsOff which mean we don't care about the response.
        // only @ the end of each presentation block for PSLICT
        if (correctAnswer == -1)
        {
            return true;
        }

        // Exact string comparison: a response of "05" does not match 5. Response is left as it is
        // here; ResetResponse clears it.
        if (correctAnswer.ToString() == Response)
        {
            isCorrect = true;
        }
        else
        {
            isCorrect = false;
        }

        return isCorrect;

    }

    private void ChangeResponseToButtonText(string s, Image i)
    {

        Response = s;
        LastSelectedButtonBorder = i;

    }

    public void ResetResponse()
    {
        Response = "";
    }

    public void ShowPracticeFeedbackColor(bool isCorrect)
    {
        // A button must have been clicked first, so that LastSelectedButtonBorder is set.
        StartCoroutine(FlashBorder(LastSelectedButtonBorder));

        IEnumerator FlashBorder(Image border)
        {
            yield return new WaitForEndOfFrame(); // need to wait for one frame else it'll get reset to clear.  Not sure why

            border.color = isCorrect ? Color.green : Color.red;

            // The border shows the result for half a second, then clears.
            yield return new WaitForSeconds(.5f);

            border.color = Color.clear;
        }
    }
}
