/*
 * Lays out a deck so that up to three cards sit visible in front and the rest wait hidden behind
 * them. LoadStack builds cards from a prefab supplied by subclasses and pushes them onto
 * remainingCards in load order. It then fills visibleCards from the top of that stack, so the last
 * value given is the first card shown. PopAndDestroyTopCard removes the front card, draws the next
 * waiting one into the back of the queue and repositions the visible cards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class CardStack : MonoBehaviour {
	protected List<Card> allCards = new List<Card>();
	protected Stack<Card> remainingCards = new Stack<Card>();
	protected Queue<Card> visibleCards = new Queue<Card>(maxVisibleCards);
	protected readonly Vector3 stackingEffectPositionVariance = new Vector3(15, -15, 0);

	protected System.Random rand = new System.Random();

	private const int maxVisibleCards = 3;

	[SerializeField] public virtual Card CardPrefab { get; } 
	/// <summary>
	/// TopCard throws when no card is visible, so check HasCards first.
	/// </summary>
	public Card TopCard { get { return visibleCards.Peek(); } }
	public bool HasCards { get { return visibleCards.Count > 0; } }
	public virtual int AllCount { get { return allCards.Count; } }

	protected virtual void Awake() {
		Clear();
	}

	/// <summary>
	/// allCards and remainingCards are only appended to, so loading again without Clear keeps the
	/// earlier cards. At least one value is needed, because an empty load leaves nothing for the
	/// final Peek in CreateVisibleStack.
	/// </summary>
	public virtual void LoadStack(List<string> values, Sprite customCardImage) {
		int i = 0;
		for (int val = 0; val < values.Count; val++) {
			Card card = Instantiate(CardPrefab, transform);
			card.gameObject.name = $"Card {i++}";
			card.GenericInitialize(values[val], false, Card.CardSize.Medium, customCardImage);
			allCards.Add(card);
		}
		LoadRemainingCards();
		CreateVisibleStack();
	}

	protected void LoadRemainingCards() {
		for (int i = 0; i < AllCount; i++) {
			remainingCards.Push(allCards[i]);
		}
	}

	protected virtual void CreateVisibleStack() {
		// Stacking effective position.
		Vector3 position = new Vector3(-15, 15, 0);
		if (AllCount == 1) {
			var currCard = remainingCards.Pop();
			visibleCards.Enqueue(currCard);
			position += stackingEffectPositionVariance;
			currCard.transform.localPosition = position;
			currCard.gameObject.SetActive(true);
		} else if (AllCount <= 3) {
			for (int i = AllCount - 1; i >= 0; i--) {
				var currCard = remainingCards.Pop();
				visibleCards.Enqueue(currCard);
				position += stackingEffectPositionVariance;
				currCard.transform.localPosition = position;
				currCard.gameObject.SetActive(true);
			}
		} else {
			for (int i = AllCount - 1; i > AllCount - 4; i--) {
				var currCard = remainingCards.Pop();
				visibleCards.Enqueue(currCard);
				position += stackingEffectPositionVariance;
				currCard.transform.localPosition = position;
				currCard.gameObject.SetActive(true);
			}
			// Example with five values a–e: e, d and c are popped into view, and this loop parks b
			// and then a, which are still in remainingCards with b on top.
			for (int i = AllCount - 4; i >= 0; i--) {
				var currCard = allCards[i];
				position += stackingEffectPositionVariance;
				currCard.transform.localPosition = position;
				currCard.gameObject.SetActive(false);
			}
		}

		// Immediately show first card to be chosen.
		visibleCards.Peek().Obfuscate(false);
	}

	/// <summary>
	/// Optional flag to choose whether top card
	/// should be revealed right after pop.
	/// </summary>
	public virtual void PopAndDestroyTopCard(bool immediateReveal = true) {
		// Dequeue takes effect at once while Destroy completes at frame end, so the queue already
		// excludes the destroyed card. In the five-card example, e goes, b joins the back and d
		// becomes TopCard.
		Destroy(visibleCards.Dequeue().gameObject);
		if (remainingCards.Count != 0) {
			Card currCard = remainingCards.Pop();
			visibleCards.Enqueue(currCard);
			currCard.gameObject.SetActive(true);
			MoveCardsForward();
		} else {
			MoveCardsForward();
		}
		if (immediateReveal && visibleCards.Count > 0) {
			foreach (Card val in visibleCards) {
				// The loop runs once and reveals only the front card.
				visibleCards.Peek().Obfuscate(false);
				break;
			}
		}
	}

	/// <summary>
	/// Mutates stack positions for visual cues.
	/// </summary>
	protected void MoveCardsForward() {
		Card[] cardsCopyArray = visibleCards.ToArray();
		// The null checks skip cards that Unity reports as destroyed.
		if (cardsCopyArray.Length != 0 && cardsCopyArray[0] != null) {
			cardsCopyArray[0].transform.localPosition = Vector3.zero;
		}
		if (cardsCopyArray.Length > 1 && cardsCopyArray[1] != null) {
			cardsCopyArray[1].transform.localPosition = stackingEffectPositionVariance;
		}
		if (cardsCopyArray.Length > 2 && cardsCopyArray[2] != null) {
			cardsCopyArray[2].transform.localPosition = stackingEffectPositionVariance * 2;
		}
	}

	/// <summary>
	/// Standardized way to clear all cards.
	/// </summary>
	public void Clear() {
		// This destroys every child object, not only cards.
		foreach (Transform child in transform) {
			Destroy(child.gameObject);
		}
		allCards.Clear();
		remainingCards.Clear();
		visibleCards.Clear();
	}
}
