using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NumericalStroop
{
    public class NumericalStroopCardStack : CardStack
    {
        [SerializeField] private NumericalStroopCard CardPrefab;
        
        /// <summary>
        /// The head of visibleCards is the top card; the cast holds for cards created by LoadStack.
        /// </summary>
        public NumericalStroopCard TopCard
        {
            get
            {
                return (NumericalStroopCard) visibleCards.Peek();
            }
            
        }
        
        // load a bunch of cards into the remainingCards queue based on what is being stroop tested
        public void LoadStack(List<string> values, NumericalStroopEngine.StimType stimulus, List<NumericalStroopTask.ProblemType> problemTypes, List<NumericalStroopTask.StimulusSize> stimulusSizes, Sprite customCardImage = null)
        {
            // put the altered cards into the unused card queue
            int cardsCreated = 0;
            // values, stimulusSizes and problemTypes are read by the same index, so both lists
            // need at least values.Count entries. cardsCreated always equals i.
            for (int i = 0; i < values.Count; i++)
            {
                NumericalStroopCard cardClone = Instantiate(CardPrefab, transform);
                cardClone.name = $"Card {cardsCreated++}";
                // Every card starts hidden; CreateVisibleStack reveals only the top one.
                cardClone.Initialize(values[i], true, stimulus, stimulusSizes[i], problemTypes[i], Card.CardSize.Large, customCardImage);
                allCards.Add(cardClone);
            }

            LoadRemainingCards();
            CreateVisibleStack();
        }

        protected override void CreateVisibleStack()
        {
            var currentVariance = new Vector3(-15, 15, 0);
            // Walks from the last card to the first, adding stackingEffectPositionVariance at each
            // step from (-15, 15, 0). Only the first step moves a card into visibleCards and shows
            // it; the rest are positioned and kept inactive. Example: the k-th card visited sits
            // at (-15, 15, 0) + k × variance.
            for (int i = AllCount - 1; i >= 0; --i)
            {
                if (i == AllCount - 1)
                {
                    Card card = remainingCards.Pop();
                    visibleCards.Enqueue(card);

                    currentVariance += stackingEffectPositionVariance;
                    card.transform.localPosition = currentVariance;
                    card.gameObject.SetActive(true);
                }
                else
                {
                    Component visibleCard = allCards[i];

                    currentVariance += stackingEffectPositionVariance;
                    visibleCard.transform.localPosition = currentVariance;
                    visibleCard.gameObject.SetActive(false);
                }
            }

            // unobfuscate the top card after creating the stack
            visibleCards.Peek().Obfuscate(false);
        }

        // move the top card off the stack and destroy it
        // top card visible becomes next card in the stack
        // immediateReveal: will reveal the next top card immediately
        public override void PopAndDestroyTopCard(bool immediateReveal = true)
        {
            // The front card is destroyed first; a card from remainingCards is added to the
            // visible queue if any remain, and the cards are shifted forward either way.
            Destroy(visibleCards.Dequeue().gameObject);

            // there are new cards to show
            if (remainingCards.Count != 0)
            {
                Card newCard = remainingCards.Pop();
                visibleCards.Enqueue(newCard);
                newCard.gameObject.SetActive(true);
                MoveCardsForward();
            }
            // there are no more new cards
            else
            {
                MoveCardsForward();
            }

            // The count check avoids peeking an empty queue after the last card is destroyed.
            if (immediateReveal && visibleCards.Count > 0)
            {
                ((NumericalStroopCard) visibleCards.Peek()).Obfuscate(false);
            }
        }
    }
}
