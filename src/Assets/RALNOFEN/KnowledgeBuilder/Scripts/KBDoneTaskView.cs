/*
 * Shows the end-of-task panel and forwards a quit tap to its delegate. Present activates the
 * container and wires the quit button. TappedDone calls DoneSelected and then removes the
 * listener, so later taps do nothing until Present runs again.
 */
using KnowledgeBuilder;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KnowledgeBuilder
{
	public class KBDoneTaskViewElements : MonoBehaviour
	{
		public Transform container;
		
		public TMP_Text doneText;
				
		public Button quitButton;
	}

	public class KBDoneTaskView
	{

		public IKBDoneTaskViewDelegate viewDelegate;

		KBDoneTaskViewElements _elements;

		public void Present(KBDoneTaskViewElements properties)
		{
			_elements = properties;
			_elements.container.gameObject.SetActive(true);
			_elements.doneText.text = properties.doneText.text;
			AddListeners();

		}
			
		void AddListeners()
		{
			RemoveListeners();
			_elements.quitButton.onClick.AddListener (TappedDone);
		}

		void RemoveListeners()
		{
			_elements.quitButton.onClick.RemoveAllListeners ();
		}

		public void Dismiss()
		{
			RemoveListeners ();
			// This hides the elements' own GameObject, not only the container.
			_elements.gameObject.SetActive (false);
		}

		public void TappedDone()
		{
			viewDelegate?.DoneSelected();
			RemoveListeners ();
		}

		public void ChangeDoneText(string doneText)
		{
			_elements.doneText.text = doneText;
		}
	}
}
