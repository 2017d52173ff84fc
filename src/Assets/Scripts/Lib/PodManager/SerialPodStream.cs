/*
 * Drives a line-based text protocol with a device over a serial port and keeps a local copy of the
 * device's settings. Callers queue a command and register a pending entry. One background loop
 * writes each queued command with a carriage return, then reads bytes and splits them into lines.
 * It groups lines until a '>' marker and hands each group to the oldest pending entry whose
 * pattern matches the group's first line, or else to the unsolicited-message callback. Initialize
 * must run after construction: it starts the loop, performs the INIT/WAKE handshake, reads all
 * settings, writes starting values and starts a periodic SS=0 exchange.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RALNOFEN.Utility;
using UnityEngine;

namespace Stimuli.Pod
{
    /// <summary>
    /// Owns the port, the writer and the communication task. Setting changes update the public
    /// properties before the command is sent, and restore them if no matching echo comes back.
    /// </summary>
    public class SerialPodStream : ISerialPodStream, IDisposable
	{
		/// <summary>
		/// Command strings written to the device by Initialize during the handshake.
		/// </summary>
		private static class Messages
		{
			public const string Initialize = "INIT";
			public const string Wake = "WAKE";
			public const string Mode = "MODE";
			public const string Sync = "SS=0";
			public const string Help = "HELP";
			public const string Info = "INFO";
		}

		/// <summary>
		/// Replies compared against during the handshake. UnknownCommand also matters in matching:
		/// a '?' first line counts as a reply to any pending command in
		/// PendingMessage.MatchesResponsePattern.
		/// </summary>
		private static class Responses
		{
			public const string InitializeSuccess = "INITOK";
			public const string InitializeIdle = "IDLE";
			public const string WakeSuccess = "READY";
			public const string SyncResponse = "SS=0";
			public const string UnknownCommand = "?";
		}

		/// <summary>
		/// Local mirror of device settings. These are defaults until LoadState overwrites them from
		/// the HELP reply. UpdateValue is the only writer and GetValue the matching reader;
		/// booleans travel on the wire as 0 or 1.
		/// </summary>
		public int FirmwareVersion { get; private set; }
		public bool RightMute { get; private set; } = true;
		public bool LeftMute { get; private set; } = true;
		public bool RightPulsing { get; private set; }
		public bool LeftPulsing { get; private set; }
		public PodAudioSource RightSource { get; private set; } = PodAudioSource.Oscillator;
		public PodAudioSource LeftSource { get; private set; } = PodAudioSource.Oscillator;
		public int RightAttenuation { get; private set; } = 350;
		public int LeftAttenuation { get; private set; } = 350;
		public int RightFilterType { get; private set; }
		public int LeftFilterType { get; private set; }
		public int RightPreampGain { get; private set; } = 20;
		public int LeftPreampGain { get; private set; } = 20;
		public int RightFilterFreq { get; private set; } = 1000;
		public int LeftFilterFreq { get; private set; } = 1000;
		public int SineFreq { get; private set; } = 1000;
		public bool MicSelectEna { get; private set; }
		public int MemoryStoreIndex { get; private set; }
		public int MemoryStoreValue { get; private set; }
		public bool MemoryAutoIndex { get; private set; }
		public int SetSync { get; private set; }
		public int PulsePresentTime { get; private set; } = 50;      // Default present time is 50ms
		public int PulseMuteTime { get; private set; } = 50;          // Default mute time is 50ms
		public int LowerAttenuationLimit { get; private set; }
		public int UpperAttenuationLimit { get; private set; } = 1599;
		public int SineFreqCal { get; private set; }
		public int RightFreqCal { get; private set; }
		public int LeftFreqCal { get; private set; }
		public int RightVUMeter { get; private set; }
		public int LeftVUMeter { get; private set; }
		public int DialCount { get; private set; }
		public int KeysRead { get; private set; }
		public int DialReset { get; private set; }

        /// <summary>
        /// Created on first use, so no log file is opened unless a file write actually happens.
        /// Spaces in the port name become underscores in the log name.
        /// </summary>
        private LocalLogger Logger => _logger ??= new LocalLogger("PodLogs", serialPort.Replace(' ', '_'));

        #region Fields

        /// <summary>
        /// Filled from any caller thread by the Send methods. CheckOutgoingMessages on the
        /// communication loop drains it one string per call.
        /// </summary>
        private readonly ConcurrentQueue<string> messagesToSend = new ConcurrentQueue<string>();
        /// <summary>
        /// Holds unsolicited line groups, joined with '\n', only while interceptMessages is set
        /// during the handshake.
        /// </summary>
        private readonly ConcurrentQueue<string> interceptedMessages = new ConcurrentQueue<string>();
        /// <summary>
        /// Commands awaiting a reply, in send order. It is always used under its own lock because
        /// callers add entries and the loop removes them. Order matters because
        /// HandleIncomingMessage gives a group to the first match.
        /// </summary>
        private readonly List<PendingMessage> pendingMessages = new List<PendingMessage>();
        /// <summary>
        /// Lines of the response group being built. They are kept across reads until a '&gt;' at
        /// the start of a line dispatches them together.
        /// </summary>
        private readonly List<string> messageAccumulationBuffer = new List<string>(100);
        /// <summary>
        /// Cancelled by WaitForCleanup to stop StartPinger's delay loop.
        /// </summary>
        private readonly CancellationTokenSource pingerCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Raw received bytes. Only the first readBufferIndex bytes are valid, and between passes
        /// they hold an unterminated trailing line.
        /// </summary>
        private readonly byte[] readBuffer = new byte[READ_BUFFER_SIZE];

        private SerialPort podPort;
        private StreamWriter podWriter;
        private LocalLogger _logger;
        private readonly string serialPort;
        private readonly Action<string> messageReceived;
        private Task communicationTask;
        private bool disposedValue;
        /// <summary>
        /// Set true inside HandleCommunication and cleared by WaitForCleanup, CleanUp or the loop
        /// itself on repeated failure. Both the loop and the pinger stop when it is false.
        /// </summary>
        private bool running;
        /// <summary>
        /// Set once the loop gives up after too many exceptions; every Send method then throws
        /// instead of queuing.
        /// </summary>
        private bool messageThreadFailed;
        private bool interceptMessages;
        private bool exhaustiveLogging;

        /// <summary>
        /// Delays and timeouts in milliseconds as passed to Task.Delay or used for deadlines.
        /// EXCEPTION_TIME_THRESHOLD is instead compared with differences of Epoch.Time.
        /// </summary>
        private const int INIT_DELAY = 100;
        private const int READ_DELAY = 1;
        private const int EXCEPTION_DELAY = 500;
        private const int EXCEPTION_TIME_THRESHOLD = 30000;
        private const int EXCEPTION_COUNT_THRESHOLD = 5;
        private const int PING_DELAY = 30000;
        /// <summary>
        /// Upper length for one batched command built by UpdateStatesAsync, not counting the '\r'
        /// terminator.
        /// </summary>
        private const int MAX_CHARACTERS_PER_MESSAGE = 126;
        /// <summary>
        /// Default reply deadline for single-value updates and for the simple, string and
        /// synchronous sends.
        /// </summary>
        private const int READ_TIMEOUT_MS = 2000;

        private const int READ_BUFFER_SIZE = 8192;
        /// <summary>
        /// Count of valid bytes at the front of readBuffer, advanced by FetchNewData and reduced
        /// after CheckIncomingMessages consumes complete lines.
        /// </summary>
        private int readBufferIndex;

        #endregion Fields

        #region Construction / Initialization

        /// <summary>
        /// Opens the port at once but starts no communication; Initialize must follow. On any
        /// failure, the partly built port and writer are released and a new exception wrapping the
        /// cause is thrown.
        /// </summary>
        public SerialPodStream(string serialPort, int baudRate, Action<string> messageReceived, bool exhaustiveLogging)
        {
            this.serialPort = serialPort;
            this.messageReceived = messageReceived;
            this.exhaustiveLogging = exhaustiveLogging;
            try
            {
                LogDebug($"Instantiating SerialPort with port \"{serialPort}\", baudRate {baudRate} bps, and writeTimeout {3000} ms.");
                // WriteTimeout bounds each blocking write to 3000 ms. A timed-out write throws
                // inside the communication loop and counts toward its exception limit.
                podPort = new SerialPort(serialPort, baudRate) { WriteTimeout = 3000 };
                LogDebug("Opening serial port.");
                podPort.Open();
                LogDebug("Instantiating writer.");
                // AutoFlush pushes each Write straight to the port. CheckOutgoingMessages appends
                // '\r' itself, so NewLine only affects WriteLine calls.
                podWriter = new StreamWriter(podPort.BaseStream, Encoding.UTF8)
                {
                    NewLine = "\r",
                    AutoFlush = true
                };
            }
            catch (Exception e)
            {
                LogException(e, "Constructing SerialPodStream.");
                // podPort is still null when the SerialPort constructor itself threw, and then
                // there is nothing to release.
                if (podPort != null)
                {
                    CleanUp();
                }
                throw new Exception("Failed to connect", e);
            }
        }

        /// <summary>
        /// Clears running and cancels the pinger, then waits up to 3000 ms for the communication
        /// task to end. It throws if the task is still running. It does not close the port; CleanUp
        /// does that.
        /// </summary>
        private async Task WaitForCleanup()
        {
            running = false;
            pingerCancellationTokenSource.Cancel();
            // Task.WhenAny returns whichever task finishes first; if that is the delay, the loop
            // did not stop in time.
            if (await Task.WhenAny(communicationTask, Task.Delay(3000)) != communicationTask)
            {
                throw new Exception("Unable to cleanup SerialPodStream");
            }
        }

        /// <summary>
        /// Returns true after the handshake, state load and starting writes all finish. On no
        /// reply, a wrong reply or any exception, it stops the loop and returns false.
        /// </summary>
        public async Task<bool> Initialize()
        {
            try
            {
                /*
                 * Start communications thread
                 */
                messageThreadFailed = false;
                // The loop sets running itself. It first waits INIT_DELAY and flushes the port, so
                // the INIT queued below is written only after stale input is discarded.
                communicationTask = Task.Run(HandleCommunication);

                /* 
                 * Run the initialization handshake where we wait for the Pod to respond appropriately.
                 * If we don't receive the appropriate response in the expected period, we assume the
                 * Pod failed to initialize. The valid sequence of messages is as follows:
                 * 
                 * Unity:   "INIT"
                 * Pod:     "INITOK"         (Pod successfully initialized)
                 * 
                 * Unity:   "INIT"
                 * Pod:     "IDLE"           (Pod already initialized, but in sleep mode)
                 * Unity:   "WAKE"
                 * Pod:     "READY"          (Pod still initialized, just woke up from sleep mode)
                 * Unity:   "INIT"
                 * Pod:     "INITOK"         (Pod still initialized)
                 * 
                 * Unity:   "INIT"
                 * Pod:     "?'              (Pod already initialized, but is in the expected state later in the protocol.)
                 * Unity:   "INIT"
                 * Pod:     "INITOK"         (Pod still succesfully initialized)
                 */

                // As we expect to receive messages from the Pod automatically in the background, these are disabled while we
                // are performing the initialize handshake.
                interceptMessages = true;

                // An empty response pattern matches any first line, so whatever group arrives next
                // answers INIT. A null result means the 4000 ms deadline passed.
                string response = await SendStringMessageAsync(Messages.Initialize, "", 4000);
                if (string.IsNullOrEmpty(response))
                {
                    LogWarning($"{nameof(Initialize)} received no response to \"{Messages.Initialize}\".");
                    await WaitForCleanup();
                    return false;
                }
                // IDLE path: send WAKE, require READY, then send INIT again.
                if (response == Responses.InitializeIdle)
                {
                    Log($"{nameof(Initialize)} sending Wake Message");
                    response = await SendStringMessageAsync(Messages.Wake, "", 4000);
                    // With an empty pattern, WAKE takes whatever group arrives first. If that was
                    // not READY, a later READY can only arrive as an unsolicited group, so this
                    // polls the intercepted queue for up to 4000 ms, taking each queued group in
                    // turn.
                    if (response != Responses.WakeSuccess)
                    {
                        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                        sw.Start();
                        while (response != Responses.WakeSuccess && sw.ElapsedMilliseconds < 4000)
                        {
                            if (interceptedMessages.TryDequeue(out string temp))
                            {
                                response = temp;
                            }
                            else
                            {
                                await Task.Delay(1);
                            }
                        }
                    }
                    if (response != Responses.WakeSuccess)
                    {
                        Log($"{nameof(Initialize)} received \"{response}\" response to \"{Messages.Wake}\" request during initialization.");
                        await WaitForCleanup();
                        return false;
                    }
                    // After waking, INIT is repeated and its reply falls through to the checks
                    // below, which still require INITOK.
                    response = await SendStringMessageAsync(Messages.Initialize, "", 4000);
                }
                // A '?' reply gets one more INIT. A second '?' fails the INITOK check below.
                if (response == Responses.UnknownCommand)
                {
                    response = await SendStringMessageAsync(Messages.Initialize, "", 4000);
                }

                if (response != Responses.InitializeSuccess)
                {
                    Log($"{nameof(Initialize)} received \"{response}\" response to \"{Messages.Initialize}\"");
                    await WaitForCleanup();
                    return false;
                }

                // From here, unsolicited groups go to messageReceived. The drain discards anything
                // intercepted during the handshake.
                interceptMessages = false;
                while (interceptedMessages.TryDequeue(out _)) ;

                /*
                 * Set up initial states.
                 */

                await LoadState();
                // The two mute writes go out as separate concurrent commands after LoadState has
                // filled the mirror. Each one restores only its own key if its echo does not
                // match.
                await Task.WhenAll(
                    UpdateStateAsync(PodKey.LeftMute, true),
                    UpdateStateAsync(PodKey.RightMute, true));

                // These starting values are packed into as few commands as fit
                // MAX_CHARACTERS_PER_MESSAGE. If any batch fails, every key in this list is
                // restored to its loaded value.
                await UpdateStatesAsync(new[]
                {
                    (PodKey.LeftAttenuation, 1599),
                    (PodKey.RightAttenuation, 1599),
                    (PodKey.LowerAttenuationLimit, 0),
                    (PodKey.LeftSource, (int)PodAudioSource.Oscillator),
                    (PodKey.RightSource, (int)PodAudioSource.Oscillator),
                    (PodKey.LeftPreampGain, 15),
                    (PodKey.RightPreampGain, 15),
                    (PodKey.MicSelect, 1),
                    // Note: There isn't a good value for this initial setting...
                    // may not matter, because this will be overwritten by our
                    // parameter files anyway.
                }, false);

                // Not awaited. It runs until running clears or the token is cancelled.
                StartPinger();

                Log($"{nameof(Initialize)} completed successfully");

                return true;
            }
            catch (Exception e)
            {
                // This also catches a throw from any Send method, such as after
                // messageThreadFailed was set, or a parse failure in LoadState.
                LogException(e, $"Initializing SerialPodStream for port {serialPort}");
                await WaitForCleanup();
                return false;
            }
        }

        /// <summary>
        /// Every PING_DELAY ms it sends SS=0 with pattern "SS" and expects exactly SS=0 back. A
        /// mismatch or timeout is only logged and the loop goes on. Being async void, it cannot be
        /// awaited by callers.
        /// </summary>
        private async void StartPinger()
        {
            while (running)
            {
                await Task.Delay(PING_DELAY, pingerCancellationTokenSource.Token);
                if (pingerCancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }
                // running is checked again because cleanup may have begun during the 30000 ms
                // wait.
                if (running)
                {
                    if (!await SendSimpleMessageAsync("SS=0", "SS", "SS=0"))
                    {
                        LogError("Ping of message \"SS=0\" failed to receive expected reply \"SS=0\"");
                    }
                }
            }
        }

        #endregion Construction / Initialization

        #region Communications Thread

        /// <summary>
        /// Background loop on a thread-pool task. Each round alternates writing one queued command
        /// with reading and parsing input and expiring pending entries. It pauses READ_DELAY when
        /// nothing is left to send.
        /// </summary>
        private async Task HandleCommunication()
        {
            running = true;



            // Gives the port a short settle time, then drops bytes received before the loop
            // started so they are never parsed as replies.
            await Task.Delay(INIT_DELAY);

            ClearIncomingMessages();

            // hasEverSentMessage decides between discarding and parsing input; the other two
            // counters track bursts of exceptions.
            bool hasEverSentMessage = false;
            double lastExceptionTime = 0;
            int numContinuousExceptions = 0;

            while (running)
            {
                try
                {
                    // Send any outgoing messages
                    bool didSendMessage;
                    // Repeats while a command was just written. Input is read and timeouts are
                    // checked between writes, so replies to early commands are handled while later
                    // ones are still queued.
                    do
                    {
                        didSendMessage = CheckOutgoingMessages();
                        hasEverSentMessage |= didSendMessage;

                        // Clear receive buffer until we've sent our first message.
                        if (!hasEverSentMessage)
                        {
                            ClearIncomingMessages();
                        }
                        else
                        {
                            CheckIncomingMessages();
                        }
                        // Deadlines are checked every pass, including passes where nothing was
                        // read.
                        CheckPendingMessageTimeouts();

                        // Loop in order to continue handling incoming messages after sending all the outgoing ones.
                    } while (didSendMessage);

                    // One-millisecond poll once the send queue is empty.
                    await Task.Delay(READ_DELAY);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    if (exhaustiveLogging)
                    {
                        LogDebug($"Exception: {e}");
                    }
                    // Handle exceptions
                    if (Epoch.Time - lastExceptionTime > EXCEPTION_TIME_THRESHOLD)
                    {
                        // A gap since the previous exception longer than EXCEPTION_TIME_THRESHOLD
                        // restarts the count, so the next increment makes it 1.
                        numContinuousExceptions = 0;
                    }
                    // Example: six exceptions, each within the threshold of the one before, raise
                    // the count to 6. That is above EXCEPTION_COUNT_THRESHOLD 5, so the loop fails
                    // all pending entries and stops; five such exceptions only back off.
                    numContinuousExceptions++;
                    lastExceptionTime = Epoch.Time;
                    if (numContinuousExceptions > EXCEPTION_COUNT_THRESHOLD)
                    {
                        Debug.LogError("Too many Pod exceptions!");
                        if (exhaustiveLogging)
                        {
                            LogDebug("Too many Pod exceptions!");
                        }
                        // Completes every pending entry with its failure value so awaiting callers
                        // are released. messageThreadFailed then makes later sends throw.
                        TimeoutAllMessages();
                        messageThreadFailed = true;
                        running = false;
                        break;
                    }

                    // Back off 500 ms before the next round after a tolerated exception.
                    await Task.Delay(EXCEPTION_DELAY);
                }
            }
        }

        /// <summary>
        /// Writes at most one queued command per call, adding the '\r' terminator. It returns
        /// whether it wrote, which drives the do-while in HandleCommunication.
        /// </summary>
        private bool CheckOutgoingMessages()
        {
            if (messagesToSend.TryDequeue(out string message))
            {
                if (exhaustiveLogging)
                {
                    LogDebug("Sending: " + message);
                }
                podWriter.Write(message + "\r");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Discards every byte currently waiting in the port using a scratch buffer. readBuffer,
        /// readBufferIndex and the accumulated lines are not touched, so an already buffered
        /// partial line survives.
        /// </summary>
        private void ClearIncomingMessages()
        {
            if (!podPort.IsOpen)
            {
                return;
            }
            byte[] buffer = new byte[READ_BUFFER_SIZE];
            // Stops when the port reports nothing waiting or a read returns 0 bytes.
            while (podPort.BytesToRead > 0)
            {
                if (podPort.BaseStream.Read(buffer, 0, READ_BUFFER_SIZE) == 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Splits the valid bytes into '\r'-terminated lines. A '&gt;' seen at the start of a line
        /// closes the current group and dispatches it. Example: "OK\r&gt;AB" stores line "OK" at
        /// index 2 and dispatches ["OK"] at index 3. "AB" is kept as the start of the next line.
        /// </summary>
        private void CheckIncomingMessages()
        {
            if (!podPort.IsOpen)
            {
                return;
            }

            // Fetch new data, if new data has arrived.
            if (!FetchNewData())
            {
                // If no new data has arrived, then we're done here.
                return;
            }

            // start is where the current unfinished line begins; bytes before it have been
            // consumed.
            int start = 0;
            for (int i = 0; i < readBufferIndex; i++)
            {
                // CR can sometimes be received. This just skips it if it is at the beginning of any message.
                if (i == start)
                {
                    if (readBuffer[i] == '\r')
                    {
                        start++;
                        continue;
                    }
                    // '>' counts as a group marker only at a line start; inside a line it is
                    // ordinary text. A '>' with no collected lines, such as one right after
                    // another, dispatches nothing.
                    if (readBuffer[i] == '>')
                    {
                        if (messageAccumulationBuffer.Count > 0)
                        {
                            if (exhaustiveLogging)
                            {
                                LogDebug("Dispatching: " + string.Join(',', messageAccumulationBuffer));
                            }
                            HandleIncomingMessage(messageAccumulationBuffer);
                            // Cleared after dispatch because the same list instance is reused for
                            // the next group. Multi replies copy it through ToArray.
                            messageAccumulationBuffer.Clear();
                        }
                        start++;
                        continue;
                    }
                }

                // The '\r' is excluded from the decoded UTF-8 line, and the next line begins right
                // after it.
                if (readBuffer[i] == '\r')
                {
                    string message = Encoding.UTF8.GetString(readBuffer, start, i - start);
                    messageAccumulationBuffer.Add(message);
                    if (exhaustiveLogging)
                    {
                        LogDebug("Received: " + message);
                    }
                    start = i + 1;
                }
            }

            // Moves the unterminated tail to the front. Example: 6 valid bytes with start 4 copies
            // 2 bytes and leaves readBufferIndex at 2. When every byte was consumed nothing is
            // copied and the index becomes 0.
            if (start < readBufferIndex)
            {
                System.Buffer.BlockCopy(readBuffer, start, readBuffer, 0, readBufferIndex - start);
            }
            readBufferIndex -= start;
        }

        /// <summary>
        /// Removes and fails every pending entry whose deadline has passed.
        /// </summary>
        private void CheckPendingMessageTimeouts()
        {
            lock (pendingMessages)
            {
                // The index advances only when an entry stays, because RemoveAt shifts the next
                // entry into slot i.
                for (int i = 0; i < pendingMessages.Count;)
                {
                    if (pendingMessages[i].IsTimedOut())
                    {
                        var timedOutMessage = pendingMessages[i];
                        pendingMessages.RemoveAt(i);
                        if (exhaustiveLogging)
                        {
                            LogWarning("Sent Pod message \"" + timedOutMessage.message + "\". Did not receive response before timeout.");
                        }

                        // Runs while the pendingMessages lock is held. For synchronous sends this
                        // means the caller's callback runs on the loop thread inside the lock.
                        timedOutMessage.HandleTimeout();
                    }
                    else
                    {
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Fails every pending entry, oldest first, when the loop gives up.
        /// </summary>
        private void TimeoutAllMessages()
        {
            lock (pendingMessages)
            {
                while (pendingMessages.Count > 0)
                {
                    var timedOutMessage = pendingMessages[0];
                    pendingMessages.RemoveAt(0);
                    if (exhaustiveLogging)
                    {
                        LogWarning("Timing out message due to too many exceptions: \"" + timedOutMessage.message + "\"");
                    }
                    timedOutMessage.HandleTimeout();
                }
            }
        }

        /// <summary>
        /// Routes one complete line group, either to the pending command it answers or to the
        /// unsolicited path.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleUnintendedReferenceComparison")]
        [SuppressMessage("ReSharper", "ReturnValueOfPureMethodIsNotUsed")]
        private void HandleIncomingMessage(List<string> message)
        {
            if (message.Count == 0)
            {
                return;
            }

            PendingMessage matchingMessage = null;
            lock (pendingMessages)
            {
                for (int i = 0; i < pendingMessages.Count; i++)
                {
                    // Only the first line is tested. Entries are scanned oldest first, so among
                    // commands with the same pattern the older one gets the group. A '?' first
                    // line goes to the oldest entry, and an empty pattern matches any line.
                    // Removing before completion means each entry completes exactly once.
                    if (pendingMessages[i].MatchesResponsePattern(message[0]))
                    {
                        matchingMessage = pendingMessages[i];
                        pendingMessages.RemoveAt(i);
                        break;
                    }
                }
            }

            if (exhaustiveLogging)
            {
                if (matchingMessage != null)
                {
                    LogDebug("Matches: " + matchingMessage.message);
                }
                else
                {
                    LogDebug("No match: " + string.Join(',', message));
                }
            }

            if (matchingMessage != null)
            {
                // Simple and synchronous entries compare the first line with their expected reply.
                // String entries receive the first line, and multi entries receive all lines.
                // Extra lines for single-line kinds are only logged.
                switch (matchingMessage)
                {
                    case PendingSimpleMessage simpleMessage:
                        LogDebug("Matches simple: " + message[0]);
                        simpleMessage.HandleMessage(message[0]);
                        if (message.Count > 1)
                        {
                            Debug.LogError($"Multiline message received for simple command: {matchingMessage} -> \"{string.Join("\n", message)}\"");
                        }
                        break;
                    case PendingStringMessage stringMessage:
                        LogDebug("Matches string: " + message[0]);
                        stringMessage.HandleMessage(message[0]);
                        if (message.Count > 1)
                        {
                            Debug.LogError($"Multiline message received for simple command: {matchingMessage} -> \"{string.Join("\n", message)}\"");
                        }
                        break;
                    case PendingMultiMessage multiMessage:
                        LogDebug("Matches multi: " + string.Join(',', message));
                        multiMessage.HandleMessage(message);
                        break;
                    case PendingSynchronousMessage syncMessage:
                        LogDebug("Matches sync: " + message[0]);
                        syncMessage.HandleMessage(message[0]);
                        if (message.Count > 1)
                        {
                            Debug.LogError($"Multiline message received for simple command: {matchingMessage} -> \"{string.Join("\n", message)}\"");
                        }
                        break;
                    default:
                        Debug.LogError($"Unsupported {nameof(PendingMessage)} of type {matchingMessage.GetType().FullName}: {matchingMessage}");
                        break;
                }
            }
            else
            {
                // A group no pending command claims, including any reply arriving after its entry
                // timed out.
                HandleUnsolicitedMessage(message);
            }
        }

        /// <summary>
        /// Joins the lines with '\n'. During the handshake the result is queued for Initialize;
        /// otherwise it goes to the constructor's callback on the communication loop thread.
        /// </summary>
        public void HandleUnsolicitedMessage(List<string> message)
        {
            if (interceptMessages)
            {
                interceptedMessages.Enqueue(string.Join("\n", message));
            }
            else
            {
                messageReceived(string.Join("\n", message));
            }
        }

        #endregion Communications Thread

        #region Public Messaging Interface

        /// <summary>
        /// Returns at once. The callback later runs on the communication loop with true when the
        /// first reply line equals expectedReply, and false for any other matching reply or on
        /// timeout.
        /// </summary>
        public void SendSynchronousMessage(string message, string responsePattern, string expectedReply, Action<bool> callback, int timeoutMS = READ_TIMEOUT_MS)
        {
            if (messageThreadFailed)
            {
                throw new Exception("Lost connection to the pod.");
            }

            // The deadline starts when the pending entry is built just below, not when the loop
            // actually writes the command.
            messagesToSend.Enqueue(message);
            PendingSynchronousMessage pending = new PendingSynchronousMessage(message, responsePattern, expectedReply, callback, timeoutMS);
            lock (pendingMessages)
            {
                pendingMessages.Add(pending);
            }
        }

        /// <summary>
        /// The task yields true only when the matched first line equals expectedReply. It yields
        /// false for any other matching reply, including '?', and on timeout; a timeout does not
        /// fault the task.
        /// </summary>
        public Task<bool> SendSimpleMessageAsync(string message, string responsePattern, string expectedReply, int timeoutMS = READ_TIMEOUT_MS)
        {
            if (messageThreadFailed)
            {
                throw new Exception("Lost connection to the pod.");
            }

            messagesToSend.Enqueue(message);
            PendingSimpleMessage pending = new PendingSimpleMessage(message, responsePattern, expectedReply, timeoutMS);
            lock (pendingMessages)
            {
                pendingMessages.Add(pending);
            }
            return pending.messageHandledTaskSource.Task;
        }

        /// <summary>
        /// The task yields the first line of the matched group, or null if no group matched before
        /// the deadline.
        /// </summary>
        public Task<string> SendStringMessageAsync(string message, string responsePattern, int timeoutMS = READ_TIMEOUT_MS)
        {
            if (messageThreadFailed)
            {
                throw new Exception("Lost connection to the pod.");
            }

            messagesToSend.Enqueue(message);
            PendingStringMessage pending = new PendingStringMessage(message, responsePattern, timeoutMS);
            lock (pendingMessages)
            {
                pendingMessages.Add(pending);
            }
            return pending.messageHandledTaskSource.Task;
        }

        /// <summary>
        /// The task yields every line of the matched group, or null on timeout. There is no default
        /// timeout here, so callers must supply one.
        /// </summary>
        public Task<string[]> SendMultiMessageAsync(string message, string responsePattern, int timeoutMS)
        {
            if (messageThreadFailed)
            {
                throw new Exception("Lost connection to the pod.");
            }

            messagesToSend.Enqueue(message);
            PendingMultiMessage pending = new PendingMultiMessage(message, responsePattern, timeoutMS);
            lock (pendingMessages)
            {
                pendingMessages.Add(pending);
            }
            return pending.messageHandledTaskSource.Task;
        }

        #endregion Public Messaging Interface

        #region Utility

        /// <summary>
        /// Reads as much as fits after the valid bytes. When readBufferIndex equals
        /// READ_BUFFER_SIZE the requested count is zero, Read returns 0 and this reports no new
        /// data.
        /// </summary>
        private bool FetchNewData()
        {
            if (podPort.BytesToRead > 0)
            {
                int numRead = podPort.BaseStream.Read(readBuffer, readBufferIndex, READ_BUFFER_SIZE - readBufferIndex);
                if (numRead == 0)
                {
                    return false;
                }
                readBufferIndex += numRead;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Changes only the local mirror and sends nothing. Any nonzero value is true for boolean
        /// settings, and enum casts accept any integer. A key with no case, PodKey.MAX included,
        /// throws.
        /// </summary>
        private void UpdateValue(PodKey key, int value)
        {
            switch(key)
            {
                case PodKey.FirmwareVersion:
                    FirmwareVersion = value;
                    break;
                case PodKey.RightMute:
                    RightMute = value != 0;
                    break;
                case PodKey.LeftMute:
                    LeftMute = value != 0;
                    break;
                case PodKey.RightPulsing:
                    RightPulsing = value != 0;
                    break;
                case PodKey.LeftPulsing:
                    LeftPulsing = value != 0;
                    break;
                case PodKey.RightSource:
                    RightSource = (PodAudioSource)value;
                    break;
                case PodKey.LeftSource:
                    LeftSource = (PodAudioSource)value;
                    break;
                case PodKey.RightAttenuation:
                    RightAttenuation = value;
                    break;
                case PodKey.LeftAttenuation:
                    LeftAttenuation = value;
                    break;
                case PodKey.RightFilterType:
                    RightFilterType = value;
                    break;
                case PodKey.LeftFilterType:
                    LeftFilterType = value;
                    break;
                case PodKey.RightPreampGain:
                    RightPreampGain = value;
                    break;
                case PodKey.LeftPreampGain:
                    LeftPreampGain = value;
                    break;
                case PodKey.RightFilterFreq:
                    RightFilterFreq = value;
                    break;
                case PodKey.LeftFilterFreq:
                    LeftFilterFreq = value;
                    break;
                case PodKey.SineFreq:
                    SineFreq = value;
                    break;
                case PodKey.MicSelect:
                    MicSelectEna = value != 0;
                    break;
                case PodKey.MemoryStoreIndex:
                    MemoryStoreIndex = value;
                    break;
                case PodKey.MemoryStoreValue:
                    MemoryStoreValue = value;
                    break;
                case PodKey.MemoryAutoIndex:
                    MemoryAutoIndex = value != 0;
                    break;
                case PodKey.SetSync:
                    SetSync = value;
                    break;
                case PodKey.PulsePresentTime:
                    PulsePresentTime = value;
                    break;
                case PodKey.PulseMuteTime:
                    PulseMuteTime = value;
                    break;
                case PodKey.LowerAttenuationLimit:
                    LowerAttenuationLimit = value;
                    break;
                case PodKey.UpperAttenuationLimit:
                    UpperAttenuationLimit = value;
                    break;
                case PodKey.SineFreqCal:
                    SineFreqCal = value;
                    break;
                case PodKey.RightFreqCal:
                    RightFreqCal = value;
                    break;
                case PodKey.LeftFreqCal:
                    LeftFreqCal = value;
                    break;
                case PodKey.RightVUMeter:
                    RightVUMeter = value;
                    break;
                case PodKey.LeftVUMeter:
                    LeftVUMeter = value;
                    break;
                case PodKey.DialCount:
                    DialCount = value;
                    break;
                case PodKey.KeysRead:
                    KeysRead = value;
                    break;
                case PodKey.DialReset:
                    DialReset = value;
                    break;
                default:
                    throw new Exception($"Unexpected Pod Key: {key}");
            }
        }

        /// <summary>
        /// Inverse of UpdateValue, with true read back as 1. Callers use it to save values for
        /// rollback.
        /// </summary>
        private int GetValue(PodKey key)
        {
            return key switch
            {
                PodKey.FirmwareVersion => FirmwareVersion,
                PodKey.RightMute => RightMute ? 1 : 0,
                PodKey.LeftMute => LeftMute ? 1 : 0,
                PodKey.RightPulsing => RightPulsing ? 1 : 0,
                PodKey.LeftPulsing => LeftPulsing ? 1 : 0,
                PodKey.RightSource => (int)RightSource,
                PodKey.LeftSource => (int)LeftSource,
                PodKey.RightAttenuation => RightAttenuation,
                PodKey.LeftAttenuation => LeftAttenuation,
                PodKey.RightFilterType => RightFilterType,
                PodKey.LeftFilterType => LeftFilterType,
                PodKey.RightPreampGain => RightPreampGain,
                PodKey.LeftPreampGain => LeftPreampGain,
                PodKey.RightFilterFreq => RightFilterFreq,
                PodKey.LeftFilterFreq => LeftFilterFreq,
                PodKey.SineFreq => SineFreq,
                PodKey.MicSelect => MicSelectEna ? 1 : 0,
                PodKey.MemoryStoreIndex => MemoryStoreIndex,
                PodKey.MemoryStoreValue => MemoryStoreValue,
                PodKey.MemoryAutoIndex => MemoryAutoIndex ? 1 : 0,
                PodKey.SetSync => SetSync,
                PodKey.PulsePresentTime => PulsePresentTime,
                PodKey.PulseMuteTime => PulseMuteTime,
                PodKey.LowerAttenuationLimit => LowerAttenuationLimit,
                PodKey.UpperAttenuationLimit => UpperAttenuationLimit,
                PodKey.SineFreqCal => SineFreqCal,
                PodKey.RightFreqCal => RightFreqCal,
                PodKey.LeftFreqCal => LeftFreqCal,
                PodKey.RightVUMeter => RightVUMeter,
                PodKey.LeftVUMeter => LeftVUMeter,
                PodKey.DialCount => DialCount,
                PodKey.KeysRead => KeysRead,
                PodKey.DialReset => DialReset,
                _ => throw new Exception($"Unexpected Pod Key: {key}"),
            };
        }

        /// <summary>
        /// Sends HELP and loads every reported setting into the mirror. A timeout (null result)
        /// only logs and leaves the defaults in place.
        /// </summary>
        private async Task LoadState()
        {
            var result = await SendMultiMessageAsync("HELP", "", 6000);
            if (result == null)
            {
                Debug.LogError("Failed to get expected response from HELP");
                return;
            }

            foreach (var line in result)
            {
                // Each line must hold "name=value" before its first space. Example: "XY=12 text"
                // gives name "XY" and value 12, and any text after the space is ignored.
                int spaceIndex = line.IndexOf(" ");
                if(spaceIndex == -1)
                {
                    // A line with no space at all ends the load with an exception, which reaches
                    // Initialize's catch.
                    throw new Exception("No space found in: " + line);
                }
                string[] keyValue = line.Substring(0, spaceIndex).Split('=');
                // Text with no '=' leaves keyValue[1] missing, and a non-numeric value makes
                // int.Parse throw. Both end the load the same way as a missing space.
                int value = int.Parse(keyValue[1]);
                PodKey key = PodManager.TranslateKey(keyValue[0]);
                // Names that PodManager.TranslateKey maps to PodKey.MAX are logged and skipped
                // instead of failing the load.
                if(key == PodKey.MAX)
                {
                    LogWarning("Unsupported PodKey: " + keyValue[0]);
                }
                else
                {
                    UpdateValue(key, value);
                }
            }
        }

        /// <summary>
        /// Sends INFO and writes the returned lines to the Unity console; it changes no state.
        /// </summary>
        public async Task DumpInfo()
        {
            var result = await SendMultiMessageAsync("INFO", "", 6000);
            if (result == null)
            {
                Debug.LogError("Failed to get expected response from INFO");
                return;
            }
            Debug.Log("Info: \n" + string.Join("\n", result));
        }

        /// <summary>
        /// Updates the mirror first, then sends "name=value" with the name as pattern and the same
        /// text as the required echo. Example: value 5 for a key named K sends "K=5" and succeeds
        /// only on reply "K=5". On failure the old value is put back.
        /// </summary>
        public async Task UpdateStateAsync(PodKey key, int value, bool showOutput = false)
        {
            int oldValue = GetValue(key);
            UpdateValue(key, value);
            string translatedKey = PodManager.TranslateKey(key);
            string message = $"{translatedKey}={value}";
            bool success = await SendSimpleMessageAsync(message, translatedKey, message);
            if (showOutput)
            {
                Debug.Log($"Message \"{message}\" was {(success ? "successful" : "unsuccessful")}");
            }
            if (!success)
            {
                UpdateValue(key, oldValue);
                Debug.LogError($"Message \"{message}\" Failed!");
            }
        }

        /// <summary>
        /// Updates the mirror for every pair, then sends them as comma-joined "name=value" batches
        /// in order, each awaited before the next. Any failed batch restores all pairs.
        /// </summary>
        public async Task UpdateStatesAsync(IEnumerable<(PodKey key, int value)> keyValues, bool showOutput = false)
        {
            List<(PodKey key, int value)> oldValues = new List<(PodKey key, int value)>();

            // Serialize message to send for all key/value pairs.
            List<StringBuilder> messageBuilders = new List<StringBuilder> { new StringBuilder() };
            var firstKeys = new List<string>();
            foreach ((PodKey key, int value) in keyValues)
            {
                // Get old value and update Pod state.
                oldValues.Add((key, GetValue(key)));
                UpdateValue(key, value);

                // Break down into parts and make sure they will fit into the available space in our message.
                string translatedKey = PodManager.TranslateKey(key);
                string valueString = value.ToString();
                // The 2 covers '=' and a separating comma. Example: a 3-character name and a
                // 4-digit value need 9; with 120 characters already in the batch, 129 exceeds 126,
                // so a new batch starts.
                int piecesLength = translatedKey.Length + valueString.Length + 2;
                var messageBuilder = messageBuilders.Last();
                if (messageBuilder.Length + piecesLength > MAX_CHARACTERS_PER_MESSAGE)
                {
                    // If a message won't fit, move to another message.
                    messageBuilder = new StringBuilder();
                    messageBuilders.Add(messageBuilder);
                }
                // A batch is added only when a pair needs one, so this records the first name of
                // each batch and stays aligned one-to-one with messageBuilders for the Zip below.
                if (firstKeys.Count < messageBuilders.Count)
                {
                    firstKeys.Add(translatedKey);
                }

                // Add the translated key/value onto the message we're building.
                if (messageBuilder.Length > 0)
                {
                    messageBuilder.Append(',');
                }
                messageBuilder.Append(translatedKey).Append('=').Append(valueString);
            }
            // There must at least one key/value received, or we don't need to send anything, as nothing is changing.
            if (messageBuilders.Sum(b => b.Length) == 0)
            {
                // Reached only when the input was empty, because any pair appends at least '=' and
                // a digit.
                return;
            }

            // Send our messages to the Pod, rolling back to the oldValues for all key/value pairs on any failed message.
            foreach ((string message, string firstKeyString) in messageBuilders.Zip(firstKeys, (messageBuilder, firstKeyString) => (messageBuilder.ToString(), firstKeyString)))
            {
                // The reply pattern is the batch's first name, and the whole batch text must come
                // back unchanged for success.
                bool success = await SendSimpleMessageAsync(message, firstKeyString, message);
                if (showOutput)
                {
                    Debug.Log($"Message \"{message}\" was {(success ? "successful" : "unsuccessful")}");
                }
                if (!success)
                {
                    // The restore covers every pair of the call, including pairs in batches that
                    // already succeeded, and any remaining batches are still sent.
                    foreach ((PodKey key, int value) in oldValues)
                    {
                        UpdateValue(key, value);
                    }
                    Debug.LogError($"Message \"{message}\" Failed!");
                }
            }
        }

        /// <summary>
        /// Non-awaiting form of UpdateStateAsync, same message and rollback rules. The result is
        /// logged by default, and rollback happens later inside the callback on the communication
        /// loop.
        /// </summary>
        public void UpdateState(PodKey key, int value, bool showOutput = true)
        {
            int oldValue = GetValue(key);
            UpdateValue(key, value);
            string translatedKey = PodManager.TranslateKey(key);
            string message = $"{translatedKey}={value}";
            SendSynchronousMessage(message, translatedKey, message, success =>
            {
                if (showOutput)
                {
                    Debug.Log($"Message \"{message}\" was {(success ? "successful" : "unsuccessful")}");
                }
                if (!success)
                {
                    UpdateValue(key, oldValue);
                    Debug.LogError($"Message \"{message}\" Failed!");
                }
            }, READ_TIMEOUT_MS);
        }

        /// <summary>
        /// Accepts only the six boolean settings and sends true as 1 and false as 0; any other key
        /// throws ArgumentException before anything changes.
        /// </summary>
        public Task UpdateStateAsync(PodKey key, bool value)
        {
            if(key != PodKey.RightMute &&
                key != PodKey.LeftMute &&
                key != PodKey.RightPulsing &&
                key != PodKey.LeftPulsing &&
                key != PodKey.MicSelect &&
                key != PodKey.MemoryAutoIndex)
            {
                throw new ArgumentException($"Unexpected PodKey for UpdateState to bool: {key}", nameof(key));
            }
            return UpdateStateAsync(key, value ? 1 : 0);
        }

        /// <summary>
        /// Same key check as the async boolean overload, then the non-awaiting send, which logs its
        /// result by default.
        /// </summary>
        public void UpdateState(PodKey key, bool value)
        {
            if (key != PodKey.RightMute &&
                key != PodKey.LeftMute &&
                key != PodKey.RightPulsing &&
                key != PodKey.LeftPulsing &&
                key != PodKey.MicSelect &&
                key != PodKey.MemoryAutoIndex)
            {
                throw new ArgumentException($"Unexpected PodKey for UpdateState to bool: {key}", nameof(key));
            }
            UpdateState(key, value ? 1 : 0);
        }

        /// <summary>
        /// Accepts only the two source settings and sends the enum's integer value.
        /// </summary>
        public Task UpdateStateAsync(PodKey key, PodAudioSource value)
        {
            if (key != PodKey.RightSource &&
                key != PodKey.LeftSource)
            {
                throw new ArgumentException($"Unexpected PodKey for UpdateState to PodAudioSource: {key}", nameof(key));
            }
            return UpdateStateAsync(key, (int)value);
        }

        #endregion Utility

        #region Logging

        /// <summary>
        /// Writes to the log file only, and only when exhaustive logging is on. Each line gets a
        /// timestamp, and continuation lines are indented four spaces.
        /// </summary>
        void LogDebug(string line)
        {
            if(!exhaustiveLogging)
            {
                return;
            }
            Logger.PushLine($"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {line.Replace("\n", "\n    ")}");
        }

        /// <summary>
        /// Always goes to the Unity console with a "Pod: " prefix; the timestamped file copy is
        /// written only when exhaustive logging is on.
        /// </summary>
        void Log(string line)
        {
            Debug.Log("Pod: " + line);
            if (!exhaustiveLogging)
            {
                return;
            }
            Logger.PushLine($"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {line.Replace("\n", "\n    ")}");
        }

        void LogWarning(string line)
        {
            Debug.LogWarning("Pod: " + line);
            if (!exhaustiveLogging)
            {
                return;
            }
            Logger.PushLine($"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {line.Replace("\n", "\n    ")}");
        }

        void LogError(string line)
        {
            Debug.LogError("Pod: " + line);
            if (!exhaustiveLogging)
            {
                return;
            }
            Logger.PushLine($"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {line.Replace("\n", "\n    ")}");
        }

        /// <summary>
        /// Always writes a console warning. With exhaustive logging on, it also writes the context,
        /// then the message, source and stack trace, each present part under its own indented
        /// heading.
        /// </summary>
        void LogException(Exception ex, string context)
        {
            Debug.LogWarning($"Pod Exception caught for context {context}: {ex}");
            if (!exhaustiveLogging)
            {
                return;
            }
            List<string> messages = new List<string>()
            {
                $"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] Exception caught for context: {context}"
            };

            if (!string.IsNullOrEmpty(ex.Message))
            {
                messages.Add("  Message:");
                messages.Add(IndentString(ex.Message));
            }
            if (!string.IsNullOrEmpty(ex.Source))
            {
                messages.Add("  Source:");
                messages.Add(IndentString(ex.Source));
            }
            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                messages.Add("  Trace:");
                messages.Add(IndentString(ex.StackTrace));
            }

            Logger.PushLines(messages.ToArray());
        }

        /// <summary>
        /// Indents every line by four spaces; for example "a\nb" becomes "    a\n    b".
        /// </summary>
        static string IndentString(string input)
        {
            return $"    {input.Replace("\n", "\n    ")}";
        }

        #endregion Logging

        #region Resource Cleanup

        /// <summary>
        /// Disposes the writer before the port it wraps, and closes the port only if it is open.
        /// The null checks let it run more than once, for example from the constructor and again
        /// from Dispose.
        /// </summary>
        private void CleanUp()
        {
            running = false;
            podWriter?.Dispose();
            podWriter = null;
            if (podPort != null)
            {
                if (podPort.IsOpen)
                {
                    podPort.Close();
                }
                podPort.Dispose();
                podPort = null;
            }
        }

        /// <summary>
        /// Only the first call does anything. With disposing false nothing is released, because
        /// every resource here is a managed object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    CleanUp();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Resource Cleanup

        #region Pending Messages

        /// <summary>
        /// Base for a command awaiting a reply. It holds the sent text for logs, the prefix a
        /// reply's first line must start with, and a fixed deadline.
        /// </summary>
        private abstract class PendingMessage
        {
            public readonly string message;
            public readonly string responsePattern;
            public readonly DateTime messageTimeoutTime;

            public PendingMessage(string message, string responsePattern, int timeoutMS)
            {
                this.message = message;
                this.responsePattern = responsePattern;
                // The deadline is fixed at construction from wall-clock time; for example a 2000
                // ms timeout expires two seconds after the Send call.
                messageTimeoutTime = DateTime.Now + TimeSpan.FromMilliseconds(timeoutMS);
            }

            public abstract void HandleTimeout();

            public bool IsTimedOut() => DateTime.Now > messageTimeoutTime;

            /// <summary>
            /// A '?' line matches every entry, and an empty pattern matches every line, since any
            /// string starts with the empty string.
            /// </summary>
            public bool MatchesResponsePattern(string message) =>
                message == Responses.UnknownCommand || message.StartsWith(responsePattern);

            /// <summary>
            /// Used when an entry is written into error messages.
            /// </summary>
            public override string ToString() => $"> {message}";
        }

        /// <summary>
        /// Completes with whether the matched first line equals the expected reply, or false on
        /// timeout.
        /// </summary>
        private class PendingSimpleMessage : PendingMessage
        {
            public readonly string successMessage;
            public readonly TaskCompletionSource<bool> messageHandledTaskSource = new TaskCompletionSource<bool>();

            public PendingSimpleMessage(string message, string responsePattern, string successMessage, int timeoutMS)
                : base(message, responsePattern, timeoutMS)
            {
                this.successMessage = successMessage;
            }

            public void HandleMessage(string message)
            {
                bool success = message == successMessage;
                // SetResult would throw if called a second time. Removing each entry from
                // pendingMessages before completing it ensures a single call.
                messageHandledTaskSource.SetResult(success);
            }

            public override void HandleTimeout()
            {
                messageHandledTaskSource.SetResult(false);
            }
        }

        /// <summary>
        /// Reports through a callback instead of a task; a null callback is allowed and then the
        /// result is dropped.
        /// </summary>
        private class PendingSynchronousMessage : PendingMessage
        {
            public readonly string successMessage;
            public readonly Action<bool> messageHandledCallback;

            public PendingSynchronousMessage(string message, string responsePattern, string successMessage, Action<bool> messageHandledCallback, int timeoutMS)
                : base(message, responsePattern, timeoutMS)
            {
                this.successMessage = successMessage;
                this.messageHandledCallback = messageHandledCallback;
            }

            public void HandleMessage(string message)
            {
                bool success = message == successMessage;
                messageHandledCallback?.Invoke(success);
            }

            public override void HandleTimeout()
            {
                messageHandledCallback?.Invoke(false);
            }
        }

        /// <summary>
        /// Completes with the matched first line, or null on timeout.
        /// </summary>
        private class PendingStringMessage : PendingMessage
        {
            public readonly TaskCompletionSource<string> messageHandledTaskSource = new TaskCompletionSource<string>();

            public PendingStringMessage(string message, string responsePattern, int timeoutMS)
                : base(message, responsePattern, timeoutMS)
            {
            }

            public void HandleMessage(string message)
            {
                messageHandledTaskSource.SetResult(message);
            }

            public override void HandleTimeout()
            {
                messageHandledTaskSource.SetResult(null);
            }
        }

        /// <summary>
        /// Completes with a copy of all matched lines, taken before the accumulation list is
        /// cleared, or null on timeout.
        /// </summary>
        private class PendingMultiMessage : PendingMessage
        {
            public readonly TaskCompletionSource<string[]> messageHandledTaskSource = new TaskCompletionSource<string[]>();

            public PendingMultiMessage(string message, string responsePattern, int timeoutMS)
                : base(message, responsePattern, timeoutMS)
            {
            }

            public void HandleMessage(List<string> messages)
            {
                messageHandledTaskSource.SetResult(messages.ToArray());
            }

            public override void HandleTimeout()
            {
                messageHandledTaskSource.SetResult(null);
            }
        }

        #endregion Pending Messages
    }
}
