/*
 * Parses two numbers given as text, either whole numbers or "n/d" fractions. It records both their
 * original order and which one is larger. All values are computed once in the constructor and the
 * setters are private, so a pair never changes afterwards.
 */
using UnityEngine;

namespace EvvoNexMagnitude
{
  public class MagnitudeComparisonNumberPair
  {
    public string LargerNumber
    {
      get;
      private set;
    }

    public string SmallerNumber
    {
      get;
      private set;
    }

    public float LargerNumberValue
    {
      get;
      private set;
    }

    public float SmallerNumberValue
    {
      get;
      private set;
    }

    public string Number1
    {
      get;
      private set;
    }

    public string Number2
    {
      get;
      private set;
    }

    public float Number1Value
    {
      get;
      private set;
    }

    public float Number2Value
    {
      get;
      private set;
    }

    public MagnitudeComparisonNumberPair(string num1, string num2)
    {
      float number1Value;
      float number2Value;

      if (num1.Contains("/"))
      {
        // A fraction is split at the slash and both parts are parsed as integers before float
        // division, so "3/4" becomes 0.75. Non-integer parts make int.Parse throw.
        string[] split = num1.Split('/');

        int num = int.Parse(split[0]);
        int den = int.Parse(split[1]);

        number1Value = (float)num / (float)den;
      }
      else
      {
        number1Value = float.Parse(num1);
      }

      if (num2.Contains("/"))
      {
        string[] split = num2.Split('/');

        int num = int.Parse(split[0]);
        int den = int.Parse(split[1]);

        number2Value = (float)num / (float)den;
      }
      else
      {
        number2Value = float.Parse(num2);
      }

      // Ties go to the else branch: "1/2" and "2/4" both equal 0.5, so num2 is recorded as larger.
      if (number1Value > number2Value)
      {
        LargerNumber = num1;
        LargerNumberValue = number1Value;

        SmallerNumber = num2;
        SmallerNumberValue = number2Value;
      }
      else
      {
        LargerNumber = num2;
        LargerNumberValue = number2Value;

        SmallerNumber = num1;
        SmallerNumberValue = number1Value;
      }

      Number1 = num1;
      Number2 = num2;

      Number1Value = number1Value;
      Number2Value = number2Value;
    }
  }
}
