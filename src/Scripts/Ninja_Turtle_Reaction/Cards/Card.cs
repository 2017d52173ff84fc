/*
 * Base UI card that holds a value string and its numeric form, can hide the value behind "?",
 * scales to size presets, and tints an outline for selection and for right or wrong answers. Setup
 * goes through GenericInitialize or BaseCardInitialize, which set the value, then the hiding
 * state, then the scale and image. Callers register pointer callbacks through the Initialize*
 * methods, and the Unity pointer handlers invoke those callbacks and track press and click flags.
 * OriginalPos is recorded a frame after Start so that drag code can snap the card back.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class Card : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
	[SerializeField] protected Image image;
	[SerializeField] protected Image outline;
	[SerializeField] protected TMP_Text text;
	// Fraction customization.
	[SerializeField] protected GameObject fractionText;
	[SerializeField] protected TMP_Text numeratorText;
	[SerializeField] protected TMP_Text denominatorText;
	
	protected System.Random rand = new System.Random();
	private Color normalColor;

	public bool PointerHasBeenClicked { get; protected set; }
	public bool PointerHasGoneDown { get; protected set; }
	public bool Disabled { get; set; }
	public bool IsSelected { get; private set; }
	protected Action OnPointerDownAction { get; set; }
	protected Action OnPointerUpAction { get; set; }
	protected Action<string> OnPointerClickAction { get; set; }
	public string TextValue { get; protected set; }
	public float Value { get; protected set; }
	public Vector3 OriginalPos { get; protected set; }
	
	protected Canvas canvas;
	protected RectTransform rectTransform;
	protected CanvasGroup canvasGroup;
	
	protected void Awake() {
		rectTransform = GetComponent<RectTransform>();
		canvasGroup = GetComponent<CanvasGroup>();
	}

	protected void Start() {
		// The position is read at the end of the frame, after layout has placed the card; until
		// then OriginalPos stays at zero.
		StartCoroutine(GetOriginalPosInScene());
		canvas = GetComponentInParent<Canvas>().rootCanvas;
	}

	protected void BaseCardInitialize(string value, bool obfuscate,
		Card.CardSize cardSize, Sprite customCardImage) {
		// Components are fetched again so initializing works even before Awake has run, as on an
		// object instantiated inactive.
		rectTransform = GetComponent<RectTransform>();
		canvasGroup = GetComponent<CanvasGroup>();
		SetValue(value);
		Obfuscate(obfuscate);
		ChangeSize(cardSize);
		if (customCardImage != null) {
			image.sprite = customCardImage;
		} else {
			image.color = Color.clear;
			image.sprite = null;
		}
		normalColor = image.color;
	}

	/// <param name="obfuscate"> Hide the value of the card.</param>
	public void GenericInitialize(string value, bool obfuscate,
		Card.CardSize cardSize, Sprite customCardImage) {
		BaseCardInitialize(value, obfuscate, cardSize, customCardImage);
	}

	public virtual void InitializePointerDown(Action onPointerDownAction) {
		OnPointerDownAction = onPointerDownAction;
	}

	public virtual void InitializePointerUp(Action onPointerUpAction) {
		OnPointerUpAction = onPointerUpAction;
	}

	public virtual void InitializePointerClick(Action<string> onPointerClickAction) {
		OnPointerClickAction = onPointerClickAction;
	}

	/// <summary>
	/// Standardized way to set a card's value.
	/// </summary>
	protected virtual void SetValue(string i) {
		TextValue = i;
		text.text = TextValue;
		Value = ConvertTextValueToFloat(i);
	}

	/// <summary>
	/// Standardized way to remove a card's value.
	/// </summary>
	public virtual void ClearValue() {
		// Clearing gives Value 0, whereas SetValue("") gives -1.
		Value = 0f;
		TextValue = "";
		text.text = TextValue;
	}

	/// <summary>
	/// Used to toggle whether the card value should be hidden to the player.
	/// </summary>
	public virtual void Obfuscate(bool obfuscate) {
		if (obfuscate) {
			text.text = "?";
			// A hidden card also stops receiving pointer events, because it no longer blocks
			// raycasts.
			canvasGroup.blocksRaycasts = false;
		} else {
			text.text = TextValue;
			canvasGroup.blocksRaycasts = true;
		}
	}

	/// <summary>
	/// Resize present card. Doesn't change placeholders.
	/// </summary>
	/// <param name="cardSize">Size preset using enum.</param>
	/// <param name="customScale">Use CardSize.Custom to change
	/// to a specific scale.</param>
	protected void ChangeSize(Card.CardSize cardSize, float customScale = 1f) {
		switch (cardSize) {
			case CardSize.Small:
				gameObject.transform.localScale = Vector3.one * 0.5f;
				break;
			case CardSize.Medium:
				gameObject.transform.localScale = Vector3.one;
				break;
			case CardSize.Large:
				gameObject.transform.localScale = Vector3.one * 1.75f;
				break;
			case CardSize.Custom:
				// BaseCardInitialize passes no customScale, so Custom there means a scale of 1.
				// MAX has no case of its own and takes the default branch.
				gameObject.transform.localScale = Vector3.one * customScale;
				break;
			case CardSize.SetInScene:
				break;
			default:
				gameObject.transform.localScale = Vector3.one;
				Debug.Log($"Unrecognized cardSize: {cardSize}");
				break;
		}
	}

	/// <summary>
	/// Unwrap for card value which can be either a float or a fraction.
	/// </summary>
	/// <param name="s">string to convert and return.</param>
	protected float ConvertTextValueToFloat(string s) {
		// Examples: "3/4" gives 0.75, "7" gives 7 and "" gives -1. With "1/2/3" only the first two
		// parts are used, giving 0.5. A zero denominator yields infinity or NaN instead of
		// throwing, since the division is done in float.
		if (s.Contains("/")) {
			string[] fractionParts = s.Split('/');
			int numerator = Int32.Parse(fractionParts[0]);
			int denominator = Int32.Parse(fractionParts[1]);
			return (float)numerator / (float)denominator;
		} else if (s.Length > 0) {
			// float.Parse follows the current culture's decimal separator and throws
			// FormatException on text it cannot parse; Int32.Parse above throws likewise for
			// non-integer fraction parts.
			return float.Parse(s);
		}
		return -1f;
	}

	/// <summary>
	/// Resets pointer click for card before click is completed.
	/// </summary>
	public void ResetPointerClick() {
		PointerHasBeenClicked = false;
	}

	public virtual void OnPointerDown(PointerEventData eventData) {
		// A disabled card ignores presses, but OnPointerUp still runs its callback and clears the
		// flag.
		if (!Disabled) {
			if (OnPointerDownAction != null) OnPointerDownAction();
			PointerHasGoneDown = true;
		}
	}

	public virtual void OnPointerUp(PointerEventData eventData) {
		if (OnPointerUpAction != null) OnPointerUpAction();
		PointerHasGoneDown = false;
	}

	public virtual void OnPointerClick(PointerEventData eventData) {
		if (PointerHasGoneDown || !Disabled) {
			// The callback gets the numeric Value as text, not TextValue, so "3/4" arrives as
			// "0.75". PointerHasBeenClicked stays true until ResetPointerClick.
			OnPointerClickAction?.Invoke(Value.ToString());
			PointerHasBeenClicked = true;
		}
	}

	public void Select(bool select) {
		if (select) {
			outline.color = Color.yellow;
			outline.gameObject.SetActive(true);
			IsSelected = true;
		} else {
			// Deselecting hides the outline, which also hides any green or red mark set by
			// MarkCorrect or MarkWrong.
			outline.color = Color.clear;
			outline.gameObject.SetActive(false);
			IsSelected = false;
		}
	}

	public void MarkCorrect() { 
		Disabled = true;
		outline.gameObject.SetActive(true);
		outline.color = Color.green;
	}

	public void MarkWrong() {
		Disabled = true;
		outline.gameObject.SetActive(true);
		outline.color = Color.red;
	}

	private IEnumerator GetOriginalPosInScene() {
		yield return new WaitForEndOfFrame();
		OriginalPos = this.transform.position;
	}

	public enum CardSize {
		Small,
		Medium,
		Large,
		Custom,
		SetInScene, // No resizing.
		MAX
	}
}
