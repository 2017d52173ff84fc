using UnityEngine;
using UnityEngine.UI;

using RALNOFEN.Scripting;
using RALNOFEN.UI.Panels;

using Stimuli;
using Stimuli.Pipes;

/// <summary>
/// The guided space race: a practice board whose path pipes the player reveals one by one while the guide
/// (<see cref="DialogueManager"/>) explains the board and the boost. A pipe on the path is a correct answer (the guide
/// goes on to the next line); a pipe off the path is an incorrect one (the guide steps in). Once the path is complete
/// the boost lights up, and pressing it is the last correct answer.
/// </summary>
public class SpaceRaceEngineTutorial : ModePanel
{
    private const int NUM_COLORS = 4;
    private const int NUM_VALUES = 8;
    private const int NUM_BUTTONS = NUM_COLORS * NUM_VALUES;

    [Header("Engine References")]
    [SerializeField] private DialogueManager dialogueManager = null;
    [SerializeField] private Dialogue tutorialDialogue = null;

    [Header("Board")]
    [SerializeField] private GameObject gridPanel = null;
    [SerializeField] private GameObject boardHighlight = null;
    [SerializeField] private GameObject ukPipe = null;
    [SerializeField] private GameObject ltPipe = null;
    [SerializeField] private GameObject rtPipe = null;
    [SerializeField] private GameObject rbPipe = null;
    [SerializeField] private GameObject lbPipe = null;
    [SerializeField] private GameObject lrPipe = null;
    [SerializeField] private GameObject tbPipe = null;

    [Header("Boost")]
    [SerializeField] private Button boostButton = null;
    [SerializeField] private GameObject boostHighlight = null;

    /// <summary>Set when the player answers right; the guide reads it, says its next line and clears it.</summary>
    public bool correctTutorialAnswers;

    /// <summary>Set when the player answers wrong; the guide reads it, steps in and clears it.</summary>
    public bool incorrectTutorialAnswer;

    private readonly Button[] pipeButtons = new Button[NUM_BUTTONS];
    private GameObject[] pipeTypePrefabs;
    private SpaceRacePipeGrid pipeGrid;
    private float buttonSize;

    private void Awake()
    {
        pipeTypePrefabs = new[] { ltPipe, rtPipe, rbPipe, lbPipe, lrPipe, tbPipe };
        boostButton.onClick.AddListener(BoostPressed);
    }

    public void StartSpaceRaceInstructions(SpaceRaceTutorialStageInfo tutorialStageInfo, GlobalRuntimeContext scriptContext)
    {
        correctTutorialAnswers = false;
        incorrectTutorialAnswer = false;

        Canvas.ForceUpdateCanvases();
        Rect rect = gridPanel.GetComponent<RectTransform>().rect;
        buttonSize = Mathf.Min(rect.width / 8f, rect.height / 5f);

        CleanupButtons();
        pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS);
        for (int i = 0; i < NUM_BUTTONS; i++)
        {
            CreateButton(i, ukPipe);
        }

        boostButton.interactable = false;
        dialogueManager.StartDialogue(tutorialDialogue, tutorialStageInfo);
        boardHighlight.SetActive(true);
    }

    public void UnhighlightBoard()
    {
        boardHighlight.SetActive(false);
    }

    public void UnhighlightBoost()
    {
        boostHighlight.SetActive(false);
    }

    private void CreateButton(int buttonIndex, GameObject prefab)
    {
        (int value, int color) = pipeGrid.SeparateIndex(buttonIndex);

        GameObject pipe = Instantiate(prefab, gridPanel.transform);
        RectTransform rectTransform = pipe.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(buttonSize, buttonSize);
        rectTransform.anchoredPosition = new Vector2(buttonSize * (value + 0.5f), buttonSize * (NUM_COLORS - color + 0.5f));

        Text label = pipe.GetComponentInChildren<Text>();
        label.text = (value + 1).ToString();

        pipeButtons[buttonIndex] = pipe.GetComponent<Button>();
        pipeButtons[buttonIndex].onClick.AddListener(() => PipeButtonClicked(buttonIndex));
    }

    private void CleanupButtons()
    {
        for (int i = 0; i < NUM_BUTTONS; i++)
        {
            if (pipeButtons[i] != null)
            {
                Destroy(pipeButtons[i].gameObject);
                pipeButtons[i] = null;
            }
        }
    }

    private void PipeButtonClicked(int buttonIndex)
    {
        if (!pipeGrid.CellCorrect[buttonIndex] || pipeGrid.CellState[buttonIndex] == SpaceRacePipeState.Correct)
        {
            incorrectTutorialAnswer = true;
            return;
        }

        // reveal the path pipe, turned the right way
        pipeGrid.CellState[buttonIndex] = SpaceRacePipeState.Correct;
        pipeGrid.CurrentGrid[buttonIndex] = pipeGrid.CorrectGrid[buttonIndex];
        Destroy(pipeButtons[buttonIndex].gameObject);
        CreateButton(buttonIndex, pipeTypePrefabs[(int)pipeGrid.CorrectGrid[buttonIndex]]);
        pipeButtons[buttonIndex].interactable = false;
        correctTutorialAnswers = true;

        if (pipeGrid.IsGridComplete(out _))
        {
            UnhighlightBoard();
            boostButton.interactable = true;
            boostHighlight.SetActive(true);
        }
    }

    private void BoostPressed()
    {
        boostButton.interactable = false;
        UnhighlightBoost();
        correctTutorialAnswers = true;
    }

    public override void FocusAcquired() { }

    public override void FocusLost()
    {
        CleanupButtons();
        pipeGrid = null;
        correctTutorialAnswers = false;
        incorrectTutorialAnswer = false;
    }
}
