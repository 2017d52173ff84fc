/*
 * Lists the device's local study users, lets an operator pick, create, delete or re-session one,
 * and then starts that user's study protocol. FocusAcquired rebuilds the button list, and
 * selection state drives UpdateUI. Starting goes through the same chain for every path: log in,
 * PrepareProtocol, an optional password prompt, then LoadUser. LoadUser either launches at once or
 * first runs the three download stages (batteries, shared assessments, stimuli) in that fixed
 * order, because each later stage reads battery data that the earlier stage left on disk. Creating
 * a user fetches server data, writes a protocol and metadata, then joins the same start chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN;
using RALNOFEN.Audio;
using RALNOFEN.Users;
using RALNOFEN.Study;
using RALNOFEN.UI;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.IO;
using RALNOFEN.MonoUtility;
using LightJson;
using LightJson.Serialization;
using Serialization;
using Study;

public class RALNOFENScienceUserIDMenu : SubFrame
{
    /// <summary>
    /// userButtonPanel is the parent for every generated user button and separator. FocusAcquired
    /// destroys all of its children, so nothing else should be placed under it.
    /// </summary>
    [Header("UserID Menu Elements")]
    [SerializeField]
    private GameObject userButtonPanel;
    [SerializeField]
    private Button createNewUserButton;
    [SerializeField]
    private Button startButton;
    [SerializeField]
    private GameObject deviceUnlockedText;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject userButtonTemplate;
    [SerializeField]
    private GameObject userEntrySeparatorTemplate;

    // Map of user name to the online user button associated with it
    private readonly Dictionary<string, OnlineUserButton> userButtons = new Dictionary<string, OnlineUserButton>();

    /// <summary>
    /// Number of CRM talkers that are checked and downloaded per language; talker values 0 through
    /// 7 are iterated by casting the enum to int.
    /// </summary>
    private const int CRMTalkerCount = 8;

    /// <summary>
    /// Set by Initialize and used by DownloadStimuli to test and fetch URL stimuli, so Initialize
    /// must run before any user is started.
    /// </summary>
    DownloadCache downloadCache;
    /// <summary>
    /// Shown while downloads run and passed to the create-user menu; it is hidden again on every
    /// download failure and on success.
    /// </summary>
    StatusPanel statusPanel;
    
    /// <summary>
    /// The currently highlighted user, or null when none is selected. Start and Edit Session read
    /// its UserName without a null check; they rely on the start button being interactable and the
    /// edit button being visible only while a selection exists.
    /// </summary>
    OnlineUserButton selectedUserButton;

    /// <summary>
    /// Shared by all three download stages and every error callback; it holds the most recent error
    /// text and is appended to the exceptions thrown when retries run out.
    /// </summary>
    string lastErrorMessage = "";

    /// <summary>
    /// Listeners are added once here rather than on each focus, so repeated FocusAcquired calls do
    /// not stack duplicate handlers.
    /// </summary>
    private void Awake()
    {
        createNewUserButton.onClick.AddListener(CreateUserButtonPressed);
        startButton.onClick.AddListener(StartButtonPressed);
    }

    /// <summary>
    /// Supplies the cache and status panel this menu needs for creation and downloads; the owning
    /// frame must call it before the user can press Start or Create.
    /// </summary>
    public void Initialize(DownloadCache downloadCache, StatusPanel statusPanel)
    {
        this.downloadCache = downloadCache;
        this.statusPanel = statusPanel;
    }

    /// <summary>
    /// Only replaces the download cache; it leaves statusPanel untouched, unlike Initialize.
    /// </summary>
    [Obsolete]
    public void SetDownloadCache(DownloadCache downloadCache)
    {
        this.downloadCache = downloadCache;
    }

    /// <summary>
    /// Called whenever this subframe gains focus. It discards the previous buttons, makes sure an
    /// Admin account exists, then creates one button plus one separator per non-Admin user and
    /// refreshes the UI.
    /// </summary>
    public override void FocusAcquired()
    {
        // Remove last buttons
        foreach (Transform t in userButtonPanel.transform)
        {
            // Unity's Destroy takes effect at the end of the frame, so iterating the transform
            // while destroying its children is fine here.
            Destroy(t.gameObject);
        }
        userButtons.Clear();

        // Ensure admin user exists
        if (!new List<string>(PlayerData.GetUserNames()).Contains("Admin"))
        {
            // Creates the Admin account and stores AdminAccess = true in its own serialized data,
            // loading that data first so that any existing fields are kept.
            PlayerData.AddUser("Admin");
            var adminData = new UserData("Admin");
            adminData.Deserialize();
            adminData.SetBool("AdminAccess", true);
            adminData.Serialize();
        }
        
        // Admin is excluded, and users are ordered first by the study-finished value and then by
        // lockout release, so the list order follows study state rather than names.
        var lockedUserData = PlayerData.GetAllUserData().
            Where(x => x.UserName != "Admin").
            OrderBy(x => Study.RALNOFENScience.GetStudyFinished(x)).
            ThenBy(x => Study.RALNOFENScience.GetLockoutRelease(x));
        foreach (var userData in lockedUserData)
        {
            if (userData.UserName == "Admin")
                continue;

            var userName = userData.UserName;
            // Create button
            var buttonGO = Instantiate(userButtonTemplate);
            // Passing false keeps the prefab's local layout instead of preserving its world
            // position, so the layout group under the panel can place it.
            buttonGO.transform.SetParent(userButtonPanel.transform, false);

            var newButton = buttonGO.GetComponent<OnlineUserButton>();
            // The button calls UpdateSelectedUserButton with itself when clicked, which is how
            // selection reaches this menu.
            newButton.Initialize(userData, UpdateSelectedUserButton);
            // The lambda captures this iteration's userData, so each delete button asks to delete
            // its own user.
            newButton.deleteButton.onClick.AddListener(() => RequestDeleteUser(userData.UserName));
            // The edit button does not pass a user; EditSessionSubmitted later reads the user from
            // selectedUserButton, which is fine because only the selected button shows its edit
            // button.
            newButton.editSessionButton.onClick.AddListener(() => EditSessionNumber());

            // One separator is added after each user button.
            var seperatorPanel = Instantiate(userEntrySeparatorTemplate);
            seperatorPanel.transform.SetParent(userButtonPanel.transform, false);

            // Track button
            userButtons.Add(userName, newButton);
        }

        // Applies admin-dependent delete visibility and sets the start button's interactable state
        // for the fresh list.
        UpdateUI();
    }

    /// <summary>
    /// Only the reference is dropped; the buttons themselves are destroyed the next time focus
    /// returns.
    /// </summary>
    public override void FocusLost()
    {
        selectedUserButton = null;
    }

    /// <summary>
    /// Implements toggle selection. Clicking button A highlights A; clicking A again clears the
    /// selection; clicking B while A is selected moves the highlight and the edit button from A to
    /// B.
    /// </summary>
    void UpdateSelectedUserButton(OnlineUserButton newSelectedButton)
    {
        // Deselect old
        if (selectedUserButton != null)
        {
            selectedUserButton.SetHighlighted(false);
            selectedUserButton.editSessionButton.gameObject.SetActive(false);
        }

        // Toggle highlight
        if (selectedUserButton == newSelectedButton)
        {
            // The same button was clicked twice, so the result is no selection, and the start
            // button becomes non-interactable in UpdateUI.
            selectedUserButton = null;
        }
        else
        {
            selectedUserButton = newSelectedButton;
        }

        // Select new
        if (selectedUserButton != null)
        {
            selectedUserButton.SetHighlighted(true);
            selectedUserButton.editSessionButton.gameObject.SetActive(true);
        }


        // Refreshed here so the start button follows the selection state.
        UpdateUI();
    }

    

    /// <summary>
    /// Lets the owner refresh the unlocked text and the admin-only delete buttons after the device
    /// lock state changes.
    /// </summary>
    public void LockStateChanged()
    {
        UpdateUI();
    }

    #region Creation

    /// <summary>
    /// Opens the online-only create-user flow; AddServerUser receives the chosen name and the
    /// server's JSON reply, and its bool result reports whether creation succeeded.
    /// </summary>
    void CreateUserButtonPressed()
    {
        RALNOFEN.UI.CreateUserMenu.OnlineOnly(statusPanel, RALNOFENServer.GameName, AddServerUser);
    }

    /// <summary>
    /// Builds a new local user from the server reply: it adds the user and logs in, optionally
    /// writes a protocol file, copies default values, stores metadata, saves, prepares the
    /// protocol, saves the session count, and then continues into the normal password and load
    /// path. Every early failure shows a modal and returns false.
    /// </summary>
    bool AddServerUser(string newName, JsonObject serverData)
    {
        // These fields are read by cast with no presence check, so the reply is expected to
        // contain bucket, uploadDirectory, loggingName, serverCode and condition as strings.
        string bucket = (string)serverData["bucket"];
        string uploadDirectory = (string)serverData["uploadDirectory"];

        string logName = (string)serverData["loggingName"];
        string serverCode = (string)serverData["serverCode"];

        // The condition field is a JSON object encoded as a string, so it is parsed a second time
        // to get key/value defaults.
        JsonObject defaultData = (JsonObject)LightJson.Serialization.JsonReader.Parse((string)serverData["condition"]);

        // Try to add user
        if (!PlayerData.AddUser(newName, logName) || !PlayerData.LogIn(newName, LogManager.ClearAllLogs))
        {
            // Failed
            statusPanel.gameObject.SetActive(false);
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "User Creation Error",
                "Failed to create user " + newName + ".\n\nUser already exists. Please select user <color=#66ff00>" + newName + "</color> from the list of available users.\n\n" +
                "If you have any questions, please contact <color=yellow>support@studyhelp.example</color>");
            return false;
        }

        // Write to protocol dir
        if (serverData.ContainsKey("protocol") && !String.IsNullOrEmpty((string)serverData["protocol"]))
        {
            // The protocol text is written under the Protocols data folder as <userName>.json. If
            // writing fails, the newly created user data is deleted so the name can be tried
            // again.
            if (!FileWriter.WriteJson(DataManagement.PathForDataFile("Protocols", newName + ".json"), () =>
            {
                return (JsonObject)LightJson.Serialization.JsonReader.Parse((string)serverData["protocol"]);
            }))
            {
                PlayerData.DeleteUserData(newName);
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "User Creation Error",
                "Failed to create " + DataManagement.PathForDataFile("Protocols", newName + ".json"));
                return false;
            }

            // The protocol set is named after the user, which makes PrepareProtocol load this
            // user's own protocol file instead of a shared one.
            Study.RALNOFENScience.ProtocolSet = newName;
        }

        // Set default data
        foreach (var item in defaultData)
        {
            // Each key of the condition object is stored as a PlayerData value, which lets the
            // server preset per-user values at creation time.
            PlayerData.SetJsonValue(item.Key, item.Value);
        }

        // Set metadata
        RALNOFENScience.PushLogs = true;
        // These values are written to the logged-in user before the first save, so they persist
        // even if preparing the protocol fails below.
        RALNOFENScience.Organization = bucket;
        RALNOFENScience.Study = uploadDirectory;
        RALNOFENScience.ServerCode = serverCode;
        RALNOFENScience.HasUserBatteries = true;

        // Save data
        PlayerData.Save();

        // Protocol
        if (!PrepareProtocol(newName))
        {
            // The user has already been created and saved at this point, so a failed protocol load
            // leaves the user in place; it can be retried later from the list.
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Load Failed",
                "Unable to load protocol for user " + newName);

            return false;
        }

        // Stored so that EditSessionSubmitted can bound valid session numbers to 0 through
        // SessionCount - 1.
        RALNOFENScience.SessionCount = ProtocolManager.currentProtocol.sessions.Count;

        // Save data
        PlayerData.Save();

        //Launch the game
        CheckForPasswordAndLoadUser(newName);
        return true;
    }

    /// <summary>
    /// Runs the three download stages one after another on the main thread, using awaits. Any stage
    /// failure shows a modal, hides the status panel, logs the player out and stops, so callback
    /// runs only when all three stages succeed. Because the method is async void, nothing can await
    /// it; its callers only learn the outcome through callback.
    /// </summary>
    async void DownloadRequirements(Action callback)
    {

        // Shown before the protocol check so that every exit path below can hide it the same way.
        statusPanel.gameObject.SetActive(true);

        // Every stage reads currentProtocol.sessions, so the stages cannot run without a loaded
        // protocol.
        if (ProtocolManager.currentProtocol == null)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Download Error", "No protocol was loaded");
            Debug.LogError("Battery Download Error: No protocol was loaded");
            statusPanel.gameObject.SetActive(false);
            PlayerData.LogOut();
            return;
        }


        // The status text is set before each stage so the user can see which of the three stages
        // is running or failed.
        statusPanel.Title = "Downloading";

        // Batteries
        statusPanel.Status = "Stage 1/3:\nAcquiring Batteries";
        // Exceptions thrown inside the awaited task, such as timeouts or exhausted retries, come
        // back here and are turned into a modal.
        try
        {
            await DownloadBatteries();
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Download Error", e.Message + "\n\nPlease ensure your Internet connection is stable.");
            Debug.LogError("Battery Download Error: " + e.Message);
            statusPanel.gameObject.SetActive(false);
            PlayerData.LogOut();
            return;
        }

        // Assessments
        statusPanel.Status = "Stage 2/3:\nAcquiring Assessments";
        try
        {

            await DownloadAssessments();
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Download Error", e.Message + "\n\nPlease ensure your Internet connection is stable.");
            Debug.LogError("Assessment Download Error: " + e.Message);
            statusPanel.gameObject.SetActive(false);
            PlayerData.LogOut();
            return;
        }

        // Stimuli
        statusPanel.Status = "Stage 3/3:\nDownloading Stimuli";
        try
        {

            // Reports from DownloadStimuli go to UpdateDownloadStatus, which rewrites the stage
            // text together with the per-item counter.
            var progressUpdater = new Progress<string>(UpdateDownloadStatus);
            await DownloadStimuli(progressUpdater);
        }
        catch (Exception e)
        {
            // A No answer to the download prompt is raised as OperationCanceledException; it is
            // shown as a cancel, without the connection hint or an error log entry.
            bool wasCanceled = e is OperationCanceledException;
            var errorMessage = e.Message;
            if (!wasCanceled)
            {
                errorMessage += "\n\nPlease ensure your Internet connection is stable.";
            }
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, wasCanceled ? "Download Canceled" : "Download Error", errorMessage);
            if (!wasCanceled)
            {
                Debug.LogError("Stimulus Download Error: " + e.Message);
            }
            statusPanel.gameObject.SetActive(false);
            PlayerData.LogOut();
            return;
        }


        // Stored so later LoadUser calls skip all three stages and launch directly.
        RALNOFENScience.AllDownloaded = true;

        // If we made it this far, all downloads succeeded - hide UI and launch.
        statusPanel.gameObject.SetActive(false);
        // In practice the callback is Launch, passed from LoadUser.
        callback?.Invoke();
    }

    /// <summary>
    /// Keeps the stage prefix and appends the progress text, for example "3 / 7" or a retry notice.
    /// </summary>
    void UpdateDownloadStatus(string progress)
    {
        statusPanel.Status = "Stage 3/3:\nDownloading Stimuli\n" + progress;
    }

    /// <summary>
    /// Collects the battery names used by the protocol, then repeatedly downloads any that are
    /// missing until every battery and every sub-battery it references is present locally. Each
    /// pass deserializes what arrived, so sub-batteries of newly downloaded containers are found on
    /// the next pass.
    /// </summary>
    async Task DownloadBatteries()
    {
        var protocol = ProtocolManager.currentProtocol;

        // Sessions and elements that share an id are collapsed to the first one, so every distinct
        // battery element adds its battery name once to the set.
        var batteries = new HashSet<string>(protocol.sessions.
            GroupBy(x => x.id).
            SelectMany(x => x.First().Session.sessionElements).
            GroupBy(x => x.id)
            .Select(x => x.First().Element)
            .OfType<BatterySessionElement>()
            .Select(x => x.batteryName));

        // Transitively visit all promptBattery and independentBattery references.
        // Takes at most i passes through the loop to complete a chain of length i.
        // For 15 sessions with ~10 batteries and maybe 3 sub-battery chains, worst case shouldn't exceed 3-4.

        int erroredAttempts = 0;

        // Battery download errored attempts doesn't include fatal exceptions, only retryable failures.
        // The (up to) 5-retry window is not measured only in time, but error states.
        // Meaning that if errors occur back-to-back too frequently, it will prevent
        // the game from being able to download the batteries. Intermittent errors are okay.
        if (batteries.Count == 0)
        {
            // With no battery elements there is nothing to fetch, and the later stages also find
            // an empty set.
            return;
        }

        // An error callback counts one failed attempt, so at most six failed passes are allowed;
        // passes that succeed do not use up attempts.
        while (erroredAttempts <= 5)
        {

            // The queue is rebuilt from the whole, growing set on every pass, so batteries found
            // earlier are checked again after DeserializeAll and their sub-batteries get expanded.
            var visited = new Queue<string>(batteries);
            var foundMissingBatteries = new HashSet<string>();
            while (visited.Count > 0)
            {
                var nextBattery = visited.Dequeue();

                if (BatterySerialization.HasBattery(nextBattery))
                {
                    // Battery turned out to be a container. Visit its subbatteries for more files to download.
                    foreach (var subBattery in BatterySerialization.GetSubBatteries(nextBattery))
                    {
                        // HashSet.Add returns false for names already known, which stops cycles
                        // and duplicates from being queued again.
                        if (batteries.Add(subBattery))
                        {
                            // Enqueue them if we haven't already seen them.
                            visited.Enqueue(subBattery);
                        }
                    }
                }
                else
                {
                    // Otherwise, add it to a list to download.
                    foundMissingBatteries.Add(nextBattery);
                }
            }

            if (foundMissingBatteries.Count > 0)
            {
                var activeDownloads = true;
                // All missing batteries of this pass go in one request using sanitized file names.
                // The two callbacks only clear the activeDownloads flag, which the poll loop below
                // watches.
                BatterySerialization.DownloadBatteries(
                    foundMissingBatteries.Select((x) => BatterySerialization.GetSanitizedBatteryFilename(x)),
                    RALNOFENScience.ServerCode,
                    () =>
                    {
                        activeDownloads = false;
                    },
                    (code, error) =>
                    {
                        // A failure ends the wait and counts an attempt; the while loop then runs
                        // another pass that retries whatever is still missing.
                        activeDownloads = false;
                        lastErrorMessage = error;
                        erroredAttempts++;
                    }
                );

                // Polls every 200 ms up to 60000 ms, which is 300 polls or one minute, matching
                // the timeout message below.
                var cumulativeWait = 0;
                while (activeDownloads && cumulativeWait < 60000)
                {
                    await Task.Delay(200);
                    cumulativeWait += 200;
                }

                // Called even after a timeout or error, so whatever did arrive becomes visible to
                // HasBattery on the next pass.
                BatterySerialization.DeserializeAll();

                // A timeout is not retried; it ends the stage right away, unlike an error
                // callback.
                if (activeDownloads)
                {
                    throw new Exception("Battery Downloads failed to finish within a minute");
                }
            }
            else
            {
                return;
            }
        }


        // Reached only after the error count passes 5, with the latest error text included.
        throw new Exception(String.Format("Downloads failed to finish without errors over {0} attempts. Last Error:\n{1}", erroredAttempts, lastErrorMessage));
    }

    /// <summary>
    /// Expands the protocol's batteries the same way as DownloadBatteries, but only over batteries
    /// that already exist locally, then downloads every shared assessment those batteries name and
    /// that is not yet stored, retrying on errors.
    /// </summary>
    async Task DownloadAssessments()
    {
        var batteries = new HashSet<string>(ProtocolManager.currentProtocol.sessions.
            GroupBy(x => x.id).
            SelectMany(x => x.First().Session.sessionElements).
            GroupBy(x => x.id)
            .Select(x => x.First().Element)
            .OfType<BatterySessionElement>()
            .Select(x => x.batteryName));

        // Transitively visit all promptBattery and independentBattery references.
        // Takes at most i passes through the loop to complete a chain of length i.
        // For 15 sessions with ~10 batteries and maybe 3 sub-battery chains, worst case shouldn't exceed 3-4.
        var toVisit = new Queue<string>(batteries);
        while (toVisit.Count > 0)
        {
            var nextBattery = toVisit.Dequeue();
            // After the battery stage every referenced battery should be local; a missing one here
            // is fatal instead of triggering a download.
            if (!BatterySerialization.HasBattery(nextBattery))
            {
                throw new Exception("Missing battery when download assessments: " + nextBattery);
            }

            foreach (var subBattery in BatterySerialization.GetSubBatteries(nextBattery))
            {
                if (batteries.Add(subBattery))
                {
                    // Enqueue them if we haven't already seen them.
                    toVisit.Enqueue(subBattery);
                }
            }
        }

        // Assessments shared by several batteries are de-duplicated, so each one is requested
        // once.
        var sharedAssessments = batteries.SelectMany(BatterySerialization.GetSharedAssessments).Distinct().ToArray();

        int erroredAttempts = 0;

        // With no shared assessments the stage ends without checking storage.
        if (sharedAssessments.Length == 0)
        {
            return;
        }

        // Battery download errored attempts doesn't include fatal exceptions, only retryable failures.
        // The (up to) 5-retry window is not measured only in time, but error states.
        // Meaning that if errors occur back-to-back too frequently, it will prevent
        // the game from being able to download the batteries. Intermittent errors are okay.
        while (erroredAttempts <= 5)
        {
            // Missing assessments are recomputed on each pass, so one that arrived during a failed
            // pass is not requested again.
            var missingAssessments = sharedAssessments.Where(x => !AssessmentSerialization.HasAssessment(x)).ToArray();

            if (missingAssessments.Length == 0)
            {
                return;
            }

            var activeDownloads = true;
            // One batched request for all missing assessments; as in the battery stage, the
            // callbacks only clear the flag and record errors.
            AssessmentSerialization.DownloadAssessments(missingAssessments.Select(AssessmentSerialization.GetSanitizedAssessmentFilename),
                    () =>
                    {
                        activeDownloads = false;
                    },
                    (code, error) =>
                    {
                        activeDownloads = false;
                        lastErrorMessage = error;
                        erroredAttempts++;
                    }
            );

            // Same one-minute limit as the battery stage: 300 polls of 200 ms.
            var cumulativeWait = 0;
            while (activeDownloads && cumulativeWait < 60000)
            {
                await Task.Delay(200);
                cumulativeWait += 200;
            }

            // Deserializing after each pass is what lets HasAssessment see the new files on the
            // next pass.
            AssessmentSerialization.DeserializeAll();

            if (activeDownloads)
            {
                throw new Exception("Assessment Downloads failed to finish within a minute");
            }
        }

        // Reached after more than five error callbacks.
        throw new Exception(String.Format("Downloads failed to finish without errors over {0} attempts. Last Error:\n{1}", erroredAttempts, lastErrorMessage));

    }

    /// <summary>
    /// Works out which stimulus modules and URLs the protocol's batteries need, asks the user to
    /// confirm the download size if anything is missing, and then downloads the items one at a
    /// time. The whole set is rechecked before each attempt, with up to five attempts in all.
    /// </summary>
    async Task DownloadStimuli(IProgress<string> progressUpdater)
    {
        var batteries = new HashSet<string>(ProtocolManager.currentProtocol.sessions.
            GroupBy(x => x.id).
            SelectMany(x => x.First().Session.sessionElements).
            GroupBy(x => x.id)
            .Select(x => x.First().Element)
            .OfType<BatterySessionElement>()
            .Select(x => x.batteryName));

        // Transitively visit all promptBattery and independentBattery references.
        // Takes at most i passes through the loop to complete a chain of length i.
        // For 15 sessions with ~10 batteries and maybe 3 sub-battery chains, worst case shouldn't exceed 3-4.
        var toVisit = new Queue<string>(batteries);
        while (toVisit.Count > 0)
        {
            var nextBattery = toVisit.Dequeue();
            if (!BatterySerialization.HasBattery(nextBattery))
            {
                throw new Exception("Missing battery when downloading stimuli: " + nextBattery);
            }

            foreach (var subBattery in BatterySerialization.GetSubBatteries(nextBattery))
            {
                if (batteries.Add(subBattery))
                {
                    // Enqueue them if we haven't already seen them.
                    toVisit.Enqueue(subBattery);
                }
            }
        }

        // Dependencies and URLs are gathered into sets across all batteries, so a module or URL
        // needed by several batteries is downloaded once.
        var requiredModules = new HashSet<ModuleType>();
        var requiredURLs = new HashSet<string>();
        foreach (var battery in batteries)
        {
            BatterySerialization.GetBatteryDependencies(battery, requiredModules);
            BatterySerialization.GetBatteryURLs(battery, requiredURLs);
        }


        int attempts = 0;

        // This check happens before the prompt, so the user is asked only when at least one module
        // or URL is actually missing.
        var requiredDownloads = requiredModules.Where(GetDownloadRequired).ToArray();
        var requiredURLDownloads = requiredURLs.Where((url) => !downloadCache.IsCached(url)).ToArray();
        int totalDownloads = requiredDownloads.Length + requiredURLDownloads.Length;
        if (totalDownloads > 0)
        {
            // Module sizes come from GetDownloadSize and each uncached URL counts as 1. For
            // example, CoordinateResponse_EN (350) plus ER40 (29) plus three URLs gives 382, shown
            // in the prompt as 382 MB.
            var downloadSizeRequired = requiredDownloads.Select(GetDownloadSize).Sum() + requiredURLDownloads.Length;

            var modalResponse = ModalDialog.Response.None;

            var downloadRequestMessage = string.Format("To proceed with this study, you will need to download {0} MB of stimuli used in the experiment.", downloadSizeRequired);
            // The WiFi warning is added at 50 or more only when the device is not on a local-area
            // connection, so on mobile data 382 MB triggers it but 29 does not.
            if (downloadSizeRequired >= 50 && Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                downloadRequestMessage += "\n\nWARNING: You are not currently connected to WiFi. Continue anyway?";
            }

            // The callback only records the answer; the loop below waits for it.
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Download required", downloadRequestMessage, (response) =>
            {
                modalResponse = response;
            }
            );

            // Polls about once per 16 ms frame until the modal reports a response other than None.
            while (modalResponse == ModalDialog.Response.None)
            {
                await Task.Delay(16);
            }

            // Yes continues; No or any other response ends the stage with
            // OperationCanceledException, which DownloadRequirements shows as a cancel.
            switch (modalResponse)
            {
                case ModalDialog.Response.Yes:
                    break;
                case ModalDialog.Response.No:
                    throw new OperationCanceledException("Download Cancelled.");
                default:
                    Debug.LogError(string.Format("Unexpected modalResponse: {0}", modalResponse));
                    throw new OperationCanceledException("Download Cancelled.");
            }
        }


        // Stimulus downloads seem to be able to fail at a similar rate as battery downloads, and feature an unknown amount
        // of batches that they may need to be split into. For these reasons, we loop them. The complication is that
        // there may be a time in between each loop, so the check for "required" also includes already-complete downloads.
        while (true)
        {
            attempts++;

            // Requirements are recomputed at the start of each attempt, so only items still
            // missing after the previous attempt are downloaded again.
            requiredDownloads = requiredModules.Where(GetDownloadRequired).ToArray();
            requiredURLDownloads = requiredURLs.Where((url) => !downloadCache.IsCached(url)).ToArray();
            totalDownloads = requiredDownloads.Length + requiredURLDownloads.Length;
            if (totalDownloads == 0)
            {
                // No more downloads left!
                break;
            }

            // Attempts 1 through 5 may run downloads; the sixth check throws if anything is still
            // missing, and reports 5 as the attempt count.
            if (attempts == 6)
            {
                // We've run out of attempts
                throw new Exception(string.Format("Module downloads failed to finish within {0} attempts. Last Error Message: {1}", attempts - 1, lastErrorMessage));
            }

            // From the second attempt on, the user sees a retry notice and there is a 5 second
            // pause before downloading resumes.
            if (attempts > 1)
            {
                // Not the first attempt? Report that we're retrying and wait a bit, to give
                // the unknown cause of the original failure a chance to clear up. That's what
                // we're waiting for here, after all.

                progressUpdater.Report(string.Format("Retry {0} / 5: Please check that your Internet connection is stable...", attempts));
                await Task.Delay(5000);
            }

            // Indices below requiredDownloads.Length are modules and the rest map to URLs. With 2
            // modules and 3 URLs, i = 0 and 1 are modules and i = 2 to 4 are URLs 0 to 2.
            for (int i = 0; i < totalDownloads; i++)
            {

                // Report our progress.
                if (attempts == 1)
                {
                    progressUpdater.Report(string.Format("{0} / {1}", i + 1, totalDownloads));
                }
                else
                {
                    progressUpdater.Report(string.Format("Retry {0} / 5: {1} / {2}", attempts, i + 1, totalDownloads));
                }

                var activeDownload = true;

                // DownloadModule is awaited and calls one of its callbacks before finishing, so
                // activeDownload is already false when the poll loop is reached; a failed item
                // does not stop the loop, and it is retried on the next attempt.
                if (i < requiredDownloads.Length)
                {
                    // Do the module download.
                    await DownloadModule(requiredDownloads[i],
                            () => {
                                activeDownload = false;
                            },
                            (result) => {
                                activeDownload = false;
                                lastErrorMessage = result;
                            });
                }
                else
                {
                    // Do the URL download
                    var url = requiredURLDownloads[i - requiredDownloads.Length];
                    // GetURL is not awaited here; the poll loop below waits for its callback.
                    downloadCache.GetURL(url, (data) =>
                    {
                        activeDownload = false;
                    }, (errorMessage) =>
                    {
                        lastErrorMessage = errorMessage;
                        activeDownload = false;
                    });
                }


                // Each item may take up to 300000 ms, which is five minutes, using 200 ms polls.
                var cumulativeWait = 0;
                while (activeDownload && cumulativeWait < 300000)
                {
                    await Task.Delay(200);
                    cumulativeWait += 200;
                }


                // An item that is still running after five minutes ends the whole stage with an
                // exception, not with a retry.
                if (activeDownload)
                {
                    var failedDownload = i < requiredDownloads.Length ?
                        requiredDownloads[i].ToString() :
                        requiredURLDownloads[i - requiredDownloads.Length];
                    throw new Exception(string.Format("{0} failed to finish within 5 minutes.", failedDownload));
                }
            }
        }
    }

    /// <summary>
    /// Downloads one stimulus module by dispatching to its library and reports the outcome through
    /// exactly one callback. Exceptions from the library are caught and sent to errorCallback, but
    /// an unsupported module type throws NotImplementedException to the caller.
    /// </summary>
    static async Task DownloadModule(ModuleType moduleType, Action successCallback, Action<string> errorCallback)
    {
        switch (moduleType)
        {
            case ModuleType.CoordinateResponse_EN:
            case ModuleType.CoordinateResponse_SP:
                try
                {
                    // All eight talkers for the selected language are downloaded in order; success
                    // is reported only after the last one finishes, and any exception along the
                    // way reports an error for the whole module.
                    for (var talker = Stimuli.SpatialRelease.Talker._0; (int)talker < CRMTalkerCount; talker++)
                    {
                        await Stimuli.SpatialRelease.SpatialReleaseLibrary.DownloadCRMTalker(
                            talker,
                            (Stimuli.SpatialRelease.TalkerLanguage)(moduleType - ModuleType.CoordinateResponse_EN)); // we rely on 1:1 language mapping
                    }
                    // The success callback runs after all awaits complete, so DownloadStimuli sees
                    // activeDownload cleared as soon as the await returns.
                    successCallback();
                }
                catch (Exception e)
                {
                    // Only the message is passed on; DownloadStimuli stores it in lastErrorMessage
                    // for the final failure report.
                    errorCallback(e.Message);
                }
                break;

            case ModuleType.DichoticSentences_EN:
            case ModuleType.DichoticSentences_SP:
                try
                {
                    await Stimuli.DichoticSentences.DichoticSentencesLibrary.DownloadDichoticSentences(
                        (Stimuli.DichoticSentences.SentenceLanguage)(moduleType - ModuleType.DichoticSentences_EN)); // we rely on 1:1 language mapping of first two items
                    successCallback();
                }
                catch (Exception e)
                {
                    errorCallback(e.Message);
                }
                break;
            case ModuleType.Digits_EN:
            case ModuleType.Digits_SP:
                try
                {
                    await Stimuli.DigitSequence.DigitSequenceLibrary.DownloadDigits(
                        (AVDAT.AVDATLanguage)(moduleType - ModuleType.Digits_EN)); // we rely on 1:1 language mapping of first two items
                    successCallback();
                }
                catch (Exception e)
                {
                    errorCallback(e.Message);
                }
                break;
            case ModuleType.TENoise:
                try
                {
                    await Stimuli.PreBuiltNoise.PreBuiltNoiseLibrary.DownloadTEN();
                    successCallback();
                }
                catch (Exception e)
                {
                    errorCallback(e.Message);
                }
                break;
            case ModuleType.ACT:
                try
                {
                    await ACT.ACTLibrary.Download();
                    successCallback();
                }
                catch (Exception e)
                {
                    errorCallback(e.Message);
                }
                break;
            case ModuleType.AVDAT_EN:
            case ModuleType.AVDAT_SP:
                try
                {
                    await AVDAT.AVDATLibrary.DownloadAVDATAudio((AVDAT.AVDATLanguage)(moduleType - ModuleType.AVDAT_EN));
                    successCallback();
                }
                catch (Exception e)
                {
                    errorCallback(e.Message);
                }
                break;
            case ModuleType.LetterNumber:
                try
                {
                    await Stimuli.LetterNumber.LetterNumberLibrary.DownloadLetterNumberAudio();
                    successCallback();
                }
                catch (Exception e)
                {
                    errorCallback(e.Message);
                }
                break;
            case ModuleType.ER40:
                try
                {
                    await Stimuli.ER40.ER40Library.DownloadER40Stimuli();
                    successCallback();
                }
                catch (Exception e)
                {
                    errorCallback(e.Message);
                }
                break;
            case ModuleType.KnowledgeBuilder:
                try
                {
                    await Stimuli.KnowledgeBuilder.KnowledgeBuilderLibrary.DownloadKnowledgeBuilderStimuli();
                    successCallback();
                }
                catch (Exception e)
                {
                    errorCallback(e.Message);
                }
                break;
            default:
                // This throw is outside any try, so it surfaces as an exception from the await in
                // DownloadStimuli and ends the download stage.
                throw new NotImplementedException(string.Format("ModuleType download not implemented: {0}", moduleType));
        }
    }

    /// <summary>
    /// Reports whether a module still needs downloading by asking its library whether its content
    /// is available. It is used both to size the prompt and to decide what each retry fetches, so
    /// it must return false once the download succeeded.
    /// </summary>
    static bool GetDownloadRequired(ModuleType module)
    {
        switch (module)
        {
            case ModuleType.CoordinateResponse_EN:
            case ModuleType.CoordinateResponse_SP:
                // Just return true if any of the CRM talkers are missing
                for (var talker = Stimuli.SpatialRelease.Talker._0; (int)talker < CRMTalkerCount; talker++)
                {
                    // Stops at the first missing talker; the module counts as present only when
                    // all eight talkers are available.
                    if (!Stimuli.SpatialRelease.SpatialReleaseLibrary.GetCRMTalkerAvailable(talker,
                            (Stimuli.SpatialRelease.TalkerLanguage)(module - ModuleType.CoordinateResponse_EN))) // we rely on 1:1 language mapping
                    {
                        return true;
                    }
                }
                return false;

            case ModuleType.DichoticSentences_EN:
            case ModuleType.DichoticSentences_SP:
                return !Stimuli.DichoticSentences.DichoticSentencesLibrary.GetDichoticSentencesAvailable((Stimuli.DichoticSentences.SentenceLanguage)(module - ModuleType.DichoticSentences_EN));
            case ModuleType.Digits_EN:
            case ModuleType.Digits_SP:
                return !Stimuli.DigitSequence.DigitSequenceLibrary.GetDigitsAvailable((AVDAT.AVDATLanguage)(module - ModuleType.Digits_EN));
            case ModuleType.TENoise:
                return !Stimuli.PreBuiltNoise.PreBuiltNoiseLibrary.GetTENAvailable();
            case ModuleType.ACT:
                return !ACT.ACTLibrary.IsAvailable;
            case ModuleType.AVDAT_EN:
            case ModuleType.AVDAT_SP:
                return !AVDAT.AVDATLibrary.GetAVDATAudioAvailable((AVDAT.AVDATLanguage)(module - ModuleType.AVDAT_EN));
            case ModuleType.LetterNumber:
                return !Stimuli.LetterNumber.LetterNumberLibrary.GetLetterNumberAudioAvailable((Stimuli.LetterNumber.LetterNumberGender)(module - ModuleType.LetterNumber));
            case ModuleType.ER40:
                return !Stimuli.ER40.ER40Library.GetStimuliAvailable();
            case ModuleType.KnowledgeBuilder:
                return !Stimuli.KnowledgeBuilder.KnowledgeBuilderLibrary.GetStimuliAvailable();
            default:
                throw new NotImplementedException(string.Format("ModuleType not implemented: {0}", module));
        }
    }

    /// <summary>
    /// Sizes, in MB as the prompt shows them, used only to build the download prompt; they do not
    /// limit or check the real transfer.
    /// </summary>
    static int GetDownloadSize(ModuleType module)
    {
        switch (module)
        {
            case ModuleType.CoordinateResponse_EN:
            case ModuleType.CoordinateResponse_SP:
                return 350;

            case ModuleType.DichoticSentences_EN:
            case ModuleType.DichoticSentences_SP:
                return 3;
            case ModuleType.Digits_EN:
            case ModuleType.Digits_SP:
                return 1;
            case ModuleType.TENoise:
                return 50;
            case ModuleType.ACT:
                return 4;
            case ModuleType.AVDAT_EN:
            case ModuleType.AVDAT_SP:
                return 1;
            case ModuleType.LetterNumber:
                return 4;
            case ModuleType.ER40:
                return 29;
            case ModuleType.KnowledgeBuilder:
                return 10;
            default:
                throw new NotImplementedException(string.Format("ModuleType not implemented: {0}", module));
        }
    }
    #endregion

    #region User List

    /// <summary>
    /// Loads the protocol for the logged-in user at the stored session and element, showing a modal
    /// and returning false on an unusable protocol. Ok and Finished both count as ready.
    /// currentProtocol and currentSession are read by later steps, so this must run before the
    /// password check and the downloads.
    /// </summary>
    public bool PrepareProtocol(string userName)
    {
        // Protocols
        var status = ProtocolManager.TryUpdateProtocol(RALNOFENScience.ProtocolSet, RALNOFENScience.ProtocolKey,
                                                       ProtocolManager.SessionNumber, ProtocolManager.ElementNumber);

        // SessionElementLimitExceeded moves to element 0 of the next session and retries through
        // recursion, repeating until some other status comes back.
        switch (status)
        {
            case ProtocolStatus.Uninitialized:
                Debug.LogError("Uninitialized");
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Protocol Failure",
                                            "Failed to load or locate protocol set \"" + RALNOFENScience.ProtocolSet +
                                            "\".\n\nChange to valid value, like \"DefaultSet\", before proceeding.");
                return false;
            case ProtocolStatus.InvalidProtocol:
                Debug.LogError("Invalid Protocol");
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Protocol Failure",
                                            "Invalid protocolKey \"" + RALNOFENScience.ProtocolKey +
                                            "\".\n\nChange to a valid value before proceeding.");
                return false;
            case ProtocolStatus.Ok:
            case ProtocolStatus.Finished:
                return true;
            case ProtocolStatus.SessionElementLimitExceeded:
                // Edge-case when session element can't be started - skip the next session.
                Debug.LogError("Session Element Limit Exceeded");
                // For example, session 3 at element 5 becomes session 4 at element 0, and the
                // protocol is loaded again.
                ProtocolManager.SessionNumber = ProtocolManager.SessionNumber + 1;
                ProtocolManager.ElementNumber = 0;
                return PrepareProtocol(userName);
            default:
                Debug.LogError(string.Format("Unexpected ProtocolStatus: {0}", status));
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Load user error", string.Format("There was an error - unable to Initiate Study.  Error code: {0}", status));
                return false;
        }
    }
    /// <summary>
    /// Refreshes the state that depends on admin access, the device lock and the current selection;
    /// it runs after each rebuild, selection change and lock change.
    /// </summary>
    void UpdateUI()
    {
        foreach (var onlineButton in userButtons.Values)
        {
            onlineButton.DeleteButtonVisibility(SettingsMenu.HasAdminAccess);
        }

        // The text is shown while the device is not locked.
        deviceUnlockedText.SetActive(!PlayerData.GlobalData.IsLocked);
        // This is the guard that keeps StartButtonPressed from running with no selection.
        startButton.interactable = selectedUserButton != null;
    }

    /// <summary>
    /// Picks the battery source for the user, and then either launches directly or runs the
    /// downloads first with Launch as the completion callback. It returns true even if the
    /// downloads later fail.
    /// </summary>
    bool LoadUser(string userName)
    {
        // With HasUserBatteries set, batteries are looked up per user name; otherwise null is
        // passed.
        BatterySerialization.SetUser(RALNOFENScience.HasUserBatteries ? userName : null);
        // AllDownloaded is set only after all three download stages have succeeded once, so later
        // starts skip downloading.
        if (RALNOFENScience.AllDownloaded)
        {
            Launch();
        }
        else
        {
            DownloadRequirements(Launch);
        }

        return true;
    }

    /// <summary>
    /// Asks for confirmation before deleting; only a Yes response calls DeleteUser.
    /// </summary>
    void RequestDeleteUser(string userName)
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Delete",
            "Are you sure you want to delete user \"" + userName + "\"?", response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes:
                        DeleteUser(userName);
                        break;
                    case ModalDialog.Response.No:
                        break;
                    default:
                        Debug.LogError(string.Format("Unrecognized ModalDialog.Response: {0}", response));
                        break;
                }
            });
    }

    /// <summary>
    /// Deletes the stored user data, then destroys and forgets that user's button if one exists. A
    /// missing button is only logged.
    /// </summary>
    void DeleteUser(string userName)
    {
        PlayerData.DeleteUserData(userName);

        if (userButtons.ContainsKey(userName))
        {
            Destroy(userButtons[userName].gameObject);
            userButtons.Remove(userName);
        }
        else
        {
            Debug.Log("Failed to find button associate with userName: " + userName);
        }
    }

    /// <summary>
    /// Opens an integer-only input; the result goes to EditSessionSubmitted, which applies it to
    /// the selected user.
    /// </summary>
    void EditSessionNumber()
    {
        ModalDialog.ShowInputModal(ModalDialog.Mode.OkCancel, "Edit Session", "Enter new session number.", EditSessionSubmitted, null, InputField.ContentType.IntegerNumber);

    }
    #endregion

    #region Launching

    /// <summary>
    /// Offers to resume a partly completed session, otherwise starts the next protocol element
    /// directly.
    /// </summary>
    void Launch()
    {
        // Finalize & Launch
        if (ProtocolManager.SessionInProgress)
        {
            // SessionNumber is zero-based, so an internal value of 2 is shown to the user as
            // Session 3.
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Resume Session",
                string.Format("Session {0} was partially-completed.\n\n", ProtocolManager.SessionNumber + 1) +
                "Would you like to resume now?", ResumeSessionCallback);
        }
        else
        {
            StartStudy(false);
        }
    }

    /// <summary>
    /// Yes resumes the session and saves once; No leaves the study unstarted.
    /// </summary>
    void ResumeSessionCallback(ModalDialog.Response response)
    {
        switch (response)
        {
            case ModalDialog.Response.Yes:
                StartStudy(true);
                // Force a save now, so at least one new session is recorded in case of a crash.
                // Note: Saving upon every element performs far too slowly on HP Stream 11 and
                // Galaxy S7 Edge, so just do it once here and
                // once in ProtocolManager when kicking to the next session.
                PlayerData.Save();
                break;
            case ModalDialog.Response.No:
                // Note: no need to restart here since this is only taken following invalid transitions
                // that led to this point, which will re-trigger this dialog upon each failure.
                break;
            default:
                Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                break;
        }
    }

    /// <summary>
    /// Runs the next protocol element, passing whether this is a resume, and handles the status
    /// that comes back. Ok needs no action, Finished shows the study-finished modal, and every
    /// other status is only logged.
    /// </summary>
    void StartStudy(bool resuming)
    {
        var status = ProtocolManager.ExecuteNextElement(resuming);

        switch (status)
        {
            case ProtocolStatus.SessionFinished:
                Debug.LogError("Received session finished message on start");
                break;
            case ProtocolStatus.Finished:
                Debug.Log("Finished");
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNoCustomLabels, "Study Finished", "You are finished with the study.");
                break;
            case ProtocolStatus.Ok:
                break;
            case ProtocolStatus.Uninitialized:
            case ProtocolStatus.InvalidProtocol:
            default:
                Debug.LogError(string.Format("Unexpected ProtocolStatus: {0}", status));
                break;
        }
    }

    /// <summary>
    /// Starts the selected user: it logs in, prepares the protocol and then runs the password
    /// check, and stops with a Load Failed modal if either of the first two steps fails.
    /// </summary>
    void StartButtonPressed()
    {
        string userName = selectedUserButton.UserName;
        if (!PlayerData.LogIn(userName, LogManager.ClearAllLogs))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Load Failed", "Unable to load user " + userName);
            return;
        }

        // Must follow LogIn, since the protocol set, key and session values come from the
        // logged-in user's data.
        if (!PrepareProtocol(userName))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Load Failed", "Unable to load user " + userName);
            return;
        }

        // Shared with AddServerUser, so new and existing users go through the same password and
        // load flow.
        CheckForPasswordAndLoadUser(userName);
    }

    /// <summary>
    /// Gathers the passwords that are not blank from the current session and from the study; either
    /// one is accepted. When neither is set, it loads the user without a prompt. It reads
    /// currentSession, so PrepareProtocol must have run first.
    /// </summary>
    void CheckForPasswordAndLoadUser(string userName)
    {
        var correctPasswords = new List<string>();

        string sessionPassword = ProtocolManager.currentSession.GetPassword();
        if (!string.IsNullOrWhiteSpace(sessionPassword))
        {
            correctPasswords.Add(sessionPassword);
        }

        string studyPassword = RALNOFENScience.StudyPassword;
        if (!string.IsNullOrWhiteSpace(studyPassword))
        {
            correctPasswords.Add(studyPassword);
        }

        // The list is captured in the callback so that retries check the same passwords.
        if (correctPasswords.Count > 0)
        {
            ModalDialog.ShowInputModal(ModalDialog.Mode.OkCancel, "Start Session", "Please enter the password to begin the session.",
                (response, password) => PasswordSubmitted(userName, response, password, correctPasswords),
                null, InputField.ContentType.Password);
            return;
        }

        LoadUser(userName);
    }

    /// <summary>
    /// Checks the entered password, prompts again on a mismatch, and loads the user on a match;
    /// Cancel does nothing further.
    /// </summary>
    void PasswordSubmitted(string userName, ModalDialog.Response response, string password, IEnumerable<string> correctPasswords)
    {
        switch (response)
        {
            case ModalDialog.Response.Yes:
                // Both sides are trimmed and compared without regard to case, so " Study1 "
                // matches "study1".
                if (!correctPasswords.Any(correctPassword =>
                    string.Equals(password.Trim(), correctPassword.Trim(), StringComparison.InvariantCultureIgnoreCase)))
                {
                    // A wrong password reopens the prompt with a callback to this same method, so
                    // the user can retry any number of times until they match or cancel.
                    ModalDialog.ShowInputModal(ModalDialog.Mode.OkCancel, "Wrong Password", "Please enter the password to begin the session.",
                        (retryResponse, retryPassword) => PasswordSubmitted(userName, retryResponse, retryPassword, correctPasswords),
                        null, InputField.ContentType.Password);
                    return;
                }

                LoadUser(userName);
                break;
            case ModalDialog.Response.No:
                break;
            default:
                Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                break;
        }
    }

    /// <summary>
    /// Applies a new zero-based session number to the selected user after checking that it is in
    /// range, then reloads the protocol at that session, saves, and updates the button's display.
    /// </summary>
    void EditSessionSubmitted(ModalDialog.Response response, string newSessionCountInput)
    {
        // Logs the selected user in before the response is checked, so that SessionCount,
        // SessionNumber and Save below refer to that user.
        PlayerData.LogIn(selectedUserButton.UserName, LogManager.ClearAllLogs);

        int newSessionNumber;
        // A failed parse leaves the value at 0, which is why empty input is rejected separately
        // below instead of being taken as session 0.
        int.TryParse(newSessionCountInput, out newSessionNumber);

        switch (response)
        {
            case ModalDialog.Response.Yes:
                // With SessionCount 10 the valid inputs are 0 to 9. "10" fails the upper bound,
                // and an input containing "-", including "-0", is rejected even when it would
                // parse to 0.
                if (newSessionNumber >= RALNOFENScience.SessionCount || newSessionNumber < 0 ||
                    string.IsNullOrEmpty(newSessionCountInput) || newSessionCountInput.Contains("-"))
                {
                    ModalDialog.ShowInputModal(ModalDialog.Mode.OkCancel, "Invalid Session Number",
                        string.Format("Please enter a number between 0 and {0}.", RALNOFENScience.SessionCount - 1),
                        EditSessionSubmitted, null, InputField.ContentType.IntegerNumber);
                    return;
                }

                // Only the session changes; the current element number is kept when the protocol
                // is reloaded.
                RALNOFENScience.SessionNumber = newSessionNumber;
                ProtocolManager.TryUpdateProtocol(RALNOFENScience.ProtocolSet, RALNOFENScience.ProtocolKey,
                                                  RALNOFENScience.SessionNumber, ProtocolManager.ElementNumber);
                PlayerData.Save();
                selectedUserButton.changeSessionValue(RALNOFENScience.SessionNumber);
                break;
            case ModalDialog.Response.No:
                break;
            default:
                Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                break;
        }
    }
    #endregion
}
