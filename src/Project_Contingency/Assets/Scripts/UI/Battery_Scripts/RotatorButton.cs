using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A class
/// </summary>
public class RotatorButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// A button image
    /// </summary>
    [SerializeField]
    private Image buttonImage;

    /// <summary>
    /// depressed texture
    /// </summary>
    [SerializeField]
    private Texture2D depressedTexture;

    /// <summary>
    /// A depressed sprite
    /// </summary>
    private Sprite depressedSprite;

    /// <summary>
    /// A callback
    /// </summary>
    private Action<bool> callback;
    private void Awake()
    {
        // The sprite is built once from the whole texture, with its pivot at the bottom-left and
        // 100 pixels per unit. depressedTexture must be assigned before Awake.
        depressedSprite = Sprite.Create(depressedTexture, new Rect(0, 0, depressedTexture.width, depressedTexture.height), new Vector2(0f, 0f), 100f);
    }

    /// <summary>
    /// A method
    /// </summary>
    public void Initialize(Action<bool> callback)
    {
        this.callback = callback;
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {

    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        buttonImage.overrideSprite = depressedSprite;
        // Initialize must have been called before the first press. The callback receives true on
        // press and false on release.
        callback(true);
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        // Clearing overrideSprite makes the Image show its own sprite again.
        buttonImage.overrideSprite = null;
        callback(false);
    }
}
