/*
 * Keeps a row of face-down placeholder cards whose count goes up and down on demand. The required
 * HorizontalLayoutGroup arranges the instantiated children, and the stack makes each removal take
 * the most recently added card.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(HorizontalLayoutGroup))]
public class StackTracker : MonoBehaviour {
    [SerializeField] Card card;
    Stack<Card> cards = new Stack<Card>();
    HorizontalLayoutGroup layoutGroup;
    float width;
    void Start() {
        width = GetComponent<RectTransform>().rect.width;
        layoutGroup = GetComponent<HorizontalLayoutGroup>();
    }

    public void AddCards(int numOfCards) {
        for (int i = 0; i < numOfCards; i++) {
            AddCard();
        }
    }

    public void AddCard() {
        Card card = Instantiate(this.card, transform);
        // An empty value parses to -1, and hiding it shows "?" and blocks raycasts, so these
        // placeholders take no pointer input.
        card.GenericInitialize("", true, Card.CardSize.Small, null);
        card.Disabled = true;
        cards.Push(card);
    }

    public void RemoveCards(int numOfCards) {
        for (int i = 0; i < numOfCards; i++) {
            RemoveCard();
        }
    }

    public void RemoveCard() {
        if (cards.Count > 0) {
            // Removing from an empty tracker does nothing. Destroy completes at frame end, but the
            // count drops at once.
            Destroy(cards.Pop().gameObject);
        }
    }
}
