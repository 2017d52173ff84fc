using UnityEngine;

public class PasatPlusCard : Card
{
    /// <summary>
    /// Initialize the card.
    /// </summary>
    /// <param name="value">The value to obfuscate</param>
    /// <param name="obfuscate">To obfuscate the number displayed</param>
    /// <param name="cardSize">The size of the card</param>
    /// <param name="customCardImage">A unique card image, used when cards are placed within the UI</param>
    public void Initialize(string value, bool obfuscate, CardSize cardSize, Sprite customCardImage)
    {
        BaseCardInitialize(value, obfuscate, cardSize, customCardImage);
    }

    /// <summary>
    /// Set the value of the card.
    /// </summary>
    /// <param name="value">The value to set the card to</param>
    public void SetValue(string value)
    {
        // The base qualifier is required. An unqualified SetValue(value) would resolve to this
        // method and recurse without end.
        base.SetValue(value);
    }
}
