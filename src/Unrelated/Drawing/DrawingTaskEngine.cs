/*
 * Runs one stage of a drawing battery on a Unity panel: an instruction screen, copying an example
 * image, or freehand recall, chosen by the runtime subtype of the stage info. BeginTask stores the
 * stage, applies configuration and hides the UI. PortraitAcquired then either asks which hand the
 * user draws with or calls the matching Start method, opens an event log and resets timing. While
 * the user draws, the drawing client's callbacks feed stroke data into drawingSummary and
 * eventLog, and Update polls the time limit and the delayed reveal of the clear and continue
 * buttons. Cleared and submitted drawings are saved as PNGs into imagesLog, and FinishTask writes
 * the battery log, resets, and then advances or aborts the battery.
 */
using RALNOFEN.Audio;
using RALNOFEN.Drawing;
using RALNOFEN.Localization;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;
using Stimuli;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ACT.Drawing;
using ACT.Utility;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Two flags drive the flow: starting stays true from BeginTask until PortraitAcquired ends, so
/// Update does no stage polling meanwhile; quitting is set from the quit dialog and consumed on the
/// next Update, so the finish work happens in the frame loop rather than inside the dialog
/// callback.
/// </summary>
public class DrawingTaskEngine : PortraitModePanel
{
    [Header("Engine References")]
    [SerializeField]
    RALNOFENClipPlayer clipPlayer;

    [Header("Drawing Task Elements")]
    [SerializeField]
    Text titleText;
    [SerializeField]
    DrawingImageClient drawingImageClient;
    [SerializeField]
    GameObject exampleImagePanel;
    [SerializeField]
    RawImage exampleImage;
    [SerializeField]
    RectTransform exampleImageContainerTransform;
    [SerializeField]
    RectTransform exampleImageSeparator;
    [SerializeField]
    Text instructionsText;
    [SerializeField]
    Text shortInstructionsText;
    [SerializeField]
    Button penButton;
    [SerializeField]
    Button eraserButton;
    [SerializeField]
    Button clearButton;
    [SerializeField]
    Button leftHandButton;
    [SerializeField]
    Button rightHandButton;
    [SerializeField]
    Button submitButton;
    [SerializeField]
    Button quitButton;
    [SerializeField]
    Button continueButton;
    [SerializeField]
    Button copyClearButton;
    [SerializeField]
    Button copySubmitButton;
    [SerializeField]
    GameObject previewCanvas;
    [SerializeField]
    GameObject previewCanvasBorderImage;

    [Header("Prefabs")]
    [SerializeField]
    GameObject arrowPrefab;
    [SerializeField]
    GameObject previewImagePrefab;

    [Header("Textures")]
    [SerializeField]
    NamedTexture2D[] exampleTextures;

    [Header("Instructions")]
    [SerializeField]
    float arrowBounceLength = 75.0f;
    [SerializeField]
    float arrowBounceSpeed = 2.0f;

    /// <summary>
    /// Each display attribute's first argument is the key that one property's DisplayInputField
    /// names, so a renamed property needs its key kept in step; the pen and eraser sizes carry a cm
    /// unit and ApplyConfiguration passes them to the drawing client as centimeter radii.
    /// </summary>
    [PropertyChoiceTitle("Drawing Options", "DrawingOptions", ChoiceRenderingModifier.None)]
    [StringFieldDisplay("ContinueButtonText", "Continue Button Text", "Continue")]
    [StringFieldDisplay("TapArrowText", "Tap Arrow Text", "TAP")]
    [StringFieldDisplay("ClearButtonText", "Clear Button Text", "Clear")]
    [StringFieldDisplay("EraseButtonText", "Erase Button Text", "Erase")]
    [StringFieldDisplay("DrawButtonText", "Draw Button Text", "Draw")]
    [StringFieldDisplay("ChooseHandTitle", "Choose Hand Title", "Drawing")]
    [StringFieldDisplay("ChooseHandInstructions", "Choose Hand Instructions", "Which hand do you draw with?")]
    [StringFieldDisplay("LeftHandButtonText", "Left Hand Button Text", "Left")]
    [StringFieldDisplay("RightHandButtonText", "Right Hand Button Text", "Right")]
    [StringFieldDisplay("SubmitButtonText", "Submit Button Text", "Submit")]
    [StringFieldDisplay("SubmittedDrawingsText", "Submitted Drawings Text", "Submitted Drawings")]
    [StringFieldDisplay("ClearDrawingTitleText", "Clear Drawing Title Text", "Confirm Clear")]
    [StringFieldDisplay("ClearDrawingConfirmText", "Clear Drawing Confirm Button Text", "Confirm")]
    [StringFieldDisplay("ClearDrawingCancelText", "Clear Drawing Cancel Button Text", "Cancel")]
    [MultiLineStringFieldDisplay("ClearDrawingBodyText", "Clear Drawing Body Text", "Are you sure you want to clear the drawing?")]
    [StringFieldDisplay("InstructionsTitleText", "Instructions Title Text", "Instructions")]
    [StringFieldDisplay("CopyTitleText", "Copy Title Text", "Copy Drawing")]
    [StringFieldDisplay("RecallTitleText", "Recall Title Text", "Recall Drawings")]
    [BoolDisplay("Landscape", "Landscape Orientation", false)]
    [DoubleFieldDisplay("PenSize", "Pen Size", .05, 0, double.MaxValue, "cm")]
    [DoubleFieldDisplay("EraserSize", "Eraser Size", .125, 0, double.MaxValue, "cm")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        // A fixed name, whatever the option values are.
        public string BatteryStageName
        {
            get
            {
                return "ACT: Drawing";
            }
        }

        [DisplayInputField("ContinueButtonText")]
        public string ContinueButtonText { get; set; }
        [DisplayInputField("TapArrowText")]
        public string TapArrowText { get; set; }
        [DisplayInputField("ClearButtonText")]
        public string ClearButtonText { get; set; }
        [DisplayInputField("EraseButtonText")]
        public string EraseButtonText { get; set; }
        [DisplayInputField("DrawButtonText")]
        public string DrawButtonText { get; set; }
        [DisplayInputField("ChooseHandTitle")]
        public string ChooseHandTitle { get; set; }
        [DisplayInputField("ChooseHandInstructions")]
        public string ChooseHandInstructions { get; set; }
        [DisplayInputField("LeftHandButtonText")]
        public string LeftHandButtonText { get; set; }
        [DisplayInputField("RightHandButtonText")]
        public string RightHandButtonText { get; set; }
        [DisplayInputField("SubmitButtonText")]
        public string SubmitButtonText { get; set; }
        [DisplayInputField("ClearDrawingTitleText")]
        public string ClearDrawingTitleText { get; set; }
        [DisplayInputField("ClearDrawingBodyText")]
        public string ClearDrawingBodyText { get; set; }
        [DisplayInputField("ClearDrawingConfirmText")]
        public string ClearDrawingConfirmText { get; set; }
        [DisplayInputField("ClearDrawingCancelText")]
        public string ClearDrawingCancelText { get; set; }
        [DisplayInputField("InstructionsTitleText")]
        public string InstructionsTitleText { get; set; }
        [DisplayInputField("CopyTitleText")]
        public string CopyTitleText { get; set; }
        [DisplayInputField("RecallTitleText")]
        public string RecallTitleText { get; set; }
        [DisplayInputField("Landscape")]
        public bool Landscape { get; set; }
        [DisplayInputField("PenSize")]
        public double PenSize { get; set; }
        [DisplayInputField("EraserSize")]
        public double EraserSize { get; set; }
    }
    /// <summary>
    /// Fetched by ApplyConfiguration on each BeginTask; the title, dialog and arrow code reads it,
    /// so none of that may run before the first BeginTask.
    /// </summary>
    ConfigurationOptions configurationOptions;

