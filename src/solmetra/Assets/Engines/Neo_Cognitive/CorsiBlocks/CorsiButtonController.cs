/*
 * Shows one Corsi button either as a plain block or with an animal over it. The Activate methods
 * reveal the animal group and pick a sprite, HideCorsiAnimalGroup returns to the plain block, and
 * the Animator's Up bool raises or lowers the animal. Both coroutines time their waits from the
 * serialized clip lengths, so swapping those clips changes the cue timing. CurrentAnimalType keeps
 * the last type set and starts as Block.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.CorsiBlocks
{
    // One Corsi button's stimulus: a plain block, or an animal that pops up out of it and goes down again.
    public class CorsiButtonController : MonoBehaviour
    {
        public enum StimulusType
        {
            Block,
            Dog,
            Gopher,
            Monkey
        }

        [SerializeField] private GameObject corsiAnimalGroup;
        [SerializeField] private Image animalImage;
        [SerializeField] private Image blockImage;
        [SerializeField] private Sprite dogSprite;
        [SerializeField] private Sprite gopherSprite;
        [SerializeField] private Sprite monkeySprite;
        [SerializeField] private Animator animator;
        [SerializeField] private AnimationClip goUpAnimation;
        [SerializeField] private AnimationClip goDownAnimation;
        [SerializeField] private Color cueColor = Color.yellow;

        /// <summary>
        /// This must name a bool parameter in the Animator's controller, because GoUp and GoDown
        /// only set this flag and leave the transitions to the controller.
        /// </summary>
        private const string UP_PARAMETER = "Up";
        private int buttonID;

        public StimulusType CurrentAnimalType { get; private set; } = StimulusType.Block;

        public void SetButtonID(int id)
        {
            buttonID = id;
        }

        public void SetAnimalType(StimulusType type)
        {
            CurrentAnimalType = type;
            // Block has no case here, so it records the type but keeps whatever sprite was shown
            // before.
            switch (type)
            {
                case StimulusType.Dog:
                    animalImage.sprite = dogSprite;
                    break;
                case StimulusType.Gopher:
                    animalImage.sprite = gopherSprite;
                    break;
                case StimulusType.Monkey:
                    animalImage.sprite = monkeySprite;
                    break;
            }
        }

        public void HideCorsiAnimalGroup()
        {
            corsiAnimalGroup.SetActive(false);
            blockImage.enabled = true;
        }

        public void ActivateGopher()
        {
            ShowAnimalGroup();
            SetAnimalType(StimulusType.Gopher);
        }

        public void ActivateDogAndMonkey()
        {
            ShowAnimalGroup();
            SetAnimalType(StimulusType.Dog);
        }

        public void ActivateDogAndGopher()
        {
            ShowAnimalGroup();
            SetAnimalType(StimulusType.Dog);
        }

        /// <summary>
        /// Enabling the image here also undoes MakeAnonymous, before the Up flag is set.
        /// </summary>
        public void GoUp()
        {
            animalImage.enabled = true;
            animator.SetBool(UP_PARAMETER, true);
        }

        public void GoDown()
        {
            animator.SetBool(UP_PARAMETER, false);
        }

        public void GoUpThenGoDown()
        {
            // This returns at once, and the coroutine runs on this component, so it stops if the
            // GameObject is deactivated mid-cue.
            StartCoroutine(UpThenDown());
        }

        // The block itself lights up for as long as an animal's up-and-down cue takes.
        public void WholeBlockCue()
        {
            StartCoroutine(BlockCue());
        }

        // Sequencing: every animal looks alike until the answer is shown.
        public void MakeAnonymous()
        {
            animalImage.enabled = false;
        }

        public void RevealAnonymous()
        {
            animalImage.enabled = true;
        }

        /// <summary>
        /// This leaves the block image as it is; only HideCorsiAnimalGroup turns it back on.
        /// </summary>
        private void ShowAnimalGroup()
        {
            corsiAnimalGroup.SetActive(true);
            animalImage.enabled = true;
        }

        private IEnumerator UpThenDown()
        {
            GoUp();
            // It lowers the animal after the up clip's length only, so the down clip plays after
            // the coroutine has ended.
            yield return new WaitForSeconds(goUpAnimation.length);
            GoDown();
        }

        private IEnumerator BlockCue()
        {
            Color normal = blockImage.color;
            blockImage.color = cueColor;
            // The cue lasts the up length plus the down length, e.g. 0.5 s + 0.4 s = 0.9 s, which
            // is the whole span of a GoUpThenGoDown cue including its fall.
            yield return new WaitForSeconds(goUpAnimation.length + goDownAnimation.length);
            blockImage.color = normal;
        }
    }
}
