using RALNOFEN.Extensions;
using RALNOFEN.Mathematics;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI info for a controlled stage
/// </summary>
public class BatteryStageUIInfo
{
    /// <summary>
    /// The button to control this stage
    /// </summary>
    protected GameObject Button { get; private set; }

    /// <summary>
    /// The stage info
    /// </summary>
    public BatteryStageInfo StageInfo { get; private set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="stageInfo">The stage info</param>
    public BatteryStageUIInfo(BatteryStageInfo stageInfo)
    {
        StageInfo = stageInfo;
    }

    /// <summary>
    /// Add this button to the UI
    /// </summary>
    /// <param name="container">Button container</param>
    /// <param name="manager">The battery UI</param>
    /// <param name="template">The template button</param>
    public void AddToUI(GameObject container, BatteryCustomizationUI manager, GameObject template)
    {
        // Every member except RefreshName expects AddToUI to have run first, because Button is
        // only assigned here.
        Button = Object.Instantiate(template);
        // Passing false keeps the template's local layout values so the container's layout group
        // places the button, instead of preserving its world position.
        Button.transform.SetParent(container.transform, false);
        Button.name = "StageButton";
        Button.GetComponentInChildren<Text>().text = StageInfo.DisplayText;
        // The lambda captures this instance, so the manager is told which stage's button was
        // clicked.
        Button.GetComponent<Button>().onClick.AddListener(() => manager.BatteryButtonPressed(this));
        SetButtonState(false);
    }

    /// <summary>
    /// Refresh the button's name text
    /// </summary>
    public void RefreshName()
    {
        if (Button != null)
        {
            Button.GetComponentInChildren<Text>().text = StageInfo.DisplayText;
        }
    }

    /// <summary>
    /// Called by the parent any time the button is to be enabled or disabled
    /// </summary>
    /// <param name="active">Should the button be highlighted?</param>
    public void SetButtonState(bool active)
    {
        Button.GetComponent<RALNOFEN.UI.Dialogs.ListViewButtonControl>().SetButtonState(active);
    }

    /// <summary>
    /// Called by the parent when a child is removed
    /// </summary>
    public void DestroyButton()
    {
        // Destroy only takes effect at the end of the frame, so the button is detached first. This
        // lets the container's childCount and sibling indices reflect the removal straight away.
        Button.transform.SetParent(null);
        Object.Destroy(Button);
        Button = null;
    }

    /// <summary>
    /// Sets the widget's position to the desired position, only assigning it if it's not currently at it.
    /// </summary>
    /// <param name="position">The desired position</param>
    public void SetButtonPosition(int position)
    {
        if (Button.transform.GetSiblingIndex() != position)
        {
            Button.transform.SetSiblingIndex(position);
        }
    }

    /// <summary>
    /// Increase or decrease the child's position by the given amount
    /// </summary>
    /// <param name="adjustment">The adjustment</param>
    public void AdjustButtonPosition(int adjustment)
    {
        int pos = Button.transform.GetSiblingIndex();
        pos = pos + adjustment;
        Button.transform.SetSiblingIndex(pos);
    }

    /// <summary>
    /// Sets the normalized position of the scrollrect for this button so that it is fully in view
    /// </summary>
    public void SetProperScrollPosition()
    {
        // jump thru a couple hoops to find the button's position in the overall scrollrect, express it as a normalized value

        VerticalLayoutGroup layoutGroup = Button.transform.parent.GetComponent<VerticalLayoutGroup>();
        if (layoutGroup == null)
        {
            Debug.LogError("No Vertical Layout Group!");
            return;
        }

        // The ScrollRect must sit exactly three levels above the button: the button's parent, then
        // two more parents.
        ScrollRect scrollRect = Button.transform.parent.parent.parent.GetComponent<ScrollRect>();
        if (scrollRect == null)
        {
            Debug.LogError("No scrollrect!");
            return;
        }
        if (scrollRect.viewport.IsChildFullyVisible(Button.GetComponent<RectTransform>()))
        {
            return;
        }

        // normalized position 0 means the content is scrolled all the way to the bottom.  1 means scrolled all the way to top.
        // so if all the content is visible, then the normalized position should just be 1 (or in this case 0).

        float spacing = layoutGroup.spacing;
        // containerHeight is the button's own height, which is treated as the height of every row.
        float containerHeight = Button.GetComponent<RectTransform>().rect.height;

        float buttonPosition = Button.transform.position.y;
        float firstViewportPos = Button.transform.parent.GetChild(0).transform.position.y;

        float viewportHeight = scrollRect.GetComponent<RectTransform>().rect.height;

        int children = Button.transform.parent.childCount;
        // This is the scrollable overflow. For example, 10 rows of height 40 with spacing 10 in a
        // 200-high viewport give 10 * 50 - 200 = 300.
        float messageHeight = ((children * (containerHeight + spacing)) - viewportHeight);
        float normalPosition = firstViewportPos - buttonPosition;
        float actualNormalizedPosition = GeneralMath.Clamp(normalPosition / messageHeight, 0, 1);
        // Normalized position 1 is the top, so the offset is inverted. A button 150 below the
        // first row in the example above gives 150 / 300 = 0.5, so the position is 1 - 0.5 = 0.5.
        scrollRect.verticalNormalizedPosition = 1 - actualNormalizedPosition;
    }
}
