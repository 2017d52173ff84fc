/*
 * One quiz question: CorrectAnswer is a 0–3 index into Answer from getMapping, and a pictureNumber
 * of 0 means the question shows no picture.
 */
using UnityEngine;

[System.Serializable]
public class QandA
{
    public string Question;
    public string[] Answer;
    public int CorrectAnswer;
    public int pictureNumber;
    public string factMessage; 

    public QandA(string Question, string[] Answer, int CorrectAnswer, string factMessage, int pictureNumber)
    {
        this.Question = Question;
        this.Answer = Answer;
        this.CorrectAnswer = CorrectAnswer;
        this.factMessage = factMessage;
        this.pictureNumber = pictureNumber;
    }
}
