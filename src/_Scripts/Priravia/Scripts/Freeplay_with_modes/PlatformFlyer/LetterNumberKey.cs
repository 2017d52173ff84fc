/*
 * Forwards a click on its Button to the callback given to InitializeKey, passing the serialized
 * keyGlyph, so InitializeKey must run before the first click.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class LetterNumberKey : MonoBehaviour
{
    [SerializeField] private char keyGlyph;

    private Action<char> keyPress;


    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(Submit);
    }

    public void InitializeKey(Action<char> submit)
    {
        keyPress = submit;
    }

    private void Submit()
    {
        keyPress(keyGlyph);
    }
}
