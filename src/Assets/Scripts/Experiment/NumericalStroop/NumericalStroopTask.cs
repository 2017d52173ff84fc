/*
 * Runs one numerical Stroop session. StartTask builds sixty number pairs, tags each as congruent,
 * incongruent or neutral by whether print size agrees with numeric order, orders them, and loads
 * the same sequence onto two parallel card stacks. Update reacts to clicks on the top cards, and a
 * choice is correct when its card holds the larger value. Each answer or BurnTrial timeout logs
 * the trial, advances trialNumber and removes both top cards. The per-type counters feed
 * LogEndOfTask, and Done is set when a test deck runs out.
 */
using LightJson;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Extensions;
using RALNOFEN.Utility;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NumericalStroop
{
public class NumericalStroopTask : MonoBehaviour
{
    [SerializeField]
    private NumericalStroopEngine engine = null;
    [SerializeField]
    private NumericalStroopCardStack leftCardStack = null;
    [SerializeField]
    private NumericalStroopCardStack rightCardStack = null;
    [SerializeField]
    private ProgressBar progressBar = null;
    [SerializeField]
    private GameObject donePanel = null;

    // variables to keep track of overall task results.
    public int trialNumber;
    /// <summary>
    /// Correct and incorrect counts per problem type; a timed-out trial adds to none of them, which
    /// is how numNoResponse finds it.
    /// </summary>
    public int numCongruentCorrect, numIncongruentCorrect, numNeutralCorrect, numCongruentIncorrect, numIncongruentIncorrect, numNeutralIncorrect;
    /// <summary>
    /// Set only by DestroyCards, outside practice, once the left stack is empty; StartTask does not
    /// clear it.
    /// </summary>
    public bool Done { get; private set; } = false;
    public int numCorrect => numCongruentCorrect + numIncongruentCorrect + numNeutralCorrect;
    public int numIncorrect => numCongruentIncorrect + numIncongruentIncorrect + numNeutralIncorrect;
    /// <summary>
    /// Example: 60 trials with 50 correct and 7 incorrect give 3 no-responses.
    /// </summary>
    public int numNoResponse => trialNumber - numCorrect - numIncorrect;

    // RANDOM NUMBER GENERATOR
    System.Random rand = new System.Random();

    // variables to keep track of current trial.
    double startTime;
    /// <summary>
    /// Start of the current card's response window; it is reset after every answer or timeout and
    /// read by LogTrial as ResponseTime.
    /// </summary>
    double presentationTime;

    // keep track of previous Deck appended
    private ProblemType previousProblemType = ProblemType.MAX;

    /// <summary>
    /// 20 per type times 3 types gives 60, the same count as the pairs StartTask builds, so the
    /// progress bar reaches 1 when the deck is used up.
    /// </summary>
    const int numberOfTrialsPerCondition = 20;
    const int numberOfStimulusSizes = 2;
    // one set of trials per problem type.
    private int TotalNumberOfTrials => numberOfTrialsPerCondition * (int)ProblemType.MAX;

    public enum ProblemType
    {
        Congruent = 0,
        Incongruent,
        Neutral,
        MAX
    }

    public enum StimulusSize
    {
        Small = 0,
        Large,
        MAX
    }

    // Start the task with a fresh deck.
    // Create the deck of cards for this task and add it to the stack.
    public void StartTask(NumericalStroopEngine.StimType stimulus, Sprite customCardImage, bool isPractice)
    {
        // clear
        leftCardStack.Clear();
        rightCardStack.Clear();

        trialNumber = 0;
        numCongruentCorrect = numIncongruentCorrect = numNeutralCorrect = 0;
        numCongruentIncorrect = numIncongruentIncorrect = numNeutralIncorrect = 0;

        // numbers that can be used. Will generate every possible pair corresponding
        // to the intended problemtypes based on this list.
        int minNum = 2;
        int maxNum = 6;
        int maxDifferenceForCongruent = 2; // minimum difference between the two numbers of a pair.
        DepletableBag<(int, int)> congruentParityBag = new DepletableBag<(int, int)>();
        // Each loop below draws ten or five pairs from these six-pair bags, which have AutoRefill
        // set.
        congruentParityBag.AutoRefill = true;
        // Keeps pairs (i, j) where j is at least two above i. With 2 to 6 this gives (2,4), (2,5),
        // (2,6), (3,5), (3,6) and (4,6), each with the smaller number on the left.
        for (int i = minNum; i <= maxNum; i++)
        {
            for (int j = minNum+maxDifferenceForCongruent; j <= maxNum; j++)
            {
                if (i + maxDifferenceForCongruent <= j)
                {
                    congruentParityBag.Add((i, j));
                }
            }
        }

        // Congruent, different parities
        DepletableBag<(int, int)> congruentNoParityBag = new DepletableBag<(int, int)>();
        congruentNoParityBag.AutoRefill = true;
        // The same six pairs with their order swapped, so here the larger number is on the left,
        // e.g. (6,2).
        foreach (var item in congruentParityBag)
        {
            (int num1, int num2) = item;
            congruentNoParityBag.Add((num2, num1));
        }

        // create a shuffled deck of possible pairs:
        DepletableBag<CardPair> congruentBag = new DepletableBag<CardPair>();
        DepletableBag<CardPair> incongruentBag = new DepletableBag<CardPair>();
        DepletableBag<CardPair> neutralBag     = new DepletableBag<CardPair>();

        // add 10 congruent pairs with the larger number shown larger on the left.
        for (int i = 0; i < numberOfTrialsPerCondition / 2; i++)
        {
            ProblemType pt    = ProblemType.Congruent;
            StimulusSize leftStimSize = StimulusSize.Large;
            StimulusSize rightStimSize = StimulusSize.Small;
            // Drawing from the swapped bag puts the larger number on the left, so Large print on
            // the left agrees with the values.
            var pair = congruentNoParityBag.PopNext();
            var num1 = pair.Item1;
            var num2 = pair.Item2;
            congruentBag.Add( new CardPair(pt, num1, num2, leftStimSize, rightStimSize) );
        }

        // add 10 congruent pairs with the larger number shown larger on the right.
        for (int i = 0; i < numberOfTrialsPerCondition / 2; i++)
        {
            ProblemType pt    = ProblemType.Congruent;
            StimulusSize leftStimSize = StimulusSize.Small;
            StimulusSize rightStimSize = StimulusSize.Large;
            var pair = congruentParityBag.PopNext();
            var num1 = pair.Item1;
            var num2 = pair.Item2;
            congruentBag.Add( new CardPair(pt, num1, num2, leftStimSize, rightStimSize) );
        }

        // add 10 incongruent pairs with the larger number shown smaller on the left.
        for (int i = 0; i < numberOfTrialsPerCondition / 2; i++)
        {
            ProblemType pt    = ProblemType.Incongruent;
            StimulusSize leftStimSize = StimulusSize.Small;
            StimulusSize rightStimSize = StimulusSize.Large;
            // Here the larger number is on the left but printed Small, so size and value disagree.
            var pair = congruentNoParityBag.PopNext();
            var num1 = pair.Item1;
            var num2 = pair.Item2;
            incongruentBag.Add( new CardPair(pt, num1, num2, leftStimSize, rightStimSize) );
        }

        // add 10 incongruent pairs with the larger number shown smaller on the right.
        for (int i = 0; i < numberOfTrialsPerCondition / 2; i++)
        {
            ProblemType pt    = ProblemType.Incongruent;
            StimulusSize leftStimSize = StimulusSize.Large;
            StimulusSize rightStimSize = StimulusSize.Small;
            // Here the larger number is on the right and printed Small.
            var pair = congruentParityBag.PopNext();
            var num1 = pair.Item1;
            var num2 = pair.Item2;
            incongruentBag.Add( new CardPair(pt, num1, num2, leftStimSize, rightStimSize) );
        }

        // add 5 small neutral pairs with the larger number on the left.
        for (int i = 0; i < numberOfTrialsPerCondition / 4; i++)
        {
            ProblemType pt    = ProblemType.Neutral;
            StimulusSize leftStimSize = StimulusSize.Small;
            StimulusSize rightStimSize = StimulusSize.Small;
            // Both cards share one print size, so size gives no cue; the four neutral loops of
            // five make 20 pairs, matching the 20 congruent and 20 incongruent.
            var pair = congruentNoParityBag.PopNext();
            var num1 = pair.Item1;
            var num2 = pair.Item2;
            neutralBag.Add( new CardPair(pt, num1, num2, leftStimSize, rightStimSize) );
        }

        // add 5 large neutral pairs with the larger number on the left.
        for (int i = 0; i < numberOfTrialsPerCondition / 4; i++)
        {
            ProblemType pt    = ProblemType.Neutral;
            StimulusSize leftStimSize = StimulusSize.Large;
            StimulusSize rightStimSize = StimulusSize.Large;
            var pair = congruentNoParityBag.PopNext();
            var num1 = pair.Item1;
            var num2 = pair.Item2;
            neutralBag.Add( new CardPair(pt, num1, num2, leftStimSize, rightStimSize) );
        }     

        // add 5 small neutral pairs with the larger number on the right.
        for (int i = 0; i < numberOfTrialsPerCondition / 4; i++)
        {
            ProblemType pt    = ProblemType.Neutral;
            StimulusSize leftStimSize = StimulusSize.Small;
            StimulusSize rightStimSize = StimulusSize.Small;
            var pair = congruentParityBag.PopNext();
            var num1 = pair.Item1;
            var num2 = pair.Item2;
            neutralBag.Add( new CardPair(pt, num1, num2, leftStimSize, rightStimSize) );
        }

        // add 5 large neutral pairs with the larger number on the right.
        for (int i = 0; i < numberOfTrialsPerCondition / 4; i++)
        {
            ProblemType pt    = ProblemType.Neutral;
            StimulusSize leftStimSize = StimulusSize.Large;
            StimulusSize rightStimSize = StimulusSize.Large;
            var pair = congruentParityBag.PopNext();
            var num1 = pair.Item1;
            var num2 = pair.Item2;
            neutralBag.Add( new CardPair(pt, num1, num2, leftStimSize, rightStimSize) );
        }

        // reset the bags 
        congruentBag.Reset();
        incongruentBag.Reset(); 
        neutralBag.Reset();

        // one operator per pair, half should be > and half <
        int questionsBagSize = congruentBag.Count + incongruentBag.Count + neutralBag.Count;
        // With 60 pairs the loop adds 30 true and 30 false flags; an odd pair count would give,
        // through integer division, one flag fewer than there are pairs.
        DepletableBag<bool> greaterLessThanBool = new DepletableBag<bool>();
        for (int i = 0; i < questionsBagSize / 2; i++)
        {            
            greaterLessThanBool.Add(true);      // greater
            greaterLessThanBool.Add(false);     // less 
        }

        // [ LeftNumber, RightNumber ]
        string[] leftNumbers  = new string[questionsBagSize];
        // Parallel arrays indexed by deck position: entry i on the left and right stacks always
        // comes from the same pair.
        string[] rightNumbers = new string[questionsBagSize];

        // [ LeftStimSize, RightStimSize ]
        StimulusSize[] leftSize  = new StimulusSize[questionsBagSize];
        StimulusSize[] rightSize = new StimulusSize[questionsBagSize];

        // [ left problem type and right problem type ]
        ProblemType[]  leftDeckType  = new ProblemType[questionsBagSize];
        ProblemType[]  rightDeckType = new ProblemType[questionsBagSize];  

        // pop the first pair from a randomly chosen bag
        ProblemType firstDeckType = (ProblemType)rand.Next(0, (int)ProblemType.MAX);
        DepletableBag<CardPair> bagToUse;
        // rand.Next's upper bound is exclusive, so firstDeckType is 0, 1 or 2, and the default
        // branch is not reached from that draw.
        switch (firstDeckType)
        {
            case ProblemType.Congruent:
            {
                bagToUse = congruentBag;
                break;
            }
            case ProblemType.Incongruent:
            {
                bagToUse = incongruentBag;
                break;
            }
            case ProblemType.Neutral:
            {
                bagToUse = neutralBag;
                break;
            }
            default:
            {
                Debug.Log($"Unrecognized ProblemType: {firstDeckType}");
                bagToUse = neutralBag;
                break;
            }
        }
        // The first pair draws no operator flag, so only 59 of the 60 flags are used.
        CardPair currentPair = bagToUse.PopNext();
        leftNumbers[0]  = currentPair.LeftNum.ToString();
        rightNumbers[0]  = currentPair.RightNum.ToString();
        leftSize[0] = currentPair.LeftStimSize;
        rightSize[0] = currentPair.RightStimSize;
        leftDeckType[0] = currentPair.ProblemType;
        rightDeckType[0] = currentPair.ProblemType;

        // fill out the remaining pairs and problem types.
        for (int i = 1; i < questionsBagSize; i++)
        {
            // Together with the first draw, this loop makes one draw per pair.
            bool opGreater = greaterLessThanBool.PopNext();
            // Only the previous pair's type and this position's flag choose the next bag; the flag
            // itself is not stored in the deck.
            ProblemType previousLeftProblemType = leftDeckType[i-1];
            // we need to ensure that a given trial cannot follow under the same ProblemType if the question is of the same operator. i.e. no congruent-congruent if both are > ,but can have congruent-congruent if they are both <.
            if (opGreater)
            {
                // A true flag first tries one of the two other types, chosen by this coin flip,
                // then the remaining other type, and only then the same type. Example: after a
                // Neutral pair with feelingLucky 0, the order is congruent, then incongruent, then
                // neutral.
                int feelingLucky = rand.Next(0, 2); // pick 0 or 1
                switch (previousLeftProblemType)
                {
                    case ProblemType.Congruent:
                    {
                        // if 1 congruent then we can only get different problem types.
                        if (feelingLucky == 0) // inc
                        {
                            // Each fallback pops into its own variable, so if all three bags are
                            // empty, currentPair keeps the previous pair.
                            if (incongruentBag.TryPopNext(out var chosenPair))
                            {
                                currentPair = chosenPair;
                            }
                            else if (neutralBag.TryPopNext(out var chosenNeutralPair))
                            {
                                currentPair = chosenNeutralPair;
                            }                            
                            else if (congruentBag.TryPopNext(out var chosenCongruentPair))
                            {
                                currentPair = chosenCongruentPair;
                            }
                        }
                        else if (feelingLucky == 1) // neu
                        {
                            if (neutralBag.TryPopNext(out var chosenPair))
                            {
                                currentPair = chosenPair;
                            }
                            else if (incongruentBag.TryPopNext(out var chosenIncongruentPair))
                            {
                                currentPair = chosenIncongruentPair;
                            }
                            else if (congruentBag.TryPopNext(out var chosenCongruentPair))
                            {
                                currentPair = chosenCongruentPair;
                            }
                        }
                        break;
                    }
                    case ProblemType.Incongruent:
                    {
                        if (feelingLucky == 0) // neu
                        {
                            if (neutralBag.TryPopNext(out var chosenPair))
                            {
                                currentPair = chosenPair;
                            }
                            else if (congruentBag.TryPopNext(out var chosenCongruentPair))
                            {
                                currentPair = chosenCongruentPair;
                            }
                            else if (incongruentBag.TryPopNext(out var chosenIncongruentPair))
                            {
                                currentPair = chosenIncongruentPair;
                            }
                        }
                        else if (feelingLucky == 1) // con  
                        {
                            if (congruentBag.TryPopNext(out var chosenPair))
                            {
                                currentPair = chosenPair;
                            }
                            else if (neutralBag.TryPopNext(out var chosenNeutralPair))
                            {
                                currentPair = chosenNeutralPair;
                            }
                            else if (incongruentBag.TryPopNext(out var chosenIncongruentPair))
                            {
                                currentPair = chosenIncongruentPair;
                            }
                        }
                        break;
                    }
                    case ProblemType.Neutral:
                    {
                        if (feelingLucky == 0) // con
                        {
                            if (congruentBag.TryPopNext(out var chosenPair))
                            {
                                currentPair = chosenPair;
                            }
                            else if (incongruentBag.TryPopNext(out var chosenIncongruentPair))
                            {
                                currentPair = chosenIncongruentPair;
                            }
                            else if (neutralBag.TryPopNext(out var chosenNeutralPair))
                            {
                                currentPair = chosenNeutralPair;
                            }
                        }
                        else if (feelingLucky == 1) // inc
                        {
                            if (incongruentBag.TryPopNext(out var chosenPair))
                            {
                                currentPair = chosenPair;
                            }
                            else if (congruentBag.TryPopNext(out var chosenCongruentPair))
                            {
                                currentPair = chosenCongruentPair;
                            }
                            else if (neutralBag.TryPopNext(out var chosenNeutralPair))
                            {
                                currentPair = chosenNeutralPair;
                            }
                        }
                        break;
                    }
                    default:
                    {
                        Debug.Log($"Unrecognized ProblemType: {previousLeftProblemType}");
                        break;
                    }
                }
            }
            else  // less than
            {
                // A false flag tries the previous pair's type first, then the other two in a fixed
                // order. These calls write straight into currentPair, so after a failed TryPopNext
                // it holds whatever that method leaves in the out argument.
                switch (previousLeftProblemType)
                {
                    case ProblemType.Congruent:
                    {
                        if (!congruentBag.TryPopNext(out currentPair))
                        {
                            if (!incongruentBag.TryPopNext(out currentPair))
                            {
                                neutralBag.TryPopNext(out currentPair);
                            }
                        }
                        break;
                    }
                    case ProblemType.Incongruent:
                    {
                        if (!incongruentBag.TryPopNext(out currentPair))
                        {
                            if (!neutralBag.TryPopNext(out currentPair))
                            {
                                congruentBag.TryPopNext(out currentPair);
                            }
                        }
                        break;
                    }
                    case ProblemType.Neutral:
                    {
                        if (!neutralBag.TryPopNext(out currentPair))
                        {
                            if (!congruentBag.TryPopNext(out currentPair))
                            {
                                incongruentBag.TryPopNext(out currentPair);
                            }
                        }
                        break;
                    }
                    default:
                    {
                        Debug.Log($"Unrecognized ProblemType: {previousLeftProblemType}");
                        break;
                    }
                }
            }
            // Both sides take the pair's problem type, so scoring and logging can read it from
            // either card.
            leftNumbers[i]  = currentPair.LeftNum.ToString();
            rightNumbers[i] = currentPair.RightNum.ToString();
            leftSize[i] = currentPair.LeftStimSize;
            rightSize[i] = currentPair.RightStimSize;
            leftDeckType[i] = currentPair.ProblemType;
            rightDeckType[i] = currentPair.ProblemType;
        }

        // Decks have been decided and saved to each card.
        leftCardStack.LoadStack(new List<string>(leftNumbers), stimulus, new List<ProblemType>(leftDeckType), new List<StimulusSize>(leftSize), customCardImage);
        // The stacks receive strings, types and sizes in deck order; both sides need the same
        // length and order for their top cards to form a pair.
        rightCardStack.LoadStack(new List<string>(rightNumbers), stimulus, new List<ProblemType>(rightDeckType), new List<StimulusSize>(rightSize), customCardImage);
        // Practice hides the bar; a test run starts it empty.
        if (isPractice)
        {
            progressBar.gameObject.SetActive(false);
        }
        else
        {
            progressBar.ChangeFillPercent(0f);
            progressBar.gameObject.SetActive(true);
        }
        // Both clocks start here: startTime for the task's Duration and presentationTime for the
        // first card's ResponseTime.
        startTime = Epoch.Time;
        presentationTime = Epoch.Time;
    }

    void Update()
    {
        // if we're in submit mode, we only want to allow the top card to be selectable.
        // This must occur prior to the selection check in case the intended answer was
        // the other card as opposed to the choice of the top card.
        // The top card will be disabled after an answer is chosen anyway.
        if (engine.SubmitMode)
        {
            leftCardStack.TopCard.Disabled = false;
            rightCardStack.TopCard.Disabled = false;
        }

        // we want to do somethign such that if there is a click from the two stacks
        if (leftCardStack.HasCards && leftCardStack.TopCard.PointerHasBeenClicked)
        {
            // The left stack is checked first. If both cards were clicked in one frame, the left
            // is taken and the right click, not yet reset, stays pending for a later frame.
            // Selecting one card deselects the other, so in submit mode the last card clicked is
            // the answer.
            leftCardStack.TopCard.Select(true);
            rightCardStack.TopCard.Select(false);
            leftCardStack.TopCard.ResetPointerClick();
            if (!engine.SubmitMode) // in non-submit mode we want the click to immediately submit.
            {
                engine.SubmitClicked = true;
            }
        }
        else if (rightCardStack.HasCards && rightCardStack.TopCard.PointerHasBeenClicked)
        {
            rightCardStack.TopCard.Select(true);
            leftCardStack.TopCard.Select(false);
            rightCardStack.TopCard.ResetPointerClick();
            if (!engine.SubmitMode) // in non-submit mode we want the click to immediately submit.
            {
                engine.SubmitClicked = true;
            }
        }

        // In submit mode only code outside this class sets SubmitClicked. In both modes one
        // submission is made and the flag is cleared in the same frame.
        if (engine.SubmitClicked)
        {
            if (engine.SubmitMode) // submit mode
            {
                if (engine.SubmitClicked)
                {
                    SubmitAnswer();
                    engine.SubmitClicked = false;
                }
            }
            else
            {
                SubmitAnswer();
                engine.SubmitClicked = false;
            }
        }

        // Scores whichever top card is selected. If neither is, nothing is recorded, yet the
        // caller still clears SubmitClicked, so a submit with no selection is dropped.
        void SubmitAnswer()
        {
            if (leftCardStack.TopCard.IsSelected)
            {
                NumericalStroopCard topLeftCard = leftCardStack.TopCard;
                NumericalStroopCard topRightCard = rightCardStack.TopCard;

                // filpped question
                bool correct = false;
                // The chosen card is correct when its value is at least the other's; pairs built
                // by StartTask differ by two or more.
                if (topLeftCard.Value >= topRightCard.Value)
                {
                    correct = true;
                    // Counters are keyed by the left card's type; both cards of a pair carry the
                    // same type.
                    switch (topLeftCard.ProblemType)
                    {
                        case ProblemType.Congruent:
                        {
                            numCongruentCorrect++;
                            break;
                        }
                        case ProblemType.Incongruent:
                        {
                            numIncongruentCorrect++;
                            break;
                        }
                        case ProblemType.Neutral:
                        {
                            numNeutralCorrect++;
                            break;
                        }
                        default:
                        {
                            Debug.Log($"Unknown ProblemType: {topLeftCard.ProblemType}");
                            break;
                        }
                    }
                }
                else
                {
                    switch (topLeftCard.ProblemType)
                    {
                        case ProblemType.Congruent:
                        {
                            numCongruentIncorrect++;
                            break;
                        }
                        case ProblemType.Incongruent:
                        {
                            numIncongruentIncorrect++;
                            break;
                        }
                        case ProblemType.Neutral:
                        {
                            numNeutralIncorrect++;
                            break;
                        }
                        default:
                        {
                            Debug.Log($"Unknown ProblemType: {topLeftCard.ProblemType}");
                            break;
                        }
                    }
                }

                

                // Practice hides the progress bar and hands the feedback for this answer to the
                // engine.
                if (engine.IsPracticeStage)
                {
                    progressBar.gameObject.SetActive(false);
                    engine.StartFeedbackCoroutine(correct);
                }
                // LogTrial reads the top cards and trialNumber, so it runs before the increment
                // and before the cards are removed; logged trial numbers therefore start at 0.
                LogTrial(false, correct);
                trialNumber++;

                // Disabled so the answered cards ignore further clicks while they wait to be
                // removed.
                leftCardStack.TopCard.Disabled = true;
                rightCardStack.TopCard.Disabled = true;
                previousProblemType = topLeftCard.ProblemType;

                // Submit mode removes the cards at once; otherwise they stay for half a second.
                if (engine.SubmitMode)
                {
                    DestroyCards();
                }
                else
                {
                    StartCoroutine(WaitThenDestroy());
                }
                // The next card's response time counts from here, so in non-submit mode it
                // includes the half second before these cards go.
                presentationTime = Epoch.Time;
                return;
            }
            else if (rightCardStack.TopCard.IsSelected)
            {
                // Mirrors the left-card branch with the comparison reversed; the counters still
                // use the left card's type.
                NumericalStroopCard topLeftCard     = leftCardStack.TopCard;
                NumericalStroopCard topRightCard    = rightCardStack.TopCard;

                // filpped question
                bool correct = false;
                if (topRightCard.Value >= topLeftCard.Value)
                {
                    correct = true;
                    switch (topLeftCard.ProblemType)
                    {
                        case ProblemType.Congruent:
                        {
                            numCongruentCorrect++;
                            break;
                        }
                        case ProblemType.Incongruent:
                        {
                            numIncongruentCorrect++;
                            break;
                        }
                        case ProblemType.Neutral:
                        {
                            numNeutralCorrect++;
                            break;
                        }
                        default:
                        {
                            Debug.Log($"Unknown ProblemType: {topLeftCard.ProblemType}");
                            break;
                        }
                    }
                }
                else
                {
                    switch (topLeftCard.ProblemType)
                    {
                        case ProblemType.Congruent:
                        {
                            numCongruentIncorrect++;
                            break;
                        }
                        case ProblemType.Incongruent:
                        {
                            numIncongruentIncorrect++;
                            break;
                        }
                        case ProblemType.Neutral:
                        {
                            numNeutralIncorrect++;
                            break;
                        }
                        default:
                        {
                            Debug.Log($"Unknown ProblemType: {topLeftCard.ProblemType}");
                            break;
                        }
                    }
                }

                if (engine.IsPracticeStage)
                {
                    Debug.Log($"progress bar being a bitch???: {progressBar}\n", this);
                    progressBar.gameObject.SetActive(false);
                    engine.StartFeedbackCoroutine(correct);
                }
                LogTrial(false, correct);
                trialNumber++;
                
                leftCardStack.TopCard.Disabled = true;
                rightCardStack.TopCard.Disabled = true;
                previousProblemType = topLeftCard.ProblemType;
                
                if (engine.SubmitMode)
                {
                    DestroyCards();
                }
                else
                {
                    StartCoroutine(WaitThenDestroy());
                }
                presentationTime = Epoch.Time;
                return;
            }
        }
    }

    // This method is only called when the trial was not completed
    // in the allotted time frame.
    // Marks the top cards wrong and logs a timed-out trial.
    public void BurnTrial()
    {
        // A timeout marks both cards wrong, logs Response none and Correct false, and touches no
        // per-type counter, so the trial shows up only in numNoResponse.
        leftCardStack.TopCard.MarkWrong();
        rightCardStack.TopCard.MarkWrong();

        int leftNum = (int)leftCardStack.TopCard.Value;
        int rightNum = (int)rightCardStack.TopCard.Value;
        

        LogTrial(timedOut:true, false);
        trialNumber++;
        // Unlike an answer, a timeout always waits the half second before removal, whatever
        // SubmitMode is.
        StartCoroutine(WaitThenDestroy());
        presentationTime = Epoch.Time;
    }

    public void LogEndOfTask()
    {
        // Summary for the whole task: Duration runs from StartTask, and Trials includes timed-out
        // trials.
        engine.Log.LogJsonObject(new JsonObject
        {
            { "Event", "EndOfTask" },
            { "Trials", trialNumber },
            { "CongruentCorrect", numCongruentCorrect },
            { "CongruentIncorrect", numCongruentIncorrect },
            { "IncongruentCorrect", numIncongruentCorrect },
            { "IncongruentIncorrect", numIncongruentIncorrect },
            { "NeutralCorrect", numNeutralCorrect },
            { "NeutralIncorrect", numNeutralIncorrect },
            { "Correct", numCorrect },
            { "Incorrect", numIncorrect },
            { "NoResponse", numNoResponse },
            { "Duration", Epoch.Time - startTime }
        });
    }
    IEnumerator WaitThenDestroy()
    {
        // Runs as a coroutine on this component, so Unity stops it if the GameObject is
        // deactivated or destroyed before the half second ends.
        yield return new WaitForSeconds(.5f);
        DestroyCards();
    }

    void DestroyCards()
    {
        leftCardStack.PopAndDestroyTopCard(true);
        rightCardStack.PopAndDestroyTopCard(true);
        // The float cast keeps the division from truncating: after 15 of 60 trials the bar shows
        // 0.25, where integer division would give 0.
        progressBar.ChangeFillPercent(trialNumber / (float)TotalNumberOfTrials);
        // Done is set only outside practice. Checking the left stack is enough because both stacks
        // are loaded with the same number of cards.
        if (!engine.IsPracticeStage && !leftCardStack.HasCards)
        {
            Done = true;
        }
    }
    

    void LogTrial(bool timedOut, bool answeredCorrectly)
    {
        // Reads the current top cards, so it must be called before DestroyCards removes them.
        NumericalStroopCard leftCard = leftCardStack.TopCard;
        NumericalStroopCard rightCard = rightCardStack.TopCard;
        int leftNum = (int)leftCard.Value;
        int rightNum = (int)rightCard.Value;

        string practiceTest;
        if (engine.IsPracticeStage)
        {
            practiceTest = "practice";
        }
        else
        {
            practiceTest = "test";
        }
        // Response is none on a timeout; otherwise it is left when the left card is selected and
        // right in every other case. ProblemType and Stimulus come from the left card.
        engine.Log.LogJsonObject(new JsonObject
        {
            { "Event", "Trial" },
            { "Stage", practiceTest },
            { "Trial", trialNumber },
            { "Stimulus", leftCard.Stimulus.ToString() },
            { "ProblemType", leftCard.ProblemType.ToString() },
            { "LeftNumber", leftNum },
            { "RightNumber", rightNum },
            { "LeftSize", leftCard.StimSize.ToString() },
            { "RightSize", rightCard.StimSize.ToString() },
            { "Response", timedOut ? "none" : leftCard.IsSelected ? "left" : "right" },
            { "TimedOut", timedOut },
            { "Correct", answeredCorrectly },
            { "ResponseTime", Epoch.Time - presentationTime }
        });
    }
}
}
