using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RALNOFEN.UI.Panels
{
    /// <summary>
    /// An interval of a task screen that looks like a button: it lights up while its sound plays (cue), takes a
    /// tap while the task waits for an answer, and shows whether the answer was right (feedback).
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class PsuedoButton : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Color idleColor = new Color(0.5f, 0.5f, 0.5f);

        [SerializeField]
        private Color cueColor = new Color(1f, 0.85f, 0.2f);

        [SerializeField]
        private Color responseColor = Color.white;

        [SerializeField]
        private Color correctColor = new Color(0.2f, 0.8f, 0.2f);

        [SerializeField]
        private Color incorrectColor = new Color(0.85f, 0.2f, 0.2f);

        private bool acceptingResponse;
        private float feedbackEndTime = -1f;

        /// <summary>Raised when the button is tapped while it takes an answer.</summary>
        public event Action onClick;

        private Image Background => GetComponent<Image>();

        /// <summary>Lights the button while its interval plays (<paramref name="cued"/>), or shows it idle.</summary>
        public void Cue(bool cued)
        {
            Show(cued ? cueColor : idleColor);
        }

        /// <summary>Starts the answer phase: a <paramref name="choosable"/> button takes a tap and shows it can.</summary>
        public void BeginResponse(bool choosable)
        {
            acceptingResponse = choosable;
            Show(choosable ? responseColor : idleColor);
        }

        /// <summary>Between trials: the button is idle and takes no tap.</summary>
        public void BeginITI()
        {
            acceptingResponse = false;
            Show(idleColor);
        }

        /// <summary>Shows for <paramref name="duration"/> seconds whether the answer was right, then goes idle.</summary>
        public void Feedback(bool correct, float duration)
        {
            acceptingResponse = false;
            Background.color = correct ? correctColor : incorrectColor;
            feedbackEndTime = Time.time + duration;
        }

        /// <summary>Ends the answer phase without feedback on this button.</summary>
        public void NoFeedback()
        {
            BeginITI();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!acceptingResponse)
            {
                return;
            }

            acceptingResponse = false;
            onClick?.Invoke();
        }

        private void Update()
        {
            if (feedbackEndTime >= 0f && Time.time >= feedbackEndTime)
            {
                Show(idleColor);
            }
        }

        private void Show(Color color)
        {
            feedbackEndTime = -1f;
            Background.color = color;
        }
    }
}
