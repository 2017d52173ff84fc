/*
 * Forwards each click of its Button to a callback set by InitializeButton, passing the button's
 * child text. InitializeButton must run before the first click.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class PasatNumPadButton : MonoBehaviour
{
    private Action<TMP_Text> buttonPress;

    private void Awake()
	{
		GetComponent<Button>().onClick.AddListener(Submit);
	}

	public void InitializeButton(Action<TMP_Text> submit)
    {

        buttonPress = submit;
    }

    private void Submit()
    {
        buttonPress(GetComponentInChildren<TMP_Text>());
    }
}
