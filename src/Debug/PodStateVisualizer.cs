/*
 * Debug screen for talking to serial devices by hand. On start it opens the first two system
 * serial ports at 19200 baud into panels A and B, and disables a panel when its port is missing or
 * fails to open. Each frame, pressing Enter sends any non-empty input line with CRLF, and incoming
 * bytes are appended to the matching output window. A button reads a tone level at 250 from a
 * sound level meter and appends it to panel B.
 */
using RALNOFEN.Settings;
using Integrations.SLM;
using System.IO.Ports;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Stimuli.Pod
{
    public class PodStateVisualizer : MonoBehaviour
    {
        [SerializeField]
        private Text titleA, titleB;
        [SerializeField]
        private Text outputWindowA, outputWindowB;
        [SerializeField]
        private InputField inputWindowA, inputWindowB;
        [SerializeField]
        private Button getLevelButton;

        /// <summary>
        /// Either port stays null when missing or failed; `Update` checks for null before reading.
        /// </summary>
        private SerialPort portA, portB;
        /// <summary>
        /// Created and connected on the first button press, then reused.
        /// </summary>
        private SoundLevelMeter slm = null;

        private void Awake()
        {
            getLevelButton.onClick.AddListener(GetLevel);
        }
        void Start()
        {
            // Populate the COM ports:
            string[] ports = SerialPort.GetPortNames();

            try
            {
                // Ports are taken in whatever order `GetPortNames` returns them.
                if (ports.Length > 0)
                {
                    titleA.text = ports[0];

                    portA = new SerialPort(ports[0], 19200);
                    portA.Open();
                }
                else
                {
                    titleA.text = "Disabled";

                    inputWindowA.interactable = false;
                }
            }
            catch
            {
                portA = null;

                titleA.text = "Disabled";
                inputWindowA.interactable = false;
            }

            try
            {
                if (ports.Length > 1)
                {
                    titleB.text = ports[1];

                    portB = new SerialPort(ports[1], 19200);
                    portB.Open();
                }
                else
                {
                    titleB.text = "Disabled";

                    inputWindowB.interactable = false;
                }
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex);

                portB = null;

                titleB.text = "Disabled";
                inputWindowB.interactable = false;
            }
        }
        void Update()
        {
            // If they press Enter, then send the message and clear the input window:
            if (Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrWhiteSpace(inputWindowA.text))
            {
                SendCOMMessageA(inputWindowA.text);

                inputWindowA.text = "";

                // Refocusing the field lets the user type the next line without clicking.
                inputWindowA.Select();
                inputWindowA.ActivateInputField();
            }
            if (Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrWhiteSpace(inputWindowB.text))
            {
                SendCOMMessageB(inputWindowB.text);

                inputWindowB.text = "";

                inputWindowB.Select();
                inputWindowB.ActivateInputField();
            }

            // Pull information from the ports:
            if (portA != null && portA.BytesToRead > 0)
            {
                // Reads exactly the bytes available now and decodes them as UTF-8; a chunk is
                // shown as soon as it arrives, even if a line is incomplete.
                byte[] buffer = new byte[portA.BytesToRead];
                portA.Read(buffer, 0, buffer.Length);
                string text = System.Text.Encoding.UTF8.GetString(buffer);
                
                // Carriage returns become newlines so that device output ending lines with CR
                // breaks correctly in the text box.
                outputWindowA.text += text.Replace('\r', '\n');

                // A normalized position of (0,0) scrolls to the bottom, keeping the latest output
                // visible.
                outputWindowA.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, 0);
            }

            if (portB != null && portB.BytesToRead > 0)
            {
                byte[] buffer = new byte[portB.BytesToRead];
                portB.Read(buffer, 0, buffer.Length);
                string text = System.Text.Encoding.UTF8.GetString(buffer);

                outputWindowB.text += text.Replace('\r', '\n');

                outputWindowB.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, 0);
            }
        }

        private void SendCOMMessageA(string message)
        {
            // Each typed line is terminated with CRLF before being written.
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(message + "\r\n");
            portA.Write(buffer, 0, buffer.Length);
        }
        private void SendCOMMessageB(string message)
        {
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(message + "\r\n");
            portB.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Runs as an `async void` button handler, so exceptions from connecting or reading are not
        /// awaited by any caller. The cancellation source is never cancelled.
        /// </summary>
        private async void GetLevel()
        {
            CancellationTokenSource cancelToken = new CancellationTokenSource();

            if (slm == null)
            {
                slm = new SoundLevelMeter("192.168.254.95", "admin", "PASSWORD_PLACEHOLDER", true);
                await slm.Connect("Channel1", cancelToken.Token);
            }

            // Asks the meter for the level at 250, passing 5 and the token; the result is shown in
            // panel B.
            double level = await slm.GetToneLevelSPL(250, 5, cancelToken.Token);

            // Visualize it:
            outputWindowB.text += $"Freq {250} level: {level}\n";

            outputWindowB.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, 0);
        }
    }
}
