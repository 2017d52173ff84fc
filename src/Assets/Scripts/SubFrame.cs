using UnityEngine;

/// <summary>
/// A page shown inside a panel (a settings page, a calibration page...). The hosting panel tells it when it
/// becomes the page the user sees and when it stops being so.
/// </summary>
public abstract class SubFrame : MonoBehaviour, ISubFrame
{
    public RectTransform RectTransform => transform as RectTransform;

    public RectTransform ParentRectTransform => transform.parent as RectTransform;

    /// <summary>The page has become the one the user sees.</summary>
    public abstract void FocusAcquired();

    /// <summary>The page is no longer the one the user sees.</summary>
    public abstract void FocusLost();

    public void SetVisibility(bool visible)
    {
        gameObject.SetActive(visible);
    }
}