    GameObject arrowGameObject;
    Bouncer arrowBouncer;

    /// <summary>
    /// Built in Awake from the inspector array, keyed by name; if two entries share a name, the
    /// later one wins.
    /// </summary>
    Dictionary<string, Texture2D> exampleTextureMap;
    /// <summary>
    /// Saved in FocusAcquired and restored in FocusLost, so the raised frame rate lasts only while
    /// this panel has focus.
    /// </summary>
    int originalTargetFramerate = -1;

    Image penImage;
    Image eraserImage;
    Text penText;
    Text eraserText;
    /// <summary>
    /// Kept so SetDrawMode can put the unselected button's label back to its original color.
    /// </summary>
    Color penTextInitialColor;
    Color eraserTextInitialColor;

    //Battery parameter data objects.
    DownloadCache                   downloadCache;
    /// <summary>
    /// Its runtime type (instructions, copy or freehand) picks every branch in this class;
    /// ResetTask sets it to null, and then no switch case matches.
    /// </summary>
    DrawingBaseStageInfo            baseStageInfo;

    /// <summary>
    /// One entry per saved drawing; its count before each add is the index passed for the PNG file
    /// name, and it is emptied in PortraitAcquired at the start of each stage.
    /// </summary>
    readonly JsonArray imagesLog = new JsonArray();
    GlobalRuntimeContext scriptContext;

    /// <summary>
    /// Stays null for instruction stages and after FocusLost, which is why every write goes through
    /// ?.
    /// </summary>
    GeneralPartLog eventLog;

    /// <summary>
    /// Zero means no task is running; CheckTimeLimit ignores the limit while it is zero.
    /// </summary>
    double taskStartTime;

    bool starting = true;
    bool quitting;

    /// <summary>
    /// The list of all images displayed below the view after successfully submitting an image.
    /// </summary>
    List<GameObject> previewImages;

