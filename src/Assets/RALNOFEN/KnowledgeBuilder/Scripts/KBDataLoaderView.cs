/*
 * Toggles the loading panel and writes error text into its status label. Present must run first,
 * because ShowError and Dismiss use the elements it stores.
 */
using TMPro;
using UnityEngine;

namespace KnowledgeBuilder
{
	public class KBDataLoaderView
	{
		KBDataLoaderViewElements _elements;

		public void Present (KBDataLoaderViewElements elements)
		{
			_elements = elements;
			_elements.gameObject.SetActive (true);
		}

		public void ShowError (string errorMessage)
		{
			_elements.lblStatus.text = errorMessage;
		}

		public void Dismiss()
		{
			_elements.gameObject.SetActive (false);
		}
	}

	public class KBDataLoaderViewElements : MonoBehaviour
	{
		public TMP_Text lblStatus;
	}
}
