/*
 * Fills a card stack with one small number-line card per value, named Card 0, Card 1 and so on,
 * and hands off to the base stack.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvvoNexNumberLine
{
    public class NumberLineCardStack : CardStack
    {
        [SerializeField]
        private NumberLineCard CardPrefab;

        public void LoadStack(List<string> values, NumberLine numberLineReference, bool submitModeActive, Sprite customCardImage = null)
        {
            int cardNameNum = 0;

            for (int i = 0; i < values.Count; i++)
            {
                NumberLineCard card = Instantiate(CardPrefab, transform);
                card.gameObject.name = string.Format("Card {0}", cardNameNum++);
                card.Initialize(values[i], true, numberLineReference, Card.CardSize.Small, submitModeActive, customCardImage);
                allCards.Add(card);
            }

            // Runs only after every card has been added to allCards, so the base stack works on
            // the full list.
            LoadRemainingCards();
            CreateVisibleStack();
        }
    }
}
