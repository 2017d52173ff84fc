/*
 * Presents a row of number buttons labelled consecutively from 5, records which one is tapped, and
 * later colours buttons for feedback. Present labels and enables the buttons. A tap disables them
 * all and raises the affordance event, after which SelectedValue reports the number. ShowSelected
 * and ShowCorrect map a number back to its button by subtracting the minimum, and ClearFeedback
 * resets every button to white.
 */
using System;
using DG.Tweening;
using GeneralTask;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PasatPlusTraining
{
	public class PasatPlusResponseAffordance : GeneralTask.GeneralAffordance
	{
		public PasatPlusResponseAffordanceElements elements => Elements as PasatPlusResponseAffordanceElements;

        private int _buttonMinValue;

        private int _selectedValue;

        public override IGeneralAffordance Configure(IGeneralAffordanceConfig config)
        {
	        return this;
        }

        public override void Present(Action<IGeneralAffordance> presentDone = null)
        {
            // Button i shows 5 + i; with five buttons the labels run 5 to 9.
            _buttonMinValue = 5;
            elements.buttonsContainer.SetActive(true);
            SetButtonLabels(_buttonMinValue);
            AddListeners();
        }

        private void SetButtonLabels(int startVal)
        {
            for (int i = 0; i < elements.buttons.Count; i++)
            {
                elements.buttons[i].GetComponentInChildren<TMP_Text>().text = $"{startVal + i}";
            }
        }

        private void AddListeners()
        {
            // Clearing first avoids stacking duplicate handlers across presentations.
            RemoveListeners();
            for(int i = 0; i < elements.buttons.Count;i++)
            {
                var button = elements.buttons[i];
                // Copied so each lambda captures its own index instead of the single shared loop
                // variable.
                var btnIndex = i;
                button.enabled = true;
                button.onClick.AddListener(() => {
                    TappedNumButton(btnIndex); 
                });
            }
        }

        private void RemoveListeners()
        {
            foreach(var button in elements.buttons)
            {
                button.onClick.RemoveAllListeners();
                button.enabled = false;
            }
        }

        public void TappedNumButton(int btnIndex)
        {
            // Disabling every button first means only the first tap in a trial is recorded.
            RemoveListeners();
            // For example, tapping index 2 selects 5 + 2 = 7.
            _selectedValue = _buttonMinValue + btnIndex;
            AffordanceEventHandler?.Invoke(this);
        }

        public int SelectedValue()
        {
            return _selectedValue;
        }

        public void ShowSelected(int selectedValue, bool isCorrect)
        {
	        // This reverses the label mapping: value 7 gives index 2. The value must lie within
	        // the labelled range, or the list indexer throws.
	        var index = selectedValue - _buttonMinValue;
	        var button = elements.buttons[index];
	        var color = isCorrect ? elements.colorCorrect : elements.colorIncorrect;
	        ApplyColorToButton(color, button);
        }

        public void ShowCorrect(int correctValue, float duration, Action done)
        {
	        var index = correctValue - _buttonMinValue;
	        var button = elements.buttons[index];
	        ApplyColorToButton(elements.colorCorrect, button);
	        // done runs after duration seconds, through a coroutine on the elements object.
	        elements.DoAfterDelay(duration, done);
        }

        public void ClearFeedback()
        {
	        foreach (var button in elements.buttons)
	        {
		        ApplyColorToButton(Color.white, button);
	        }
        }

        private void ApplyColorToButton(Color color, Button button)
        {
	        // ColorBlock is a struct, so it is copied, changed and assigned back for the change to
	        // take effect.
	        var colors = button.colors;
	        colors.normalColor = color;
	        colors.selectedColor = color;
	        button.colors = colors;
        }
	}
}
