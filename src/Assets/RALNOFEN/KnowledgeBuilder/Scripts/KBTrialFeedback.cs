/*
 * Shows feedback after an answer and reports back when the participant taps done.
 * PresentTrialFeedback stores the callback and properties, creates a fresh view with itself as
 * delegate, and presents it. The view copies the task background colour onto the feedback panel
 * and fills the message and info text. The done button calls DoneSelected, which dismisses the
 * view and then invokes the stored callback.
 */
using System;
using KnowledgeBuilder;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using MyColor = UnityEngine.Color;

namespace KnowledgeBuilder
{
	public class KBTrialFeedback : KBGeneralTask.Trial.ITrialFeedback, IKBTrialFeedbackViewDelegate
	{

		KBTrialFeedbackProperties _config;

		Action<KBTrialFeedback> _feedbackDone;

		KBTrialFeedbackView _view;

		public void PresentTrialFeedback (KBGeneralTask.Trial.ITrialFeedbackProperties properties, Action<KBGeneralTask.Trial.ITrialFeedback> done)
		{
			_feedbackDone = done;
			// The properties must be KBTrialFeedbackProperties; any other type leaves _config
			// null, and presenting then fails.
			_config = properties as KBTrialFeedbackProperties;
			CreateView ();
			Present ();
		}

		public void End()
		{
			// The panel is hidden before the callback runs, so the caller continues with it
			// already gone.
			Dismiss ();
			_feedbackDone?.Invoke (this);
		}

		public void DoneSelected()
		{
			End ();
		}

		void Present()
		{
			_view?.Present (_config);
		}

		void Dismiss()
		{
			_view?.Dismiss ();
		}

		void CreateView()
		{
			// A new view per presentation keeps no state from the previous trial.
			_view = new KBTrialFeedbackView();
			_view.viewDelegate = this;
		}
	}


	public class KBTrialFeedbackProperties : KBGeneralTask.Trial.ITrialFeedbackProperties
	{
		public KBTrialFeedbackViewElements viewElements;

		public string feedbackMessage;

		public string infoText;

		public bool isCorrect;

		public int correctIndex;

	}


	public class KBTrialFeedbackView
	{
		public IKBTrialFeedbackViewDelegate viewDelegate;

		KBTrialFeedbackViewElements _elements;

		public void Present (KBTrialFeedbackProperties properties)
		{
			_elements = properties.viewElements;
			_elements.container.gameObject.SetActive (true);
			// Copies whatever colour the task background has at this moment, so the feedback
			// matches the prompt just shown.
			_elements.trialFeedbackPanel.color = _elements.taskBackgroundPanel.color;
			_elements.feedbackText.text = properties.feedbackMessage;
			_elements.infoText.text = properties.infoText;
			AddListeners ();
		}

		void AddListeners ()
		{
			RemoveListeners ();
			// Clearing first keeps repeated presentations from adding a second done handler.
			_elements.btnDone.onClick.AddListener (TappedDone);
		}

		void RemoveListeners ()
		{
			_elements.btnDone.onClick.RemoveAllListeners ();
		}

		public void Dismiss ()
		{
			RemoveListeners ();
			// This hides the elements' own GameObject, not only the container.
			_elements.gameObject.SetActive (false);
		}

		public void TappedDone ()
		{
			viewDelegate?.DoneSelected ();
		}
	}

	public class KBTrialFeedbackViewElements : MonoBehaviour
	{
		public Transform container;

		public TMP_Text feedbackText;

		public TMP_Text infoText;

		public Button btnDone;

		public Image taskBackgroundPanel;

		public Image trialFeedbackPanel;

	
	}
}
