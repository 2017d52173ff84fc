using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using RALNOFEN.Artemis.Stimuli;


/// <summary>
/// Subclass that serves as a front end for the assessment creation UI.  Has a <c>Transform</c> parameter to house
/// visual elements.
/// </summary>
public class AsssessmentSettingsPanel : SubFrame
{
    /// <summary>
    /// Container for widgets created from outside this panel; callers clear and refill it.
    /// </summary>
    [SerializeField] Transform widgetArea = null;

    public Transform WidgetArea => widgetArea;

    #region functionality

    /// <summary>
    /// Do nothing for this class by default.
    /// </summary>
    public override void FocusAcquired()
    {
        return;
    }

    public override void FocusLost()
    {
        return;
    }

    #endregion
}

/// <summary>
/// Subclass that serves as a more advanced front end for the assessment creation UI.  In this case,
/// house a dropdown menu to render the <c>Stimulus</c> <c>StimulusCollection</c> entries.
/// </summary>
public class AsssessmentStimuliSettingsPanel : AsssessmentSettingsPanel
{
    // dropdown UI element to select stimuli in the collection
    [SerializeField] Dropdown stimuliDropdown;

    #region functionality

    /// <summary>
    /// For this class, this function prepares the stimulus dropdown's contents to render the stimuli
    /// configured into the assessment (assuming the assessment has valid data).
    /// </summary>
    /// <param name="stimCollection">The collection contained by the assessment, which contains the stimuli it is
    /// planned to render into the dropdown.</param>
    /// <param name="renderCallback">Rendering information that should be called whenever the dropdown changes value.</param>
    public void PrepareDisplay(StimulusCollection stimCollection, UnityAction<int> renderCallback)
    {
        stimuliDropdown.ClearOptions();
        // One option per stimulus, in collection order, so dropdown index i maps to Stimuli[i].
        stimuliDropdown.AddOptions(stimCollection.Stimuli.Select(x => x.ItemTitle).ToList());
        stimuliDropdown.value = 0;
        stimuliDropdown.RefreshShownValue();

        // An empty collection gets a disabled "None" entry. Listeners are left untouched and
        // renderCallback is never invoked.
        if (stimCollection.Stimuli.Count == 0)
        {
            stimuliDropdown.enabled = false;
            stimuliDropdown.AddOptions(new List<string> { "None" });
        }
        else
        {
            stimuliDropdown.enabled = true;
            // Drops callbacks from earlier calls so repeated PrepareDisplay calls do not stack
            // renders.
            stimuliDropdown.onValueChanged.RemoveAllListeners();
            stimuliDropdown.onValueChanged.AddListener(renderCallback);
            // Listeners are attached after the value was reset to 0, so the first stimulus is
            // drawn explicitly here.
            renderCallback(0);
        }
    }

    public override void FocusAcquired()
    {
        return;
    }

    public override void FocusLost()
    {
        return;
    }

    #endregion
}
