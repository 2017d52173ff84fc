/*
 * Fills a card stack with magnitude-comparison cards built from a list of strings, and exposes the
 * top visible card.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace EvvoNexMagnitude
{
  public class MagnitudeComparisonCardStack : CardStack
  {
    [SerializeField]
    private MagnitudeComparisonCard CardPrefab;

    public MagnitudeComparisonCard TopCard
    {
      get
      {
        // Returns null rather than throwing when no cards are visible.
        if (visibleCards.Count > 0)
        {
          return (MagnitudeComparisonCard)visibleCards.Peek();
        }
        else
        {
          return null;
        }
      }
    }

    public override void LoadStack(List<string> values, Sprite customCardImage)
    {
      int i = 0;
      for (int j = 0; j < values.Count; j++)
      {
        MagnitudeComparisonCard t = Instantiate(CardPrefab, transform);
        t.gameObject.name = "Card " + i++;
        // Cards start unobscured at medium size; the counter i only numbers the GameObject names.
        t.Initialize(values[j], false, global::Card.CardSize.Medium, customCardImage);
        allCards.Add(t);
      }

      LoadRemainingCards();
      CreateVisibleStack();
    }
  }
}
