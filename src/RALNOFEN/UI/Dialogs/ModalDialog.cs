using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.UI.Dialogs
{
    /// <summary>
    /// The app's modal dialog: a title, a message, up to three buttons, and for the input forms an input field
    /// (and a toggle). One dialog shows at a time; showing another replaces it. A click on a button closes the
    /// dialog and calls back with that button's <see cref="Response"/>.
    /// </summary>
    public class ModalDialog : MonoBehaviour
    {
        /// <summary>
        /// The buttons a simple dialog shows. Several names stand for the same set of buttons: the app's screens
        /// name them differently.
        /// </summary>
        public enum Mode
        {
            /// <summary>One "OK" button, answering <see cref="Response.Ok"/>.</summary>
            Ok = 0,
            /// <summary>
            /// An alias shares its member's value, so ButtonsFor sees one case per value. A new
            /// alias needs no case there, and a case of its own would not compile as a duplicate.
            /// </summary>
            OK = Ok,
            Okay = Ok,
            OkOnly = Ok,
            Alert = Ok,
            Error = Ok,
            WARNING = Ok,
            Notification = Ok,
            Notify = Ok,
            INFORM = Ok,
            MESSAGE_BOX = Ok,
            Message = Ok,
            Modal = Ok,
            Popup = Ok,
            Strict = Ok,

            /// <summary>One "Close" button, answering <see cref="Response.Ok"/>.</summary>
            Close,

            /// <summary>One "Yes" button, answering <see cref="Response.Yes"/>.</summary>
            Yes,

            /// <summary>No button: the dialog stays until <see cref="CloseCurrentModal"/> or another dialog.</summary>
            NoButton,
            PROGRESS_NOTICE = NoButton,

            /// <summary>"Yes" and "No", answering <see cref="Response.Yes"/> and <see cref="Response.No"/>.</summary>
            YesNo,
            YesNo1 = YesNo,
            YesNoCustomLabels = YesNo,
            Confirm = YesNo,
            TERTIARY = YesNo,
            // Its caller asks "Are you sure you want to quit?" and handles Yes and No.
            NoButtons = YesNo,

            /// <summary>"Confirm" and "Cancel", answering <see cref="Response.Confirm"/> and <see cref="Response.Cancel"/>.</summary>
            ConfirmCancel,
            Question = ConfirmCancel,

            /// <summary>"Abort" and "Cancel", answering <see cref="Response.Yes"/> and <see cref="Response.No"/>.</summary>
            AbortCancel,

            /// <summary>"Yes" and "Cancel", answering <see cref="Response.Yes"/> and <see cref="Response.Cancel"/>.</summary>
            YesCancelled,

            /// <summary>"OK" and "Cancel", answering <see cref="Response.Ok"/> and <see cref="Response.Cancel"/>.</summary>
            OkCancel,
            OKCancel = OkCancel,
            OK_CANCEL = OkCancel,
            OkayCancel = OkCancel,
            Okay_Cancel = OkCancel,

            /// <summary>
            /// "Yes", "No" and "Cancel": Yes and No answer <see cref="Response.Yes"/> and <see cref="Response.No"/>;
            /// Cancel closes the dialog without calling back (its callers take any other answer for an error).
            /// </summary>
            YES_NO_CANCEL,
            ThreeButtonModal = YES_NO_CANCEL
        }

        /// <summary>
        /// A dialog's answer. The screens name the same answer differently; names of one answer share its value.
        /// </summary>
        public enum Response
        {
            /// <summary>Not answered yet.</summary>
            None = 0,

            /// <summary>The affirmative answer; the first button of a custom or input dialog.</summary>
            Yes,
            YES = Yes,
            ConfirmYes = Yes,
            /// <summary>
            /// Confirm is Yes, so a ConfirmCancel dialog's Confirm answers the same as a YesNo
            /// dialog's Yes.
            /// </summary>
            Confirm = Yes,
            OkYesQuit = Yes,
            PRIMARY = Yes,
            A = Yes,
            /// <summary>
            /// A and Custom1 are Yes too: a custom dialog's first button is indistinguishable from
            /// Yes.
            /// </summary>
            Custom1 = Yes,

            /// <summary>The negative answer; the second button of a custom or input dialog.</summary>
            No,
            NO = No,
            ConfirmNo = No,
            /// <summary>
            /// Cancel is No, so a caller can't tell a Cancel button from a No button by the answer.
            /// For this reason YES_NO_CANCEL's Cancel answers None instead.
            /// </summary>
            Cancel = No,
            CANCEL = No,
            OkNoContinue = No,
            TERTIARY = No,
            B = No,

            /// <summary>The acknowledging answer of a notice or of an OK/Cancel dialog.</summary>
            Ok,
            OK = Ok,
            Okay = Ok,

            /// <summary>The third button of a custom dialog.</summary>
            C
        }

        private const int ButtonCount = 3;

        private static ModalDialog instance;

        private Text titleText;
        private Text messageText;
        private InputField inputField;
        private Toggle toggle;
        private Text toggleLabel;
        private readonly Button[] buttons = new Button[ButtonCount];
        private readonly Text[] buttonLabels = new Text[ButtonCount];
        private readonly Response[] buttonResponses = new Response[ButtonCount];

        private Action<Response> answerCallback;
        private bool closeAfterCallback;
        private bool answered;
        private int showCount;

        private struct ButtonSpec
        {
            public readonly string Label;
            public readonly Response Response;

            public ButtonSpec(string label, Response response)
            {
                Label = label;
                Response = response;
            }
        }

        private static ModalDialog Instance
        {
            get
            {
                // Unity's == treats a destroyed dialog as null, so a dialog lost with its scene is
                // rebuilt here instead of used.
                if (instance == null)
                {
                    // The overlay canvas draws over the scene, and the raycaster lets the buttons
                    // receive clicks.
                    GameObject host = new GameObject("ModalDialog", typeof(Canvas), typeof(GraphicRaycaster));
                    host.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
                    // Initialize is what assigns instance; the getter relies on it.
                    host.AddComponent<ModalDialog>().Initialize();
                }

                return instance;
            }
        }

        /// <summary>Makes this the app's dialog, builds its parts and hides it.</summary>
        public void Initialize()
        {
            instance = this;
            // A missing title means the parts aren't built yet; a second Initialize reuses them.
            if (titleText == null)
            {
                Build();
            }

            answerCallback = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows a dialog with the buttons of <paramref name="mode"/>; a click calls <paramref name="callback"/> with
        /// the button's answer. <paramref name="buttonLabels"/>, if given, replace the mode's labels in order.
        /// The dialog closes before the callback runs, unless <paramref name="unlockAfterDone"/>: then it stays up,
        /// its buttons locked, while the callback runs, and closes once it returns (unless the callback showed
        /// another dialog).
        /// </summary>
        public static void ShowSimpleModal(Mode mode, string title, string message, Action<Response> callback = null,
            string[] buttonLabels = null, bool unlockAfterDone = false)
        {
            // ButtonsFor returns a new array each call, so replacing its entries affects this
            // dialog only.
            ButtonSpec[] specs = ButtonsFor(mode);
            if (buttonLabels != null)
            {
                for (int i = 0; i < specs.Length && i < buttonLabels.Length; i++)
                {
                    if (!string.IsNullOrEmpty(buttonLabels[i]))
                    {
                        // The label changes and the answer stays. A null or empty entry keeps the
                        // mode's label, and labels beyond the mode's buttons are dropped.
                        specs[i] = new ButtonSpec(buttonLabels[i], specs[i].Response);
                    }
                }
            }

            Instance.Show(title, message, specs, false, InputField.ContentType.Standard, null, null, callback, unlockAfterDone);
        }

        /// <summary>
        /// Shows a dialog with up to three buttons labelled by the caller (a null or empty label shows no button);
        /// they answer <see cref="Response.A"/>, <see cref="Response.B"/> and <see cref="Response.C"/>.
        /// </summary>
        public static void ShowCustomSimpleModal(string title, string message, string buttonA, string buttonB, string buttonC,
            Action<Response> callback)
        {
            ButtonSpec[] all =
            {
                new ButtonSpec(buttonA, Response.A),
                new ButtonSpec(buttonB, Response.B),
                new ButtonSpec(buttonC, Response.C)
            };
            // Empty labels are removed and the rest close up: with buttonA empty, B's label takes
            // the first slot and still answers B.
            ButtonSpec[] specs = Array.FindAll(all, spec => !string.IsNullOrEmpty(spec.Label));
            Instance.Show(title, message, specs, false, InputField.ContentType.Standard, null, null, callback, false);
        }

        /// <summary>
        /// Shows a dialog with an input field and the labels of <paramref name="mode"/>'s buttons. The first button
        /// submits (<see cref="Response.Yes"/>), the second cancels (<see cref="Response.No"/>); either way the
        /// callback gets the text typed.
        /// </summary>
        public static void ShowInputModal(Mode mode, string title, string message, Action<Response, string> callback,
            string initialText = null, InputField.ContentType contentType = InputField.ContentType.Standard)
        {
            ModalDialog dialog = Instance;
            // The text is read when a button is clicked. Close only hides the dialog, so the field
            // still holds the text although the dialog closes before the callback.
            dialog.Show(title, message, InputButtons(mode), true, contentType, initialText, null,
                response => callback?.Invoke(response, dialog.inputField.text), false);
        }

        /// <summary>
        /// Shows a dialog with an input field, a toggle labelled <paramref name="toggleLabel"/> (off at first), and
        /// "OK" (<see cref="Response.Yes"/>) and "Cancel" (<see cref="Response.Cancel"/>) buttons; the callback gets
        /// the answer, the text typed and the toggle's state.
        /// </summary>
        public static void ShowInputToggleModal(string title, string message, string toggleLabel,
            Action<Response, string, bool> callback)
        {
            ModalDialog dialog = Instance;
            dialog.Show(title, message, InputButtons(Mode.OkCancel), true, InputField.ContentType.Standard, null, toggleLabel,
                response => callback?.Invoke(response, dialog.inputField.text, dialog.toggle.isOn), false);
        }

        /// <summary>
        /// As the other form, for a callback that works asynchronously; an exception it ends with is logged.
        /// </summary>
        public static void ShowInputToggleModal(string title, string message, string toggleLabel,
            Func<Response, string, bool, Task> callback)
        {
            // The dialog calls an Action and can't await the task, so an exception ending it is
            // caught and logged here.
            Action<Response, string, bool> run = async (response, text, isOn) =>
            {
                try
                {
                    await callback(response, text, isOn);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            };
            ShowInputToggleModal(title, message, toggleLabel, run);
        }

        /// <summary>Closes the dialog showing, if any, without calling back.</summary>
        public static void CloseCurrentModal()
        {
            if (instance != null)
            {
                instance.Close();
            }
        }

        private static ButtonSpec[] ButtonsFor(Mode mode)
        {
            switch (mode)
            {
                case Mode.Ok:
                    return new[] { new ButtonSpec("OK", Response.Ok) };
                case Mode.Close:
                    return new[] { new ButtonSpec("Close", Response.Ok) };
                case Mode.Yes:
                    return new[] { new ButtonSpec("Yes", Response.Yes) };
                case Mode.NoButton:
                    // No buttons: only CloseCurrentModal or the next Show removes this dialog.
                    return new ButtonSpec[0];
                case Mode.YesNo:
                    return new[] { new ButtonSpec("Yes", Response.Yes), new ButtonSpec("No", Response.No) };
                case Mode.ConfirmCancel:
                    return new[] { new ButtonSpec("Confirm", Response.Confirm), new ButtonSpec("Cancel", Response.Cancel) };
                case Mode.AbortCancel:
                    return new[] { new ButtonSpec("Abort", Response.Yes), new ButtonSpec("Cancel", Response.No) };
                case Mode.YesCancelled:
                    return new[] { new ButtonSpec("Yes", Response.Yes), new ButtonSpec("Cancel", Response.Cancel) };
                case Mode.OkCancel:
                    return new[] { new ButtonSpec("OK", Response.Ok), new ButtonSpec("Cancel", Response.Cancel) };
                case Mode.YES_NO_CANCEL:
                    return new[]
                    {
                        new ButtonSpec("Yes", Response.Yes),
                        new ButtonSpec("No", Response.No),
                        new ButtonSpec("Cancel", Response.None)
                    };
                default:
                    // Aliases land on the cases above; only a value outside the enum, cast from an
                    // int, gets here.
                    throw new ArgumentException($"Unexpected {nameof(Mode)}: {mode}", nameof(mode));
            }
        }

        // An input dialog keeps the mode's labels; its first button submits and its second cancels.
        private static ButtonSpec[] InputButtons(Mode mode)
        {
            ButtonSpec[] specs = ButtonsFor(mode);
            // One answer per slot for at most three buttons; a third button answers None and
            // closes without calling back. A mode with no buttons gives an input dialog that can't
            // be answered.
            Response[] answers = { Response.Yes, Response.No, Response.None };
            for (int i = 0; i < specs.Length; i++)
            {
                specs[i] = new ButtonSpec(specs[i].Label, answers[i]);
            }

            return specs;
        }

        private void Show(string title, string message, ButtonSpec[] specs, bool withInput, InputField.ContentType contentType,
            string initialText, string toggleText, Action<Response> callback, bool unlockAfterDone)
        {
            // ButtonClicked compares this count before and after the callback to tell whether the
            // callback showed another dialog.
            showCount++;
            answered = false;
            answerCallback = callback;
            closeAfterCallback = unlockAfterDone;

            titleText.text = title ?? "";
            messageText.text = message ?? "";

            inputField.gameObject.SetActive(withInput);
            inputField.contentType = contentType;
            inputField.text = initialText ?? "";

            toggle.gameObject.SetActive(toggleText != null);
            toggle.isOn = false;
            toggleLabel.text = toggleText ?? "";

            for (int i = 0; i < ButtonCount; i++)
            {
                bool used = i < specs.Length;
                buttons[i].gameObject.SetActive(used);
                // Buttons locked by an earlier unlockAfterDone click are released.
                buttons[i].interactable = true;
                buttonLabels[i].text = used ? specs[i].Label : "";
                buttonResponses[i] = used ? specs[i].Response : Response.None;
            }

            transform.SetAsLastSibling();
            gameObject.SetActive(true);
            if (withInput)
            {
                inputField.ActivateInputField();
            }
        }

        private void ButtonClicked(int index)
        {
            // One answer per show: a second click before the dialog closes, or a click after it
            // closed, is ignored.
            if (answered || !gameObject.activeInHierarchy)
            {
                return;
            }

            answered = true;
            Response response = buttonResponses[index];
            Action<Response> callback = response == Response.None ? null : answerCallback;
            // Read before the callback, which may show another dialog and overwrite both fields.
            bool closeAfter = closeAfterCallback;
            int shown = showCount;

            if (closeAfter)
            {
                foreach (Button button in buttons)
                {
                    button.interactable = false;
                }
            }
            else
            {
                // Closing first lets the callback show another dialog without a later Close hiding
                // it.
                Close();
            }

            try
            {
                callback?.Invoke(response);
            }
            finally
            {
                // A throwing callback still closes the dialog, and the exception propagates. If
                // the callback showed another dialog, that one stays up.
                if (closeAfter && showCount == shown)
                {
                    Close();
                }
            }
        }

        private void Close()
        {
            // A hidden dialog keeps no callback, so nothing it captured is held or called later.
            answerCallback = null;
            gameObject.SetActive(false);
        }

        private void Build()
        {
            RectTransform root = transform as RectTransform;
            if (root == null)
            {
                root = gameObject.AddComponent<RectTransform>();
            }

            // Anchors at the corners with a zero size delta stretch the dialog over the whole
            // canvas.
            root.anchorMin = Vector2.zero;
            root.anchorMax = Vector2.one;
            root.sizeDelta = Vector2.zero;

            titleText = CreatePart<Text>("Title", new Vector2(0.1f, 0.75f), new Vector2(0.9f, 0.9f));
            messageText = CreatePart<Text>("Message", new Vector2(0.1f, 0.45f), new Vector2(0.9f, 0.75f));
            inputField = CreatePart<InputField>("Input", new Vector2(0.1f, 0.35f), new Vector2(0.9f, 0.45f));
            // The field draws its text through this child component.
            Text inputText = CreateChild<Text>(inputField.transform, "Text", Vector2.zero, Vector2.one);
            inputField.textComponent = inputText;
            toggle = CreatePart<Toggle>("Toggle", new Vector2(0.1f, 0.25f), new Vector2(0.9f, 0.35f));
            toggleLabel = CreateChild<Text>(toggle.transform, "Label", Vector2.zero, Vector2.one);

            for (int i = 0; i < ButtonCount; i++)
            {
                // A copy per pass: otherwise the listeners would share the loop variable, and all
                // of them would get 3.
                int index = i;
                // Buttons are 0.25 wide and 0.27 apart: left edges 0.1, 0.37, 0.64, right edges
                // 0.35, 0.62, 0.89, leaving gaps of 0.02.
                float left = 0.1f + 0.27f * i;
                buttons[i] = CreatePart<Button>("Button" + (char)('A' + i), new Vector2(left, 0.1f), new Vector2(left + 0.25f, 0.2f));
                buttonLabels[i] = CreateChild<Text>(buttons[i].transform, "Label", Vector2.zero, Vector2.one);
                buttons[i].onClick.AddListener(() => ButtonClicked(index));
            }
        }

        private T CreatePart<T>(string partName, Vector2 anchorMin, Vector2 anchorMax) where T : Component
        {
            return CreateChild<T>(transform, partName, anchorMin, anchorMax);
        }

        private static T CreateChild<T>(Transform parent, string childName, Vector2 anchorMin, Vector2 anchorMax) where T : Component
        {
            GameObject child = new GameObject(childName);
            RectTransform rectTransform = child.AddComponent<RectTransform>();
            rectTransform.SetParent(parent, false);
            rectTransform.anchorMin = anchorMin;
            rectTransform.anchorMax = anchorMax;
            // With a zero size delta the child fills exactly its anchor rectangle within the
            // parent.
            rectTransform.sizeDelta = Vector2.zero;
            return child.AddComponent<T>();
        }
    }
}
