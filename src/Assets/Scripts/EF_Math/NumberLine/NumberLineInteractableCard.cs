/*
 * Drag handling for a card placed on a number line. Each of the three drag phases either runs an
 * injected callback or falls back to default behaviour. For begin and drag, a set callback
 * replaces the default entirely, while the end-drag callback runs in addition to it. By default, a
 * drag stays within the line's left and right edges and is held on its top edge once the card
 * reaches it or the line has been dropped on. On release in submit mode the card sits on the line
 * and marks it as dropped on; otherwise it returns to its original position.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EvvoNexNumberLine {
public class NumberLineInteractableCard : Card, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField]
    protected Image downArrow;
    [SerializeField]
    protected Image upArrow;

    protected Action OnBeginDragAction { get; set; }
    protected Action OnDragAction { get; set; }
    protected Action<string> OnEndDragAction { get; set; }

    public bool Dragging { get; protected set; }
    public bool PlacedOnNumberLine { get; set; }
    public bool SubmitModeActive { get; set; }

    public NumberLine NumberLineReference { get; protected set; }

    protected void NumberLineCardIntitialize(string value, bool obfuscate, NumberLine numberLineReference, CardSize cardSize, bool submitModeActive, Sprite customCardImage = null)
    {
        BaseCardInitialize(value, obfuscate, cardSize, customCardImage);
        // Fetched after the base setup, and used by every drag movement below.
        rectTransform = GetComponent<RectTransform>();


        SubmitModeActive = submitModeActive;

        NumberLineReference = numberLineReference;

    }

    public virtual void InitializeOnBeginDrag(Action onBeginDragAction)
    {
        OnBeginDragAction = onBeginDragAction;
    }

    public virtual void InitializeOnDrag(Action onDragAction)
    {
        OnDragAction = onDragAction;
    }

    public virtual void InitializeOnEndDrag(Action<string> onEndDragAction)
    {
        OnEndDragAction = onEndDragAction;
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        // When a begin-drag callback is set, Dragging, raycast blocking and the arrows are left as
        // they were.
        if (OnBeginDragAction != null)
        {
            OnBeginDragAction();
        }
        else
        {
            Dragging = true;
            // Turning off raycast blocking lets pointer events reach what lies under the card
            // while it is dragged.
            canvasGroup.blocksRaycasts = false;
            downArrow.gameObject.SetActive(true);
            upArrow.gameObject.SetActive(false);
        }
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        if (OnDragAction != null)
        {
            OnDragAction();
        }
        else
        {
            // check when card has been placed on numberline
            if (NumberLineReference.HasBeenDroppedOn)
            {
                rectTransform.position = new Vector2(rectTransform.position.x + eventData.delta.x, NumberLineReference.GetRectTransformTopBorder());

            }
            else
            {
                // Card is at or below the top border, keep it on the top border
                if (rectTransform.position.y <= NumberLineReference.GetRectTransformTopBorder())
                {
                    rectTransform.position = new Vector2(rectTransform.position.x + eventData.delta.x, NumberLineReference.GetRectTransformTopBorder());

                }
                else
                {
                    rectTransform.position += (Vector3)eventData.delta;
                }
            }

            // Card is past the left border, cap the min-x to the left border;
            if (rectTransform.position.x < NumberLineReference.GetRectTransformLeftBorder())
            {
                rectTransform.position = new Vector2(NumberLineReference.GetRectTransformLeftBorder(), rectTransform.position.y + eventData.delta.y);
            }
            else if (rectTransform.position.x > NumberLineReference.GetRectTransformRightBorder())
            {
                // Card is past the right border, cap the max-x to right border
                rectTransform.position = new Vector2(NumberLineReference.GetRectTransformRightBorder(), rectTransform.position.y + eventData.delta.y);
            }
        }
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (OnEndDragAction != null)
        {
            // Passes the card's value as text before the default release logic runs.
            OnEndDragAction(Value.ToString());
        }

        Dragging = false;
        canvasGroup.blocksRaycasts = true;
        if (SubmitModeActive == false)
        {
            // Outside submit mode the card goes back to where it started.
            rectTransform.position = OriginalPos;
        }
        else
        {
            // Snap the card onto the top border of the number line
            rectTransform.position = new Vector2(rectTransform.position.x + eventData.delta.x, NumberLineReference.GetRectTransformTopBorder());

            NumberLineReference.HasBeenDroppedOn = true;
        }
    }
}
}
