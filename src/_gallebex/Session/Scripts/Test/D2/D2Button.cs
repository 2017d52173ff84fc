/*
 * Drives one selectable cell of the D2 grid, showing a text glyph or a picture and tracking
 * whether it is unmarked, marked or marked again after being cleared. Initialize binds the cell to
 * its D2Engine, row and position, and SetText or SetPictureImage supplies the stimulus and target
 * flag. Each ToggleState asks the engine to confirm the coordinate, flips the mark, logs a JSON
 * action and stores the engine's last-selection position and time, which the next toggle on any
 * cell reads to measure its gap.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LightJson;
using RALNOFEN.Utility;

public class D2Button : MonoBehaviour, IComparable
{
    [SerializeField]
    private Image check;
    [SerializeField]
    private Text textElement;
    [SerializeField]
    private Image picture;
    [SerializeField]
    private Image feedback;
    [SerializeField]
    private Sprite happy;
    [SerializeField]
    private Sprite sad;

    /// <summary>
    /// Reunmarked is a cell that was marked and then cleared; toggling it again returns it to
    /// Marked, as with Unmarked.
    /// </summary>
    public enum State {Unmarked, Marked, Reunmarked}

    private readonly Color smudged = new Color(0.65f, 0.65f, 0.65f, 1.0f);
    private readonly Color targeted = new Color(0.4f, 1f, 0.4f, 1.0f);

    private D2Engine engine;
    private D2StimulusSet.D2Stim d2Stim;
    public int Row { get; private set; }
    private bool isTarget;
    private int characterPosition; // used as id
    private State markState;

    public bool Highlighted 
    {
        set
        {
            GetComponentInChildren<Outline>().enabled = value;
        }
    }
        
    public void Initialize(D2Engine engine, int row, int characterPosition)
    {
        this.engine = engine;
        Row = row;
        this.characterPosition = characterPosition;
    }

    /// <summary>
    /// Builds one JSON record per toggle attempt; rejected attempts pass -1 for the action and both
    /// gap values.
    /// </summary>
    private void LogAction(GeneralPartLog eventLog, int action, int itemsProcessedSinceLastSelection, double timeSinceLastSelectionOrRowStart, string stimSelected)
    {
        GeneralPartLog log = eventLog;
        JsonObject actionLog = new JsonObject();
        actionLog.Add("Event", "Action");

        actionLog.Add("stateName", engine.CurrentState.Name);
        actionLog.Add("action", action);
        actionLog.Add("row", Row);
        actionLog.Add("characterPosition", characterPosition);
        actionLog.Add("itemsProcessedSinceLastAction", itemsProcessedSinceLastSelection);
        actionLog.Add("timeSinceLastSelectionOrRowStart", timeSinceLastSelectionOrRowStart);
        actionLog.Add("stimSelected", stimSelected);
        actionLog.Add("selectionIsTarget", isTarget);
        actionLog.Add("actionTime", Epoch.Time);
        log.LogJsonObject(actionLog);
    }

    public void ToggleState(GeneralPartLog eventLog, D2Engine.StimSet currStimSet)
    {
        if (engine == null) // engine stops before end of the session
        {
            return;
        }

        // Text sets log the shown glyph; other sets log the enum name of the stored stimulus.
        string stimSelected = currStimSet == D2Engine.StimSet.Text ? textElement.text : d2Stim.ToString();

        // The flag is true when this toggle would mark the cell; if the engine refuses, the state
        // stays as it is and only a -1 action is logged.
        if(!engine.ConfirmCoordinate(Row, characterPosition, markState != State.Marked))
        {
            LogAction(eventLog, -1, -1, -1, stimSelected);
            return; 
        }
            
        if (markState == State.Marked)
        {
            
            markState = State.Reunmarked;
            // The smudged colour is not reset when the cell is marked again.
            textElement.color = smudged;
        }
        else
        {
            markState = State.Marked;
        }
        // Gaps use the engine's previous selection before it is overwritten below: a last
        // selection at position 5 and this cell at 12 give 7 items.
        LogAction(eventLog, 1, (characterPosition - engine.lastSelectionPosition), Epoch.Time - engine.lastSelectionTimeorStartOfRow, stimSelected);

        if (isTarget)
        {
            // The checkmark shows only on a target that is now marked; non-targets get just the
            // sad sprite.
            check.gameObject.SetActive(markState == State.Marked ? true : false);
            feedback.sprite = happy;
        }
        else
        {
            feedback.sprite = sad;
        }
            
        engine.lastSelectionPosition = characterPosition;
        engine.lastSelectionTimeorStartOfRow = Epoch.Time;
    }
        
    public void SetText(string text, bool target) 
    {
        textElement.text = text;
        isTarget = target;
    }

    public void SetPictureImage(Sprite picture, D2StimulusSet.D2Stim d2Stim, bool target)
    {
        this.d2Stim = d2Stim;
        this.picture.sprite = picture;
        isTarget = target;
    }

    // implementation of IComparable
    public int CompareTo(object obj) 
    {
        // Any argument that is not a D2Button, null included, throws.
        D2Button other = obj as D2Button;
        if (other == null) 
        {
            throw new ArgumentException("Object is not a Letterbutton");
        }

        return characterPosition.CompareTo (other.characterPosition);
    }
        
    public int CompareToLastGlyph(int lastGlyph) 
    {
        // Negative when this cell lies before lastGlyph, zero at it, positive after it.
        return characterPosition.CompareTo (lastGlyph);
    }

    public State GetState()
    {
        return markState;
    }

    public bool IsTarget()
    {
        return isTarget;
    }

    public string GetText()
    {
        return textElement.text;
    }

    public int GetD2Stim()
    {
        return (int)d2Stim;
    }

    public void SetTarget()
    {
        // Only recolours the text; the target flag comes from SetText or SetPictureImage.
        textElement.color = targeted;
    }

    public void ShowCheckmark(bool show)
    {
        check.gameObject.SetActive(show);
    }

    public void ShowPicture(bool show)
    {
        picture.gameObject.SetActive(show);
    }

    public void ShowText(bool show)
    {
        textElement.gameObject.SetActive(show);
    }

    public void ShowFeedback(bool show)
    {
        feedback.gameObject.SetActive(show);
    }
}
