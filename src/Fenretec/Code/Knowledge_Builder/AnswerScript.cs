/*
 * A quiz answer button: when pressed, Answer tints the button's Image green or red and reports
 * correct or wrong to the QuizManager, which sets isCorrect for every button in SetAnswers.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnswerScript : MonoBehaviour
{
    public bool isCorrect = false;
    public QuizManager quizManager;
    
    public Color startColor;

    void Start()
    {        
    }

	public void Answer()
	{
		if (isCorrect)
		{
			GetComponent<Image>().color = Color.green;
			Debug.Log("Correct Answer");
			quizManager.correct();
		}
		else
		{
			GetComponent<Image>().color = Color.red;
			Debug.Log("Wrong Answer");
			quizManager.wrong();
		}
	}

   
}
