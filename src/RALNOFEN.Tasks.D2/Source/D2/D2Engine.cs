/*
 * Runs a cancellation task as a state machine. The participant moves through intro screens,
 * animated tutorials, practice rows with a remedial loop, timed assessment rows and a final stats
 * screen. Every state is a lambda over shared fields of the partial D2Engine: row, trialNumber,
 * firstTrial, the assessment counters, the statsTextArea panel, longTimer (block length) and
 * shortTimer (tutorial lock and per-row time-out). Instruction states rebuild the panel and set
 * firstTrial, which the next practice or assessment state consumes to reset its counters and, in
 * assessment, start the block timer once. Triggers pick the edges: NextTrial re-enters a state for
 * the next row, Remedial detours through a sad screen and a repeat tutorial, and NextState moves
 * forward, so pets run dogs, monkeys, mixed, then doneState. The monkeys-only and letter paths
 * branch off this sequence.
 */
using System;
using System.Collections.Generic;

using RALNOFEN.IO;
using RALNOFEN.Audio;
using RALNOFEN.Utility;
using RALNOFEN.Localization;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;

using RALNOFEN.Mathematics;
using RALNOFEN.StateMachine;

using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using RALNOFEN.Scripting;
using DG.Tweening;
using RALNOFEN.Study;
using LightJson;
using UnityEngine.UI;
using RALNOFEN.Parameters;

