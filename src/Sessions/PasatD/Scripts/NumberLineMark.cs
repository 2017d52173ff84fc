/*
 * Tints an Image mark on a number line and then hides it. ChooseMarkType sets the colour and
 * starts HideAfterWait, which waits invisWaitTime seconds, clears the colour and sets IsHidden.
 */
using System.Collections;
using RALNOFEN.Audio;
using UnityEngine;
using UnityEngine.UI;

public class NumberLineMark : MonoBehaviour
{
	[SerializeField]
	private Color selectedSpot;
	[SerializeField]
	private Color correctSpot;

	private Image mark;

	public const float invisWaitTime = 2f;

	public bool IsHidden { get; private set; }

	public enum MarkType
	{
		SelectedSpot,
		CorrectSpot,

		MAX,
	}

	private void Awake()
	{
		mark = GetComponent<Image>();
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
					// Outside practice the correct spot is cleared at once, so it is never seen;
					// the hide coroutine still runs afterwards.
					mark.color = Color.clear;
				}
				break;

			default:
				Debug.Log(string.Format("Unrecognized markType: {0}", markType));
				break;
		}

		TurnInvisibleAfterTime();
		
		void TurnInvisibleAfterTime()
		{
			StartCoroutine(HideAfterWait());
		}
	}

	private IEnumerator HideAfterWait()
	{
		yield return new WaitForSeconds(invisWaitTime);
		mark.color = Color.clear;
		IsHidden = true;
	}
}
