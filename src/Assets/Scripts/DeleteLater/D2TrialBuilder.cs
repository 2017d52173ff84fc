/*
 * Builds one row of D2-style attention-test buttons per call into an assessment panel, drawing
 * which columns hold targets and which pictures or letters fill them from shuffled-bag state set
 * up in Start. Start must run before BuildTrial, because BuildTrial reads the bags created there.
 * Each row's target count comes from a per-practice set of counts made by TargetNumberGenerator.
 * When that set runs out, Refresh resets the bags and the next set is taken. Buttons are written
 * into the engine's D2Buttons list, so the engine sees the row that was just built.
 */
using System;
using System.Linq;
using System.Runtime;
using System.Collections.Generic;
using RALNOFEN.DataStructures.Generic;

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using Text = UnityEngine.UI.Text;
using Image = UnityEngine.UI.Image;


public class D2TrialBuilder : MonoBehaviour
{
    /// <summary>
    /// Source of stimulus size, stimulus type, sprites, non-target strings and the shared button
    /// list; every property below reads through it.
    /// </summary>
    [SerializeField] private D2Engine engine;
    [SerializeField] private GameObject assessmentPanel;
    [SerializeField] private GameObject d2Button;
    /// <summary>
    /// Persistent button that is moved into each new row; it is not recreated per trial.
    /// </summary>
    [SerializeField] private GameObject nextButton;

    private Sprite[] pictureStimuli;

    /// <summary>
    /// Returns the engine's own list, so clearing or adding here changes the engine's state
    /// directly.
    /// </summary>
    private List<List<D2Button>> D2Buttons { get { return engine.D2Buttons; } }
    private D2Engine.StimulusType StimulusType { get { return engine.CurrentStimulusType; } }
    private List<string> NonTargets { get { return engine.NonTargets; } }


    private DepletableBag<string> d2TargetBag;
    private DepletableBag<int> targetDogsAndMonkeys;
    private DepletableBag<int> allDistractorDogsAndMonkeys;
    private DepletableBag<int> distractorDogs;
    private DepletableBag<int> distractorMonkeys;
    private DepletableBag<int> charEnumeration;

    /// <summary>
    /// Each inner bag is one practice block's list of per-row target counts (values 3, 4 or 5).
    /// </summary>
    private DepletableBag<DepletableBag<int>> rowTargetSets;
    private DepletableBag<int> rowTargetNumbers;


    private DepletableBag<bool[]> threeTargetPermutations;
    private DepletableBag<bool[]> fourTargetPermutations;
    private DepletableBag<bool[]> fiveTargetPermutations;
    /// <summary>
    /// Indexed by target count minus three: 3 maps to 0, 4 to 1, 5 to 2.
    /// </summary>
    private DepletableBag<bool[]>[] targetPermutationBags;

    private int charactersPerRow = 8;
    private float rowSpacing = 25.0f;

    /// <summary>
    /// With a StimulusSize of 100 a row is 110 units tall.
    /// </summary>
    private float RowHeight { get { return 1.1f * StimulusSize; } }
    private int StimulusSize { get { return engine.StimulusSize; } }
    private float CharacterWidth { get { return StimulusSize; } }

    /// <summary>
    /// Lets only the very first BuildTrial call use the one-target, three-column layout.
    /// </summary>
    private bool firstTutorialTrial = true;
    
    /// <summary>
    /// Used as divisors in TargetNumberGenerator, in the same order as targetPermutationBags.
    /// </summary>
    private int[] possibleTargets = { 3, 4, 5 };
    
