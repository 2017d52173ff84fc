using UnityEngine;

/// <summary>
/// This interface creates an API for initializing, gaining, and losing focus, and visibility control of the FirstQuestion, SecondQuestion, and Answer sub frames.
/// </summary>
public interface ISubFrame
{
    /// <summary>
    /// gameObject is lower-case so the gameObject property a MonoBehaviour inherits can satisfy
    /// this member directly.
    /// </summary>
    RectTransform RectTransform { get; }
    RectTransform ParentRectTransform { get; }
    GameObject gameObject { get; }

    /// <summary>
    /// Calling this method notifies the sub frame is has been given focus.
    /// Only 1 sub frame should have focus at any given time.
    /// </summary>
    void FocusAcquired();

    /// <summary>
    /// Calling this method notifies the sub frame is has lost focus.
    /// Only 1 sub frame should have focus at any given time.
    /// </summary>
    void FocusLost();

    void SetVisibility(bool visible);
}
