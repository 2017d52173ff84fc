/*
 * Lets a card be dragged along a number line and dropped onto it, building on the base Card's
 * value and pointer handling. NumberLineCardIntitialize sets up the value through the base and
 * stores the line and the submit mode, and the InitializeOn* methods store optional callbacks. For
 * begin-drag and drag, a stored callback replaces the built-in behavior entirely, while the
 * end-drag callback runs first and the built-in release logic always follows it. The built-in drag
 * pins y to the line's top border and clamps x between the line's left and right borders.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class NumberLineInteractableCard : Card, IBeginDragHandler, IDragHandler, IEndDragHandler {
    protected Action OnBeginDragAction { get; set; }
    protected Action OnDragAction { get; set; }
    protected Action<string> OnEndDragAction { get; set; }
    public bool Dragging { get; protected set; }
    public bool PlacedOnNumberLine { get; set; }
    public bool SubmitModeActive { get; set; }
    public NumberLine NumberLineReference { get; protected set; }
    /// <summary>
    /// The built-in begin-drag shows the down arrow and hides the up arrow.
    /// </summary>
    [SerializeField] protected Image downArrow;
    [SerializeField] protected Image upArrow;
    /// <summary>
    /// Must run before the default drag handlers, because every border check in them reads
    /// NumberLineReference.
    /// </summary>
    protected void NumberLineCardIntitialize(string value, bool obfuscate,
     NumberLine numberLineReference, Card.CardSize cardSize, bool submitModeActive, Sprite customCardImage = null) {
        BaseCardInitialize(value, obfuscate, cardSize, customCardImage);
        rectTransform = GetComponent<RectTransform>();
        SubmitModeActive = submitModeActive;
        NumberLineReference = numberLineReference;
    }

    public virtual void InitializeOnBeginDrag(Action onBeginDragAction) {
        OnBeginDragAction = onBeginDragAction;
    }

    public virtual void InitializeOnDrag(Action onDragAction) {
        OnDragAction = onDragAction;
    }

    public virtual void InitializeOnEndDrag(Action<string> onEndDragAction) {
        OnEndDragAction = onEndDragAction;
    }

    public virtual void OnBeginDrag(PointerEventData eventData) {
            if (OnBeginDragAction != null) {
            OnBeginDragAction();
        } else {
            Dragging = true;
            // With raycast blocking off, pointer raycasts during the drag reach whatever lies
            // under the card; OnEndDrag turns it back on.
            canvasGroup.blocksRaycasts = false;
            downArrow.gameObject.SetActive(true);
            upArrow.gameObject.SetActive(false);
        }
    }

    public virtual void OnDrag(PointerEventData eventData) {
        if (OnDragAction != null) {
            OnDragAction();
        } else {
            // Keep the card above the number line or in the number line.
            if (NumberLineReference.HasBeenDroppedOn) {
                // Card is above the number line.
                rectTransform.position = new Vector2(rectTransform.position.x + eventData.delta.x, NumberLineReference.GetRectTransformTopBorder());
            } else if (rectTransform.position.y <= NumberLineReference.GetRectTransformTopBorder()) {
                // Card has been dragged to the top border of the number line.
                rectTransform.position = new Vector2(rectTransform.position.x + eventData.delta.x, NumberLineReference.GetRectTransformTopBorder());
            } else {
                // Card is still below the number line.
                rectTransform.position += (Vector3)eventData.delta;
            }
            // Keep card over number line in terms of left-right movement.
            if (rectTransform.position.x < NumberLineReference.GetRectTransformLeftBorder()) {
                // x is clamped after the vertical step, so it acts on the already moved position:
                // with a left border of 100, a card at 105 and a delta.x of -10, the card first
                // moves to 95 and is then set back to 100.
                rectTransform.position = new Vector2(NumberLineReference.GetRectTransformLeftBorder(), rectTransform.position.y + eventData.delta.y);
            } else if (rectTransform.position.x > NumberLineReference.GetRectTransformRightBorder()) {
                rectTransform.position = new Vector2(NumberLineReference.GetRectTransformRightBorder(), rectTransform.position.y + eventData.delta.y);
            }
        }
    }

    public virtual void OnEndDrag(PointerEventData eventData) {
        if (OnEndDragAction != null) {
            // The callback gets the parsed Value as text, so a "3/4" card reports "0.75". Unlike
            // the other two callbacks, it does not replace the release logic below.
            OnEndDragAction(Value.ToString());
        }
        Dragging = false;
        canvasGroup.blocksRaycasts = true;
        // Check if not in submit mode.
        if (!SubmitModeActive) {
            // Outside submit mode the card snaps back to OriginalPos, which the base Card records
            // one frame after Start.
            rectTransform.position = OriginalPos;
        } else {
            // Card is realeased at line and fixed to the line (fixed y axis)
            rectTransform.position = new Vector2(rectTransform.position.x + eventData.delta.x, NumberLineReference.GetRectTransformTopBorder());
            // Once this is set, later OnDrag calls keep the card pinned to the top border.
            NumberLineReference.HasBeenDroppedOn = true;
        }
    }
}
