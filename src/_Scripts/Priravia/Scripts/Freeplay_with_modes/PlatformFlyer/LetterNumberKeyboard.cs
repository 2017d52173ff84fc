/*
 * Runs a two-pad on-screen keyboard that gathers typed characters into text. Awake gives every key
 * the KeyPressed callback, routes both pads' backspace and done buttons to shared handlers, and
 * hides everything through Close. Callers open a pad, which clears text and the done flag, then
 * poll IsDone and read text, and finally call Close. The object needs its own CanvasGroup and
 * Animator.
 */
using UnityEngine;
using UnityEngine.UI;

public class LetterNumberKeyboard : MonoBehaviour
{
    public enum Status
    {
        Done,
        OpenLetters,
        OpenNumbers,
        MAX
    }

    public Status status { get; private set; }

    [SerializeField] private LetterNumberKey[] keys;

    [SerializeField] private GameObject letterPad;
    [SerializeField] private GameObject numberPad;

    [SerializeField] private Button lettersBackspaceKey;
    [SerializeField] private Button lettersDoneKey;

    [SerializeField] private Button numbersBackspaceKey;
    [SerializeField] private Button numbersDoneKey;

    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip keyTap;
    [SerializeField] private AudioClip backTap;
    
    public string text = "";

    private CanvasGroup keyboard;
    private Animator keyboardAnimator;
    /// <summary>
    /// Tracks the last value sent to the animator; it starts false, so the Close in Awake sends
    /// nothing.
    /// </summary>
    private bool isOpen;
    /// <summary>
    /// Set by either done button and kept until ResetDone or a pad opens; Close leaves it, and it
    /// is separate from status.
    /// </summary>
    private bool done;

    private int keyboardOpen = Animator.StringToHash("KeyboardOpen");


    private void Awake()
    {
        foreach (var k in keys) k.InitializeKey(KeyPressed);

        lettersBackspaceKey.onClick.AddListener(BackspacePressed);
        numbersBackspaceKey.onClick.AddListener(BackspacePressed);

        lettersDoneKey.onClick.AddListener(DonePressed);
        numbersDoneKey.onClick.AddListener(DonePressed);

        keyboard = gameObject.GetComponent<CanvasGroup>();
        keyboardAnimator = gameObject.GetComponent<Animator>();

        Close();
    }

    private void Invisible(CanvasGroup cg)
    {
        cg.alpha = 0f;
    }

    private void Visible(CanvasGroup cg)
    {
        cg.alpha = 1f;
    }

    private void BackspacePressed()
    {
        // Backspace on empty text changes nothing but still plays the sound.
        if (text.Length > 0)
            text = text.Substring(0, text.Length - 1);

        audioSource.clip = backTap;
        audioSource.Play();
    }

    private void DonePressed()
    {
        done = true;

        audioSource.clip = keyTap;
        audioSource.Play();
    }

    public void ResetDone()
    {
        if (done) done = false;
    }

    public bool IsDone()
    {
        if (done) return true;
        return false;
    }

    private void OpenKeyboard(bool openIt)
    {
        // Only real changes reach the animator, so switching from letters to numbers does not
        // re-send the bool.
        if (isOpen != openIt)
        {
            isOpen = openIt;
            keyboardAnimator.SetBool(keyboardOpen, openIt);
        }
    }

    public void OpenLetters()
    {
        OpenKeyboard(true);
        letterPad.SetActive(true);
        numberPad.SetActive(false);

        Visible(keyboard);
        status = Status.OpenLetters;
        
        ResetText();
        ResetDone();
    }

    public void OpenNumbers()
    {
        OpenKeyboard(true);
        numberPad.SetActive(true);
        letterPad.SetActive(false);

        Visible(keyboard);
        status = Status.OpenNumbers;
        
        ResetText();
        ResetDone();
    }

    /// <summary>
    /// Keeps text, so the typed value can still be read after closing.
    /// </summary>
    public void Close()
    {
        OpenKeyboard(false);

        Invisible(keyboard);

        numberPad.SetActive(false);
        letterPad.SetActive(false);

        status = Status.Done;
    }

    public void ResetText()
    {
        text = "";
    }

    private void KeyPressed(char c)
    {
        text += c;

        audioSource.clip = keyTap;
        audioSource.Play();
    }

    public char GetLastTypedChar()
    {
        // A (char)0 result means nothing has been typed yet.
        if (text.Length > 0) return text[text.Length-1];
        else return (char)0;
    }
}
