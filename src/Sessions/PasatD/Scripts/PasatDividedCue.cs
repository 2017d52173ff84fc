/*
 * Draws a cue number and a distractor number for each trial and writes them to the left and right
 * displays. It can also show, hide or outline those displays. HighlightCue finds the cue's side by
 * comparing the right display's text with CurrentCueNumber, so GenerateCueAndDistractorNumbers
 * must have run first.
 */
using System;
using RALNOFEN.DataStructures.Generic;
using TMPro;
using UnityEngine;


public class PasatDividedCue : MonoBehaviour
{
    [SerializeField]
    private TMP_Text leftNumberDisplay;
    [SerializeField]
    private TMP_Text rightNumberDisplay;
    [SerializeField]
    private GameObject leftDisplayImageBorder;
    [SerializeField]
    private GameObject rightDisplayImageBorder;

    public int CurrentCueNumber { get; private set; } = -1;

    public int LastCueNumber { get; private set; } = -1;

    public int CurrentDistractorNumber { get; private set; } = -1;

    public int LeftNumber { get; private set; } = -1;

    public int RightNumber { get; private set; } = -1;

    /// <summary>
    /// Numbers are drawn from 4 to 9, because rand.Next excludes the upper bound.
    /// </summary>
    private const int MIN_NUMBER_INCLUSIVE = 4;
    private const int MAX_NUMBER_EXCLUSIVE = 10;

    private System.Random rand = new System.Random();
    private DepletableBag<bool> cueOnRightBag;

    void Awake()
    {
        // The bag holds three true entries (cue on the right) and three false entries (cue on the
        // left), with AutoRefill switched on.
        cueOnRightBag = new DepletableBag<bool>(null)
        {
            true, true, true, false, false, false,
        };
        cueOnRightBag.AutoRefill = true;
    }

    /// <summary>
    /// Generate the next Cue and Distractor number and Left and Right positions
    /// </summary>
    /// <returns>The Cue number</returns>
    public int GenerateCueAndDistractorNumbers()
    {

        // On the first call LastCueNumber becomes -1, which no draw can equal.
        LastCueNumber = CurrentCueNumber;

        // choose a cue number and distractor number at random, excluding 0-3
        CurrentCueNumber = rand.Next(MIN_NUMBER_INCLUSIVE, MAX_NUMBER_EXCLUSIVE);
        CurrentDistractorNumber = rand.Next(MIN_NUMBER_INCLUSIVE, MAX_NUMBER_EXCLUSIVE);

        // just to make sure, check for duplicates everywhere
        while (CurrentCueNumber == LastCueNumber || CurrentCueNumber == CurrentDistractorNumber)
        {
            // Both numbers are redrawn until the cue differs from the last cue and from the
            // distractor. For example, a last cue of 5 with a draw of cue 5 and distractor 7
            // forces a redraw.
            CurrentCueNumber = rand.Next(MIN_NUMBER_INCLUSIVE, MAX_NUMBER_EXCLUSIVE);
            CurrentDistractorNumber = rand.Next(MIN_NUMBER_INCLUSIVE, MAX_NUMBER_EXCLUSIVE);
        }

        // set cue number on depletable bag choice
        if (cueOnRightBag.PopNext()) // true -> right
        {
            rightNumberDisplay.text = CurrentCueNumber.ToString();
            leftNumberDisplay.text = CurrentDistractorNumber.ToString();
        }
        else
        {
            rightNumberDisplay.text = CurrentDistractorNumber.ToString();
            leftNumberDisplay.text = CurrentCueNumber.ToString();
        }

        // These are parsed back from the displays, so each side holds whichever number it shows.
        LeftNumber = Int32.Parse(leftNumberDisplay.text);
        RightNumber = Int32.Parse(rightNumberDisplay.text);

        return CurrentCueNumber;
    }

    public void DisplayNumbers(bool displayOn)
    {
        rightNumberDisplay.gameObject.SetActive(displayOn);
        leftNumberDisplay.gameObject.SetActive(displayOn);
    }

    public void HighlightCue(bool highlightOn)
    {
        // highlight the cue
        if (rightNumberDisplay.text == CurrentCueNumber.ToString())
        {
            // The cue and distractor always differ, so the text match selects exactly one side.
            rightDisplayImageBorder.SetActive(highlightOn);
        }
        else
        {
            leftDisplayImageBorder.SetActive(highlightOn);
        }
    }
}