    void Start()
    {
        // Each bag is seeded from D2RowLogisticsBuilder with a pair of arguments whose sum is 8,
        // and the bags are set to refill when drained.
        threeTargetPermutations = new DepletableBag<bool[]>(D2RowLogisticsBuilder.rowLogisticsBuilder(3, 5));
        threeTargetPermutations.AutoRefill = true;
        fourTargetPermutations = new DepletableBag<bool[]>(D2RowLogisticsBuilder.rowLogisticsBuilder(4, 4));
        fourTargetPermutations.AutoRefill = true;
        fiveTargetPermutations = new DepletableBag<bool[]>(D2RowLogisticsBuilder.rowLogisticsBuilder(5, 3));
        fiveTargetPermutations.AutoRefill = true;
        targetPermutationBags = new DepletableBag<bool[]>[3] { threeTargetPermutations, fourTargetPermutations, fiveTargetPermutations };

        // Target-count sets depend on engine.AvgRowsPerPractice, so the engine must be configured
        // before Start runs.
        rowTargetSets = TargetNumberGenerator();
        rowTargetSets.AutoRefill = true;

        // Takes the first block's counts; BuildTrial draws one count per row from it.
        rowTargetNumbers = rowTargetSets.PopNext();

        d2TargetBag = new DepletableBag<string>()
        {
            "a","b","c"
        };

        d2TargetBag.AutoRefill = true;

        // Holds 0 and 1 three times each; these are cast to D2StimulusSet.D2Stim for mixed-set
        // targets. Six entries cover the largest row, which has five targets.
        targetDogsAndMonkeys = new DepletableBag<int>();
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                targetDogsAndMonkeys.Add(i);
            }
        }

        // Values 2 to 7 are the distractor stimulus codes; 2 to 4 are drawn for the Dog type and 5
        // to 7 for the Monkey type.
        allDistractorDogsAndMonkeys = new DepletableBag<int>();
        for (int i = 2; i < 8; i++) allDistractorDogsAndMonkeys.Add(i);
        allDistractorDogsAndMonkeys.AutoRefill = true;

        distractorDogs = new DepletableBag<int>();
        for (int i = 2; i < 5; i++) distractorDogs.Add(i);
        distractorDogs.AutoRefill = true;

        distractorMonkeys = new DepletableBag<int>();
        for (int i = 5; i < 8; i++) distractorMonkeys.Add(i);
        distractorMonkeys.AutoRefill = true;

        // Holds 0 to charactersPerRow - 1, that is 0 to 7.
        charEnumeration = new DepletableBag<int>();
        for (int i = 0; i < charactersPerRow; i++) charEnumeration.Add(i);
    }

    /// <summary>
    /// Rebuilds the panel as a single row, placed at index 0 of D2Buttons, with a trailing control
    /// button and then the next button.
    /// </summary>
    public void BuildTrial()
    {
        D2Buttons.Clear();
        // The next button was parented into the previous row, so it is detached first; otherwise
        // the Destroy loop below would destroy it along with that row.
        nextButton.transform.SetParent(null, false);
        foreach (Transform child in this.assessmentPanel.transform)
        {
            Destroy(child.gameObject);
        }
        DepletableBag<string> targetBag = new DepletableBag<string>()
        {
            "a",
            "b",
            "c"
        };

        // A fresh bag per call, so target letters are drawn from a full set of three each trial.
        targetBag.AutoRefill = true;

        ((HorizontalOrVerticalLayoutGroup)assessmentPanel.GetComponent<VerticalLayoutGroup>()).spacing = rowSpacing;

        // Children keep their own sizes because the layout does not control width or height. Every
        // button is therefore sized explicitly below.
        GameObject go = new GameObject("D2Row");
        HorizontalLayoutGroup horizontalLayoutGroup = go.AddComponent<HorizontalLayoutGroup>();
        horizontalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
        horizontalLayoutGroup.childControlHeight = false;
        horizontalLayoutGroup.childControlWidth = false;
        horizontalLayoutGroup.childForceExpandWidth = false;
        horizontalLayoutGroup.childForceExpandHeight = true;
        horizontalLayoutGroup.spacing = 0;
        go.transform.SetParent(assessmentPanel.transform, false);
        go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, RowHeight);
        D2Buttons.Add(new List<D2Button>());

        targetBag.Reset();
        targetDogsAndMonkeys.Reset();
        charEnumeration.Reset();

        int numberOfTargets;

        // A zero count is read as the current block's counts being used up. Refresh then resets
        // the bags, and the next block's first count is used.
        rowTargetNumbers.TryPopNext(out numberOfTargets);
        if (numberOfTargets == 0)
        {
            Refresh();
            rowTargetNumbers = rowTargetSets.PopNext();
            numberOfTargets = rowTargetNumbers.PopNext();
        }

        // Five codes are drawn from the shared distractor pool; the sixth entry is drawn from the
        // temporary bag itself, not from that pool.
        int numberOfDistractors = 6;
        DepletableBag<int> distractorDogsAndMonkeys = new DepletableBag<int>();
        for (int i = 0; i < numberOfDistractors - 1; i++)
        {
            //add in the number of monkeys/dogs needed for distractors from the reset bag
            distractorDogsAndMonkeys.Add(allDistractorDogsAndMonkeys.PopNext());
        }
        //add the missing numbers into the row by direct insertion
        distractorDogsAndMonkeys.Add(distractorDogsAndMonkeys.PopNext());
        //reset the tempBag for the distractor dogs and monkeys in cased they were previously emptied in a prior call
        distractorDogsAndMonkeys.Reset();

        //pull the target location permutation for the current trial / number of targets
        bool[] targetLocations = targetPermutationBags[numberOfTargets - 3].PopNext();

        //checks if first tutorial trial is in play and sets a target location based on the column receiving the initial on-screen text
        if (firstTutorialTrial)
        {
            // The permutation drawn above is replaced, but it was still consumed from its bag.
            firstTutorialTrial = false;
            // The integer Range excludes its upper bound, so the column is 0, 1 or 2 and the row
            // has three buttons with exactly one target.
            int chosenColumn = UnityEngine.Random.Range(0, 3);
            targetLocations = new bool[3];
            for (int i = 0; i < targetLocations.Length; i++)
            {
                if (i == chosenColumn)
                {
                    targetLocations[i] = true;
                }
                else targetLocations[i] = false;
            }
        }
        
        // The row width equals the length of the chosen permutation, and one button is created per
        // entry.
        for (int i = 0; i < targetLocations.Length; i++)
        {
            bool currentTargetLocation = targetLocations[i];

            GameObject char_go = Instantiate(this.d2Button);
            char_go.GetComponentInChildren<Text>().fontSize = StimulusSize;


            
            char_go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, CharacterWidth);
            char_go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, StimulusSize);
            D2Button d2Button = char_go.GetComponent<D2Button>();
            // Receives the engine, row 0 and the column index.
            d2Button.Initialize(engine, 0, i);
            if (currentTargetLocation)
            {
                //the stringVal is either 'a,b, or c'
                string stringVal = targetBag.PopNext();

                d2Button.SetText(stringVal, currentTargetLocation);

                // Picture types hide the text and show a sprite; the Letter type leaves the text
                // visible.
                switch (this.StimulusType)
                {
                    case D2Engine.StimulusType.Dog:
                        d2Button.SetPictureImage(engine.DogTarget, D2StimulusSet.D2Stim.DogTarget, currentTargetLocation);
                        d2Button.ShowPicture(true);
                        d2Button.ShowText(false);
                        break;
                    case D2Engine.StimulusType.Monkey:
                        d2Button.SetPictureImage(engine.MonkeyTarget, D2StimulusSet.D2Stim.MonkeyTarget, currentTargetLocation);
                        d2Button.ShowPicture(true);
                        d2Button.ShowText(false);
                        break;
                    case D2Engine.StimulusType.Mixed:
                        // Mixed rows take 0 or 1 from a bag that is reset each trial, which
                        // decides which of the two target sprites this button gets.
                        D2StimulusSet.D2Stim dogsAndMonkeysTarget = (D2StimulusSet.D2Stim)targetDogsAndMonkeys.PopNext();

                        d2Button.SetPictureImage(engine.d2StimSpritePairs[dogsAndMonkeysTarget], dogsAndMonkeysTarget, currentTargetLocation);
                        d2Button.ShowPicture(true);
                        d2Button.ShowText(false);
                        break;
                    case D2Engine.StimulusType.Letter:
                        // Sets the text a second time with another letter drawn from targetBag, so
                        // a letter target consumes two draws.
                        d2Button.SetText(targetBag.PopNext(), currentTargetLocation);
                        break;
                    default:
                        Debug.LogError(string.Format("Unexpected stimulusType: {0}", StimulusType));
                        break;
                }

            }
            else
            {
                // Picks a random non-target string; Range with integers excludes Count, so the
                // index is always in bounds.
                string stringVal = engine.NonTargets[UnityEngine.Random.Range(0, engine.NonTargets.Count)];

                d2Button.SetText(stringVal, currentTargetLocation);
                switch (this.StimulusType)
                {
                    case D2Engine.StimulusType.Dog:
                        D2StimulusSet.D2Stim dogDistractor = (D2StimulusSet.D2Stim)distractorDogs.PopNext();
                        d2Button.SetPictureImage(engine.d2StimSpritePairs[dogDistractor], dogDistractor, currentTargetLocation);
                        break;
                    case D2Engine.StimulusType.Monkey:
                        D2StimulusSet.D2Stim monkeyDistractor = (D2StimulusSet.D2Stim)distractorMonkeys.PopNext();
                        d2Button.SetPictureImage(engine.d2StimSpritePairs[monkeyDistractor], monkeyDistractor, currentTargetLocation);
                        break;
                    case D2Engine.StimulusType.Mixed:
                        D2StimulusSet.D2Stim dogMonkeyDistractor = (D2StimulusSet.D2Stim)distractorDogsAndMonkeys.PopNext();
                        d2Button.SetPictureImage(engine.d2StimSpritePairs[dogMonkeyDistractor], dogMonkeyDistractor, currentTargetLocation);
                        break;
                    case D2Engine.StimulusType.Letter:
                        // The Letter type replaces the text chosen above with a second random
                        // non-target.
                        d2Button.SetText(NonTargets[UnityEngine.Random.Range(0, NonTargets.Count)], currentTargetLocation);
                        break;
                    default:
                        Debug.LogError(string.Format("Unexpected stimulusType: {0}", StimulusType));
                        break;
                }

                // Non-letter types show the distractor picture set in the switch instead of the
                // text.
                if(StimulusType != D2Engine.StimulusType.Letter) {
                    d2Button.ShowPicture(true);
                    d2Button.ShowText(false);

                }
            }
            
            // Buttons are stored in column order, matching the index passed to Initialize.
            D2Buttons[0].Add(d2Button);
            char_go.transform.SetParent(go.transform, false);
        }

        // The blank trailing button is half the size of a stimulus, has no sprite, and its
        // component is disabled so it stays inert.
        GameObject control_go = Instantiate(d2Button);
        control_go.GetComponentInChildren<Text>().fontSize = StimulusSize;
        control_go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, CharacterWidth / 2f);
        control_go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, StimulusSize / 2f);
        D2Button controlD2Button = control_go.GetComponent<D2Button>();
        controlD2Button.Initialize(engine, 0, targetLocations.Length); //Numberification doesn't really matter for the control button at the end of a row
        controlD2Button.SetText("", false);
        controlD2Button.SetPictureImage(null, D2StimulusSet.D2Stim.MAX, false);
        controlD2Button.ShowPicture(false);
        controlD2Button.ShowText(false);

        controlD2Button.transform.SetParent(go.transform, false);
        controlD2Button.enabled = false;

        GameObject nextBtn = nextButton;
        nextBtn.SetActive(true);
        // Reparented last, so the next button sits at the end of the row after the control button,
        // at a fixed 130 by 130 size.
        nextBtn.transform.SetParent(go.transform, false);

        
        nextBtn.GetComponentInChildren<Text>().fontSize = StimulusSize;
        nextBtn.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 130.0f);
        nextBtn.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 130.0f);
    }

    /// <summary>
    /// Returns the permutation bags and every block's count bag to a drawable state.
    /// </summary>
    public void Refresh()
    {
        //resets bags of target locations for rows with 3, 4, or 5 targets
        foreach (DepletableBag<bool[]> targetSet in targetPermutationBags)
        {
            targetSet.Reset();
        }
        //re-initializes the bags of number of target locations alongside the main bag of target location bags
        rowTargetSets.Reset();
        // Pops each inner bag in turn and resets it until the outer bag is empty. This leaves
        // rowTargetNumbers pointing at the last one popped, which is why BuildTrial reassigns it
        // right after calling Refresh.
        while (rowTargetSets.Count > 0)
        {
            rowTargetNumbers = rowTargetSets.PopNext();
            rowTargetNumbers.Reset();
        }
        // The outer bag was emptied by the loop, so it is reset again to make the blocks drawable.
        rowTargetSets.Reset();
    }


    /// <summary>
    /// Lists every combination of rows with 3, 4 and 5 targets whose row count is
    /// AvgRowsPerPractice and whose target total is four per row.
    /// </summary>
    private DepletableBag<DepletableBag<int>> TargetNumberGenerator()
    {
        DepletableBag<DepletableBag<int>> targetNumberSet_bag = new DepletableBag<DepletableBag<int>>();

        int rowsPerPractice_int = (int)engine.AvgRowsPerPractice;
        int totalTargets = 4 * rowsPerPractice_int;

        int minThreeLocations_int = (int)engine.AvgRowsPerPractice;
        int maxThreeLocations_int = totalTargets / possibleTargets[0];
        // Each loop bound is the larger of the row count and totalTargets divided by that target
        // size, and the loops stop below it.
        int minThreeBagSearch = minThreeLocations_int > maxThreeLocations_int ? minThreeLocations_int : maxThreeLocations_int;

        int minFourLocations_int = (int)engine.AvgRowsPerPractice;
        int maxFourLocations_int = totalTargets / possibleTargets[1];
        int minFourBagSearch = minFourLocations_int > maxFourLocations_int ? minFourLocations_int : maxFourLocations_int;

        int minFiveLocations_int = (int)engine.AvgRowsPerPractice;
        int maxFiveLocations_int = totalTargets / possibleTargets[2];
        int minFiveBagSearch = minFiveLocations_int > maxFiveLocations_int ? minFiveLocations_int : maxFiveLocations_int;



        //loop to generate the target sets
        for (int i = 0; i < minThreeBagSearch; i++)
        {
            for (int j = 0; j < minFourBagSearch; j++)
            {
                for (int k = 0; k < minFiveBagSearch; k++)
                {
                    // With AvgRowsPerPractice 4 the total is 16 and the bounds are 5, 4 and 4. Two
                    // sets pass both checks: {3,4,4,5} from i=1, j=2, k=1, and {3,3,5,5} from i=2,
                    // j=0, k=2.
                    if ((3 * i) + (4 * j) + (5 * k) == totalTargets)
                    {
                        //check: does every set of targets have the correct number of rows to be shown to the participant
                        if (((i + j + k == rowsPerPractice_int)))
                        {
                            // Each inner bag lists each row's target count, for example 3, 4, 4,
                            // 5.
                            DepletableBag<int> tempBag = new DepletableBag<int>();

                            for (int l1 = 0; l1 < (i); l1++)
                            {
                                tempBag.Add(3);
                            }
                            for (int l2 = 0; l2 < j; l2++)
                            {
                                tempBag.Add(4);
                            }
                            for (int l3 = 0; l3 < k; l3++)
                            {
                                tempBag.Add(5);
                            }

                            targetNumberSet_bag.Add(tempBag);
                        }
                    }
                }
            }
        }
        return targetNumberSet_bag;    
    }
}
