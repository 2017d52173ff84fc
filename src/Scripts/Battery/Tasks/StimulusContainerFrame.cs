using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A card of the swipe task: its background, title and body, and the home position it rests at and returns to.
/// </summary>
public class StimulusContainerFrame : MonoBehaviour
{
    public Image background;
    public Text title;
    public Text body;

    private Vector3 home;
    private bool homeSet = false;

    public Vector3 GetHome()
    {
        if (!homeSet)
        {
            UpdateHomeLocation();
        }

        return home;
    }

    /// <summary>Takes the card's present position as its home.</summary>
    public void UpdateHomeLocation()
    {
        home = transform.localPosition;
        homeSet = true;
    }

    public void MoveHome()
    {
        transform.localPosition = GetHome();
    }
}
