/*
 * A concrete card type whose Initialize passes every setting straight to the shared number-line
 * card setup in its base class.
 */
using UnityEngine;

namespace EvvoNexNumberLine
{
    public class NumberLineCard : NumberLineInteractableCard
    {
        public void Initialize(string value, bool obfuscate, NumberLine numberLineReference, CardSize cardSize, bool submitModeActive, Sprite customCardImage)
        {
            NumberLineCardIntitialize(value, obfuscate, numberLineReference, cardSize, submitModeActive, customCardImage);
        }
    }
}
