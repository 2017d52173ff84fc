/*
 * Colours a spawned number-line mark and hides it later. A selected-spot mark always gets its
 * colour. A correct-spot mark is coloured only in practice and is transparent otherwise. Whatever
 * the type, the mark turns transparent invisWaitTime seconds after ChooseMarkType and sets
 * IsHidden.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace EvvoNexNumberLine
{
    public class NumberLineMark : MonoBehaviour
    {
        public enum MarkType
        {
            SelectedSpot,
            CorrectSpot,
            MAX
        }

        private Image mark;

        [SerializeField]
        private Color selectedSpot;

        [SerializeField]
        private Color correctSpot;

        public bool IsHidden { get; private set; }
        public const float invisWaitTime = 2;

        private void Awake()
        {
            // Cached in Awake, which runs during Instantiate for an active object, so
            // ChooseMarkType works right after spawning.
            mark = GetComponent<Image>();
        }

        void TurnInvisibleAfterTime()
        {
            IEnumerator CoTurnVisible()
            {
                yield return new WaitForSeconds(invisWaitTime);
                mark.color = Color.clear;
                IsHidden = true;
            }

            StartCoroutine(CoTurnVisible());

        }

        public void ChooseMarkType(MarkType markType, bool isPractice)
        {
            switch (markType)
            {
                case MarkType.SelectedSpot:
                    mark.color = selectedSpot;
                    break;

                case MarkType.CorrectSpot:
                    if (isPractice)
                    {
                        mark.color = correctSpot;
                    }
                    else
                    {
                        mark.color = Color.clear;
                    }
                    break;
                    
                // Reached by MAX, which only logs; the hide timer still starts.
                default:
                    Debug.Log(string.Format("Unrecognized markType: {0}", markType));
                    break;
            }

            TurnInvisibleAfterTime();
        }
    }
}