public partial class D2Engine : ModePanel, IPointerClickHandler
{
    /// <summary>
    /// Only creates states and wires transitions; no state is entered here. The dog practice state
    /// triggers through the d2stateMachine field rather than this local machine, so the caller must
    /// store the returned machine in d2stateMachine before that state runs.
    /// </summary>
    private StateMachine<D2StateEnums.StateBool, D2StateEnums.StateTrigger> ConstructStateMachine()
    {
        var machine = new StateMachine<D2StateEnums.StateBool, D2StateEnums.StateTrigger>(stateMachineVerbosity);
        // Entry point with an empty action; it sits idle until a NextState trigger moves the
        // machine into initialization.
        var titleState = new LambdaState(titleStateName, () => { });
        // The value this action returns is the trigger that picks the next state: NextState leads
        // to instructionState and NextLetterState leads to letterInstructionState, per the
        // transitions below.
        var initializationState = new TriggeringLambdaState<D2StateEnums.StateTrigger>(initStateName, () => {
            // A fresh empty list on every initialization, so a new run never sees button rows left
            // over from an earlier one.
            D2Buttons = new List<List<D2Button>>();
            // Letters d through p are the non-targets; the letter screens put smileys only over a,
            // b and c, which are the letters outside this list.
            NonTargets = new List<string>() { "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p" };
            // Calculate assessment time limits
            singleAssessmentTimeLimit = baseStageInfo.SingleBlockLength;
            // Both limits are read from baseStageInfo at initialization. The single-block limit
            // times the dog block and the monkey block of a full run. The mixed-block limit times
            // the mixed block, the letter block and the monkey block of a monkeys-only run.
            fullAssessmentTimeLimit = baseStageInfo.MixedBlockLength;

            // Every stim set except AlphabetOnly goes to the pet intro, including MonkeysOnly,
            // whose branch to the monkey screens is taken later from instructionState.
            if (stimSet != StimSet.AlphabetOnly)
                return D2StateEnums.StateTrigger.NextState;
            else
                return D2StateEnums.StateTrigger.NextLetterState;
        });
        // Builds the pet intro screen: a description text, then one horizontal row that pairs each
        // target icon with its description text.
        var instructionState = new LambdaState(explanationStateName, () => {
            playButton.gameObject.SetActive(true);
            //Clear old stats
            foreach (Transform t in statsTextArea.transform)
                Destroy(t.gameObject);

            //Set the text for everything
            statsTitleField.text = configuration.IntroTitle;

            // Top-level areas for statsTextArea. counter always equals the index of the next area
            // to append, so texts[counter] right after Add is the area just created.
            List<GameObject> texts = new List<GameObject>();

            // Counts the top-level areas; it ends at 2, the description text and the target row.
            int counter = 0;

            // Index into trigger, the list of children of the target row; it ends at 5 in the pet
            // case and 2 in the monkeys-only case.
            int triggercounter = 0;

            // Children are parented to the row as soon as they are created, so this list serves
            // only for indexing while each one is configured.
            List<GameObject> trigger = new List<GameObject>();

            // The intro description text
            texts.Add(new GameObject(string.Format("TextArea{0}", counter)));
            Text curText = texts[counter].AddComponent<Text>();
            counter++;
            // MonkeysOnly gets its own intro text; any other stim set that reaches this state gets
            // the pets text.
            if (stimSet == StimSet.MonkeysOnly)
            {
                curText.text = configuration.IntroDescMonkeyOnly;
            }
            else
            {
                curText.text = configuration.IntroDescPets;
            }

            curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
            curText.alignment = TextAnchor.MiddleCenter;
            curText.fontSize = instructionsFontSize;
            // Best fit with a max equal to the base size lets long localized text shrink to fit
            // its box but never grow beyond instructionsFontSize.
            curText.resizeTextForBestFit = true;
            curText.resizeTextMaxSize = instructionsFontSize;
            //2nd text area - the two rows of targets
            texts.Add(new GameObject(string.Format("TextArea{0}", counter)));
            HorizontalLayoutGroup g = texts[counter].AddComponent<HorizontalLayoutGroup>();
            // With child control and force-expand off, the group only positions its children and
            // keeps the sizes set below: 410 by 230 for the descriptions, StimulusSize for the
            // icons and 200 wide for the spacer.
            g.childControlHeight = false;
            g.childControlWidth = false;
            g.childForceExpandHeight = false;
            g.childForceExpandWidth = false;
            g.childAlignment = TextAnchor.MiddleCenter;
            counter++;

            // Only in the pet case does the row get dog description, dog icon and spacer; with
            // MonkeysOnly the row holds just the monkey icon and the monkey description.
            if (stimSet != StimSet.MonkeysOnly)
            {
                trigger.Add(new GameObject("DogDescription"));
                trigger[triggercounter].transform.SetParent(g.transform);

                curText = trigger[triggercounter].AddComponent<Text>();
                curText.text = configuration.IntroDogDesc;
                curText.font = textFont;
                // Right alignment pushes the dog text against the dog icon that follows it in the
                // row.
                curText.alignment = TextAnchor.MiddleRight;
                curText.fontSize = instructionsFontSize;
                curText.resizeTextForBestFit = true;
                curText.resizeTextMaxSize = instructionsFontSize;
                // The fixed box bounds the best-fit text; the layout group leaves this size alone
                // because childControlWidth and childControlHeight are off.
                curText.rectTransform.sizeDelta = new Vector2(410.0f, 230.0f);
                

                // After this increment triggercounter is 1, so the icon below fills trigger[1].
                triggercounter++;
                trigger.Add(new GameObject("DogTarget"));
                trigger[triggercounter].transform.SetParent(g.transform);

                Image Icon = trigger[triggercounter].AddComponent<Image>();
                Icon.sprite = DogTarget;
                Icon.preserveAspect = true;

                // Width and height are both set to StimulusSize; with preserveAspect the sprite is
                // letterboxed inside that square rather than stretched.
                Icon.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, StimulusSize);
                Icon.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, StimulusSize);

                triggercounter++;
                // Invisible spacer, 200 wide and zero high, that separates the dog pair from the
                // monkey pair.
                trigger.Add(new GameObject("ImagePadding"));
                trigger[triggercounter].transform.SetParent(g.transform);
                trigger[triggercounter].AddComponent<RectTransform>().sizeDelta = new Vector2(200.0f, 0.0f);

                // In the pet case triggercounter is now 3, so MonkeyTarget goes to trigger[3]; in
                // the monkeys-only case it is still 0.
                triggercounter++;

            }

            // Added in every case, so the monkey icon is always the first child of the row in the
            // monkeys-only case.
            trigger.Add(new GameObject("MonkeyTarget"));
            trigger[triggercounter].transform.SetParent(g.transform);

            Image Icon2 = trigger[triggercounter].AddComponent<Image>();
            Icon2.sprite = MonkeyTarget;
            Icon2.preserveAspect = true;

            Icon2.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, StimulusSize);
            Icon2.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, StimulusSize);

            triggercounter++;

            trigger.Add(new GameObject("MonkeyDescription"));
            trigger[triggercounter].transform.SetParent(g.transform);

            curText = trigger[triggercounter].AddComponent<Text>();
            curText.text = configuration.IntroMonkeyDesc;
            curText.font = textFont;
            // Left alignment mirrors the dog description, so each text hugs its icon from the
            // outer side.
            curText.alignment = TextAnchor.MiddleLeft;
            curText.fontSize = instructionsFontSize;
            curText.resizeTextForBestFit = true;
            curText.resizeTextMaxSize = instructionsFontSize;
            // Same 410 by 230 box as the dog description, which keeps the row symmetric in the pet
            // case.
            curText.rectTransform.sizeDelta = new Vector2(410.0f, 230.0f);

            //Force each area to sit on the proper panel and scale correctly
            for (int t = 0; t < texts.Count; t++)
            {
                // SetParent keeps the world transform by default, which can change localScale
                // under a scaled canvas; setting it back to one keeps the sizes above in panel
                // units.
                texts[t].transform.SetParent(statsTextArea.transform);
                texts[t].transform.localScale = Vector3.one;
            }
            // Button labels come from configuration, so the screen text is set per run rather than
            // fixed in the scene.
            playButton.GetComponentInChildren<TMP_Text>().text = configuration.NextButton;
            statsPanel.gameObject.SetActive(true);
            menuButton.GetComponentInChildren<TMP_Text>().text = configuration.QuitButton;
            playButton.gameObject.SetActive(true);
        });
        // Dog tutorial screen: instruction text, a smiley row over a dog button row, the tap
        // animation, and a play button locked until DogTutorialTime has run out.
        var dogInstructionState = new LambdaState(dogInstructionStateName, () => {
            // Resets row for the dog practice block that follows this screen.
            row = 0;
            playButton.gameObject.SetActive(true);
            //Clear old stats
            foreach (Transform t in statsTextArea.transform)
                Destroy(t.gameObject);

            // Armed here so that the first entry into dog practice resets trialNumber and
            // imperfectRows; later rows on the NextTrial loop keep counting.
            firstTrial = true;
            // Stays locked until shortTimer calls ActivatePlayButton.
            playButton.interactable = false;

            //Set the stats title
            statsTitleField.text = configuration.PracticeDogsTitle;

            // The order of the four areas here becomes their sibling order in statsTextArea. The
            // fourth area gets no component in this state and is passed to the coroutine below.
            GameObject[] texts = new GameObject[] { new GameObject("Instructions"), new GameObject("Smileys"), new GameObject("Pictures"), new GameObject("TappingFingers") };
            Text curText = texts[0].AddComponent<Text>();
            curText.text = configuration.PracticeDogsTap;
            curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
            curText.alignment = TextAnchor.MiddleCenter;
            curText.fontSize = instructionsFontSize;
            curText.resizeTextForBestFit = true;
            curText.resizeTextMaxSize = instructionsFontSize;

            // The sprites line up one to one with the dog row below: smileys at positions 0, 3 and
            // 6 sit over DogTarget at 0, 3 and 6.
            CreateXAndChecksRow<HorizontalLayoutGroup>(texts[1].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] { 
                smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite}, TextAnchor.LowerCenter, "default");    //8 Icons, position doesnt matter
            // DogTarget sits at positions 0, 3 and 6; every other position holds a distractor.
            CreateD2ButtonRow<HorizontalLayoutGroup>(texts[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                DogTarget, DogDistractor1, DogDistractor2, DogTarget , DogDistractor3, DogDistractor2, DogTarget, DogDistractor1 }, TextAnchor.UpperCenter);    //8 Icons, position doesnt matter

            // Parenting in array order fixes the top-to-bottom order of the areas.
            texts[0].transform.SetParent(statsTextArea.transform);
            texts[1].transform.SetParent(statsTextArea.transform);
            texts[2].transform.SetParent(statsTextArea.transform);
            texts[3].transform.SetParent(statsTextArea.transform);
            texts[0].transform.localScale = Vector3.one;
            texts[1].transform.localScale = Vector3.one;
            texts[2].transform.localScale = Vector3.one;
            texts[3].transform.localScale = Vector3.one;

            //Start the animation right here
            tutorialTapAnim.StartDogTutorial();
            // The play button shows its label while locked, so it reads PracticeBegin as soon as
            // the timer unlocks it.
            playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;

            //Set a timer for the tutorial so you can't just spam through it
            shortTimer.StartTimer(DogTutorialTime, ActivatePlayButton);

            statsPanel.gameObject.SetActive(true);
            // One delay per item, indexed in parallel with both rows. The same array goes to both
            // reveal calls, so each smiley and the checkmark under it share one timing.
            float[] delays = new float[] { 0.5f, 0.75f, 0.75f, 0.5f, 0.75f, 0.75f, 0.5f, 0.75f };
            // True at 0, 3 and 6, the DogTarget positions, so checkmarks appear only on targets.
            bool[] checkMarks = new bool[] { true, false, false, true, false, false, true, false };
            List<GameObject> rowItems = new List<GameObject>();
            List<D2Button> rowButtons = new List<D2Button>();

            // Children are enumerated in sibling order, which matches the order of the sprite
            // array used to create them.
            foreach (Transform t in texts[1].transform)
            {
                rowItems.Add(t.gameObject);
            }
            foreach (Transform t in texts[2].transform)
            {
                // Each child of the button row must carry a D2Button; the reveal call below
                // receives the buttons in row order.
                rowButtons.Add(t.GetComponent<D2Button>());
            }
            SequentiallyRevealRow(rowItems, delays);
            SequentiallyRevealCheckmarks(rowButtons, delays, checkMarks);

            // Started after the four areas are built and parented, so the coroutine works on the
            // finished layout.
            StartCoroutine(AddClickableInstructionButton(texts, 7));

            // Refreshed before practice begins; the practice state then calls BuildTrial on each
            // row.
            trialBuilder.Refresh();
        });
        // Dog practice. The first action runs for every row, because NextTrial re-enters this
        // state. The second action does the per-row bookkeeping that moves on to the next row.
        var dogPracticeState = new LambdaState(dogPracticeStateName, () =>
        {
            // lastGlyph and rowErrors are cleared for every row, so errors are counted one row at
            // a time.
            CurrentStimulusType = StimulusType.Dog;
            lastGlyph = 0;
            InPracticeState = true;
            rowErrors = 0;
            //Cancellation specific stuff
            if (firstTrial)
            {
                trialNumber = 0;
                imperfectRows = 0;
                firstTrial = false;
            }

            // Builds the row shown on screen, using CurrentStimulusType as set above.
            trialBuilder.BuildTrial();

            // skip practice when no practice rows are configured, but not the remedial practice
            if (practiceBlockAmount <= 0 && !remedial)
            {
                d2stateMachine.ActivateTriggerImmediate(D2StateEnums.StateTrigger.NextState);
            }
        }, () =>
        {
            // Stamps the start time of the next row and resets lastSelectionPosition, then
            // advances row and trialNumber and clears InPracticeState.
            lastSelectionTimeorStartOfRow = Epoch.Time;
            lastSelectionPosition = 0;
            row += 1;
            trialNumber += 1;
            InPracticeState = false;
        });
        // Same layout and timing as the dog tutorial but with PracticeAgain text. It is reached
        // through sadStateDog after a Remedial trigger and returns to dog practice with firstTrial
        // set again.
        var dogRemedialInstructionState = new LambdaState(dogRemedialInstructionStateName, () =>
        {
            row = 0;
            playButton.gameObject.SetActive(true);
            //Clear old stats
            foreach (Transform t in statsTextArea.transform)
                Destroy(t.gameObject);

            // Re-arming firstTrial makes the repeated practice restart trialNumber and
            // imperfectRows from zero.
            firstTrial = true;
            playButton.interactable = false;

            //Set the stats title
            statsTitleField.text = configuration.PracticeDogsTitle;

            // These objects differ from the first dog tutorial only in the name of the second
            // area.
            GameObject[] texts = new GameObject[] { new GameObject("Instructions"), new GameObject("XandChecks"), new GameObject("Pictures"), new GameObject("TappingFingers") };
            Text curText = texts[0].AddComponent<Text>();
            curText.text = configuration.PracticeAgain;
            curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
            curText.alignment = TextAnchor.MiddleCenter;
            curText.fontSize = instructionsFontSize;
            curText.resizeTextForBestFit = true;
            curText.resizeTextMaxSize = instructionsFontSize;

            // Same smiley pattern over positions 0, 3 and 6 as the first dog tutorial.
            CreateXAndChecksRow<HorizontalLayoutGroup>(texts[1].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite}, TextAnchor.LowerCenter, "default");    //8 Icons, position doesnt matter
            CreateD2ButtonRow<HorizontalLayoutGroup>(texts[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
               DogTarget, DogDistractor1, DogDistractor2, DogTarget , DogDistractor3, DogDistractor2, DogTarget, DogDistractor1 }, TextAnchor.UpperCenter);    //8 Icons, position doesnt matter

            texts[0].transform.SetParent(statsTextArea.transform);
            texts[1].transform.SetParent(statsTextArea.transform);
            texts[2].transform.SetParent(statsTextArea.transform);
            texts[3].transform.SetParent(statsTextArea.transform);
            texts[0].transform.localScale = Vector3.one;
            texts[1].transform.localScale = Vector3.one;
            texts[2].transform.localScale = Vector3.one;
            texts[3].transform.localScale = Vector3.one;

            //Start the animation right here
            tutorialTapAnim.StartDogTutorial();
            playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;

            //Set a timer for the tutorial so you can't just spam through it
            shortTimer.StartTimer(DogTutorialTime, ActivatePlayButton);

            statsPanel.gameObject.SetActive(true);
            // Same delays and checkmark pattern as the first dog tutorial, so the repeat plays
            // identically.
            float[] delays = new float[] { 0.5f, 0.75f, 0.75f, 0.5f, 0.75f, 0.75f, 0.5f, 0.75f };
            bool[] checkMarks = new bool[] { true, false, false, true, false, false, true, false };
            List<GameObject> rowItems = new List<GameObject>();
            List<D2Button> rowButtons = new List<D2Button>();

            foreach (Transform t in texts[1].transform)
            {
                rowItems.Add(t.gameObject);
            }
            foreach (Transform t in texts[2].transform)
            {
                rowButtons.Add(t.GetComponent<D2Button>());
            }
            SequentiallyRevealRow(rowItems, delays);
            SequentiallyRevealCheckmarks(rowButtons, delays, checkMarks);

            // Same coroutine call, area list and argument as the first dog tutorial.
            StartCoroutine(AddClickableInstructionButton(texts, 7));

            trialBuilder.Refresh();
        });
        // Screen shown just before the timed dog block. It has no tap animation and no tutorial
        // lock, and the checkmarks are drawn at once. It also zeroes the assessment counters.
        var dogPreAssessmentInstructionState = new LambdaState(dogPreAssessmentInstructionStateName
                , () =>
            {
                row = 0;
                playButton.gameObject.SetActive(true);
                firstTrial = true;
                //Clear old stats
                foreach (Transform t in statsTextArea.transform)
                    Destroy(t.gameObject);
                // Unlocked immediately, unlike the tutorial screens, because no tutorial timer
                // runs here.
                playButton.interactable = true;
                statsTitleField.text = configuration.DogsGameTitle;

                GameObject[] texts = new GameObject[] { new GameObject("Instructions"), new GameObject("XandChecks"), new GameObject("Pictures"), new GameObject("TappingFingers") };
                Text curText = texts[0].AddComponent<Text>();
                curText.text = configuration.DogsGameInstructions;
                curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
                curText.alignment = TextAnchor.MiddleCenter;
                curText.fontSize = instructionsFontSize;
                curText.resizeTextForBestFit = true;
                curText.resizeTextMaxSize = instructionsFontSize;

                // CreateImageRow rather than CreateXAndChecksRow, and the smileys are not revealed
                // in sequence.
                CreateImageRow<HorizontalLayoutGroup>(texts[1].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                    smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite}, TextAnchor.LowerCenter, "default");    //8 Icons, position doesnt matter
                CreateD2ButtonRow<HorizontalLayoutGroup>(texts[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                    DogTarget, DogDistractor1, DogDistractor2, DogTarget , DogDistractor3, DogDistractor2, DogTarget, DogDistractor1 }, TextAnchor.UpperCenter);    //8 Icons, position doesnt matter

                texts[0].transform.SetParent(statsTextArea.transform);
                texts[1].transform.SetParent(statsTextArea.transform);
                texts[2].transform.SetParent(statsTextArea.transform);
                texts[3].transform.SetParent(statsTextArea.transform);
                texts[0].transform.localScale = Vector3.one;
                texts[1].transform.localScale = Vector3.one;
                texts[2].transform.localScale = Vector3.one;
                texts[3].transform.localScale = Vector3.one;

                playButton.GetComponentInChildren<TMP_Text>().text = configuration.StartButton;

                statsPanel.gameObject.SetActive(true);
                // Matches the DogTarget positions 0, 3 and 6. The array needs at least as many
                // entries as the row has buttons, because the loop indexes it by button position.
                bool[] checkMarks = new bool[] { true, false, false, true, false, false, true, false };
                List<D2Button> rowButtons = new List<D2Button>();
                foreach (Transform t in texts[2].transform)
                {
                    rowButtons.Add(t.GetComponent<D2Button>());
                }
                // Shows the checkmark on each button whose flag is true, all in the same frame.
                for (int b = 0; b < rowButtons.Count; b++)
                {
                    if (checkMarks[b] == true)
                    {
                        rowButtons[b].ShowCheckmark(true);
                    }
                }
                StartCoroutine(AddClickableInstructionButton(texts, 7));

                // Zeroed before the block starts; assessmentNumRows is then raised by one in the
                // assessment state's second action for each row.
                assessmentHits = 0;
                assessmentMisses = 0;
                assessmentCorrectRejections = 0;
                assessmentFalseAlarms = 0;
                assessmentNumRows = 0;
                assessmentNumItems = 0;

                trialBuilder.Refresh();
            });
        // Timed dog block. It re-enters itself for every row, starts the block timer only on the
        // first row and restarts the row timer on every row.
        var dogAssessmentState = new LambdaState(dogAssessmentStateName, () =>
            {

                CurrentStimulusType = StimulusType.Dog;
                lastGlyph = 0;
                InPracticeState = false;

                // firstTrial was set by the pre-assessment screen, so this runs once per block. It
                // shows longTimer and starts it with the single-block limit, and EndAssessment is
                // called when it runs out.
                if (firstTrial)
                {
                    longTimer.gameObject.SetActive(true);
                    trialNumber = 0;
                    longTimer.StartTimer(singleAssessmentTimeLimit, EndAssessment);
                    firstTrial = false;
                }

                // No totalMainAssessmentRows increment here, so dog rows never count toward the
                // {T} figure on the final screen.
                trialBuilder.BuildTrial();


                // The per-row timer is restarted after each row is built, so each row gets a full
                // timePerRow before NextTimeOut is called.
                shortTimer.StartTimer(timePerRow, NextTimeOut);
            },
                () =>
            {
                // Same bookkeeping as the practice states, plus one more assessment row counted.
                lastSelectionTimeorStartOfRow = Epoch.Time;
                lastSelectionPosition = 0;
                row += 1;
                trialNumber += 1;
                ++assessmentNumRows;
            });
        // Monkey tutorial, reached from smileyStateDog2 after the dog block, or from the intro on
        // NextMonkeysOnlyState.
        var monkeyInstructionState = new LambdaState(monkeyInstructionStateName, () =>
        {
            row = 0;
            playButton.gameObject.SetActive(true);
            //Clear old stats
            foreach (Transform t in statsTextArea.transform)
                Destroy(t.gameObject);

            firstTrial = true;
            playButton.interactable = false;

            //Set the stats title
            statsTitleField.text = configuration.PracticeMonkeysTitle;

            GameObject[] texts = new GameObject[] { new GameObject("Instructions"), new GameObject("XandChecks"), new GameObject("Pictures"), new GameObject("TappingFingers") };
            Text curText = texts[0].AddComponent<Text>();
            curText.text = configuration.PracticeMonkeysTap;
            curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
            curText.alignment = TextAnchor.MiddleCenter;
            curText.fontSize = instructionsFontSize;
            curText.resizeTextForBestFit = true;
            curText.resizeTextMaxSize = instructionsFontSize;

            // Smileys at positions 0, 3, 4 and 7 sit over MonkeyTarget at 0, 3, 4 and 7, which
            // includes two adjacent targets.
            CreateXAndChecksRow<HorizontalLayoutGroup>(texts[1].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite}, TextAnchor.LowerCenter, "default");    //8 Icons, position doesnt matter
            CreateD2ButtonRow<HorizontalLayoutGroup>(texts[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                MonkeyTarget, MonkeyDistractor1, MonkeyDistractor2, MonkeyTarget , MonkeyTarget, MonkeyDistractor3, MonkeyDistractor1, MonkeyTarget }, TextAnchor.UpperCenter);    //8 Icons, position doesnt matter

            texts[0].transform.SetParent(statsTextArea.transform);
            texts[1].transform.SetParent(statsTextArea.transform);
            texts[2].transform.SetParent(statsTextArea.transform);
            texts[3].transform.SetParent(statsTextArea.transform);

            texts[0].transform.localScale = Vector3.one;
            texts[1].transform.localScale = Vector3.one;
            texts[2].transform.localScale = Vector3.one;
            texts[3].transform.localScale = Vector3.one;

            //Start the animation right here
            tutorialTapAnim.StartMonkeyTutorial();
            playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;

            //Set a timer for the tutorial so you can't just spam through it
            shortTimer.StartTimer(MonkeyTutorialTime, ActivatePlayButton);

            statsPanel.gameObject.SetActive(true);
            // Eight delays, indexed in parallel with the smiley row and the button row, as in the
            // dog tutorial.
            float[] delays = new float[] { 0.5f, 0.75f, 0.75f, 0.5f, 1.0f, 0.75f, 0.75f, 0.45f };
            // True at 0, 3, 4 and 7, the MonkeyTarget positions in the row above.
            bool[] checkMarks = new bool[] { true, false, false, true, true, false, false, true };
            List<GameObject> rowItems = new List<GameObject>();
            List<D2Button> rowButtons = new List<D2Button>();

            foreach (Transform t in texts[1].transform)
            {
                rowItems.Add(t.gameObject);
            }
            foreach (Transform t in texts[2].transform)
            {
                rowButtons.Add(t.GetComponent<D2Button>());
            }
            SequentiallyRevealRow(rowItems, delays);
            SequentiallyRevealCheckmarks(rowButtons, delays, checkMarks);

            // The argument here is 8, where the dog screens pass 7; it goes to the coroutine
            // unchanged.
            StartCoroutine(AddClickableInstructionButton(texts, 8));

            trialBuilder.Refresh();
        });
        // Monkey practice follows the same per-row pattern as dog practice. It has no check for a
        // practice count of zero, so it always builds a row on entry.
        var monkeyPracticeState = new LambdaState(monkeyPracticeStateName, () =>
        {
            CurrentStimulusType = StimulusType.Monkey;
            lastGlyph = 0;
            InPracticeState = true;
            rowErrors = 0;
            //Cancellation specific stuff
            if (firstTrial)
            {
                trialNumber = 0;
                imperfectRows = 0;
                firstTrial = false;
            }

            // Builds a monkey row because CurrentStimulusType was set to Monkey above.
            trialBuilder.BuildTrial();
        }, () =>
        {
            lastSelectionTimeorStartOfRow = Epoch.Time;
            lastSelectionPosition = 0;
            row += 1;
            trialNumber += 1;
            InPracticeState = false;
        });
        // Repeat of the monkey tutorial with PracticeAgain text, reached through sadStateMonkey
        // after a Remedial trigger.
        var monkeyRemedialInstructionState = new LambdaState(monkeyRemedialInstructionStateName, () =>
        {
            row = 0;
            playButton.gameObject.SetActive(true);
            //Clear old stats
            foreach (Transform t in statsTextArea.transform)
                Destroy(t.gameObject);

            // Re-armed so the repeated monkey practice restarts trialNumber and imperfectRows.
            firstTrial = true;
            playButton.interactable = false;

            //Set the stats title
            statsTitleField.text = configuration.PracticeMonkeysTitle;

            GameObject[] texts = new GameObject[] { new GameObject("Instructions"), new GameObject("XandChecks"), new GameObject("Pictures"), new GameObject("TappingFingers") };
            Text curText = texts[0].AddComponent<Text>();
            curText.text = configuration.PracticeAgain;
            curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
            curText.alignment = TextAnchor.MiddleCenter;
            curText.fontSize = instructionsFontSize;
            curText.resizeTextForBestFit = true;
            curText.resizeTextMaxSize = instructionsFontSize;

            CreateXAndChecksRow<HorizontalLayoutGroup>(texts[1].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite}, TextAnchor.LowerCenter, "default");    //8 Icons, position doesnt matter
            CreateD2ButtonRow<HorizontalLayoutGroup>(texts[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                MonkeyTarget, MonkeyDistractor1, MonkeyDistractor2, MonkeyTarget , MonkeyTarget, MonkeyDistractor3, MonkeyDistractor1, MonkeyTarget }, TextAnchor.UpperCenter);    //8 Icons, position doesnt matter

            texts[0].transform.SetParent(statsTextArea.transform);
            texts[1].transform.SetParent(statsTextArea.transform);
            texts[2].transform.SetParent(statsTextArea.transform);
            texts[3].transform.SetParent(statsTextArea.transform);
            texts[0].transform.localScale = Vector3.one;
            texts[1].transform.localScale = Vector3.one;
            texts[2].transform.localScale = Vector3.one;
            texts[3].transform.localScale = Vector3.one;

            //Start the animation right here
            tutorialTapAnim.StartMonkeyTutorial();
            playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;

            //Set a timer for the tutorial so you can't just spam through it
            shortTimer.StartTimer(MonkeyTutorialTime, ActivatePlayButton);

            statsPanel.gameObject.SetActive(true);
            float[] delays = new float[] { 0.5f, 0.75f, 0.75f, 0.5f, 1.0f, 0.75f, 0.75f, 0.45f };
            bool[] checkMarks = new bool[] { true, false, false, true, true, false, false, true };
            List<GameObject> rowItems = new List<GameObject>();
            List<D2Button> rowButtons = new List<D2Button>();

            foreach (Transform t in texts[1].transform)
            {
                rowItems.Add(t.gameObject);
            }
            foreach (Transform t in texts[2].transform)
            {
                rowButtons.Add(t.GetComponent<D2Button>());
            }
            // Same reveal timing as the first monkey tutorial.
            SequentiallyRevealRow(rowItems, delays);
            SequentiallyRevealCheckmarks(rowButtons, delays, checkMarks);

            StartCoroutine(AddClickableInstructionButton(texts, 8));
            trialBuilder.Refresh();
        });
        // Screen shown before the timed monkey block. It is reached from smileyStateMonkey, or
        // straight from initialization on NextMonkeyAssessmentState.
        var preassessmentMonkeyInstructionState = new LambdaState(monkeyPreAssessmentInstructionStateName
                , () =>
                {
                    row = 0;

                    playButton.gameObject.SetActive(true);
                    firstTrial = true;
                    //Clear old stats
                    foreach (Transform t in statsTextArea.transform)
                        Destroy(t.gameObject);
                    playButton.interactable = true;
                    statsTitleField.text = configuration.MonkeysGameTitle;

                    GameObject[] texts = new GameObject[] { new GameObject("Instructions"), new GameObject("XandChecks"), new GameObject("Pictures"), new GameObject("TappingFingers") };
                    Text curText = texts[0].AddComponent<Text>();
                    curText.text = configuration.MonkeysGameInstructions;
                    curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
                    curText.alignment = TextAnchor.MiddleCenter;
                    curText.fontSize = instructionsFontSize;
                    curText.resizeTextForBestFit = true;
                    curText.resizeTextMaxSize = instructionsFontSize;

                    // Static smileys over positions 0, 3, 4 and 7, matching the checkmarks drawn
                    // below.
                    CreateImageRow<HorizontalLayoutGroup>(texts[1].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                    smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite}, TextAnchor.LowerCenter, "default");    //8 Icons, position doesnt matter
                    CreateD2ButtonRow<HorizontalLayoutGroup>(texts[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                    MonkeyTarget, MonkeyDistractor1, MonkeyDistractor2, MonkeyTarget , MonkeyTarget, MonkeyDistractor3, MonkeyDistractor1, MonkeyTarget }, TextAnchor.UpperCenter);    //8 Icons, position doesnt matter

                    texts[0].transform.SetParent(statsTextArea.transform);
                    texts[1].transform.SetParent(statsTextArea.transform);
                    texts[2].transform.SetParent(statsTextArea.transform);
                    texts[3].transform.SetParent(statsTextArea.transform);
                    texts[0].transform.localScale = Vector3.one;
                    texts[1].transform.localScale = Vector3.one;
                    texts[2].transform.localScale = Vector3.one;
                    texts[3].transform.localScale = Vector3.one;

                    playButton.GetComponentInChildren<TMP_Text>().text = configuration.StartButton;

                    statsPanel.gameObject.SetActive(true);
                    // Flags line up with the MonkeyTarget positions of the button row, one entry
                    // per button.
                    bool[] checkMarks = new bool[] { true, false, false, true, true, false, false, true };
                    List<D2Button> rowButtons = new List<D2Button>();
                    foreach (Transform t in texts[2].transform)
                    {
                        rowButtons.Add(t.GetComponent<D2Button>());
                    }
                    for (int b = 0; b < rowButtons.Count; b++)
                    {
                        if (checkMarks[b] == true)
                        {
                            rowButtons[b].ShowCheckmark(true);
                        }
                    }

                    StartCoroutine(AddClickableInstructionButton(texts, 8));

                    // Zeroes the counters for the monkey block; they are raised again only by the
                    // assessment rows that follow.
                    assessmentHits = 0;
                    assessmentMisses = 0;
                    assessmentCorrectRejections = 0;
                    assessmentFalseAlarms = 0;
                    assessmentNumRows = 0;
                    assessmentNumItems = 0;

                    trialBuilder.Refresh();
                });
        // Timed monkey block. Its time limit and row counting depend on whether the run is
        // monkeys-only.
        var monkeyAssessmentState = new LambdaState(monkeyAssessmentStateName, () =>
            {
                CurrentStimulusType = StimulusType.Monkey;
                lastGlyph = 0;
                InPracticeState = false;

                if (firstTrial)
                {
                    longTimer.gameObject.SetActive(true);
                    trialNumber = 0;
                    // In a monkeys-only run the monkey block is the last one before doneState, so
                    // it uses the mixed-block limit; otherwise it uses the single-block limit,
                    // like the dog block.
                    if (stimSet == StimSet.MonkeysOnly)
                    {
                        longTimer.StartTimer(fullAssessmentTimeLimit, EndAssessment);
                    }
                    else 
                    {
                        longTimer.StartTimer(singleAssessmentTimeLimit, EndAssessment);   
                    }
                    firstTrial = false;
                }

                trialBuilder.BuildTrial();

                // Monkey rows count toward {T} only in a monkeys-only run; in a full run the mixed
                // rows fill that count instead.
                if (stimSet == StimSet.MonkeysOnly)
                {
                    totalMainAssessmentRows++;
                }

                // Same per-row time-out as the other assessment blocks.
                shortTimer.StartTimer(timePerRow, NextTimeOut);
            },
                () =>
            {
                // Advances the row and counts one assessment row, as in the dog block.
                lastSelectionTimeorStartOfRow = Epoch.Time;
                lastSelectionPosition = 0;
                row += 1;
                trialNumber += 1;
                ++assessmentNumRows;
            });
        // Mixed tutorial; its row holds both dog and monkey pictures, and both kinds of target
        // must be tapped.
        var mixedInstructionState = new LambdaState(mixedInstructionStateName, () =>
        {
            row = 0;
            playButton.gameObject.SetActive(true);
            //Clear old stats
            foreach (Transform t in statsTextArea.transform)
                Destroy(t.gameObject);

            firstTrial = true;
            playButton.interactable = false;

            //Set the stats title
            statsTitleField.text = configuration.PracticeDogsMonkeysTitle;

            GameObject[] texts = new GameObject[] { new GameObject("Instructions"), new GameObject("XandChecks"), new GameObject("Pictures"), new GameObject("TappingFingers") };
            Text curText = texts[0].AddComponent<Text>();
            curText.text = configuration.PracticeDogsMonkeysTap;
            curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
            curText.alignment = TextAnchor.MiddleCenter;
            curText.fontSize = instructionsFontSize;
            curText.resizeTextForBestFit = true;
            curText.resizeTextMaxSize = instructionsFontSize;

            // Smileys at positions 2, 6 and 7 sit over DogTarget at 2 and MonkeyTarget at 6 and 7.
            CreateXAndChecksRow<HorizontalLayoutGroup>(texts[1].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, smileyFace.sprite}, TextAnchor.LowerCenter, "default");    //8 Icons, position doesnt matter
            // The distractors of both species sit among the targets, so neither species alone
            // decides which items are correct.
            CreateD2ButtonRow<HorizontalLayoutGroup>(texts[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                DogDistractor2, MonkeyDistractor1, DogTarget , MonkeyDistractor3, DogDistractor1, MonkeyDistractor2, MonkeyTarget, MonkeyTarget }, TextAnchor.UpperCenter);    //8 Icons, position doesnt matter

            texts[0].transform.SetParent(statsTextArea.transform);
            texts[1].transform.SetParent(statsTextArea.transform);
            texts[2].transform.SetParent(statsTextArea.transform);
            texts[3].transform.SetParent(statsTextArea.transform);
            texts[0].transform.localScale = Vector3.one;
            texts[1].transform.localScale = Vector3.one;
            texts[2].transform.localScale = Vector3.one;
            texts[3].transform.localScale = Vector3.one;

            //Start the animation right here
            tutorialTapAnim.StartMixedSetTutorial();
            playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;

            //Set a timer for the tutorial so you can't just spam through it
            shortTimer.StartTimer(MixedTutorialTime, ActivatePlayButton);

            statsPanel.gameObject.SetActive(true);
            // Shorter early delays than the single-species tutorials, because the first two items
            // are distractors.
            float[] delays = new float[] { 0.1f, 0.1f, 0.3f, 0.5f, 0.5f, 0.5f, 0.5f, 1.0f };
            // True at 2, 6 and 7, the target positions of the mixed row.
            bool[] checkMarks = new bool[] { false, false, true, false, false, false, true, true };
            List<GameObject> rowItems = new List<GameObject>();
            List<D2Button> rowButtons = new List<D2Button>();

            foreach (Transform t in texts[1].transform)
            {
                rowItems.Add(t.gameObject);
            }
            foreach (Transform t in texts[2].transform)
            {
                rowButtons.Add(t.GetComponent<D2Button>());
            }
            SequentiallyRevealRow(rowItems, delays);
            SequentiallyRevealCheckmarks(rowButtons, delays, checkMarks);

            StartCoroutine(AddClickableInstructionButton(texts, 8));

            trialBuilder.Refresh();
        });
        // Mixed practice has the same per-row reset and first-row counter reset as the other
        // practice states.
        var mixedPracticeState = new LambdaState(mixedPracticeStateName, () =>
        {
            // Mixed sets CurrentStimulusType before BuildTrial, so the built row draws from both
            // species.
            CurrentStimulusType = StimulusType.Mixed;
            lastGlyph = 0;
            InPracticeState = true;
            rowErrors = 0;
            //Cancellation specific stuff
            if (firstTrial)
            {
                trialNumber = 0;
                imperfectRows = 0;
                firstTrial = false;
            }

            trialBuilder.BuildTrial();

        }, () =>
        {
            lastSelectionTimeorStartOfRow = Epoch.Time;
            lastSelectionPosition = 0;
            row += 1;
            trialNumber += 1;
            InPracticeState = false;
        });
        // Repeat of the mixed tutorial with PracticeAgain text, reached through sadStateMixed
        // after a Remedial trigger.
        var mixedRemedialInstructionState = new LambdaState(mixedRemedialInstructionStateName, () =>
        {
            row = 0;
            playButton.gameObject.SetActive(true);
            //Clear old stats
            foreach (Transform t in statsTextArea.transform)
                Destroy(t.gameObject);

            // Re-armed so the next mixed practice entry restarts its counters.
            firstTrial = true;
            playButton.interactable = false;

            //Set the stats title
            statsTitleField.text = configuration.PracticeDogsMonkeysTitle;

            GameObject[] texts = new GameObject[] { new GameObject("Instructions"), new GameObject("XandChecks"), new GameObject("Pictures"), new GameObject("TappingFingers") };
            Text curText = texts[0].AddComponent<Text>();
            curText.text = configuration.PracticeAgain;
            curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
            curText.alignment = TextAnchor.MiddleCenter;
            curText.fontSize = instructionsFontSize;
            curText.resizeTextForBestFit = true;
            curText.resizeTextMaxSize = instructionsFontSize;

            CreateXAndChecksRow<HorizontalLayoutGroup>(texts[1].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, smileyFace.sprite}, TextAnchor.LowerCenter, "default");    //8 Icons, position doesnt matter
            CreateD2ButtonRow<HorizontalLayoutGroup>(texts[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                DogDistractor2, MonkeyDistractor1, DogTarget , MonkeyDistractor3, DogDistractor1, MonkeyDistractor2, MonkeyTarget, MonkeyTarget }, TextAnchor.UpperCenter);    //8 Icons, position doesnt matter

            texts[0].transform.SetParent(statsTextArea.transform);
            texts[1].transform.SetParent(statsTextArea.transform);
            texts[2].transform.SetParent(statsTextArea.transform);
            texts[3].transform.SetParent(statsTextArea.transform);
            texts[0].transform.localScale = Vector3.one;
            texts[1].transform.localScale = Vector3.one;
            texts[2].transform.localScale = Vector3.one;
            texts[3].transform.localScale = Vector3.one;

            //Start the animation right here
            tutorialTapAnim.StartMixedSetTutorial();
            playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;

            //Set a timer for the tutorial so you can't just spam through it
            shortTimer.StartTimer(MixedTutorialTime, ActivatePlayButton);

            statsPanel.gameObject.SetActive(true);
            float[] delays = new float[] { 0.1f, 0.1f, 0.3f, 0.5f, 0.5f, 0.5f, 0.5f, 1.0f };
            bool[] checkMarks = new bool[] { false, false, true, false, false, false, true, true };
            List<GameObject> rowItems = new List<GameObject>();
            List<D2Button> rowButtons = new List<D2Button>();

            foreach (Transform t in texts[1].transform)
            {
                rowItems.Add(t.gameObject);
            }
            foreach (Transform t in texts[2].transform)
            {
                rowButtons.Add(t.GetComponent<D2Button>());
            }
            SequentiallyRevealRow(rowItems, delays);
            SequentiallyRevealCheckmarks(rowButtons, delays, checkMarks);

            StartCoroutine(AddClickableInstructionButton(texts, 8));

            trialBuilder.Refresh();
        });
        // Screen shown before the timed mixed block, with static smileys and checkmarks over the
        // two targets.
        var preassessmentMixedInstructionState = new LambdaState(mixedPreAssessmentInstructionStateName
                , () =>
                {
                    row = 0;

                    firstTrial = true;
                    playButton.gameObject.SetActive(true);
                    //Clear old stats
                    foreach (Transform t in statsTextArea.transform)
                        Destroy(t.gameObject);
                    playButton.interactable = true;
                    statsTitleField.text = configuration.DogsMonkeysGameTitle;

                    GameObject[] texts = new GameObject[] { new GameObject("Instructions"), new GameObject("XandChecks"), new GameObject("Pictures"), new GameObject("TappingFingers") };
                    Text curText = texts[0].AddComponent<Text>();
                    curText.text = configuration.DogsMonkeysGameInstructions;
                    curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
                    curText.alignment = TextAnchor.MiddleCenter;
                    curText.fontSize = instructionsFontSize;
                    curText.resizeTextForBestFit = true;
                    curText.resizeTextMaxSize = instructionsFontSize;

                    // Smileys at positions 3 and 4 only.
                    CreateImageRow<HorizontalLayoutGroup>(texts[1].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                    blankIcon.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, blankIcon.sprite}, TextAnchor.LowerCenter, "default");    //8 Icons, position doesnt matter
                    // All three dog distractors, then DogTarget, MonkeyTarget and the three monkey
                    // distractors, so the two targets sit side by side at 3 and 4.
                    CreateD2ButtonRow<HorizontalLayoutGroup>(texts[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                    DogDistractor1, DogDistractor2, DogDistractor3, DogTarget , MonkeyTarget, MonkeyDistractor1, MonkeyDistractor2, MonkeyDistractor3 }, TextAnchor.UpperCenter);    //8 Icons, position doesnt matter

                    texts[0].transform.SetParent(statsTextArea.transform);
                    texts[1].transform.SetParent(statsTextArea.transform);
                    texts[2].transform.SetParent(statsTextArea.transform);
                    texts[3].transform.SetParent(statsTextArea.transform);
                    texts[0].transform.localScale = Vector3.one;
                    texts[1].transform.localScale = Vector3.one;
                    texts[2].transform.localScale = Vector3.one;
                    texts[3].transform.localScale = Vector3.one;

                    playButton.GetComponentInChildren<TMP_Text>().text = configuration.StartButton;

                    statsPanel.gameObject.SetActive(true);
                    // True at 3 and 4, matching DogTarget and MonkeyTarget in the row above.
                    bool[] checkMarks = new bool[] { false, false, false, true, true, false, false, false };
                    List<D2Button> rowButtons = new List<D2Button>();
                    foreach (Transform t in texts[2].transform)
                    {
                        rowButtons.Add(t.GetComponent<D2Button>());
                    }
                    for (int b = 0; b < rowButtons.Count; b++)
                    {
                        if (checkMarks[b] == true)
                        {
                            rowButtons[b].ShowCheckmark(true);
                        }
                    }

                    // Passes 5, where the other mixed screens pass 8; the value goes to the
                    // coroutine unchanged.
                    StartCoroutine(AddClickableInstructionButton(texts, 5));

                    // Counters are zeroed here for the mixed block, the last block of a full pet
                    // run.
                    assessmentHits = 0;
                    assessmentMisses = 0;
                    assessmentCorrectRejections = 0;
                    assessmentFalseAlarms = 0;
                    assessmentNumRows = 0;
                    assessmentNumItems = 0;

                    trialBuilder.Refresh();
                });
        // Timed mixed block, the last block of a full pet run; every row counts toward the final
        // row total.
        var mixedAssessmentState = new LambdaState(mixedAssessmentStateName, () =>
            {
                CurrentStimulusType = StimulusType.Mixed;
                // Cleared at the start of every row, before the row is built.
                lastRowPerfect = false;
                lastGlyph = 0;
                InPracticeState = false;

                if (firstTrial)
                {
                    longTimer.gameObject.SetActive(true);
                    trialNumber = 0;
                    // The mixed block always uses the mixed-block limit.
                    longTimer.StartTimer(fullAssessmentTimeLimit, EndAssessment);
                    firstTrial = false;
                }

                trialBuilder.BuildTrial();

                // Every mixed row adds to the {T} figure shown in doneState.
                totalMainAssessmentRows++;

                shortTimer.StartTimer(timePerRow, NextTimeOut);
            },
                () =>
            {
                // Per-row bookkeeping, as in the other assessment states.
                lastSelectionTimeorStartOfRow = Epoch.Time;
                lastSelectionPosition = 0;
                row += 1;
                trialNumber += 1;
                ++assessmentNumRows;
            });
        // Letter intro, reached from initialization when the stim set is AlphabetOnly. It shows a
        // description and the three target letters.
        var letterInstructionState = new LambdaState(letterExplanationStateName, () =>
        {
            playButton.gameObject.SetActive(true);
            //Clear old stats
            foreach (Transform t in statsTextArea.transform)
                Destroy(t.gameObject);

            //Set the text for everything
            statsTitleField.text = configuration.IntroTitle;

            List<GameObject> texts = new List<GameObject>();

            int counter = 0;

            // The Letter explanation text
            texts.Add(new GameObject(string.Format("TextArea{0}", counter)));
            Text curText = texts[counter].AddComponent<Text>();
            counter++;
            curText.text = configuration.IntroDescLetters;
            curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
            curText.alignment = TextAnchor.MiddleCenter;
            curText.fontSize = instructionsFontSize;
            curText.resizeTextForBestFit = true;
            curText.resizeTextMaxSize = instructionsFontSize;

            //2nd text area - the row of targets
            texts.Add(new GameObject(string.Format("TextArea{0}", counter)));
            // Same layout group settings as the pet intro, so the letter buttons keep
            // StimulusSize.
            HorizontalLayoutGroup g = texts[counter].AddComponent<HorizontalLayoutGroup>();
            g.childControlHeight = false;
            g.childControlWidth = false;
            g.childForceExpandHeight = false;
            g.childForceExpandWidth = false;
            g.childAlignment = TextAnchor.MiddleCenter;
            counter++;

            // The D2Button array has one slot per letter, three here for a, b and c.
            CreateLetterButtonRow<HorizontalLayoutGroup>(g, StimulusSize, StimulusSize, new D2Button[3], new[] { "a", "b", "c" }, TextAnchor.MiddleCenter);

            //Force each area to sit on the proper panel and scale correctly
            for (int t = 0; t < texts.Count; t++)
            {
                texts[t].transform.SetParent(statsTextArea.transform);
                texts[t].transform.localScale = Vector3.one;
            }
            playButton.GetComponentInChildren<TMP_Text>().text = configuration.NextButton;
            statsPanel.gameObject.SetActive(true);
            menuButton.GetComponentInChildren<TMP_Text>().text = configuration.QuitButton;
            playButton.gameObject.SetActive(true);
        });
        // Letter tutorial, reached from the letter intro on NextState. It raises row rather than
        // setting it to zero.
        var letterInstructionState2 = new LambdaState(letterInstructionStateName, () =>
        {
            row++;

            playButton.gameObject.SetActive(true);
            //Clear old stats
            foreach (Transform t in statsTextArea.transform)
                Destroy(t.gameObject);

            // Armed so the first letter practice entry resets trialNumber and imperfectRows.
            firstTrial = true;
            playButton.interactable = false;

            //Set the stats title
            statsTitleField.text = configuration.PracticeLettersTitle;

            GameObject[] texts = new GameObject[] { new GameObject("Instructions"), new GameObject("XandChecks"), new GameObject("Pictures"), new GameObject("TappingFingers") };
            Text curText = texts[0].AddComponent<Text>();
            curText.text = configuration.PracticeLettersTap;
            curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
            curText.alignment = TextAnchor.MiddleCenter;
            curText.fontSize = instructionsFontSize;
            curText.resizeTextForBestFit = true;
            curText.resizeTextMaxSize = instructionsFontSize;

            // Smileys at positions 0, 4 and 7 sit over a, b and c in the letter row below; every
            // other letter is in NonTargets.
            CreateXAndChecksRow<HorizontalLayoutGroup>(texts[1].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
            smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite}, TextAnchor.LowerCenter, "default");    //8 Icons, position doesnt matter
            // Eight button slots for eight letters; the array length must cover the letter list.
            CreateLetterButtonRow<HorizontalLayoutGroup>(texts[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new D2Button[8], new[] {
                "a", "p", "l", "f", "b", "g", "j", "c" }, TextAnchor.UpperCenter);    //8 Icons, position doesnt matter

            texts[0].transform.SetParent(statsTextArea.transform);
            texts[1].transform.SetParent(statsTextArea.transform);
            texts[2].transform.SetParent(statsTextArea.transform);
            texts[3].transform.SetParent(statsTextArea.transform);
            texts[0].transform.localScale = Vector3.one;
            texts[1].transform.localScale = Vector3.one;
            texts[2].transform.localScale = Vector3.one;
            texts[3].transform.localScale = Vector3.one;

            //Start the animation right here
            tutorialTapAnim.StartLetterTutorial();
            playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;

            //Set a timer for the tutorial so you can't just spam through it
            shortTimer.StartTimer(LetterTutorialTime, ActivatePlayButton);

            statsPanel.gameObject.SetActive(true);
            // Only the smiley row is revealed in sequence on the letter screens; no checkmark
            // reveal is started.
            float[] delays = new float[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.75f, 0.5f, 0.75f };
            List<GameObject> rowItems = new List<GameObject>();

            foreach (Transform t in texts[1].transform)
            {
                rowItems.Add(t.gameObject);
            }
            SequentiallyRevealRow(rowItems, delays);

            StartCoroutine(AddClickableInstructionButton(texts, 8));

            trialBuilder.Refresh();
        });
        // Letter practice, re-entered through NextTrial for each row like the picture practice
        // states.
        var letterPracticeState = new LambdaState(letterPracticeStateName, () =>
        {
            // CurrentStimulusType is set to Letter before the row is built.
            CurrentStimulusType = StimulusType.Letter;
            lastGlyph = 0;
            InPracticeState = true;
            rowErrors = 0;
            //Cancellation specific stuff
            if (firstTrial)
            {
                trialNumber = 0;
                imperfectRows = 0;
                firstTrial = false;
            }
            trialBuilder.BuildTrial();
        }, () => 
        {
            // Advances row and trialNumber only; this second action does not touch
            // lastSelectionTimeorStartOfRow or lastSelectionPosition.
            row++;
            trialNumber += 1;
            InPracticeState = false;
        });
        // Repeat of the letter tutorial with PracticeAgainLetters text, reached through
        // sadStateLetter after a Remedial trigger.
        var letterRemedialInstructionState = new LambdaState(letterRemedialInstructionStateName, () =>
        {
            row = 0;
            playButton.gameObject.SetActive(true);
            //Clear old stats
            foreach (Transform t in statsTextArea.transform)
                Destroy(t.gameObject);

            // Re-armed so the repeated letter practice restarts its counters.
            firstTrial = true;
            playButton.interactable = false;

            //Set the stats title
            statsTitleField.text = configuration.PracticeLettersTitle;

            GameObject[] texts = new GameObject[] { new GameObject("Instructions"), new GameObject("XandChecks"), new GameObject("Pictures"), new GameObject("TappingFingers") };
            Text curText = texts[0].AddComponent<Text>();
            curText.text = configuration.PracticeAgainLetters;
            curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
            curText.alignment = TextAnchor.MiddleCenter;
            curText.fontSize = instructionsFontSize;
            curText.resizeTextForBestFit = true;
            curText.resizeTextMaxSize = instructionsFontSize;

            CreateXAndChecksRow<HorizontalLayoutGroup>(texts[1].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
            smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite}, TextAnchor.LowerCenter, "default");    //8 Icons, position doesnt matter
            CreateLetterButtonRow<HorizontalLayoutGroup>(texts[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new D2Button[8], new[] {
                "a", "p", "l", "f", "b", "g", "j", "c" }, TextAnchor.UpperCenter);    //8 Icons, position doesnt matter

            texts[0].transform.SetParent(statsTextArea.transform);
            texts[1].transform.SetParent(statsTextArea.transform);
            texts[2].transform.SetParent(statsTextArea.transform);
            texts[3].transform.SetParent(statsTextArea.transform);
            texts[0].transform.localScale = Vector3.one;
            texts[1].transform.localScale = Vector3.one;
            texts[2].transform.localScale = Vector3.one;
            texts[3].transform.localScale = Vector3.one;

            //Start the animation right here
            tutorialTapAnim.StartLetterTutorial();
            playButton.GetComponentInChildren<TMP_Text>().text = configuration.PracticeBegin;

            //Set a timer for the tutorial so you can't just spam through it
            shortTimer.StartTimer(LetterTutorialTime, ActivatePlayButton);

            statsPanel.gameObject.SetActive(true);
            float[] delays = new float[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.75f, 0.5f, 0.75f};
            List<GameObject> rowItems = new List<GameObject>();

            foreach (Transform t in texts[1].transform)
            {
                rowItems.Add(t.gameObject);
            }
            // Same reveal timing as the first letter tutorial.
            SequentiallyRevealRow(rowItems, delays);

            StartCoroutine(AddClickableInstructionButton(texts, 8));

            trialBuilder.Refresh();
        });
        // Screen shown before the timed letter block. It is reached from smileyStateLetter, or
        // straight from the letter intro on NextLetterAssessmentState.
        var preassessmentLetterInstructionState = new LambdaState(letterPreAssessmentInstructionStateName
                , () =>
                {
                    row = 0;

                    firstTrial = true;
                    playButton.gameObject.SetActive(true);
                    //Clear old stats
                    foreach (Transform t in statsTextArea.transform)
                        Destroy(t.gameObject);
                    // Unlocked immediately, because no tutorial timer runs on this screen.
                    playButton.interactable = true;
                    statsTitleField.text = configuration.LettersGameTitle;

                    GameObject[] texts = new GameObject[] { new GameObject("Instructions"), new GameObject("XandChecks"), new GameObject("Pictures"), new GameObject("TappingFingers") };
                    Text curText = texts[0].AddComponent<Text>();
                    curText.text = configuration.LettersGameInstructions;
                    curText.font = textFont;                     //We can't change the font during runtime so this these all need to be uniform
                    curText.alignment = TextAnchor.MiddleCenter;
                    curText.fontSize = instructionsFontSize;
                    curText.resizeTextForBestFit = true;
                    curText.resizeTextMaxSize = instructionsFontSize;

                    CreateImageRow<HorizontalLayoutGroup>(texts[1].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new[] {
                    smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite, blankIcon.sprite, blankIcon.sprite, smileyFace.sprite}, TextAnchor.LowerCenter, "default");  //8 Icons, position doesnt matter
                    CreateLetterButtonRow<HorizontalLayoutGroup>(texts[2].AddComponent<HorizontalLayoutGroup>(), StimulusSize, StimulusSize, new D2Button[8], new[] {
                    "a", "p", "l", "f", "b", "g", "j", "c" }, TextAnchor.UpperCenter);    //8 Icons, position doesnt matter

                    texts[0].transform.SetParent(statsTextArea.transform);
                    texts[1].transform.SetParent(statsTextArea.transform);
                    texts[2].transform.SetParent(statsTextArea.transform);
                    texts[3].transform.SetParent(statsTextArea.transform);
                    texts[0].transform.localScale = Vector3.one;
                    texts[1].transform.localScale = Vector3.one;
                    texts[2].transform.localScale = Vector3.one;
                    texts[3].transform.localScale = Vector3.one;

                    // Uses LettersGameBegin for the start label, where the picture pre-assessment
                    // screens use StartButton.
                    playButton.GetComponentInChildren<TMP_Text>().text = configuration.LettersGameBegin;

                    // No checkmarks are drawn on this screen; only the static smileys mark a, b
                    // and c.
                    statsPanel.gameObject.SetActive(true);

                    StartCoroutine(AddClickableInstructionButton(texts, 8));

                    // Zeroes the assessment counters before the letter block.
                    assessmentHits = 0;
                    assessmentMisses = 0;
                    assessmentCorrectRejections = 0;
                    assessmentFalseAlarms = 0;
                    assessmentNumRows = 0;
                    assessmentNumItems = 0;

                    trialBuilder.Refresh();
                });
        // Timed letter block, the final scored block of the letter path.
        var letterAssessmentState = new LambdaState(letterAssessmentStateName, () =>
        {
            CurrentStimulusType = StimulusType.Letter;
            lastGlyph = 0;
            InPracticeState = false;
            if (firstTrial)
            {
                longTimer.gameObject.SetActive(true);
                trialNumber = 0;
                // The letter block uses the mixed-block limit.
                longTimer.StartTimer(fullAssessmentTimeLimit, EndAssessment);
                firstTrial = false;
            }
            trialBuilder.BuildTrial();

            // Every letter row counts toward {T} on the final screen.
            totalMainAssessmentRows++;

            shortTimer.StartTimer(timePerRow, NextTimeOut);
        }, () =>
        {
            // Advances row and trialNumber and counts one assessment row.
            row++;
            trialNumber += 1;
            ++assessmentNumRows;
        });
        // Final state: reports and logs the main assessment results, then replaces the panel with
        // a summary screen and calls FinishTask.
        var doneState = new LambdaState(doneStateName
                //Calculate stats
                , () =>
                {
                    // The score divides hits by hits plus misses plus false alarms; correct
                    // rejections are left out. For example, 40 hits, 5 misses and 3 false alarms
                    // give 40 / 48 ≈ 0.833. With all three at zero, the float division 0f / 0f
                    // yields NaN.
                    baseStageInfo.NotifyStats(mainAssessmentHits, mainAssessmentMisses, mainAssessmentFalseAlarms, mainAssessmentCorrectRejections,
                        // Score is accuracy for this task.
                        ((float)mainAssessmentHits) / ((float)(mainAssessmentHits + mainAssessmentMisses + mainAssessmentFalseAlarms)),
                        ConcentrationPerformance, TotalPerformance, perfectMainAssessmentRows);

                    // Copies the stage's results into scriptContext after NotifyStats has received
                    // them.
                    baseStageInfo.PopulateScriptContextOutputs(scriptContext);

                    // Uses the same numerator and denominator as the score above.
                    var accuracy = GeneralMath.Accuracy(mainAssessmentHits, mainAssessmentHits + mainAssessmentMisses + mainAssessmentFalseAlarms);

                    // One JSON record per completed run, written to the battery log under the
                    // event name Cancellation.
                    var instance = LogManager.GetBatteryLog();
                    var eventName = "Cancellation";
                    // The record is stamped with assessmentStartTime rather than with the
                    // completion time.
                    var timestamp = assessmentStartTime;
                    var customStats = new JsonObject();

                    // Stim set, counts, accuracy, performance values and the perfect-row total go
                    // into one object, with the stage parameters nested under Parameters.
                    customStats.Add("StimSet", stimSet.ToString());
                    customStats.Add("Hits",                     mainAssessmentHits);
                    customStats.Add("Misses",                   mainAssessmentMisses);
                    customStats.Add("FalseAlarms",              mainAssessmentFalseAlarms);
                    customStats.Add("CorrectRejections",        mainAssessmentCorrectRejections);
                    customStats.Add("TotalHitAccuracy",         accuracy);
                    customStats.Add("ConcentrationPerformance", ConcentrationPerformance);
                    customStats.Add("TotalPerformance",         TotalPerformance);
                    customStats.Add("TotalPerfectRows",         perfectMainAssessmentRows);

                    customStats.Add("Parameters",   baseStageInfo.Serialize());

                    // When a log object is null, an empty name is written, so the key is always
                    // present.
                    customStats.Add("EventLogName", eventLog?.JsonFilename ?? "");
                    customStats.Add("TrialLogName", trialLog?.JsonFilename ?? "");

                    // The record is written before the summary UI is built and before FinishTask
                    // runs.
                    instance.LogJsonObject(eventName, timestamp, customStats);


                    // Clears the last instruction screen so the summary shows a single centered
                    // text area.
                    foreach (Transform t in statsTextArea.transform)
                        Destroy(t.gameObject);
                    var textObject = new GameObject("TextArea");
                    var textField = textObject.AddComponent<Text>();
                    textField.font = textFont;
                    textField.alignment = TextAnchor.MiddleCenter;
                    textField.fontSize = instructionsFontSize;
                    textField.resizeTextForBestFit = true;
                    textField.resizeTextMaxSize = instructionsFontSize;
                    textObject.transform.SetParent(statsTextArea.transform);
                    statsTitleField.text = configuration.StatsTitle;
                    // With ShowScore, {S} becomes the perfect row count and {T} the counted main
                    // rows; for example 12 perfect rows out of 15 put 12 and 15 into the text.
                    // Otherwise the text without a score is shown.
                    textField.text = baseStageInfo.ShowScore
                        ? configuration.StatsDesc.Replace("{S}", perfectMainAssessmentRows.ToString()).Replace("{T}", totalMainAssessmentRows.ToString())
                        : configuration.StatsDescNoScore;

                    // Resets the scale after parenting, for the same reason as on the instruction
                    // screens.
                    textField.rectTransform.localScale = Vector3.one;
                    menuButton.GetComponentInChildren<TMP_Text>().text = configuration.ContinueButton;
                    // Activates hiddenMenuButton and keeps a reference to the summary text in
                    // hiddenTextField.
                    hiddenMenuButton.gameObject.SetActive(true);

                    //Start hidden button
                    hiddenTextField = textField;
                    // After a run the play button is relabeled for replay and the menu button for
                    // continuing.
                    playButton.GetComponentInChildren<TMP_Text>().text = configuration.ReplayButton;

                    // Makes sure the panel itself is active before its buttons and stats panel are
                    // shown.
                    gameObject.SetActive(true);

                    menuButton.gameObject.SetActive(true);
                    statsPanel.gameObject.SetActive(true);
                    // Called last, after logging and the summary UI are done.
                    FinishTask();
                });
        // Each block gets its own smiley and sad states that share BuildSmiley and BuildSad,
        // because routing depends on the source state. For example, smileyStateDog leads to the
        // dog pre-assessment while smileyStateDog2 leads to the monkey tutorial.
        var smileyStateDog = new LambdaState(smileyDogStateName, BuildSmiley);
        var smileyStateDog2 = new LambdaState(smileyDogState2Name, BuildSmiley);
        var sadStateDog = new LambdaState(sadDogStateName, BuildSad);
        var smileyStateMonkey = new LambdaState(smileymonkeyStateName, BuildSmiley);
        var smileyStateMonkey2 = new LambdaState(smileyMonkeyState2Name, BuildSmiley);
        var sadStateMonkey = new LambdaState(sadmonkeyStateName, BuildSad);
        var smileyStateMixed = new LambdaState(smileyMixedStateName, BuildSmiley);
        var smileyStateMixed2 = new LambdaState(smileyMixedState2Name, BuildSmiley);
        var sadStateMixed = new LambdaState(sadMixedStateName, BuildSad);
        var smileyStateLetter = new LambdaState(smileyLetterStateName, BuildSmiley);
        var smileyStateLetter2 = new LambdaState(smileyLetterState2Name, BuildSmiley);
        var sadStateLetter = new LambdaState(sadLetterStateName, BuildSad);

        // Placeholder off state.
        machine.AddEntryState(titleState);

        // Every state is registered before any transition refers to it.
        machine.AddState(initializationState);
        machine.AddState(instructionState);
        machine.AddState(dogInstructionState);
        machine.AddState(dogPracticeState);
        machine.AddState(dogRemedialInstructionState);
        machine.AddState(dogPreAssessmentInstructionState);
        machine.AddState(dogAssessmentState);
        machine.AddState(monkeyInstructionState);
        machine.AddState(monkeyPracticeState);
        machine.AddState(monkeyRemedialInstructionState);
        machine.AddState(preassessmentMonkeyInstructionState);
        machine.AddState(monkeyAssessmentState);
        machine.AddState(mixedInstructionState);
        machine.AddState(mixedPracticeState);
        machine.AddState(mixedRemedialInstructionState);
        machine.AddState(preassessmentMixedInstructionState);
        machine.AddState(mixedAssessmentState);
        machine.AddState(letterInstructionState);
        machine.AddState(letterInstructionState2);
        machine.AddState(letterPracticeState);
        machine.AddState(letterRemedialInstructionState);
        machine.AddState(preassessmentLetterInstructionState);
        machine.AddState(letterAssessmentState);
        machine.AddState(doneState);
        machine.AddState(smileyStateDog);
        machine.AddState(smileyStateDog2);
        machine.AddState(sadStateDog);
        machine.AddState(smileyStateMonkey);
        machine.AddState(smileyStateMonkey2);
        machine.AddState(sadStateMonkey);
        machine.AddState(smileyStateMixed);
        machine.AddState(smileyStateMixed2);
        machine.AddState(sadStateMixed);
        machine.AddState(smileyStateLetter);
        machine.AddState(smileyStateLetter2);
        machine.AddState(sadStateLetter);

        // These triggers take a practice block back to an intro screen: the pet intro for dogs,
        // monkeys and mixed, and the letter intro for letters.
        machine.AddTransition(dogPracticeState, instructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextDogPracticeState));
        machine.AddTransition(monkeyPracticeState, instructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextMonkeyPracticeState));
        machine.AddTransition(letterPracticeState, letterInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextLetterPracticeState));
        machine.AddTransition(mixedPracticeState, instructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextMixedPracticeState));

        // The single way out of the idle entry state.
        machine.AddTransition(titleState, initializationState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(initializationState, instructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        // The letter path branches off here and rejoins only at doneState.
        machine.AddTransition(initializationState, letterInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextLetterState));
        machine.AddTransition(instructionState, dogInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        // The monkeys-only run skips the dog screens by going from the intro straight to the
        // monkey tutorial.
        machine.AddTransition(instructionState, monkeyInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextMonkeysOnlyState));
        // NextAssessmentState skips dog practice and goes straight to the screen before the timed
        // block.
        machine.AddTransition(dogInstructionState, dogPreAssessmentInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextAssessmentState));
        machine.AddTransition(dogInstructionState, dogPracticeState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        // A self-transition, so each new practice row re-enters the state and runs its per-row
        // resets again.
        machine.AddTransition(dogPracticeState, dogPracticeState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextTrial));
        // The remedial loop runs sad screen, repeat tutorial, then practice again, and can repeat
        // as often as Remedial fires.
        machine.AddTransition(dogPracticeState, sadStateDog, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.Remedial));
        machine.AddTransition(sadStateDog, dogRemedialInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(dogRemedialInstructionState, dogPracticeState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));    //Back to Dog Practice Loop
        // Leaving practice successfully goes through a smiley screen before the pre-assessment
        // screen.
        machine.AddTransition(dogPracticeState, smileyStateDog, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(smileyStateDog, dogPreAssessmentInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(dogPreAssessmentInstructionState, dogAssessmentState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        // Each timed row re-enters the assessment state; the firstTrial check keeps the block
        // timer from restarting.
        machine.AddTransition(dogAssessmentState, dogAssessmentState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextTrial));
        machine.AddTransition(dogAssessmentState, smileyStateDog2, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        // In a full pet run the dog block leads on to the monkey tutorial.
        machine.AddTransition(smileyStateDog2, monkeyInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        // The initialization action itself returns only NextState or NextLetterState, so this edge
        // is taken only when NextMonkeyAssessmentState is activated on the machine.
        machine.AddTransition(initializationState, preassessmentMonkeyInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextMonkeyAssessmentState));
        machine.AddTransition(monkeyInstructionState, monkeyPracticeState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));       //Get into the Monkey Practice Loop

        machine.AddTransition(monkeyPracticeState, monkeyPracticeState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextTrial));
        machine.AddTransition(monkeyPracticeState, sadStateMonkey, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.Remedial));
        machine.AddTransition(sadStateMonkey, monkeyRemedialInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(monkeyRemedialInstructionState, monkeyPracticeState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));  //Back to Monkey Practice Loop
        machine.AddTransition(monkeyPracticeState, smileyStateMonkey, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(smileyStateMonkey, preassessmentMonkeyInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(preassessmentMonkeyInstructionState, monkeyAssessmentState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(monkeyAssessmentState, monkeyAssessmentState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextTrial));
        machine.AddTransition(monkeyAssessmentState, smileyStateMonkey2, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(smileyStateMonkey2, mixedInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        // A monkeys-only run ends after its monkey block; a full run continues to the mixed
        // tutorial on NextState.
        machine.AddTransition(smileyStateMonkey2, doneState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextMonkeysOnlyState));

        // As with dogs, NextAssessmentState skips mixed practice.
        machine.AddTransition(mixedInstructionState, preassessmentMixedInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextAssessmentState));
        machine.AddTransition(mixedInstructionState, mixedPracticeState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));       //Get into the Mixed Practice Loop
        machine.AddTransition(mixedPracticeState, mixedPracticeState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextTrial));
        machine.AddTransition(mixedPracticeState, sadStateMixed, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.Remedial));
        machine.AddTransition(sadStateMixed, mixedRemedialInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(mixedRemedialInstructionState, mixedPracticeState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));  //Back to Mixed Practice Loop
        machine.AddTransition(mixedPracticeState, smileyStateMixed, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(smileyStateMixed, preassessmentMixedInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(preassessmentMixedInstructionState, mixedAssessmentState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(mixedAssessmentState, mixedAssessmentState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextTrial));
        machine.AddTransition(mixedAssessmentState, smileyStateMixed2, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        // The end of the full pet run.
        machine.AddTransition(smileyStateMixed2, doneState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));               //Done with Mixed Section 
        // From the letter intro, NextLetterAssessmentState goes straight to the letter
        // pre-assessment screen and skips the tutorial and practice.
        machine.AddTransition(letterInstructionState, preassessmentLetterInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextLetterAssessmentState));
        machine.AddTransition(letterInstructionState, letterInstructionState2, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(letterInstructionState2, letterPracticeState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));       //Get into the Letter Practice Loop
        machine.AddTransition(letterPracticeState, letterPracticeState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextTrial));
        machine.AddTransition(letterPracticeState, sadStateLetter, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.Remedial));
        machine.AddTransition(sadStateLetter, letterRemedialInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(letterRemedialInstructionState, letterPracticeState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));  //Back to Letter Practice Loop
        machine.AddTransition(letterPracticeState, smileyStateLetter, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(smileyStateLetter, preassessmentLetterInstructionState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(preassessmentLetterInstructionState, letterAssessmentState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        machine.AddTransition(letterAssessmentState, letterAssessmentState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextTrial));
        machine.AddTransition(letterAssessmentState, smileyStateLetter2, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        // The letter path ends in the same doneState as the pet paths, so stats and logging are
        // shared.
        machine.AddTransition(smileyStateLetter2, doneState, machine.CreateTriggerCondition(D2StateEnums.StateTrigger.NextState));
        // The machine is returned without being started; the caller drives it by activating
        // triggers.
        return machine;
    }
}
