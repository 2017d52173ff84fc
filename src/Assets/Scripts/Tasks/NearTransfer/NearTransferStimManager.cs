/*
 * Turns a near-transfer stimulus set and an image slot into the display name of that stimulus, as
 * an extension method on NearTransferSet. The four picture and tone sets each map Image1 to
 * Image8, plus Blank, to fixed names. The audio-letter set passes the caller's stimName straight
 * through instead. Cases it cannot map are logged with Debug.LogError and return an empty string
 * rather than throwing.
 */
using RALNOFEN.Audio;
using UnityEngine;

public static class NearTransferStimManager 
{

    /// <summary>
    /// Both arguments are optional: the image sets read only image, and AudioLetters reads only
    /// stimName. Example: NearTransferSet.Vehicles.GetStimulusName(StimulusImage.Image3) returns
    /// "FireTruck", while the same slot in FruitsAndVeggies returns "Carrot".
    /// </summary>
    public static string GetStimulusName(this NearTransferSet set, StimulusImage? image=null, string stimName=null) {
        switch (set) {
            case NearTransferSet.Animals:
                // A null image, or a value with no case below, falls out of the switch to the
                // error log and returns "", so callers that display the name can receive an empty
                // string.
                if (image != null) {
                    switch (image) {

                        case StimulusImage.Image1:
                            return "Bear";
                        case StimulusImage.Image2:
                            return "Sheep";
                        case StimulusImage.Image3:
                            return "Duck";
                        case StimulusImage.Image4:
                            return "Elephant";
                        case StimulusImage.Image5:
                            return "Turtle";
                        case StimulusImage.Image6:
                            return "Owl";
                        case StimulusImage.Image7:
                            return "Goat";
                        case StimulusImage.Image8:
                            return "Seal";
                        // Blank maps to the same name, "Blank", in every image set.
                        case StimulusImage.Blank:
                            return "Blank";
                    }
                }
                Debug.LogError(string.Format("Image not implemented: {0}", image));
                return "";

            case NearTransferSet.FruitsAndVeggies:
                if (image != null) {
                    switch (image) {
                        case StimulusImage.Image1:
                            return "Apple";
                        case StimulusImage.Image2:
                            return "Banana";
                        case StimulusImage.Image3:
                            return "Carrot";
                        case StimulusImage.Image4:
                            return "Orange";
                        case StimulusImage.Image5:
                            return "Pea";
                        case StimulusImage.Image6:
                            return "Pepper";
                        case StimulusImage.Image7:
                            return "Pumpkin";
                        case StimulusImage.Image8:
                            return "Watermelon";
                        case StimulusImage.Blank:
                            return "Blank";
                    }
                }
                Debug.LogError(string.Format("Image not implemented: {0}", image));
                return "";

            case NearTransferSet.Vehicles:
                if (image != null) {
                    switch (image) {
                        case StimulusImage.Image1:
                            return "RV";
                        case StimulusImage.Image2:
                            return "Truck";
                        case StimulusImage.Image3:
                            return "FireTruck";
                        case StimulusImage.Image4:
                            return "Ambulance";
                        case StimulusImage.Image5:
                            return "Cab";
                        case StimulusImage.Image6:
                            return "Schoolbus";
                        case StimulusImage.Image7:
                            return "Limo";
                        case StimulusImage.Image8:
                            return "Police";
                        case StimulusImage.Blank:
                            return "Blank";
                    }
                }
                Debug.LogError(string.Format("Image not implemented: {0}", image));
                return "";

            // Tone names only number the slots, so Image5 gives "Sound 5".
            case NearTransferSet.AudioTones:
                if (image != null) {
                    switch (image) {
                        case StimulusImage.Image1:
                            return "Sound 1";
                        case StimulusImage.Image2:
                            return "Sound 2";
                        case StimulusImage.Image3:
                            return "Sound 3";
                        case StimulusImage.Image4:
                            return "Sound 4";
                        case StimulusImage.Image5:
                            return "Sound 5";
                        case StimulusImage.Image6:
                            return "Sound 6";
                        case StimulusImage.Image7:
                            return "Sound 7";
                        case StimulusImage.Image8:
                            return "Sound 8";
                        case StimulusImage.Blank:
                            return "Blank";
                    }
                }
                Debug.LogError(string.Format("Image not implemented: {0}", image));
                return "";

            // Returned unchanged, even when it is null; the image argument is ignored for this
            // set.
            case NearTransferSet.AudioLetters:
                return stimName;

            // Any other set value ends here with an error log and an empty result.
            default:
                Debug.LogError(string.Format("NearTransferSet not implemented: {0}", set));
                return "";
        }
    }

}
