/*
 * Drives ModalDialog, QuitPanel, the panel translators and PsuedoButton through clicks, typing and
 * frame steps on GameObjects built in code, then checks the callbacks and visible state that
 * result. Each test starts from Player.Reset and a fresh Modal object holding an initialized
 * ModalDialog; the static Show methods are expected to fill that object, and the private helpers
 * read it back through its Text, Button, Toggle and InputField children. Panel tests step frames
 * through Player inside InFrameLoop so that lerps and async callbacks run, then give back the test
 * thread's synchronization context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvvoNex;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    // These tests drive the stand-in's single frame loop, so they run apart from the other tests that share it.
    [Collection("ProgramEnvironment")]
    public class PanelTests : IDisposable
    {
        /// <summary>
        /// Passed to every LerpHandler.Activate, and Player.Run(FlipTime) runs exactly that long,
        /// so each lerp has reached its end by the asserts.
        /// </summary>
        private const float FlipTime = 0.3f;

        /// <summary>
        /// The dialog every static Show call is read through; a new one is made for each test.
        /// </summary>
        private readonly GameObject dialogObject;

        public PanelTests()
        {
            Player.Reset();
            dialogObject = new GameObject("Modal");
            // Initialize is called before any test shows a modal.
            dialogObject.AddComponent<ModalDialog>().Initialize();
        }

        public void Dispose()
        {
            Player.Reset();
        }

        // ---- Modal dialogs ----

        [Fact]
        public void ModesButtonAnswersTheCallbackAndCloses()
        {
            var answers = new List<ModalDialog.Response>();
            // In AbortCancel mode, Abort is expected to answer Yes, close the dialog and deliver
            // exactly one answer.
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.AbortCancel, "Title", "Message", answers.Add);

            Assert.Equal("Title", ShownTexts().First());
            // Click returns true when it reached a clickable object.
            Assert.True(HostInput.Click(ShownButton("Abort")));

            Assert.Equal(new[] { ModalDialog.Response.Yes }, answers);
            Assert.False(dialogObject.activeSelf);
        }

        [Fact]
        public void QuitPanelConfirmRunsTheQuitAndCancelDoesNot()
        {
            var elements = new GameObject("QuitElements").AddComponent<QuitPanelViewElements>();
            int quits = 0;
            var quitPanel = new QuitPanel();
            quitPanel.Present(true, elements, () => quits++);

            // The quit button opens a confirmation; Cancel leaves the count at 0 and the panel
            // active, and Confirm runs the action once and hides the panel.
            HostInput.Click(elements.btnQuit.gameObject);
            HostInput.Click(ShownButton("Cancel"));
            Assert.Equal(0, quits);
            Assert.True(elements.gameObject.activeSelf);

            HostInput.Click(elements.btnQuit.gameObject);
            HostInput.Click(ShownButton("Confirm"));
            Assert.Equal(1, quits);
            Assert.False(elements.gameObject.activeSelf);
        }

        [Fact]
        public void CustomModalShowsItsLabelledButtonsAnsweringABAndC()
        {
            var answers = new List<ModalDialog.Response>();
            // An empty third label gives only two buttons; Keep, the second, answers B, and Three
            // answers C.
            ModalDialog.ShowCustomSimpleModal("Clear?", "Clear the drawing?", "Clear", "Keep", "", answers.Add);
            Assert.Equal(new[] { "Clear", "Keep" }, ShownButtonLabels());
            HostInput.Click(ShownButton("Keep"));

            ModalDialog.ShowCustomSimpleModal("Pick", "Pick one", "One", "Two", "Three", answers.Add);
            HostInput.Click(ShownButton("Three"));

            Assert.Equal(new[] { ModalDialog.Response.B, ModalDialog.Response.C }, answers);
        }

        [Fact]
        public void InputModalSubmitsTheTypedTextWithYesAndCancelsWithNo()
        {
            var answers = new List<(ModalDialog.Response, string)>();
            ModalDialog.ShowInputModal(ModalDialog.Mode.OkCancel, "Edit Session", "Enter new session number.",
                (response, text) => answers.Add((response, text)), null, InputField.ContentType.IntegerNumber);
            Assert.True(HostInput.Type(ShownInput(), "3"));
            HostInput.Click(ShownButton("OK"));

            ModalDialog.ShowInputModal(ModalDialog.Mode.OkCancel, "Start Session", "Password?",
                (response, text) => answers.Add((response, text)), "secret", InputField.ContentType.Password);
            HostInput.Click(ShownButton("Cancel"));

            Assert.Equal(new[] { (ModalDialog.Response.Yes, "3"), (ModalDialog.Response.No, "secret") }, answers);
        }

        [Fact]
        public void InputToggleModalPassesTheTextAndTheToggle()
        {
            var answers = new List<(ModalDialog.Response, string, bool)>();
            ModalDialog.ShowInputToggleModal("Download Battery", "Enter the name", "Force Refresh",
                (response, text, toggled) => answers.Add((response, text, toggled)));
            // Single requires exactly one toggle, whose label must be the given toggle text.
            Toggle toggle = dialogObject.GetComponentsInChildren<Toggle>().Single();
            Assert.Equal("Force Refresh", toggle.GetComponentInChildren<Text>().text);

            HostInput.Type(ShownInput(), "Hearing");
            // Clicking the toggle turns it on, so the callback receives true.
            HostInput.Click(toggle.gameObject);
            HostInput.Click(ShownButton("OK"));

            Assert.Equal(new[] { (ModalDialog.Response.Yes, "Hearing", true) }, answers);
        }

        [Fact]
        public void InputToggleModalAwaitsAnAsynchronousCallback()
        {
            var answers = new List<(ModalDialog.Response, string)>();
            ModalDialog.ShowInputToggleModal("Download Battery", "Enter the name of the Server Code", "Force Refresh",
                async (response, text, toggled) =>
                {
                    // The continuation after Yield is posted to the current synchronization
                    // context, so the click and a Player.Step both run inside InFrameLoop for the
                    // answer to be listed by the assert.
                    await System.Threading.Tasks.Task.Yield();
                    answers.Add((response, text));
                });
            HostInput.Type(ShownInput(), "Study7");
            InFrameLoop(() =>
            {
                HostInput.Click(ShownButton("Cancel"));
                Player.Step();
            });

            // Cancel here answers CANCEL and still passes the typed text.
            Assert.Equal(new[] { (ModalDialog.Response.CANCEL, "Study7") }, answers);
        }

        [Fact]
        public void ClosingWithoutAnAnswerCallsNoCallback()
        {
            var answers = new List<ModalDialog.Response>();
            // NoButton shows no buttons; CloseCurrentModal hides the dialog without calling back.
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.NoButton, "Server Battery", "Loading next trials...", answers.Add);
            Assert.Empty(ShownButtonLabels());
            ModalDialog.CloseCurrentModal();
            Assert.False(dialogObject.activeSelf);

            ModalDialog.ShowSimpleModal(ModalDialog.Mode.ThreeButtonModal, "Unsaved Changes", "Save first?", answers.Add);
            // The three-button dialog's Cancel also closes without any answer, so the list stays
            // empty.
            HostInput.Click(ShownButton("Cancel"));
            Assert.False(dialogObject.activeSelf);

            Assert.Empty(answers);
        }

        [Fact]
        public void CallbackMayShowTheNextDialog()
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Save?", "Save the battery?",
                _ => ModalDialog.ShowSimpleModal(ModalDialog.Mode.INFORM, "Saved", "Your battery has been saved."),
                unlockAfterDone: true);
            HostInput.Click(ShownButton("Yes"));
            // The callback's INFORM dialog is shown in the same object, so its title and message
            // are what the helpers now read.
            Assert.Equal(new[] { "Saved", "Your battery has been saved." }, ShownTexts().Take(2));

            bool shownDuringCallback = false;
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Quit?", "Quit the battery?",
                _ => shownDuringCallback = dialogObject.activeSelf, unlockAfterDone: true);
            HostInput.Click(ShownButton("No"));
            Assert.True(shownDuringCallback);
            Assert.False(dialogObject.activeSelf);
        }

        // ---- Panels ----

        [Fact]
        public void TranslatorMovesAPanelOutToTheAxisEndAndBackToRest()
        {
            Axis axis = new GameObject("Axis").AddComponent<Axis>();
            CopyPanel panel = NewPanel("Panel");
            // Focus is acquired before the lerp is activated.
            panel.FocusAcquired();

            panel.LerpHandler.Activate(FlipTime, new ModePanelTranslator(Direction.Up, axis, Orientation.Superior, 10f));
            // After a single frame, the panel must be part way up, strictly between its rest place
            // and Screen.height.
            InFrameLoop(Player.Step);
            float early = panel.RectTransform.localPosition.y;
            InFrameLoop(() => Player.Run(FlipTime));
            Assert.InRange(early, 0.01f, Screen.height - 0.01f);
            // A full FlipTime ends the move exactly one screen height up, changing y only.
            Assert.Equal(new Vector3(0f, Screen.height, 0f), panel.RectTransform.localPosition);

            // Down toward Inferior brings the panel back to zero over the same time.
            panel.LerpHandler.Activate(FlipTime, new ModePanelTranslator(Direction.Down, axis, Orientation.Inferior, 10f));
            InFrameLoop(() => Player.Run(FlipTime));
            Assert.Equal(Vector3.zero, panel.RectTransform.localPosition);
        }

        [Fact]
        public void SwapPassesFocusFromTheOutgoingCopyToTheIncomingPanel()
        {
            Axis axis = new GameObject("Axis").AddComponent<Axis>();
            CopyPanel copy = NewPanel("Copy");
            CopyPanel incoming = NewPanel("Incoming");
            var lostFocus = new List<ModePanel>();

            // The copy takes its snapshot before gaining focus and starting to leave.
            copy.TakeSnapshot();
            copy.FocusAcquired();
            Assert.True(copy.gameObject.activeSelf);
            copy.LerpHandler.Activate(FlipTime, new ModePanelTranslator(Direction.Up, axis, Orientation.Inferior, 10f),
                null, panel => { lostFocus.Add(panel); panel.FocusLost(); });
            incoming.FocusAcquired();
            var arrival = new ModePanelTranslator(Direction.Down, axis, Orientation.Superior, 10f);
            incoming.LerpHandler.Activate(FlipTime, arrival);
            // CallAction(0f) puts the incoming panel at the start of its path, a screen height
            // above, before any frame runs.
            arrival.CallAction(0f);
            Assert.Equal(new Vector3(0f, Screen.height, 0f), incoming.RectTransform.localPosition);

            InFrameLoop(() => Player.Run(FlipTime));

            Assert.Equal(new ModePanel[] { copy }, lostFocus);
            Assert.False(copy.gameObject.activeSelf);
            // The copy finishes a screen height below its rest place and inactive, while the
            // incoming panel rests at zero.
            Assert.Equal(new Vector3(0f, -Screen.height, 0f), copy.RectTransform.localPosition);
            Assert.True(incoming.gameObject.activeSelf);
            Assert.Equal(Vector3.zero, incoming.RectTransform.localPosition);
        }

        [Fact]
        public void PsuedoButtonTakesATapOnlyWhileItTakesAnAnswer()
        {
            PsuedoButton button = new GameObject("Alt1").AddComponent<PsuedoButton>();
            int taps = 0;
            button.onClick += () => taps++;

            // Only one tap is expected to count: the first after BeginResponse(true); taps during
            // the ITI, after BeginResponse(false) and after the counted one do not.
            button.BeginITI();
            HostInput.Click(button.gameObject);
            button.BeginResponse(false);
            HostInput.Click(button.gameObject);
            button.BeginResponse(true);
            HostInput.Click(button.gameObject);
            HostInput.Click(button.gameObject);

            Assert.Equal(1, taps);
        }

        // Runs the action as the frame loop would, its async continuations included, then gives the test thread its
        // own synchronization context back.
        private static void InFrameLoop(Action action)
        {
            // Kept so the finally can give it back even if the action throws.
            SynchronizationContext previous = SynchronizationContext.Current;
            try
            {
                Player.Install();
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        // A panel inside a full-screen canvas, at rest at the canvas's centre.
        private static CopyPanel NewPanel(string name)
        {
            // SetParent with false leaves the panel's local position at zero under the canvas, its
            // place at rest.
            RectTransform canvas = new GameObject("Canvas").AddComponent<RectTransform>();
            var panelObject = new GameObject(name);
            panelObject.transform.SetParent(canvas, false);
            return panelObject.AddComponent<CopyPanel>();
        }

        private IEnumerable<string> ShownTexts()
        {
            // Texts under buttons or toggles are skipped, so the title comes first, followed by
            // the message.
            return dialogObject.GetComponentsInChildren<Text>()
                .Where(text => text.GetComponentInParent<Button>() == null && text.GetComponentInParent<Toggle>() == null)
                .Select(text => text.text);
        }

        private IEnumerable<string> ShownButtonLabels()
        {
            // Each button's first child Text is taken as its label.
            return dialogObject.GetComponentsInChildren<Button>().Select(button => button.GetComponentInChildren<Text>().text);
        }

        private GameObject ShownButton(string label)
        {
            // Single requires exactly one button with that label.
            return dialogObject.GetComponentsInChildren<Button>()
                .Single(button => button.GetComponentInChildren<Text>().text == label).gameObject;
        }

        private GameObject ShownInput()
        {
            // Single requires exactly one input field in the dialog.
            return dialogObject.GetComponentsInChildren<InputField>().Single().gameObject;
        }
    }
}
