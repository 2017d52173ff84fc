using System.Collections.Generic;
using UnityEngine;

public class PasatPlusCardStack : CardStack
{
	[SerializeField]
    PasatPlusCard CardPrefab = null;
    
    /// <summary>
    /// Load the card stack with card objects based on the given numbers
    /// </summary>
    /// <param name="values">The dsiplay values of the cards</param>
    public override void LoadStack(List<string> values, Sprite customCardImage = null)
    {
        // This always equals i, so cards are named "Card 0", "Card 1", and so on, in list order.
        int cardNumber = 0;

        // for each given value, create a card, initialize, it, and place it into the participants hand
        for (int i = 0; i < values.Count; i++)
        {
            var c = Instantiate(CardPrefab, transform);
            c.name = string.Format("Card {0}", cardNumber++);
            c.Initialize(values[i], false, Card.CardSize.Small, customCardImage);
            allCards.Add(c);
        }

        // Runs only after every card is in allCards. An empty list still reaches both calls.
        LoadRemainingCards();
        CreateVisibleStack();
    }
}
