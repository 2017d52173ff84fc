/*
 * Shows the tutorial panel, fills its message text and wires the done button to the delegate.
 * Dismiss unwires the button and hides the panel again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

namespace KnowledgeBuilder
{
    public class KBTutorialView
    {
        public IKBTutorialViewDelegate viewDelegate;
        private KBTutorialViewElements _elements;

        public void Present(KBTutorialViewElements elements)
        {
            _elements = elements;
            _elements.gameObject.SetActive(true);
            _elements.tutMsg.text = 
                "You will be asked questions from different categories such as Vocabulary, Science, Geography, etc.\n " +
                "You will always be presented with a question and 4 answer alternatives. \n" +
                " Select one of the options.";
            AddListeners();
        }
    
        private void AddListeners()
        {
            // Clearing first means that presenting twice still leaves one click handler, so
            // DoneSelected fires once per tap.
            RemoveListeners();

            _elements.btnDone.onClick.AddListener(TappedDone);
        }

        private void RemoveListeners()
        {
            // RemoveAllListeners drops every listener added from code to this button, including
            // any added by other scripts.
            _elements.btnDone.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Must follow Present, because it uses the elements that Present stored.
        /// </summary>
        public void Dismiss()
        {
            RemoveListeners();
            _elements.gameObject.SetActive(false);
        }

        public void TappedDone()
        {
            viewDelegate?.DoneSelected();
        }
    }

}
