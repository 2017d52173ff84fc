/*
 * Runs a stand-alone quiz panel. BeginTask starts an asynchronous download of the question JSON,
 * while Start and Update step through an instruction state machine that waits for the Play button
 * and for the download before it builds the question pool. Questions are grouped by level. Each
 * round asks up to questionsLimit random questions from the current level and removes each one
 * once it is answered. AnswerScript buttons call correct or wrong, which lock the buttons, wait
 * one second and show a result screen. When the level's questions run out or the limit is reached,
 * GameOver scores the round and moves the level.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Stimuli.KnowledgeBuilder;
using RALNOFEN.UI.Panels;
using LightJson;
using LightJson.Serialization;
using UnityEngine.Networking;
using Stimuli;
using UnityEngine.EventSystems;

public class QuizManager : ModePanel
{
    //the global question variables
    public int questionsLimit = 5;

    public int currentLevel = 1; //what level player is on
    /// <summary>
    /// GameOver treats the task as finished once currentRound reaches totalRounds + 1.
    /// </summary>
    private int totalRounds = 3; //total number of rounds
    private int currentRound = 1; //what round the player is on
    public Texture KBImage;
    
    /// <summary>
    /// Maps each level to its remaining questions. StartGame fills it once, and correct and wrong
    /// remove entries, so a question is never repeated at that level in later rounds.
    /// </summary>
    private IDictionary<int, List<QandA>> questions = new Dictionary<int, List<QandA>>();
    /// <summary>
    /// Answer buttons: button i shows Answer[i], and each needs an AnswerScript, an Image, a Button
    /// and a Text on its first child.
    /// </summary>
    [SerializeField] private GameObject[] Qoptions;
    /// <summary>
    /// Set by GenerateQuestion and used by correct and wrong to remove the answered entry, so it
    /// must not change between showing a question and answering it.
    /// </summary>
    public int currentQuestion; //what question are we currently answering
    public Text QuestionText; //display the current question
    public Text ScoreText; //show score
    private int TotalQ;
    public int score;
    public Stimuli.KBStageInfo baseStageInfo;

    private DownloadCache downloadCache;
    private string zipPath;
    /// <summary>
    /// Selects the question pool and is changed only by GameOver; the pool for this level must
    /// exist in questions.
    /// </summary>
    private int currentDifficulty = 1;
    [SerializeField] private Button nextRoundButton;
    public GameObject QuizPanel;
    public GameObject GameOverPanel;
    public GameObject InstructionsPanel;
    [SerializeField] private GameObject ResultsPanel;
    [SerializeField] private Image questionImage;

    /// <summary>
    /// Null until the download callback stores it; the HowToPlay2 state waits for it.
    /// </summary>
    private JsonArray questionJson;
    private bool isCorrect;
    /// <summary>
    /// Set by SetAnswers and shown by ResultScreen after a wrong answer.
    /// </summary>
    private string correctAnswerText;
    /// <summary>
    /// Set by GenerateQuestion for each question; an empty value hides the facts box on the result
    /// screen.
    /// </summary>
    private string localFactsText;
    private bool nextQuestion;
    private static Color buttonColor = new Color(0.1f, 0.65f, 1.61f, 1);

    [SerializeField] private Button playButton;
    [SerializeField] private TMP_Text menuButton;
    [SerializeField] private TMP_Text instructionsMenuButton;
    [SerializeField] private TMP_Text instructionsText;
    [SerializeField] private TMP_Text roundsText;
    [SerializeField] private TMP_Text correctText;
    [SerializeField] private TMP_Text answerText;
    [SerializeField] private TMP_Text factsText;
    [SerializeField] private GameObject answerTextContainer;
    [SerializeField] private GameObject factsTextContainer;

    public int questionsAsked;

    public int roundCnt;
    /// <summary>
    /// Loaded in the HowToPlay state and indexed by pictureNumber.
    /// </summary>
    private Sprite[] images;
    /// <summary>
    /// Only Greeting, HowToPlay and HowToPlay2 are handled in Update; the other values are never
    /// reached there.
    /// </summary>
    public enum Instructions
    {
        Greeting = 0,
        HowToPlay,
        HowToPlay2,
        Start,
        MAX
    }
    private Instructions currentInstruction;
    /// <summary>
    /// Set by the play button's listener and cleared by each state that consumes a click.
    /// </summary>
    private bool nextButtonClicked;

    public void BeginTask(Stimuli.KBStageInfo baseStageInfo, DownloadCache downloadCache)
    {
        this.downloadCache = downloadCache;
        this.baseStageInfo = baseStageInfo;
        instructionsMenuButton.text = "Quit";

        // With null stage info nothing is downloaded, questionJson stays null, and the
        // instructions never move past HowToPlay2.
        if (baseStageInfo != null)
        {
            var quiz = baseStageInfo;
            this.DownloadCSV(quiz);
        }
    }

    void Start()
    {
        QuizPanel.SetActive(false);
        GameOverPanel.SetActive(false);
        ResultsPanel.SetActive(false);
        InstructionsPanel.SetActive(true);
        currentInstruction = Instructions.Greeting;
        questionsAsked = 0;

        playButton.onClick.AddListener(NextButtonClicked);
        InstructionStateEnter();
    }

    /// <summary>
    /// Greeting writes its text and moves on in the same frame without a click. HowToPlay needs one
    /// click and loads the images. HowToPlay2 needs a second click, and the downloaded JSON, before
    /// it starts the game.
    /// </summary>
    private void Update()
    {
        //the game will go through each instruction and change it when the next button is pressed. this is just a simple statemachine
        switch (currentInstruction)
        {
            case Instructions.Greeting:
                nextButtonClicked = false;
                instructionsText.text = "Welcome to Knowledge Builders!\nPress next to learn how to play.";

                currentInstruction++;

                break;
            case Instructions.HowToPlay:
                if (nextButtonClicked)
                {
                    nextButtonClicked = false;
                    instructionsText.text = "You will be asked questions from different categories such as Vocabulary,Science or Geography.\n You will always be presented with a question and 4 answer alternatives. \n Select one of the options.";
                    playButton.GetComponentInChildren<TMP_Text>().text = "Loading...";
                    playButton.interactable = false;
                    currentInstruction++;
                    // The images are loaded here, before any question can display a picture.
                    images = KnowledgeBuilderLibrary.GetKnowledgeBuilderStimuli();
                    playButton.GetComponentInChildren<TMP_Text>().text = "Play";
                    playButton.interactable = true;
                }

                break;
            case Instructions.HowToPlay2:
                if (nextButtonClicked && questionJson != null)
                {
                    nextButtonClicked = false;
                    StartGame();
                    InstructionsPanel.SetActive(false);
                    QuizPanel.SetActive(true);
                }
                break;

        }
    }

    private void InstructionStateEnter()
    {
        currentInstruction = Instructions.Greeting;
        instructionsMenuButton.text = "Quit";
    }

    private void NextButtonClicked()
    {
        nextButtonClicked = true;
    }

    /// <summary>
    /// Each JSON entry whose "level" string parses as an integer is appended to that level's list;
    /// entries that fail to parse are skipped. For example, level "2" goes into questions[2]. The
    /// current level must have at least one entry, or the dictionary lookup below throws.
    /// </summary>
    private void StartGame()
    {
        foreach (JsonValue j in questionJson)
        {
            string[] options = { j["a"].AsString, j["b"].AsString, j["c"].AsString, j["d"].AsString };
            int levelValue;
            if (Int32.TryParse(j["level"].AsString, out levelValue))
            {
                if (questions.ContainsKey(levelValue))
                {
                    questions[levelValue].Add(new QandA(j["question"].AsString, options, getMapping(j["correct"].AsString), j["facts"].AsString, j["picture number"].AsInteger));
                }
                else
                {
                    List<QandA> newTemp = new List<QandA>();
                    newTemp.Add(new QandA(j["question"].AsString, options, getMapping(j["correct"].AsString), j["facts"].AsString, j["picture number"].AsInteger));
                    questions.Add(levelValue, newTemp);
                }
            }
        }
        TotalQ = questions[currentDifficulty].Count; //keep a count of the total number of questions left 
        GameOverPanel.SetActive(false);
        QuizPanel.SetActive(true);
        GenerateQuestion();            
    }

    /// <summary>
    /// Maps "a", "b" and "c" to 0, 1 and 2. The comparison is ordinal and case-sensitive, so "d"
    /// and any other value, including "A", map to 3.
    /// </summary>
    public int getMapping(string s)
    {
        if (s.Equals("a"))
        {
            return 0;
        }
        else if (s.Equals("b"))
        {
            return 1;
        }
        else if (s.Equals("c"))
        {
            return 2;
        }
        return 3;
    }

    /// <summary>
    /// Re-enables and recolours the answer buttons, advances the round and scores it. The score is
    /// always divided by questionsLimit: with the limit at 5, a level that runs out after 3 correct
    /// answers scores 0.6.
    /// </summary>
    void GameOver()
    {
        for (int i = 0; i < Qoptions.Length; i++)
        {
            Qoptions[i].transform.GetComponent<Button>().interactable = true; //enable interaction so we can go to the next question
            Qoptions[i].GetComponent<Image>().color = buttonColor; //changes colour back to blue
        }
        QuizPanel.SetActive(false);
        GameOverPanel.SetActive(true);

        currentRound++; //update round 

        //display score, next level and round, and also change which level we are on
        double scorePercent = score / (1.0 * questionsLimit); //what percent the player scored 
        // With totalRounds at 3, this branch runs after the third round, and the difficulty is not
        // changed for that round.
        if (currentRound == totalRounds + 1) //the study has ended
        {
            nextRoundButton.gameObject.SetActive(false);
            menuButton.text = "Continue";
            ScoreText.text = "You are finished with the task.";
        }
        else
        {
            roundsText.text = string.Format("Round {0} of {1}", currentRound, totalRounds);
            // With 5 questions: 4 or more correct goes up a level, 3 stays, and 2 or fewer goes
            // down one; level 1 never drops.
            if (scorePercent >= 0.8)
            {
                currentDifficulty = currentDifficulty + 1;
                ScoreText.text = "You have passed this level;\n Next Level: Level " + currentDifficulty.ToString();
            }
            else if (scorePercent >= 0.5 || currentDifficulty == 1)
            {
                ScoreText.text = "You will remain on the same level";
            }
            else
            {
                ScoreText.text = "You have failed this level;\nDown a level";
                if (currentDifficulty > 1)
                {
                    currentDifficulty = currentDifficulty - 1;
                }
            }
            SetMenuButton(); //keep quit available before round 3
        }
    }

    private void SetMenuButton()
    {
        menuButton.text = "Quit";
    }
    
    /// <summary>
    /// Called by AnswerScript; it removes the answered question, so the list shrinks before the
    /// next random pick.
    /// </summary>
    public void correct()
    {
        score++;
        questions[currentDifficulty].RemoveAt(currentQuestion);
        isCorrect = true;
        StartCoroutine(WaitForNext());
    }

	public void wrong()
	{
        // Colours the correct option blue so the player sees it before the result screen.
        for (int i = 0; i < Qoptions.Length; i++)
        { 
            if (Qoptions[i].GetComponent<AnswerScript>().isCorrect)
            {
                Qoptions[i].GetComponent<Image>().color = Color.blue;

            }
        }
		isCorrect = false;
        questions[currentDifficulty].RemoveAt(currentQuestion);
        StartCoroutine(WaitForNext());
    }

    /// <summary>
    /// Buttons are disabled at once so that no second answer can be given during the one-second
    /// wait.
    /// </summary>
    IEnumerator WaitForNext()
    {
        for (int i = 0; i < Qoptions.Length; i++)
        {
            Qoptions[i].transform.GetComponent<Button>().interactable = false; //disable all buttons
        }

        yield return new WaitForSeconds(1);
        questionImage.gameObject.SetActive(false);
        ResultScreen();
        
    }

    void ResultScreen()
    {
        QuizPanel.SetActive(false);
        ResultsPanel.SetActive(true);
        nextQuestion = false;

        if (isCorrect)
        {
            correctText.text = "That was correct!";
        }
        else
        {
            correctText.text = "That was unfortunately incorrect...";
            //correctAnswerText is the correct answer text. the user selects an incorrect option
            answerTextContainer.SetActive(true);
            answerText.text = "The correct answer is: " + correctAnswerText;
        }
        // GenerateQuestion sets this to "" when the fact has no letters, so in that case the facts
        // box stays hidden.
        if (localFactsText != "")
        {
            factsTextContainer.SetActive(true);
            factsText.text = localFactsText;
        }
    }

    public void NextQuestion()
    {
        answerTextContainer.SetActive(false);
        factsTextContainer.SetActive(false);
        ResultsPanel.SetActive(false);
        QuizPanel.SetActive(true);
        GenerateQuestion();
        
    }

    void SetAnswers()
    {
        // Button i reads Answer[i], so there must be no more buttons than options; the JSON gives
        // four.
        var qList = questions[currentDifficulty];
        for (int i = 0; i < Qoptions.Length; i++)
        {
            Qoptions[i].GetComponent<AnswerScript>().isCorrect = false; //default
            Qoptions[i].transform.GetChild(0).GetComponent<Text>().text = qList[currentQuestion].Answer[i]; //set options to the names of the choices
            Qoptions[i].GetComponent<Image>().color = buttonColor; //changes colour back to blue
            if (qList[currentQuestion].CorrectAnswer == i) //find where the correct answer is
            {
                Qoptions[i].GetComponent<AnswerScript>().isCorrect = true;
                correctAnswerText = Qoptions[i].transform.GetChild(0).GetComponent<Text>().text;
            }
            Qoptions[i].transform.GetComponent<Button>().interactable = true; //enable after being disabled 
        }
    }

    void GenerateQuestion()
    {
        questionImage.gameObject.SetActive(false);
        var qList = questions[currentDifficulty];
        if (qList.Count > 0 && questionsAsked < questionsLimit)
        {
            questionsAsked = questionsAsked + 1; // update the number of questions asked at this difficulty
            // The integer Range excludes its maximum, so the index is in 0..Count-1.
            currentQuestion = UnityEngine.Random.Range(0, qList.Count);
            QuestionText.text = qList[currentQuestion].Question; //this gets the question within the questions list the random number corresponds to
            // Nonzero picture numbers index images directly.
            if (qList[currentQuestion].pictureNumber != 0)
            {                
                Debug.Log(qList[currentQuestion].pictureNumber);
                Debug.Log(images.Length);
                questionImage.gameObject.SetActive(true);
                questionImage.sprite = images[qList[currentQuestion].pictureNumber];
            }
            //get facts for this question if there are any, otherwise leave no string
            localFactsText = "";
            // A fact counts only if it contains at least one letter; whitespace or digits alone
            // leave it empty.
            if (qList[currentQuestion].factMessage.Any(x => Char.IsLetter(x)))
            {
                localFactsText = qList[currentQuestion].factMessage;
            }
            SetAnswers(); //populate the options
        }

        else //the round ends if they reach this point
        {
            Debug.Log("End of Round");
            GameOver();
        }
    }

    /// <summary>
    /// Resets the round counters but keeps the difficulty chosen by GameOver and the questions
    /// already removed.
    /// </summary>
    public void NextRound()
    {
        GameOverPanel.SetActive(false);
        QuizPanel.SetActive(true);
        questionsAsked = 0;
        score = 0;
        GenerateQuestion(); //this generates a set of questions 
    }

    private void DownloadCSV(KBStageInfo kBStageInfo)
    {
        // On success, the bytes are decoded as UTF-8 JSON and stored as the question array; on
        // failure, the error string is thrown as an exception inside the callback.
        this.downloadCache.GetURL(kBStageInfo.QuestionsJsonURL,
            (byte[] data) =>
            {
                JsonValue questionJson = JsonReader.Parse(Encoding.UTF8.GetString(data)); //this is the set of questions for the KT study
                this.questionJson = questionJson.AsJsonArray;
            },
            (string s) =>
            {
                throw new System.Exception(s);
            });
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }
}
