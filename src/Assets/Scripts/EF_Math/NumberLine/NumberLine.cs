/*
 * Places drops and their answer marks on a horizontal UI number line and turns a drop position
 * into a value. SetBounds stores the bounds and updates the labels. SetCorrectAnswer then stores
 * the correct spot's offset, which must happen before SubmitDrop or NoResponse spawns a mark at
 * it. SubmitDrop converts the dragged object's x into a local offset, spawns the selected and
 * correct marks, and scores the offset as Selection. ClearMarks or ClearMarksAfterWait removes the
 * marks, and Clear resets the per-trial state. The border getters give screen-space edges that
 * cards use to clamp dragging.
 */
using System.Collections;
using UnityEngine;
using TMPro;

namespace EvvoNexNumberLine
{
    public class NumberLine : MonoBehaviour
    {
        [SerializeField]
        private NumberLineEngine engine;
        [SerializeField]
        private RectTransform imageBorderRT;

        [SerializeField]
        private NumberLineMark mark;

        [SerializeField]
        private TMP_Text lowerBoundLabel;

        [SerializeField]
        private TMP_Text upperBoundLabel;

        /// <summary>
        /// Root canvas of the hierarchy, set in Start; its scaleFactor converts between screen
        /// positions and canvas units in the drop and border math.
        /// </summary>
        private Canvas canvas;

        private RectTransform rt;

        /// <summary>
        /// Drop position in answer units, or -1 when nothing was scored; SubmitDrop sets it and
        /// NoResponse puts it back to -1.
        /// </summary>
        public float Selection { get; private set; } = -1;
        public int UpperBound { get; private set; } = 100;
        public int LowerBound { get; private set; }
        public bool HasBeenDroppedOn { get; set; } = false;

        private float selectedDropSpot;
        /// <summary>
        /// Local x offset of the correct mark from the line's position, in canvas units; set by
        /// SetCorrectAnswer and zeroed by Clear.
        /// </summary>
        private float lineDistanceToCorrectSpot;
        private NumberLineMark selectedMark;
        private NumberLineMark correctMark;

        // Start is called before the first frame update
        void Start()
        {
            canvas = GetComponentInParent<Canvas>().rootCanvas;
            rt = GetComponent<RectTransform>();
        }

        public void SetBounds(int lowerBound, int upperBound)
        {
            LowerBound = lowerBound;
            lowerBoundLabel.text = lowerBound.ToString();

            UpperBound = upperBound;
            upperBoundLabel.text = upperBound.ToString();
        }

        public void SubmitDrop(Transform draggedTransform)
        {
            // Both positions are divided by the root canvas scale factor so the drop and the line
            // are compared in canvas units; their difference becomes the mark's local x.
            selectedDropSpot = draggedTransform.position.x / canvas.scaleFactor;
            var line_a = (transform.position.x / canvas.scaleFactor);
            var distanceToSelectedSpot = selectedDropSpot - line_a;

            selectedMark = Instantiate(mark, transform);
            selectedMark.transform.localPosition = new Vector3(distanceToSelectedSpot, 0, 0f);
            selectedMark.ChooseMarkType(NumberLineMark.MarkType.SelectedSpot, engine.IsPracticeStage);

            correctMark = Instantiate(mark, transform);
            correctMark.transform.localPosition = new Vector3(lineDistanceToCorrectSpot, 0, 0f);
            correctMark.ChooseMarkType(NumberLineMark.MarkType.CorrectSpot, engine.IsPracticeStage);

            // Scales the offset by UpperBound over the line width, e.g. offset 400 on an 800-wide
            // line with UpperBound 1000 gives 500; LowerBound plays no part here.
            Selection = (distanceToSelectedSpot * UpperBound) / GetComponent<RectTransform>().rect.width;
        }

        public void NoResponse()
        {
            // -1 marks the trial as unanswered, and only the correct mark is spawned.
            Selection = -1;
            
            correctMark = Instantiate(mark, transform);
            correctMark.transform.localPosition = new Vector3(lineDistanceToCorrectSpot, 0, 0f);
            correctMark.ChooseMarkType(NumberLineMark.MarkType.CorrectSpot, engine.IsPracticeStage);
        }

        public void SetCorrectAnswer(float answer)
        {
            // Maps the answer onto the line by its share of UpperBound, e.g. 250 of 1000 on an
            // 800-wide line gives an offset of 200; it reads the current UpperBound, so bounds
            // should be set first.
            var rtWidth = GetComponent<RectTransform>().rect.width;
            var scaledAnswer = answer / UpperBound;
            lineDistanceToCorrectSpot = scaledAnswer * rtWidth;
        }

        public void ClearMarksAfterWait(float waitTime)
        {
            // The delay counts from this call; Unity stops the coroutine if this object is
            // deactivated before it runs out.
            IEnumerator CoClear()
            {
                yield return new WaitForSeconds(waitTime);
                ClearMarks();
            }

            StartCoroutine(CoClear());
        }

        public void ClearMarks()
        {
            // Only the marks held by the two fields are destroyed; the fields are not reset, but
            // Unity's null check treats destroyed objects as null, so a second call skips them.
            if (selectedMark != null)
            {
                Destroy(selectedMark.gameObject);
            }

            if (correctMark != null)
            {
                Destroy(correctMark.gameObject);
            }
        }

        public void Clear()
        {
            // Resets drop state for the next trial but leaves Selection and any existing marks
            // untouched.
            selectedDropSpot = 0;
            lineDistanceToCorrectSpot = 0;
            HasBeenDroppedOn = false;
        }

        public float GetRectTransformTopBorder()
        {
            // Each edge is the border's screen position plus or minus half its rect size,
            // converted from canvas units to screen units by scaleFactor.
            return imageBorderRT.position.y + (imageBorderRT.rect.height * canvas.scaleFactor / 2);
        }

        public float GetRectTransformLeftBorder()
        {
            return imageBorderRT.position.x - (imageBorderRT.rect.width * canvas.scaleFactor / 2);
        }

        public float GetRectTransformRightBorder()
        {
            return imageBorderRT.position.x + (imageBorderRT.rect.width * canvas.scaleFactor / 2);
        }
    }
}