    /// <summary>
    /// Wires every button once for the panel's lifetime; the stage-specific behavior comes later
    /// from BeginTask and PortraitAcquired.
    /// </summary>
    void Awake()
    {
        exampleTextureMap = new Dictionary<string, Texture2D>(exampleTextures.Length);
        foreach (var exampleTexture in exampleTextures)
        {
            exampleTextureMap[exampleTexture.Name] = exampleTexture.Texture;
        }

        continueButton.onClick.AddListener(ContinueButtonPressed);
        penButton.onClick.AddListener(() => SetDrawMode(DrawingImageClient.DrawModeEnum.Draw));
        eraserButton.onClick.AddListener(() => SetDrawMode(DrawingImageClient.DrawModeEnum.Erase));
        clearButton.onClick.AddListener(ClearImagePrompt);
        leftHandButton.onClick.AddListener(() => HandButtonPressed(true));
        rightHandButton.onClick.AddListener(() => HandButtonPressed(false));
        submitButton.onClick.AddListener(SubmitImagePressed);
        copyClearButton.onClick.AddListener(ClearImagePrompt);
        // The copy-layout submit button ends the stage, just like Continue, rather than adding a
        // preview as submitButton does.
        copySubmitButton.onClick.AddListener(ContinueButtonPressed);
        quitButton.onClick.AddListener(QuitButtonPressed);

        // The arrow is created unparented and hidden; AttachArrowGameObject later moves it under a
        // button.
        arrowGameObject = Instantiate(arrowPrefab);
        arrowGameObject.transform.localScale = Vector3.one;
        arrowGameObject.SetActive(false);

        arrowBouncer = new Bouncer(arrowGameObject, arrowBounceLength, arrowBounceSpeed);

        // GetComponentsInChildren also returns the button's own component, so the button's own
        // object is filtered out to get the icon and label inside it; First throws if a button has
        // no such child.
        penImage = penButton.GetComponentsInChildren<Image>().Where(c => c.gameObject != penButton.gameObject).First();
        eraserImage = eraserButton.GetComponentsInChildren<Image>().Where(c => c.gameObject != eraserButton.gameObject).First();
        penText = penButton.GetComponentsInChildren<Text>().Where(c => c.gameObject != penButton.gameObject).First();
        eraserText = eraserButton.GetComponentsInChildren<Text>().Where(c => c.gameObject != eraserButton.gameObject).First();
        penTextInitialColor = penText.color;
        eraserTextInitialColor = eraserText.color;
        
        drawingImageClient.DrawMode = DrawingImageClient.DrawModeEnum.Draw;
        // These callbacks are the only route by which stroke timing and statistics reach this
        // class.
        drawingImageClient.OnDragBegin = OnDragBegin;
        drawingImageClient.OnDrag = OnDrag;
        drawingImageClient.OnDragEnd = OnDragEnd;
        drawingImageClient.OnRawDragEvent = OnRawDragEvent;

        // When global data is locked, the user cannot quit the battery from this panel.
        if(PlayerData.GlobalData.IsLocked)
        {
            quitButton.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // Checked before anything else, so a confirmed quit finishes the task on the next frame
        // even while starting is still true.
        if(quitting)
        {
            FinishTask();
            return;
        }

        arrowBouncer.Update();

        // While the stage is still being set up, the time limit and delayed buttons are not
        // polled; instruction stages match neither case, so they are never polled.
        if(!starting)
        {
            switch (baseStageInfo)
            {
                case DrawingCopyStageInfo copyStageInfo:
                    UpdateCopy(copyStageInfo);
                    break;
                case DrawingFreehandStageInfo freehandStageInfo:
                    UpdateFreehand(freehandStageInfo);
                    break;
            }
        }
    }

    /// <summary>
    /// Set on the first stroke after the stage starts and used only to time the delayed reveal of
    /// clear and continue; ClearImagePrompt zeroes it when a delay is set, so the delay counts
    /// again from the next stroke.
    /// </summary>
    double firstDrawingStartTime;

    /// <summary>
    /// The span of the drawing in progress: the start is fixed at that drawing's first stroke, the
    /// end moves to each stroke's lift, and LogDrawing zeroes both.
    /// </summary>
    double drawingStartTime;
    double drawingEndTime;

    /// <summary>
    /// Created in PortraitAcquired and replaced after each LogDrawing; it is null before any stage
    /// has started, so the callbacks use ?.
    /// </summary>
    DrawingTaskSummaryData drawingSummary;

    /// <summary>
    /// The zero checks make each start time keep the first stroke's time until something resets it;
    /// the method always returns true to the client.
    /// </summary>
    bool OnDragBegin(int x, int y)
    {
        if (firstDrawingStartTime == 0d)
        {
            firstDrawingStartTime = Epoch.Time;
        }
        if (drawingStartTime == 0d)
        {
            drawingStartTime = Epoch.Time;
        }

        drawingSummary?.InitPause(x, y);
        drawingSummary?.RecordTouch();

        return true;
    }

    void OnDrag(int x, int y)
    {
        drawingSummary?.RecordPause(x, y);
    }

    /// <summary>
    /// Overwritten on every lift, so after several strokes it holds the end of the last one.
    /// </summary>
    void OnDragEnd(int x, int y)
    {
        drawingEndTime = Epoch.Time;
        drawingSummary?.RecordPause(x, y);
        drawingSummary?.RecordLift();
    }

    /// <summary>
    /// Gives finer per-event data than the drag callbacks: each raw down, drag and up goes both to
    /// the summary's raw statistics and to the event log.
    /// </summary>
    void OnRawDragEvent(DrawingImageClient.RawDragEventType type, UnityEngine.EventSystems.PointerEventData eventData, int x, int y)
    {
        var imageWidth = drawingImageClient.ImageWidth;
        var imageHeight = drawingImageClient.ImageHeight;
        // A canvas with no pixels yet gives no useful coordinates, so events are dropped until it
        // has a size.
        if (imageWidth < 1 || imageHeight < 1)
        {
            return;
        }

        // Pressure stays 0 unless pointerId falls inside the current touch array, where it serves
        // as the index; Unity gives mouse pointers negative ids, so mouse input logs a pressure of
        // 0.
        double pressure = 0d;
        if (eventData != null && eventData.pointerId >= 0 && eventData.pointerId < Input.touches.Length)
        {
            var touch = Input.touches[eventData.pointerId];
            pressure = touch.pressure;
        }

        // These are in normalized 0 - 1 coordinates.
        switch (type)
        {
            case DrawingImageClient.RawDragEventType.Down:
                // Down starts a new raw stroke, Drag adds a sample with pressure, and Up resets
                // the summary's raw state; only Drag entries carry the p field.
                drawingSummary?.InitRawStats(x, y);

                eventLog?.LogJsonObject(new JsonObject()
                {
                    { "Event", "Down" },
                    { "t", (double?)Epoch.Time },
                    { "x", (double?)x },
                    { "y", (double?)y },
                });
                break;
            case DrawingImageClient.RawDragEventType.Drag:
                drawingSummary?.RecordRawStats(x, y, pressure);

                eventLog?.LogJsonObject(new JsonObject()
                {
                    { "Event", "Drag" },
                    { "t", (double?)Epoch.Time },
                    { "x", (double?)x },
                    { "y", (double?)y },
                    { "p", (double?)pressure }
                });
                break;
            case DrawingImageClient.RawDragEventType.Up:
                drawingSummary?.ResetRawStats();
                eventLog?.LogJsonObject(new JsonObject()
                {
                    { "Event", "Up" },
                    { "t", (double?)Epoch.Time },
                    { "x", (double?)x },
                    { "y", (double?)y },
                });
                break;
        }
    }

    /// <summary>
    /// The order matters: configuration must be loaded before AttachArrowGameObject reads the arrow
    /// text, and HideAllUI clears anything left from the previous stage before the arrow is placed
    /// on Continue.
    /// </summary>
    public void BeginTask(DrawingBaseStageInfo baseStageInfo, GlobalRuntimeContext scriptContext, DownloadCache downloadCache)
    {
        starting = true;
        this.downloadCache = downloadCache;
        this.scriptContext = scriptContext;
        this.baseStageInfo = baseStageInfo;
        ApplyConfiguration();

        taskStartTime = Epoch.Time;
        HideAllUI();
        AttachArrowGameObject(null);

        // Set last, once the stage state is ready; the stage UI itself is built in the
        // PortraitAcquired override.
        AllowPortraitAcquired = true;

        firstDrawingStartTime = 0d;
        drawingStartTime = 0d;
        drawingEndTime = 0d;
    }

    /// <summary>
    /// Reads the configuration fresh rather than the cached field, so it gives an answer even
    /// before ApplyConfiguration has run.
    /// </summary>
    protected override bool WantPortrait
    {
        get
        {
            return !BatteryManager.GetConfiguration<ConfigurationOptions>().Landscape;
        }
    }

    /// <summary>
    /// Rotation and scale are reset first because Rotate is relative; otherwise each call, such as
    /// a second one from HandButtonPressed, would add to the angle. A copy stage with RotationAngle
    /// 90 and MirrorHorizontal ends with a 90 degree turn and a scale of (-1, 1, 1).
    /// </summary>
    void SetExampleImageLocation()
    {
        exampleImageContainerTransform.rotation = Quaternion.identity;
        exampleImageContainerTransform.localScale = Vector3.one;
        
        if (baseStageInfo is DrawingCopyStageInfo copyStageInfo)
        {
            exampleImageContainerTransform.Rotate(0, 0, (float)copyStageInfo.RotationAngle);
            exampleImageContainerTransform.localScale = new Vector3(copyStageInfo.MirrorHorizontal ? -1 : 1, copyStageInfo.MirrorVertical ? -1 : 1, 1);
        }
        
        var exampleImagePanelTransform = exampleImagePanel.GetComponent<RectTransform>();

        // In portrait the example fills the top half, with a 10 unit separator along its bottom
        // edge.
        if (WantPortrait)
        {
            exampleImagePanelTransform.anchorMin = new Vector2(0, 0.5f);
            exampleImagePanelTransform.anchorMax = new Vector2(1, 1);
            exampleImageSeparator.anchorMin = new Vector2(0, 0);
            exampleImageSeparator.anchorMax = new Vector2(1, 0);
            exampleImageSeparator.sizeDelta = new Vector2(0, 10);
            exampleImageSeparator.anchoredPosition = new Vector2(0, -20);
        }
        else
        {
            // In landscape a right-handed user gets the example in the left half with the
            // separator on its right edge; a left-handed user gets it in the right half with the
            // separator on its left edge, leaving the drawing side near the drawing hand.
            if (!PlayerData.GetBool("LeftHanded"))
            {
                exampleImagePanelTransform.anchorMin = new Vector2(0, 0);
                exampleImagePanelTransform.anchorMax = new Vector2(0.5f, 1);
                exampleImageSeparator.anchorMin = new Vector2(1, 0);
                exampleImageSeparator.anchorMax = new Vector2(1, 1);
                exampleImageSeparator.sizeDelta = new Vector2(10, 0);
                exampleImageSeparator.anchoredPosition = new Vector2(20, 0);
            }
            else
            {
                exampleImagePanelTransform.anchorMin = new Vector2(0.5f, 0);
                exampleImagePanelTransform.anchorMax = new Vector2(1, 1);
                exampleImageSeparator.anchorMin = new Vector2(0, 0);
                exampleImageSeparator.anchorMax = new Vector2(0, 1);
                exampleImageSeparator.sizeDelta = new Vector2(10, 0);
                exampleImageSeparator.anchoredPosition = new Vector2(20, 0);
            }
        }
    }

    /// <summary>
    /// The choice is stored in player data, so later copy stages skip hand selection; the chosen
    /// button is disabled so only the other can still be pressed, and Continue appears.
    /// </summary>
    void HandButtonPressed(bool leftHand)
    {
        PlayerData.SetBool("LeftHanded", leftHand);

        SetExampleImageLocation();

        leftHandButton.interactable = !leftHand;
        rightHandButton.interactable = leftHand;

        continueButton.gameObject.SetActive(true);
    }

    protected override void PortraitAcquired()
    {
        // Hand selection appears only for copy stages in landscape when no hand is stored yet;
        // Continue then goes through FinishTask, which calls this method again, and the stored key
        // sends it down the other branch.
        if (baseStageInfo is DrawingCopyStageInfo && !WantPortrait && !PlayerData.HasKey("LeftHanded"))
        {
            StartHandSelection();
        }
        else
        {
            // Instruction stages show the text in the large instructions field; the others use the
            // short field above the canvas.
            if ((baseStageInfo.Instructions != null) && (baseStageInfo.Instructions.Length > 0))
            {
                if (baseStageInfo is DrawingInstructionsStageInfo)
                {
                    instructionsText.gameObject.SetActive(true);
                    instructionsText.text = baseStageInfo.Instructions;
                }
                else
                {
                    shortInstructionsText.gameObject.SetActive(true);
                    shortInstructionsText.text = baseStageInfo.Instructions;
                }
            }

            SetExampleImageLocation();

            switch (baseStageInfo)
            {
                case DrawingInstructionsStageInfo instructionsStageInfo:
                    StartInstructions(instructionsStageInfo);
                    break;
                case DrawingCopyStageInfo copyStageInfo:
                    StartCopy(copyStageInfo);
                    break;
                case DrawingFreehandStageInfo freehandStageInfo:
                    StartFreehand(freehandStageInfo);
                    break;
            }

            // Instruction stages get no event log, so eventLog stays null and every event write is
            // skipped for them.
            if (!(baseStageInfo is DrawingInstructionsStageInfo))
            {
                eventLog = LogManager.CreateGeneralLog("DrawingTaskEvents", baseStageInfo.Serialize(), scriptContext.Serialize());

                eventLog.LogJsonObject(new JsonObject()
                {
                    { "Event", "Start" },
                    { "t", (double?)Epoch.Time },
                    { "Parameters", baseStageInfo.Serialize() }
                });
            }

            // Every drawing stage starts in pen mode on a blank canvas with zeroed timers, an
            // empty image log and a fresh summary, whatever the previous stage left behind.
            SetDrawMode(DrawingImageClient.DrawModeEnum.Draw);
            drawingImageClient.ClearImage();

            firstDrawingStartTime = 0d;
            drawingStartTime = 0d;
            drawingEndTime = 0d;

            imagesLog.Clear();
            drawingSummary = new DrawingTaskSummaryData();
        }

        // Cleared on both branches, so Update begins polling once this method returns, even while
        // hand selection is showing.
        starting = false;
    }

    /// <summary>
    /// An explicit button takes priority; with none, the arrow goes on Continue only when the stage
    /// asks for it; otherwise it is hidden and its text reset. SetParent with false keeps the
    /// prefab's local layout under the new parent.
    /// </summary>
    void AttachArrowGameObject(Button button = null)
    {
        RectTransform newArrowParent = button != null ?
            button.GetComponent<RectTransform>() :
            (baseStageInfo != null) && baseStageInfo.ShowContinueArrow ? continueButton.GetComponent<RectTransform>() : null;
        if (newArrowParent != null)
        {
            arrowGameObject.transform.SetParent(newArrowParent, false);
            arrowGameObject.GetComponentInChildren<LocalizedText>(true).SetText(configurationOptions.TapArrowText);
            arrowGameObject.SetActive(true);
        }
        else
        {
            arrowGameObject.GetComponentInChildren<LocalizedText>(true).ResetText();
            arrowGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The selected tool's icon turns green and its label takes the same color; the other icon
    /// turns black and its label goes back to its saved color.
    /// </summary>
    void SetDrawMode(DrawingImageClient.DrawModeEnum drawMode)
    {
        drawingImageClient.DrawMode = drawMode;

        var selectedColor = new Color(0, 0.75f, 0);

        penImage.color = (drawMode == DrawingImageClient.DrawModeEnum.Draw) ? selectedColor : Color.black;
        eraserImage.color = (drawMode == DrawingImageClient.DrawModeEnum.Erase) ? selectedColor : Color.black;
        penText.color = (drawMode == DrawingImageClient.DrawModeEnum.Draw) ? penImage.color : penTextInitialColor;
        eraserText.color = (drawMode == DrawingImageClient.DrawModeEnum.Erase) ? eraserImage.color : eraserTextInitialColor;
    }

    void ClearImagePrompt()
    {
        // Response A clears the drawing; B and C leave it as it is, and any other response is only
        // logged as an error.
        ModalDialog.ShowCustomSimpleModal(configurationOptions.ClearDrawingTitleText, configurationOptions.ClearDrawingBodyText, configurationOptions.ClearDrawingConfirmText, configurationOptions.ClearDrawingCancelText, "", response =>
        {
            switch (response)
            {
                case ModalDialog.Response.A:
                    // The canvas content is saved as a cleared drawing before it is wiped, so
                    // nothing drawn is lost from the record; an empty crop saves nothing.
                    LogDrawing(false);
                    drawingImageClient.ClearImage();

                    eventLog?.LogJsonObject(new JsonObject()
                    {
                        { "Event", "Clear" },
                        { "t", (double?)Epoch.Time },
                    });

                    // With a delay set, clearing hides clear and continue in both layouts and
                    // zeroes the first-stroke time, so Update shows them again only after a new
                    // stroke plus the full delay.
                    if (baseStageInfo.ContinueButtonDelay > 0)
                    {
                        copyClearButton.gameObject.SetActive(false);
                        copySubmitButton.gameObject.SetActive(false);
                        
                        clearButton.gameObject.SetActive(false);
                        continueButton.gameObject.SetActive(false);
                        
                        firstDrawingStartTime = 0d;
                    }
                    break;
                case ModalDialog.Response.B:
                case ModalDialog.Response.C:
                    break;
                default:
                    Debug.LogError("Unexpected ModalDialog.Response: " + response);
                    break;
            }
        });
    }

    /// <summary>
    /// Used only in the freehand multi-submit layout, the only one that shows submitButton and
    /// creates previewImages; an empty crop returns with nothing saved or cleared.
    /// </summary>
    void SubmitImagePressed()
    {
        var drawingTexture = drawingImageClient.GetCroppedTexture();
        if (drawingTexture == null)
        {
            return;
        }

        // The canvas is wiped before saving; saving uses the texture already taken, so the order
        // does not affect the saved image.
        drawingImageClient.ClearImage();
        LogDrawing(drawingTexture, true);

        eventLog?.LogJsonObject(new JsonObject()
        {
            { "Event", "Submit" },
            { "t", (double?)Epoch.Time },
        });

        var rTransform = previewCanvasBorderImage.GetComponent<RectTransform>();

        var previewImageClone = Instantiate(previewImagePrefab);
        var previewImageTransform = previewImageClone.GetComponent<RectTransform>();

        previewImageTransform.localScale = Vector3.one;
        previewImageTransform.SetParent(rTransform, false);
        previewImageClone.GetComponent<RawImage>().texture = drawingTexture;
        previewImageClone.SetActive(true);
        previewImages.Add(previewImageClone);

        var scrollViewPadding = 10.0f;
        var minPrefabs = 4;

        // Previews are stacked in at least 4 slots, so each stays a quarter of the height until a
        // fifth arrives, and every preview is then laid out again at the new smaller slot height.
        var maxPreviews = (previewImages.Count > minPrefabs) ? previewImages.Count : minPrefabs;
        var previewWidth = rTransform.rect.width - 2 * 10;
        var previewHeight = (rTransform.rect.height - (2 * scrollViewPadding)) / maxPreviews;

        for (var i = 0; i < previewImages.Count; i++)
        {
            var rt = previewImages[i].GetComponent<RectTransform>();
            var tex = (Texture2D)previewImages[i].GetComponent<RawImage>().texture;
            var imageAspectRatio = (float)tex.width / tex.height;

            var width = Mathf.Ceil(imageAspectRatio * previewHeight);
            var height = previewHeight;
            var padding = scrollViewPadding + previewHeight * i;

            // A preview too wide for its slot is fitted to the width and centered in the slot.
            // With a 420 by 200 border, 2 previews and a 400 by 100 image: previewHeight is 100,
            // previewWidth 180, the width of 400 is cut to 180, the height becomes ceil(180 / 4) =
            // 45, and preview 0 sits 10 + (100 - 45) / 2 = 37.5 down.
            if (width > previewWidth)
            {
                width = previewWidth;
                height = Mathf.Ceil((1 / imageAspectRatio) * previewWidth);
                padding += (previewHeight - height) / 2;
            }

            rt.anchoredPosition = new Vector2(0, -padding);
            rt.sizeDelta = new Vector2(width, height);
        }
    }

    /// <summary>
    /// Saves whatever is on the canvas; an empty crop writes no file and leaves the timing and
    /// summary as they are.
    /// </summary>
    void LogDrawing(bool submitted)
    {
        var drawingTexture = drawingImageClient.GetCroppedTexture();
        if (drawingTexture != null)
        {
            LogDrawing(drawingTexture, submitted);
        }
    }

    /// <summary>
    /// The file index is the count before this entry is added, so the files of one stage are
    /// numbered in order. After saving, the timing fields and summary are reset so the next
    /// drawing's stats start fresh.
    /// </summary>
    void LogDrawing(Texture2D drawingTexture, bool submitted)
    {
        var fileName = LogManager.LogBinaryFile(drawingTexture.EncodeToPNG(), imagesLog.Count, submitted ? "SubmittedDrawing" : "ClearedDrawing", ".png");
        imagesLog.Add(new JsonObject()
        {
            { "Type", submitted ? "Submit" : "Clear" },
            { "Time", (double?)Epoch.Time },
            { "DrawStartTime", (double?)drawingStartTime },
            { "DrawEndTime", (double?)drawingEndTime },
            { "Filename", Path.GetFileName(fileName) },
            { "Stats", drawingSummary.Summary }
        });

        drawingStartTime = 0d;
        drawingEndTime = 0d;

        drawingSummary = new DrawingTaskSummaryData();
    }

    /// <summary>
    /// Also turns drawing off; the title and the arrow are left alone.
    /// </summary>
    void HideAllUI()
    {
        exampleImagePanel.SetActive(false);

        instructionsText.gameObject.SetActive(false);
        shortInstructionsText.gameObject.SetActive(false);

        penButton.gameObject.SetActive(false);
        eraserButton.gameObject.SetActive(false);
        clearButton.gameObject.SetActive(false);
        leftHandButton.gameObject.SetActive(false);
        rightHandButton.gameObject.SetActive(false);
        submitButton.gameObject.SetActive(false);

        continueButton.gameObject.SetActive(false);
        copyClearButton.gameObject.SetActive(false);
        copySubmitButton.gameObject.SetActive(false);

        previewCanvas.SetActive(false);

        drawingImageClient.AllowDrawing = false;
    }

    void FinishTask()
    {
        // A visible hand button with no quit in progress means hand selection was on screen, so
        // Continue starts the real copy stage instead of ending it.
        if(leftHandButton.gameObject.activeSelf && !quitting)
        {
            HideAllUI();
            PortraitAcquired();
            return;
        }

        switch (baseStageInfo)
        {
            case DrawingInstructionsStageInfo instructionsStageInfo:
                LogManager.GetBatteryLog().LogJsonObject("DrawingInstructions", taskStartTime, new JsonObject()
                {
                    { "Parameters", baseStageInfo.Serialize() }
                });
                break;
            // Whatever is still on the canvas is saved as a submitted drawing before the full
            // image list goes to the battery log.
            case DrawingCopyStageInfo copyStageInfo:
            case DrawingFreehandStageInfo freehandStageInfo:
                LogDrawing(true);

                LogManager.GetBatteryLog().LogJsonObject("DrawingTask", taskStartTime, new JsonObject()
                {
                    { "Parameters", baseStageInfo.Serialize() },
                    { "Drawings", imagesLog }
                });
                break;
        }

        eventLog?.LogJsonObject(new JsonObject()
        {
            { "Event", "End" },
            { "t", (double?)Epoch.Time },
        });

        PlayerData.Save();

        // Nulling the stage and the start time stops Update and CheckTimeLimit from calling
        // FinishTask again in later frames.
        ResetTask();

        continueButton.interactable = false;
        drawingImageClient.AllowDrawing = false;

        HideAllUI();

        // quitting is cleared before aborting, so the next BeginTask is not ended at once by
        // Update.
        if(quitting)
        {
            quitting = false;
            BatteryManager.AbortBattery();
        }
        else
        {
            BatteryManager.AdvanceBatteryStage();
        }
    }

    void ContinueButtonPressed()
    {
        FinishTask();
    }

    void QuitButtonPressed()
    {
        // Yes only sets a flag through ConfirmQuit; the task ends on the next Update.
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit the current battery?", response =>
        {
            switch (response)
            {
                case ModalDialog.Response.Yes:
                    ConfirmQuit();
                    break;
                case ModalDialog.Response.No:
                    break;
                default:
                    Debug.LogError("Unexpected ModalDialog.Response: " + response);
                    break;
            }
        });
    }

    /// <summary>
    /// Stops the clip player before flagging the quit, which Update then carries out.
    /// </summary>
    void ConfirmQuit()
    {
        clipPlayer.Stop(false);
        quitting = true;
    }

    /// <summary>
    /// Instruction stages only need a title and Continue; the instruction text was already set in
    /// PortraitAcquired.
    /// </summary>
    void StartInstructions(DrawingInstructionsStageInfo instructionsStageInfo)
    {
        titleText.text = configurationOptions.InstructionsTitleText;

        continueButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Continue stays hidden until a hand is picked; HandButtonPressed shows it.
    /// </summary>
    void StartHandSelection()
    {
        titleText.text = configurationOptions.ChooseHandTitle;
        shortInstructionsText.text = configurationOptions.ChooseHandInstructions;
        shortInstructionsText.gameObject.SetActive(true);

        leftHandButton.gameObject.SetActive(true);
        rightHandButton.gameObject.SetActive(true);

        leftHandButton.interactable = true;
        rightHandButton.interactable = true;

        continueButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// A custom URL is fetched through the download cache, and the example appears later in a
    /// callback; otherwise a built-in texture is looked up by name. If both fail, an error message
    /// and Continue let the user move on past the stage.
    /// </summary>
    void StartCopy(DrawingCopyStageInfo copyStageInfo)
    {
        titleText.text = configurationOptions.CopyTitleText;

        if (copyStageInfo.IsCustomURL)
        {
            downloadCache.GetURL(copyStageInfo.CustomURL, HandleImageData, HandleImageError);
            return;
        }

        if (exampleTextureMap.TryGetValue(copyStageInfo.ExampleDrawing, out var texture))
        {
            SetTexture(texture);
            return;
        }

        shortInstructionsText.gameObject.SetActive(true);
        shortInstructionsText.text = "ERROR: Image for " + copyStageInfo.ExampleDrawing + " not found!";

        continueButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// A download can finish after the task has ended and ResetTask has nulled the stage; the type
    /// check then fails and the texture is ignored. The fitter's ratio follows the texture, so a
    /// 300 by 150 image gives 2.
    /// </summary>
    void SetTexture(Texture2D texture)
    {
        if (!(baseStageInfo is DrawingCopyStageInfo copyStageInfo))
        {
            return;
        }

        exampleImagePanel.SetActive(true);
        exampleImage.texture = texture;
        exampleImage.GetComponent<AspectRatioFitter>().aspectRatio = (float)texture.width / texture.height;

        drawingImageClient.AllowDrawing = true;

        penButton.gameObject.SetActive(copyStageInfo.AllowErase);
        eraserButton.gameObject.SetActive(copyStageInfo.AllowErase);

        // With no delay, clear and submit appear at once; otherwise UpdateCopy shows them after
        // the first stroke plus the delay.
        copyClearButton.gameObject.SetActive(copyStageInfo.ContinueButtonDelay <= 0);
        copySubmitButton.gameObject.SetActive(copyStageInfo.ContinueButtonDelay <= 0);
    }

    void HandleImageData(byte[] data)
    {
        // The 4 by 4 size is only a starting size; Texture2D.LoadImage replaces it with the
        // decoded image's size when it succeeds.
        var texture = new Texture2D(4, 4);

        if (texture.LoadImage(data))
        {
            SetTexture(texture);
        }
        else
        {
            shortInstructionsText.gameObject.SetActive(true);
            shortInstructionsText.text = "ERROR: Invalid texture data!";

            continueButton.gameObject.SetActive(true);
        }
    }

    void HandleImageError(string error)
    {
        shortInstructionsText.gameObject.SetActive(true);
        shortInstructionsText.text = "Error downloading image: " + error;

        continueButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// The delay is scaled by 1000 before it is compared with Epoch.Time differences, so a
    /// ContinueButtonDelay of 3 needs 3000 to pass after the first stroke.
    /// </summary>
    void UpdateCopy(DrawingCopyStageInfo copyStageInfo)
    {
        CheckTimeLimit(copyStageInfo.TimeLimit);
        
        if (!copySubmitButton.gameObject.activeSelf && firstDrawingStartTime != 0d && (Epoch.Time - firstDrawingStartTime) >= (baseStageInfo.ContinueButtonDelay * 1000d))
        {
            copyClearButton.gameObject.SetActive(true);
            copySubmitButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Multi-submit uses clear, continue and submit with the preview strip and a new preview list;
    /// single-drawing mode reuses the copy layout's clear and submit buttons.
    /// </summary>
    void StartFreehand(DrawingFreehandStageInfo freehandStageInfo)
    {
        titleText.text = configurationOptions.RecallTitleText;

        drawingImageClient.AllowDrawing = true;

        penButton.gameObject.SetActive(freehandStageInfo.AllowErase);
        eraserButton.gameObject.SetActive(freehandStageInfo.AllowErase);

        if (freehandStageInfo.SubmitMultiple)
        {
            clearButton.gameObject.SetActive(freehandStageInfo.ContinueButtonDelay <= 0);
            continueButton.gameObject.SetActive(freehandStageInfo.ContinueButtonDelay <= 0);
            submitButton.gameObject.SetActive(true);

            previewCanvas.SetActive(true);

            previewImages = new List<GameObject>();
        }
        else
        {
            copyClearButton.gameObject.SetActive(freehandStageInfo.ContinueButtonDelay <= 0);
            copySubmitButton.gameObject.SetActive(freehandStageInfo.ContinueButtonDelay <= 0);
        }
    }

    /// <summary>
    /// Picks the same button pair that StartFreehand showed, then applies the same delayed reveal
    /// as UpdateCopy.
    /// </summary>
    void UpdateFreehand(DrawingFreehandStageInfo freehandStageInfo)
    {
        CheckTimeLimit(freehandStageInfo.TimeLimit);
        
        Button buttonClear, buttonContinue;
        if (freehandStageInfo.SubmitMultiple)
        {
            buttonClear = clearButton;
            buttonContinue = continueButton;
        }
        else
        {
            buttonClear = copyClearButton;
            buttonContinue = copySubmitButton;
        }
        
        if (!buttonContinue.gameObject.activeSelf && firstDrawingStartTime != 0d && (Epoch.Time - firstDrawingStartTime) >= (baseStageInfo.ContinueButtonDelay * 1000d))
        {
            buttonClear.gameObject.SetActive(true);
            buttonContinue.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// A limit of 0 or less turns it off; a limit of 60 ends the task once Epoch.Time is more than
    /// 60000 past the start.
    /// </summary>
    void CheckTimeLimit(double timeLimit)
    {
        if (timeLimit > 0 && taskStartTime > 0 && Epoch.Time - taskStartTime > timeLimit * 1000)
        {
            FinishTask();
        }
    }

    /// <summary>
    /// Public so the stage can be ended from outside; it leaves UI, logs and timers untouched.
    /// </summary>
    public void ResetTask()
    {
        baseStageInfo = null;
        
        taskStartTime = 0d;
    }

    /// <summary>
    /// Sets the labels of the shared buttons only; titles, dialog texts and the arrow text are read
    /// from configurationOptions when they are shown.
    /// </summary>
    void ApplyConfiguration()
    {
        configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

        continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ContinueButtonText);
        clearButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ClearButtonText);
        eraserButton.GetComponent<LocalizedButton>().SetText(configurationOptions.EraseButtonText);
        leftHandButton.GetComponent<LocalizedButton>().SetText(configurationOptions.LeftHandButtonText);
        rightHandButton.GetComponent<LocalizedButton>().SetText(configurationOptions.RightHandButtonText);
        penButton.GetComponent<LocalizedButton>().SetText(configurationOptions.DrawButtonText);
        submitButton.GetComponent<LocalizedButton>().SetText(configurationOptions.SubmitButtonText);
        
        drawingImageClient.SetDrawRadius(SizeUnit.Centimeters, (float)configurationOptions.PenSize);
        drawingImageClient.SetEraseRadius(SizeUnit.Centimeters, (float)configurationOptions.EraserSize);
    }

    /// <summary>
    /// Raises the frame rate to the display's refresh rate while the panel has focus, and
    /// re-enables Continue, which FinishTask disables.
    /// </summary>
    public override void FocusAcquired()
    {
        base.FocusAcquired();

        originalTargetFramerate = Application.targetFrameRate;
        Application.targetFrameRate = Screen.currentResolution.refreshRate;

        continueButton.interactable = true;

        drawingImageClient.SetAsActiveImage();
    }

    /// <summary>
    /// Dropping the event log turns later event writes into no-ops, the frame rate goes back to the
    /// saved value, and the preview objects are destroyed so a later stage starts with an empty
    /// strip.
    /// </summary>
    public override void FocusLost()
    {
        base.FocusLost();

        eventLog = null;

        Application.targetFrameRate = originalTargetFramerate;

        if (previewImages != null)
        {
            foreach (var previewImage in previewImages)
            {
                Destroy(previewImage);
            }

            previewImages.Clear();
        }
    }
}
