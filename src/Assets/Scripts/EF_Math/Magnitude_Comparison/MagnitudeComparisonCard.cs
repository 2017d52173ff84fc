using System;

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Audio;
using DG.Tweening;
using RALNOFEN.Utility;
using System.Linq;

namespace EvvoNexMagnitude
{
  public class MagnitudeComparisonCard : Card
  {
    public void Initialize(string value, bool obfuscate, CardSize cardSize, Sprite customCardImage)
    {
      BaseCardInitialize(value, obfuscate, cardSize, customCardImage);
    }

    protected override void SetValue(string i)
    {
      TextValue = i;

      // For "3/4", the split gives numerator "3" and denominator "4". The plain text object is
      // hidden so only the fraction shows.
      if(i.Contains("/") == true)
      {
        string[] split = i.Split('/');
        numeratorText.text = split[0];
        denominatorText.text = split[1];

        fractionText.SetActive(true);
        text.gameObject.SetActive(false); 
      }
      else
      {
        text.text = TextValue;
      }

      Value = ConvertTextValueToFloat(i);
    }

    public override void ClearValue()
    {
      Value = 0;

      TextValue = "";

      text.text = TextValue;

      numeratorText.text = "";

      denominatorText.text = "";

      fractionText.SetActive(false);
    }

    public override void Obfuscate(bool obfuscate)
    {
      if (obfuscate == true)
      {
        fractionText.SetActive(false);

        text.text = "?";

        canvasGroup.blocksRaycasts = false;
      }
      else
      {
        // A non-empty numerator is how the card knows it holds a fraction; ClearValue empties it.
        if(numeratorText.text.Length > 0) 
        {
          fractionText.SetActive(true);
        }
        else
        {
          text.text = TextValue;  
        }

        canvasGroup.blocksRaycasts = true;
      }
    }
  }
}
