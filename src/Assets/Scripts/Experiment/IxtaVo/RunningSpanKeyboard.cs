/*
 * Records a running span answer as a list of picture indices: each picture key appends its own
 * index, the delete key removes the last entry, and the done key sets a flag that IsDone reports.
 * ListenForKeystroke wires the buttons and the callback that fires after each change to the input,
 * LoadStimSet puts the chosen set's sprites on the keys, and Open clears the done flag before
 * showing the keyboard.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IxtaVo
{
    /// <summary>
    /// The running span answer keyboard: a key a picture of the set (the key's index is the picture's), a delete key
    /// and a done key.
    /// </summary>
    public class RunningSpanKeyboard : MonoBehaviour
    {
        public RunningSpanPictureSet pictureSet;
        public Image[] images;
        [SerializeField] private Button deleteButton;
        [SerializeField] private Button doneButton;

        public List<int> pictureInput = new List<int>();

        private Action onKeystroke;
        private bool done;

        public void ListenForKeystroke(Action onKeystroke)
        {
            this.onKeystroke = onKeystroke;
            for (int i = 0; i < images.Length; i++)
            {
                // A fresh copy of i for each lambda, since the lambdas would otherwise share the
                // loop variable and every key would add images.Length.
                int picture = i;
                images[i].GetComponent<Button>().onClick.AddListener(() => Press(picture));
            }
            deleteButton.onClick.AddListener(Delete);
            doneButton.onClick.AddListener(() => done = true);
        }

        public void LoadStimSet(RunningSpanPictureSet.RunningSpanStimulusSet stimulusSet)
        {
            pictureSet.StimulusSet = stimulusSet;
            // Stops at the shorter of the keys and the set's pictures; any extra keys keep the
            // sprite they had.
            for (int i = 0; i < images.Length && i < pictureSet.Pictures.Length; i++)
            {
                images[i].sprite = pictureSet.Pictures[i];
            }
        }

        public void Open()
        {
            done = false;
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        public bool IsDone()
        {
            return done;
        }

        private void Press(int picture)
        {
            pictureInput.Add(picture);
            onKeystroke?.Invoke();
        }

        private void Delete()
        {
            // Deleting from an empty input changes nothing and fires no keystroke callback.
            if (pictureInput.Count > 0)
            {
                pictureInput.RemoveAt(pictureInput.Count - 1);
                onKeystroke?.Invoke();
            }
        }
    }
}
