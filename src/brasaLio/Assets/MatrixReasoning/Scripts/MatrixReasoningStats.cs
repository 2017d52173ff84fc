/*
 * Builds the screens shown around the matrix reasoning test: one instruction screen per tutorial,
 * practice or assessment stage, then a results screen and a closing screen. Each Display method
 * destroys whatever sits under statsTextArea and creates new Text objects filled from
 * engine.Configuration strings. The example stages also get an image panel built by
 * CreateExampleImage. Each method then relabels the one shared continue button. Practice and
 * Assessment lock that button, and TimedPlayButtonRelease unlocks it one second later. Pressing
 * the button runs Play, which hides this screen and calls engine.Play(), so the engine regains
 * control.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
    /// <summary>
    /// display instructions and stats of the MatrixReasoning test
    /// </summary>
    public class MatrixReasoningStats : MonoBehaviour
    {
        //reference to the game engine
        [Header("Engine References")]
        [SerializeField] private MatrixReasoningEngine engine;

        //the UI text field that displays the test title
        [Header("UI Elements")]
        [SerializeField] private UnityEngine.UI.Text statsTitleField;
        //the UI text field that displays content text
        [SerializeField] private GameObject statsTextArea;
        //the target font
        [SerializeField] private Font textFont;

        //a button to press for more
        [Header("Buttons")]
        [SerializeField] private UnityEngine.UI.Button continueButton;

        //the test title
        private const string taskTitle = "<b><color=#ffb511>ZN</color><color=#1295d8>MRT</color></b>";

        //set up event listeners
        private void Awake()
        {
            // Awake runs once per component, so Play is registered a single time even though
            // DisplayInstructions, DisplayStats and DisplayEnd activate this screen again and
            // again and Play hides it.
            continueButton.onClick.AddListener(Play);
        }

        /// <summary>
        /// display the instructions
        /// </summary>
        public void DisplayInstructions(MatrixReasoningEngine.Stage stage, bool remedial)
        {
            // Shown first: the button's label is looked up in its (active) children.
            gameObject.SetActive(true);
            //clear contents
            foreach (Transform child in statsTextArea.transform)
            {
                // Unity's Destroy removes objects at the end of the current frame, so the old
                // children stay under statsTextArea while the new ones are appended below. For the
                // same reason, destroying children while looping over the transform does not
                // disturb the loop.
                Destroy(child.gameObject);
            }

            //the title outline is only shown on the first tutorial screen
            var statsTitleField_Outline = statsTitleField.GetComponent<Outline>();
            // GetComponent gives null when the title has no Outline, and the check then skips the
            // toggle. Every stage other than Tutorial_1 switches the outline off, and a later
            // Tutorial_1 switches it back on. DisplayStats and DisplayEnd leave it as the last
            // call here set it.
            if (statsTitleField_Outline != null)
            {
                statsTitleField_Outline.enabled = stage == MatrixReasoningEngine.Stage.Tutorial_1;
            }

            // Every case sets the title, builds its sections and sets the button label. Only
            // Practice and Assessment also set interactable, and they set it to false. The other
            // stages leave interactable as it was.
            switch (stage)
            {
                case MatrixReasoningEngine.Stage.Tutorial_1:
                    {
                        // Only Tutorial_1 uses the constant rich-text title; every other
                        // instruction stage uses the configured InstructionsTitle.
                        statsTitleField.text = taskTitle;

                        // The single section shows the configured estimated time, with a leading
                        // newline that leaves an empty line above it.
                        var textArea = new GameObject("TextArea");
                        var textField = textArea.AddComponent<Text>();
                        //show the estimated time
                        textField.text = "\n" + engine.Configuration.EstimatedTime;
                        textField.font = textFont;
                        textField.alignment = TextAnchor.MiddleCenter;
                        textField.fontSize = 60;
                        // SetParent without a second argument keeps the object's world transform,
                        // which can alter its local scale under a scaled canvas. The next line
                        // puts the local scale back to 1 so the text draws at its own font size.
                        // Every section below repeats this pair of steps.
                        textArea.transform.SetParent(statsTextArea.transform);
                        textArea.transform.localScale = new Vector3(1, 1, 1);

                        //set the continue button label
                        continueButton.GetComponentInChildren<Text>().text = engine.Configuration.BeginButton;
                    }
                    break;
                // Tutorial_2 shows three centred instruction lines. The newline before the first
                // line and the ones after the first and second lines space them apart.
                case MatrixReasoningEngine.Stage.Tutorial_2:
                    {
                        statsTitleField.text = engine.Configuration.InstructionsTitle;

                        // The array length must match the indices filled below; writing past it
                        // would throw an IndexOutOfRangeException.
                        GameObject[] children = new GameObject[3];

                        children[0] = new GameObject("TextArea0");
                        var textField0 = children[0].AddComponent<Text>();
                        //explain the task
                        textField0.text = "\n" + engine.Configuration.InstructionsLine1 + "\n";
                        textField0.font = textFont;
                        textField0.alignment = TextAnchor.MiddleCenter;
                        textField0.fontSize = 60;

                        children[1] = new GameObject("TextArea1");
                        var textField1 = children[1].AddComponent<Text>();
                        //explain the task
                        textField1.text = engine.Configuration.InstructionsLine2 + "\n";
                        textField1.font = textFont;
                        textField1.alignment = TextAnchor.MiddleCenter;
                        textField1.fontSize = 60;

                        children[2] = new GameObject("TextArea2");
                        var textField2 = children[2].AddComponent<Text>();
                        //explain the task
                        textField2.text = engine.Configuration.InstructionsLine3 ?? "";
                        textField2.font = textFont;
                        textField2.alignment = TextAnchor.MiddleCenter;
                        textField2.fontSize = 60;

                        // SetParent appends each child as the last sibling, so the order of these
                        // calls fixes the order of the sections inside statsTextArea.
                        children[0].transform.SetParent(statsTextArea.transform);
                        children[1].transform.SetParent(statsTextArea.transform);
                        children[2].transform.SetParent(statsTextArea.transform);

                        children[0].transform.localScale = new Vector3(1, 1, 1);
                        children[1].transform.localScale = new Vector3(1, 1, 1);
                        children[2].transform.localScale = new Vector3(1, 1, 1);

                        //set the continue button label
                        continueButton.GetComponentInChildren<Text>().text = engine.Configuration.NextButton;
                    }
                    break;
                // Tutorial_3 to Tutorial_6 share one layout: a bold title, a text line, then an
                // image area holding the example picture with an explanation beside it. They
                // differ in three places. Tutorial_3 uses number 1, ExampleText1 and ExampleText2.
                // Tutorial_4 uses number 1, two blank lines and ExampleText3. Tutorial_5 uses
                // number 2, ExampleText1 and ExampleText2. Tutorial_6 uses number 2, two blank
                // lines and ExampleText3.
                case MatrixReasoningEngine.Stage.Tutorial_3:
                    {
                        statsTitleField.text = engine.Configuration.InstructionsTitle;

                        GameObject[] children = new GameObject[3];

                        children[0] = new GameObject("TextArea0");
                        var textField0 = children[0].AddComponent<Text>();
                        //explain the example title
                        textField0.text = engine.Configuration.ExampleTitle.Replace("{N}", "1");
                        textField0.font = textFont;
                        textField0.alignment = TextAnchor.MiddleLeft;
                        textField0.fontSize = 70;
                        textField0.fontStyle = FontStyle.Bold;

                        children[1] = new GameObject("TextArea1");
                        var textField1 = children[1].AddComponent<Text>();
                        //explain the example
                        textField1.text = engine.Configuration.ExampleText1;
                        textField1.font = textFont;
                        textField1.alignment = TextAnchor.MiddleLeft;
                        textField1.fontSize = 60;

                        children[2] = new GameObject("ImageArea");
                        // The horizontal group sizes its own children. It stretches each to the
                        // full height of the area, gives widths from each child's layout sizes
                        // without spreading spare width among them, leaves 40 units between
                        // children and centres the row.
                        var layoutGroup = children[2].AddComponent<HorizontalLayoutGroup>();
                        layoutGroup.childControlHeight = true;
                        layoutGroup.childControlWidth = true;
                        layoutGroup.childForceExpandHeight = true;
                        layoutGroup.childForceExpandWidth = false;
                        layoutGroup.spacing = 40;
                        layoutGroup.childAlignment = TextAnchor.MiddleCenter;

                        var layoutElement = children[2].AddComponent<LayoutElement>();
                        // A LayoutElement outranks a layout group on the same object when layout
                        // sizes are read. The image area therefore reports a preferred height of 0
                        // rather than one taken from its picture and text.
                        layoutElement.preferredHeight = 0;
                        // The image panel is created before the explanation text. It becomes the
                        // first child, so the group places it to the left of the text.
                        CreateExampleImage(stage, children[2].transform);

                        var referenceText = new GameObject("ExampleImageText");
                        var referenceTextField = referenceText.AddComponent<Text>();
                        // The leading newline moves the explanation one line down from the upper
                        // edge it is aligned to.
                        referenceTextField.text = "\n" + engine.Configuration.ExampleText2;
                        referenceTextField.font = textFont;
                        referenceTextField.alignment = TextAnchor.UpperLeft;
                        referenceTextField.fontSize = 60;
                        referenceText.transform.SetParent(children[2].transform);
                        referenceText.transform.localScale = new Vector3(1, 1, 1);

                        children[0].transform.SetParent(statsTextArea.transform);
                        children[1].transform.SetParent(statsTextArea.transform);
                        children[2].transform.SetParent(statsTextArea.transform);

                        children[0].transform.localScale = new Vector3(1, 1, 1);
                        children[1].transform.localScale = new Vector3(1, 1, 1);
                        children[2].transform.localScale = new Vector3(1, 1, 1);

                        //set the continue button label
                        continueButton.GetComponentInChildren<Text>().text = engine.Configuration.NextButton;
                    }
                    break;
                case MatrixReasoningEngine.Stage.Tutorial_4:
                    {
                        statsTitleField.text = engine.Configuration.InstructionsTitle;

                        GameObject[] children = new GameObject[3];
                        children[0] = new GameObject("TextArea0");
                        var textField0 = children[0].AddComponent<Text>();
                        //explain the example title
                        textField0.text = engine.Configuration.ExampleTitle.Replace("{N}", "1");
                        textField0.font = textFont;
                        textField0.alignment = TextAnchor.MiddleLeft;
                        textField0.fontSize = 70;
                        textField0.fontStyle = FontStyle.Bold;
                        children[1] = new GameObject("TextArea1");
                        var textField1 = children[1].AddComponent<Text>();
                        // Instead of ExampleText1, this section holds only two line breaks, so it
                        // takes up vertical space without showing any words.
                        textField1.text = "\n\n";
                        textField1.font = textFont;
                        textField1.alignment = TextAnchor.MiddleLeft;
                        textField1.fontSize = 60;

                        children[2] = new GameObject("ImageArea");
                        var layoutGroup = children[2].AddComponent<HorizontalLayoutGroup>();
                        layoutGroup.childControlHeight = true;
                        layoutGroup.childControlWidth = true;
                        layoutGroup.childForceExpandHeight = true;
                        layoutGroup.childForceExpandWidth = false;
                        layoutGroup.spacing = 40;
                        layoutGroup.childAlignment = TextAnchor.MiddleCenter;

                        var layoutElement = children[2].AddComponent<LayoutElement>();
                        layoutElement.preferredHeight = 0;
                        // The stage is passed through so the engine can return the picture that
                        // belongs to Tutorial_4.
                        CreateExampleImage(stage, children[2].transform);

                        var referenceText = new GameObject("ExampleImageText");
                        var referenceTextField = referenceText.AddComponent<Text>();
                        referenceTextField.text = "\n" + engine.Configuration.ExampleText3;
                        referenceTextField.font = textFont;
                        referenceTextField.alignment = TextAnchor.UpperLeft;
                        referenceTextField.fontSize = 60;
                        referenceText.transform.SetParent(children[2].transform);
                        referenceText.transform.localScale = new Vector3(1, 1, 1);

                        children[0].transform.SetParent(statsTextArea.transform);
                        children[1].transform.SetParent(statsTextArea.transform);
                        children[2].transform.SetParent(statsTextArea.transform);

                        children[0].transform.localScale = new Vector3(1, 1, 1);
                        children[1].transform.localScale = new Vector3(1, 1, 1);
                        children[2].transform.localScale = new Vector3(1, 1, 1);

                        //set the continue button label
                        continueButton.GetComponentInChildren<Text>().text = engine.Configuration.NextButton;
                    }
                    break;
                case MatrixReasoningEngine.Stage.Tutorial_5:
                    {
                        statsTitleField.text = engine.Configuration.InstructionsTitle;

                        GameObject[] children = new GameObject[3];

                        children[0] = new GameObject("TextArea0");
                        var textField0 = children[0].AddComponent<Text>();
                        //explain the example title
                        textField0.text = engine.Configuration.ExampleTitle.Replace("{N}", "2");
                        textField0.font = textFont;
                        textField0.alignment = TextAnchor.MiddleLeft;
                        textField0.fontSize = 70;
                        textField0.fontStyle = FontStyle.Bold;

                        children[1] = new GameObject("TextArea1");
                        var textField1 = children[1].AddComponent<Text>();
                        //explain the example
                        textField1.text = engine.Configuration.ExampleText1;
                        textField1.font = textFont;
                        textField1.alignment = TextAnchor.MiddleLeft;
                        textField1.fontSize = 60;

                        children[2] = new GameObject("ImageArea");
                        var layoutGroup = children[2].AddComponent<HorizontalLayoutGroup>();
                        layoutGroup.childControlHeight = true;
                        layoutGroup.childControlWidth = true;
                        layoutGroup.childForceExpandHeight = true;
                        layoutGroup.childForceExpandWidth = false;
                        layoutGroup.spacing = 40;
                        layoutGroup.childAlignment = TextAnchor.MiddleCenter;

                        var layoutElement = children[2].AddComponent<LayoutElement>();
                        layoutElement.preferredHeight = 0;
                        CreateExampleImage(stage, children[2].transform);


                        var referenceText = new GameObject("ExampleImageText");
                        var referenceTextField = referenceText.AddComponent<Text>();
                        referenceTextField.text = "\n" + engine.Configuration.ExampleText2;
                        referenceTextField.font = textFont;
                        referenceTextField.alignment = TextAnchor.UpperLeft;
                        referenceTextField.fontSize = 60;
                        referenceText.transform.SetParent(children[2].transform);
                        referenceText.transform.localScale = new Vector3(1, 1, 1);

                        children[0].transform.SetParent(statsTextArea.transform);
                        children[1].transform.SetParent(statsTextArea.transform);
                        children[2].transform.SetParent(statsTextArea.transform);

                        children[0].transform.localScale = new Vector3(1, 1, 1);
                        children[1].transform.localScale = new Vector3(1, 1, 1);
                        children[2].transform.localScale = new Vector3(1, 1, 1);

                        //set the continue button label
                        continueButton.GetComponentInChildren<Text>().text = engine.Configuration.NextButton;
                    }
                    break;
                case MatrixReasoningEngine.Stage.Tutorial_6:
                    {
                        statsTitleField.text = engine.Configuration.InstructionsTitle;

                        GameObject[] children = new GameObject[3];

                        children[0] = new GameObject("TextArea0");
                        var textField0 = children[0].AddComponent<Text>();
                        //explain the example title
                        textField0.text = engine.Configuration.ExampleTitle.Replace("{N}", "2");
                        textField0.font = textFont;
                        textField0.alignment = TextAnchor.MiddleLeft;
                        textField0.fontSize = 70;
                        textField0.fontStyle = FontStyle.Bold;

                        children[1] = new GameObject("TextArea1");
                        var textField1 = children[1].AddComponent<Text>();
                        // As on Tutorial_4, the second section is just two line breaks.
                        textField1.text = "\n\n";
                        textField1.font = textFont;
                        textField1.alignment = TextAnchor.MiddleLeft;
                        textField1.fontSize = 60;

                        children[2] = new GameObject("ImageArea");
                        var layoutGroup = children[2].AddComponent<HorizontalLayoutGroup>();
                        layoutGroup.childControlHeight = true;
                        layoutGroup.childControlWidth = true;
                        layoutGroup.childForceExpandHeight = true;
                        layoutGroup.childForceExpandWidth = false;
                        layoutGroup.spacing = 40;
                        layoutGroup.childAlignment = TextAnchor.MiddleCenter;

                        var layoutElement = children[2].AddComponent<LayoutElement>();
                        layoutElement.preferredHeight = 0;
                        // This is the same image panel construction as in the other example
                        // stages, keyed by Tutorial_6.
                        CreateExampleImage(stage, children[2].transform);

                        var referenceText = new GameObject("ExampleImageText");
                        var referenceTextField = referenceText.AddComponent<Text>();
                        referenceTextField.text = "\n" + engine.Configuration.ExampleText3;
                        referenceTextField.font = textFont;
                        referenceTextField.alignment = TextAnchor.UpperLeft;
                        referenceTextField.fontSize = 60;
                        referenceText.transform.SetParent(children[2].transform);
                        referenceText.transform.localScale = new Vector3(1, 1, 1);

                        children[0].transform.SetParent(statsTextArea.transform);
                        children[1].transform.SetParent(statsTextArea.transform);
                        children[2].transform.SetParent(statsTextArea.transform);

                        children[0].transform.localScale = new Vector3(1, 1, 1);
                        children[1].transform.localScale = new Vector3(1, 1, 1);
                        children[2].transform.localScale = new Vector3(1, 1, 1);

                        //set the continue button label
                        continueButton.GetComponentInChildren<Text>().text = engine.Configuration.NextButton;
                    }
                    break;
                case MatrixReasoningEngine.Stage.Practice:
                    {
                        statsTitleField.text = engine.Configuration.InstructionsTitle;

                        // There are four sections. Only the first depends on remedial; the other
                        // three are the same for both kinds of practice screen.
                        GameObject[] children = new GameObject[4];

                        // A first showing (remedial false) uses PracticeText1 with an extra
                        // newline above it. A remedial showing uses PracticeText2 without that
                        // leading newline.
                        if (!remedial)
                        {
                            children[0] = new GameObject("TextArea0");
                            var textField0 = children[0].AddComponent<Text>();
                            //explain the practice
                            textField0.text = "\n" + engine.Configuration.PracticeText1 + "\n";
                            textField0.font = textFont;
                            textField0.alignment = TextAnchor.MiddleCenter;
                            textField0.fontSize = 60;
                        }
                        else
                        {
                            children[0] = new GameObject("TextArea0");
                            var textField0 = children[0].AddComponent<Text>();
                            //explain the practice
                            textField0.text = engine.Configuration.PracticeText2 + "\n";
                            textField0.font = textFont;
                            textField0.alignment = TextAnchor.MiddleCenter;
                            textField0.fontSize = 60;
                        }

                        children[1] = new GameObject("TextArea1");
                        var textField1 = children[1].AddComponent<Text>();
                        //explain the practice
                        textField1.text = engine.Configuration.PracticeText3 + "\n";
                        textField1.font = textFont;
                        textField1.alignment = TextAnchor.MiddleCenter;
                        textField1.fontSize = 60;

                        children[2] = new GameObject("TextArea2");
                        var textField2 = children[2].AddComponent<Text>();
                        //explain the practice
                        textField2.text = engine.Configuration.PracticeText4 + "\n";
                        textField2.font = textFont;
                        textField2.alignment = TextAnchor.MiddleCenter;
                        textField2.fontSize = 60;

                        children[3] = new GameObject("TextArea3");
                        var textField3 = children[3].AddComponent<Text>();
                        //explain the practice
                        textField3.text = engine.Configuration.PracticeText5;
                        textField3.font = textFont;
                        textField3.alignment = TextAnchor.MiddleCenter;
                        textField3.fontSize = 60;

                        children[0].transform.SetParent(statsTextArea.transform);
                        children[1].transform.SetParent(statsTextArea.transform);
                        children[2].transform.SetParent(statsTextArea.transform);
                        children[3].transform.SetParent(statsTextArea.transform);

                        children[0].transform.localScale = new Vector3(1, 1, 1);
                        children[1].transform.localScale = new Vector3(1, 1, 1);
                        children[2].transform.localScale = new Vector3(1, 1, 1);
                        children[3].transform.localScale = new Vector3(1, 1, 1);

                        //set the continue button label
                        continueButton.GetComponentInChildren<Text>().text = engine.Configuration.BeginPracticeButton;
                        // Locking the button makes the check after the switch start
                        // TimedPlayButtonRelease. The practice cannot be started until one second
                        // after this screen appears.
                        continueButton.interactable = false;
                    }
                    break;
                case MatrixReasoningEngine.Stage.Assessment:
                    {
                        statsTitleField.text = engine.Configuration.InstructionsTitle;

                        // There are six sections, one for each AssessmentText string, in the same
                        // order as their numbers.
                        GameObject[] children = new GameObject[6];

                        children[0] = new GameObject("TextArea0");
                        var textField0 = children[0].AddComponent<Text>();
                        //explain the assessment
                        textField0.text = "\n" + engine.Configuration.AssessmentText1 + "\n";
                        textField0.font = textFont;
                        textField0.alignment = TextAnchor.MiddleCenter;
                        textField0.fontSize = 60;

                        children[1] = new GameObject("TextArea1");
                        var textField1 = children[1].AddComponent<Text>();
                        //explain the assessment
                        textField1.text = (engine.Configuration.AssessmentText2 + "\n").Replace("{N}", engine.GetNumberOfTrials().ToString());
                        textField1.font = textFont;
                        textField1.alignment = TextAnchor.MiddleCenter;
                        textField1.fontSize = 60;

                        children[2] = new GameObject("TextArea2");
                        var textField2 = children[2].AddComponent<Text>();
                        //explain the assessment
                        textField2.text = engine.Configuration.AssessmentText3 + "\n";
                        textField2.font = textFont;
                        textField2.alignment = TextAnchor.MiddleCenter;
                        textField2.fontSize = 60;

                        children[3] = new GameObject("TextArea3");
                        var textField3 = children[3].AddComponent<Text>();
                        //explain the assessment
                        textField3.text = engine.Configuration.AssessmentText4 + "\n";
                        textField3.font = textFont;
                        textField3.alignment = TextAnchor.MiddleCenter;
                        textField3.fontSize = 60;

                        children[4] = new GameObject("TextArea4");
                        var textField4 = children[4].AddComponent<Text>();
                        //explain the assessment
                        textField4.text = engine.Configuration.AssessmentText5 + "\n";
                        textField4.font = textFont;
                        textField4.alignment = TextAnchor.MiddleCenter;
                        textField4.fontSize = 60;

                        children[5] = new GameObject("TextArea5");
                        var textField5 = children[5].AddComponent<Text>();
                        //explain the assessment
                        textField5.text = engine.Configuration.AssessmentText6;
                        textField5.font = textFont;
                        textField5.alignment = TextAnchor.MiddleCenter;
                        textField5.fontSize = 60;

                        children[0].transform.SetParent(statsTextArea.transform);
                        children[1].transform.SetParent(statsTextArea.transform);
                        children[2].transform.SetParent(statsTextArea.transform);
                        children[3].transform.SetParent(statsTextArea.transform);
                        children[4].transform.SetParent(statsTextArea.transform);
                        children[5].transform.SetParent(statsTextArea.transform);

                        children[0].transform.localScale = new Vector3(1, 1, 1);
                        children[1].transform.localScale = new Vector3(1, 1, 1);
                        children[2].transform.localScale = new Vector3(1, 1, 1);
                        children[3].transform.localScale = new Vector3(1, 1, 1);
                        children[4].transform.localScale = new Vector3(1, 1, 1);
                        children[5].transform.localScale = new Vector3(1, 1, 1);

                        //set the continue button label
                        continueButton.GetComponentInChildren<Text>().text = engine.Configuration.BeginTestButton;
                        // As on the practice screen, the test start button stays locked for the
                        // first second.
                        continueButton.interactable = false;
                    }
                    break;
                default:
                    // An unsupported stage only logs an error. The old sections are still
                    // destroyed, and the title and button label stay as the previous screen left
                    // them. The button is still shown by the last line of this method.
                    Debug.LogError(string.Format("TaskState unsupported: {0}", stage));
                    break;
            }

            // Practice and Assessment lock the button just above, and this branch schedules the
            // unlock for them.
            if (!continueButton.interactable)
            {
                // StartCoroutine needs this object to be active, which the SetActive call at the
                // top of the method ensures.
                StartCoroutine(TimedPlayButtonRelease());
            }

            // The button object is activated on every call, whatever the stage and including the
            // default case.
            continueButton.gameObject.SetActive(true);
        }


        /// <summary>
        /// Create a panel that contains an example image with its header texts
        /// </summary>
        /// <param name="stage">Get image for what tutorial stage</param>
        /// <param name="parent">new image panel will be added as a child to this parent object</param>
        /// <returns>new example image game object</returns>
        
        private GameObject CreateExampleImage(MatrixReasoningEngine.Stage stage, Transform parent)
        {
            //new gameobject with only a rect transform
            var imageGameObject = new GameObject("ExampleImage", typeof(RectTransform));

            //the game object sets sizes via aspect ratio
            var aspectRatio = imageGameObject.AddComponent<AspectRatioFitter>();
            // The fitter ties width to height: width = height × 1.3348018. A panel given a height
            // of 300 by the layout group therefore gets a width of about 400.4.
            aspectRatio.aspectRatio = 1.3348018f;
            aspectRatio.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
            //the actual image
            var image = imageGameObject.AddComponent<Image>();
            // The picture comes from the engine for the given stage, so each example stage can
            // show a different image.
            image.sprite = engine.GetExampleImage(stage);
            // Simple draws the whole sprite stretched over the rect, with no slicing or tiling.
            // Together with the fitter, the picture keeps a fixed width-to-height ratio.
            image.type = Image.Type.Simple;

            // Passing false keeps the local values as they are instead of recomputing them to hold
            // the world position. The scale is still reset to 1 right after.
            imageGameObject.transform.SetParent(parent, false);
            imageGameObject.transform.localScale = new Vector3(1, 1, 1);

            //add panel name
            var headerTextLeft = new GameObject("ExampleImageHeaderLeft", typeof(RectTransform));
            // The header is created with a RectTransform from the start, so the casts below can
            // set its anchors and offsets.
            var headerTextFieldLeft = headerTextLeft.AddComponent<Text>();
            headerTextFieldLeft.text = engine.Configuration.ExampleImageText1;
            headerTextFieldLeft.font = textFont;
            headerTextFieldLeft.alignment = TextAnchor.MiddleCenter;
            headerTextFieldLeft.fontSize = 60;
            //header texts can be long so have the fonts dynamically size themselves
            headerTextFieldLeft.resizeTextMinSize = 10;
            headerTextFieldLeft.resizeTextMaxSize = 60;
            // With best fit on, Unity picks the largest size from 10 to 60 that fits the header
            // rect. A long header shrinks toward 10 instead of overflowing.
            headerTextFieldLeft.resizeTextForBestFit = true;
            // The header is parented to the image rather than to the layout area, so it moves and
            // scales with the picture and lies over its top edge.
            headerTextLeft.transform.SetParent(imageGameObject.transform, false);
            headerTextLeft.transform.localScale = Vector3.one;
            // set anchors to the top left part of the panel
            ((RectTransform)headerTextLeft.transform).anchorMin = new Vector2(0f, 0.9f);
            ((RectTransform)headerTextLeft.transform).anchorMax = new Vector2(0.6f, 1f);
            ((RectTransform)headerTextLeft.transform).offsetMin = Vector3.zero;
            ((RectTransform)headerTextLeft.transform).offsetMax = Vector3.zero;

            // The right header mirrors the left one, and their anchors split the top tenth of the
            // image at 60% of its width. A 400 × 300 image gets a left header of 240 × 30 and a
            // right header of 160 × 30. Zero offsets make each rect match its anchors exactly.
            var headerTextRight = new GameObject("ExampleImageHeaderRight", typeof(RectTransform));
            var headerTextFieldRight = headerTextRight.AddComponent<Text>();
            headerTextFieldRight.text = engine.Configuration.ExampleImageText2;
            headerTextFieldRight.font = textFont;
            headerTextFieldRight.alignment = TextAnchor.MiddleCenter;
            headerTextFieldRight.fontSize = 60;
            //header texts can be long so have the fonts dynamically size themselves
            headerTextFieldRight.resizeTextMinSize = 10;
            headerTextFieldRight.resizeTextMaxSize = 60;
            headerTextFieldRight.resizeTextForBestFit = true;
            headerTextRight.transform.SetParent(imageGameObject.transform, false);
            headerTextRight.transform.localScale = Vector3.one;
            // set anchors to the top right part of the panel
            ((RectTransform)headerTextRight.transform).anchorMin = new Vector2(0.6f, 0.9f);
            ((RectTransform)headerTextRight.transform).anchorMax = new Vector2(1f, 1f);
            ((RectTransform)headerTextRight.transform).offsetMin = Vector3.zero;
            ((RectTransform)headerTextRight.transform).offsetMax = Vector3.zero;

            // The panel is already a child of parent when it is returned, with both headers
            // attached.
            return imageGameObject;
        }


        /// <summary>
        /// display the test end screen
        /// </summary>
        /// <param name="hits">number of correct responses</param>
        /// <param name="misses">number of wrong responses</param>
        /// <param name="noResponses">number of trials without a response</param>
        public void DisplayStats(int hits, int misses, int noResponses)
        {
            //clear contents
            foreach (Transform child in statsTextArea.transform)
            {
                // Clearing works as in DisplayInstructions. The title outline and the button's
                // interactable state are not touched here, so they stay as the last instruction
                // screen left them.
                Destroy(child.gameObject);
            }

            // The results screen shares FinishedTitle and FinishedText with DisplayEnd and adds
            // the three counts beneath them.
            statsTitleField.text = engine.Configuration.FinishedTitle;

            // "{S}" in FinishedText becomes the coloured test title. With hits 8, misses 2 and
            // noResponses 1, the text continues with an empty line, the hits label with ": 8",
            // another empty line, then the misses label with ": 2" and the no-response label with
            // ": 1" on consecutive lines.
            var textArea = new GameObject("TextArea");
            var textField = textArea.AddComponent<Text>();
            textField.font = textFont;
            textField.alignment = TextAnchor.MiddleCenter;
            textField.fontSize = 60;
            //show the results
            textField.text = "\n" + engine.Configuration.FinishedText.Replace("{S}", taskTitle) + "\n"
                + string.Format("\n{0}: {1}\n\n", engine.Configuration.StatsHits, hits)
                + string.Format("{0}: {1}\n", engine.Configuration.StatsMisses, misses)
                + string.Format("{0}: {1}", engine.Configuration.StatsNoResponse, noResponses);
            textArea.transform.SetParent(statsTextArea.transform);
            textArea.transform.localScale = new Vector3(1, 1, 1);

            // Unlike DisplayInstructions, this screen is activated only after its content is
            // built. The label lookup below still runs once the screen and button are active.
            gameObject.SetActive(true);
            continueButton.gameObject.SetActive(true);

            //set the continue button label
            continueButton.GetComponentInChildren<Text>().text = engine.Configuration.ContinueButton;
        }

        /// <summary>
        /// display the test thank-you screen
        /// </summary>
        public void DisplayEnd()
        {
            //clear contents
            foreach (Transform child in statsTextArea.transform)
            {
                Destroy(child.gameObject);
            }

            // DisplayEnd builds the same title and closing text as DisplayStats but without the
            // three counts.
            statsTitleField.text = engine.Configuration.FinishedTitle;

            var textArea = new GameObject("TextArea");
            var textField = textArea.AddComponent<Text>();
            textField.font = textFont;
            textField.alignment = TextAnchor.MiddleCenter;
            textField.fontSize = 60;
            //show the closing text
            textField.text = "\n" + engine.Configuration.FinishedText.Replace("{S}", taskTitle);
            // This is the same parenting and scale reset as for every other section.
            textArea.transform.SetParent(statsTextArea.transform);
            textArea.transform.localScale = new Vector3(1, 1, 1);

            // The button is shown here too, so the closing screen can also be dismissed through
            // Play.
            gameObject.SetActive(true);
            continueButton.gameObject.SetActive(true);

            //set the continue button label
            continueButton.GetComponentInChildren<Text>().text = engine.Configuration.ContinueButton;
        }

        /// <summary>
        /// continue button callback that hides this screen and resumes the engine
        /// </summary>
        private void Play()
        {
            // Deactivating the screen also stops any coroutine running on this component,
            // including a pending TimedPlayButtonRelease.
            gameObject.SetActive(false);
            // The engine is resumed only after this screen is hidden.
            engine.Play();
        }

        /// <summary>
        /// Activates play button after a delay
        /// </summary>
        private IEnumerator TimedPlayButtonRelease()
        {
            // WaitForSeconds counts scaled time. The one-second delay grows when Time.timeScale is
            // below 1 and never ends while it is 0.
            yield return new WaitForSeconds(1f);
            // This unlocks the button on whatever screen is showing at that moment; it does not
            // check the stage.
            continueButton.interactable = true;
        }
    }
}
