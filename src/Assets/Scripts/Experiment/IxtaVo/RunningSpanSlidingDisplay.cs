/*
 * Keeps its own copy of a pattern and shows the pictures one per Next call, in order, as sprites
 * of the keyboard's current picture set; Reset rewinds and hides the image, and the panel is shown
 * or hidden separately.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IxtaVo
{
    /// <summary>
    /// Shows a running span sequence one picture at a time, from the keyboard's picture set.
    /// </summary>
    public class RunningSpanSlidingDisplay : MonoBehaviour
    {
        [SerializeField] private GameObject stimPanel;
        [SerializeField] private Image stimImage;
        [SerializeField] private RunningSpanKeyboard keyboard;

        private List<int> stimuli = new List<int>();
        private int next;

        public void LoadStimuli(List<int> pattern)
        {
            // A copy, so later changes to the caller's list leave the sequence being shown
            // unchanged.
            stimuli = new List<int>(pattern);
            next = 0;
        }

        public void Next()
        {
            // Past the pattern's last picture the list index is out of range and this throws.
            stimImage.sprite = keyboard.pictureSet.Pictures[stimuli[next++]];
            stimImage.gameObject.SetActive(true);
        }

        public void Reset()
        {
            next = 0;
            stimImage.sprite = null;
            stimImage.gameObject.SetActive(false);
        }

        public void ShowStimPanel()
        {
            stimPanel.SetActive(true);
        }

        public void HideStimPanel()
        {
            stimPanel.SetActive(false);
        }
    }
}
