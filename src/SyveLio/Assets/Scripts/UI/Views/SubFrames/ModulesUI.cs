/*
 * Drives a settings page that downloads stimulus content and battery definitions and shows their
 * state on buttons. Awake binds each stimulus button to an async downloader. The downloader marks
 * the button busy in activeDownloads, awaits a library download and relabels the button Download
 * or Redownload, while UpdateButtonStates relabels idle buttons from what the libraries report as
 * installed. Standard batteries follow a manifest path: the first focus fetches a JSON manifest
 * and compares its Version with the stored version, and Update then downloads the listed batteries
 * and assessments, committing the version once both halves finish. Study and server-code batteries
 * are fetched by name through input dialogs, and the code keeps resolving sub-batteries until all
 * are present, retrying each batch up to MAX_RETRIES times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RALNOFEN.IO;
using RALNOFEN.MonoUtility;
using RALNOFEN.Settings;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Web;
using LightJson;
using LightJson.Serialization;
using AVDAT;
using Stimuli.SpatialRelease;
using Serialization;
using ACT;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.ER40;
using Stimuli.KnowledgeBuilder;
using Stimuli.LetterNumber;
using Stimuli.PreBuiltNoise;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Works as a SubFrame whose FocusAcquired runs when the page is shown; every button field is
/// assigned in the inspector and is used in Awake without null checks.
/// </summary>
public class ModulesUI : SubFrame
{
    [Header("Standard Batteries Button")]
    [SerializeField] private Button standardBatteriesButton;
    [Header("Study Batteries Button")]
    [SerializeField] private Button studyBatteriesButton;
    [Header("Server Code Batteries Button")]
    [SerializeField] private Button serverCodeBatteriesButton;
    
    [Header("CRM Buttons")]
    [SerializeField] private Button englishTalkerButton;
    [SerializeField] private Button spanishTalkerButton;
    [Header("TEN Button")]
    [SerializeField] private Button tenButton;
    
    [Header("DSI Buttons")]
    [SerializeField] private Button dsiEnglishButton;
    [SerializeField] private Button dsiSpanishButton;

    [Header("Digits Buttons")]
    [SerializeField] private Button digitsButtonEnglish;
    [SerializeField] private Button digitsButtonSpanish;

    [Header("ACT Button")]
    [SerializeField] private Button actButton;

    [Header("AVDAT Buttons")]
    [SerializeField] private Button avdatEnglishButton;
    [SerializeField] private Button avdatSpanishButton;

    [Header("Letter Number Button")]
    [SerializeField] private Button letterNumberButton;

    [Header("ER40 Button")]
    [SerializeField] private Button er40Button;
    [Header("Knowledge Builder Button")]
    [SerializeField] private Button knowledgeBuilderButton;

    /// <summary>
    /// Lifecycle of the standard battery update. Unchecked lasts until the first focus requests the
    /// manifest; the version comparison then gives Available or UpToDate, and Downloading lasts
    /// while batteries and assessments are fetched. MAX is used as the failure state and is shown
    /// as Download Error.
    /// </summary>
    private enum BatteryDownloadState
    {
        Unchecked,
        Checking,
        Available,
        Downloading,
        UpToDate,
        MAX
    }
    
    /// <summary>
    /// Read by UpdateButtonStates to choose the standard battery button's label; written by the
    /// manifest callback, DownloadStandardBatteries and its callbacks, and
    /// CompleteBatteryDownloads.
    /// </summary>
    private BatteryDownloadState batteryDownloadState;
    
    /// <summary>
    /// Buttons whose download is in flight. Each downloader adds its button before its first await
    /// and removes it in finally, and UpdateButtonStates skips these buttons, so a refresh during a
    /// download cannot re-enable one or overwrite its Downloading... label.
    /// </summary>
    private readonly HashSet<Button> activeDownloads = new HashSet<Button>();

    private const string MANIFEST_ADDRESS = "https://standards.example/PART/Standards/manifest.json";

    /// <summary>
    /// Parsed manifest, held only while an update is available and until CompleteBatteryDownloads
    /// commits its Version. It is set to null when the data is up to date, after a parse failure
    /// and on completion, and DownloadStandardBatteries treats null as an error.
    /// </summary>
    private JsonObject onlineManifest;

    /// <summary>
    /// Completion flags for the two halves of a standard update. DownloadStandardBatteries clears
    /// each one only when it has files to fetch, and UpdateButtonStates commits the update in the
    /// Downloading state once both are true.
    /// </summary>
    private bool downloadedBatteries;
    private bool downloadedAssessments;

    /// <summary>
    /// Attempts allowed per download batch in the study and server-code flows; a batch that still
    /// fails after this many attempts ends its flow with an error dialog.
    /// </summary>
    private const int MAX_RETRIES = 5;
    
    /// <summary>
    /// Binds every button once. Each async lambda awaits its downloader, and each downloader
    /// catches its own exceptions, so a failed stimulus download shows a dialog instead of escaping
    /// the click handler.
    /// </summary>
    private void Awake()
    {
        englishTalkerButton.onClick.AddListener(async () =>
        {
            await DownloadCRMTalkersAsync(englishTalkerButton, TalkerLanguage.English);
        });
        spanishTalkerButton.onClick.AddListener(async () =>
        {
            await DownloadCRMTalkersAsync(spanishTalkerButton, TalkerLanguage.Spanish);
        });
        tenButton.onClick.AddListener(async () =>
                                      {
                                          await DownloadTENTrack();
                                      });
        dsiEnglishButton.onClick.AddListener(async() =>
                                             {
                                                 await DownloadDSITracks(dsiEnglishButton, SentenceLanguage.English);
                                             });
        dsiSpanishButton.onClick.AddListener(async() =>
                                             {
                                                 await DownloadDSITracks(dsiSpanishButton, SentenceLanguage.Spanish);
                                             });
        digitsButtonEnglish.onClick.AddListener(async() =>
                                                {
                                                    await DownloadDigitsTracks(digitsButtonEnglish,
                                                                               AVDATLanguage.English);
                                                });
        digitsButtonSpanish.onClick.AddListener(async() =>
                                                {
                                                    await DownloadDigitsTracks(digitsButtonSpanish,
                                                                               AVDATLanguage.Spanish);
                                                });
        actButton.onClick.AddListener(async() =>
                                      {
                                          await DownloadACTTracks();
                                      });
        avdatEnglishButton.onClick.AddListener(async() =>
                                        {
                                            await DownloadAVDATTracks(avdatEnglishButton, AVDATLanguage.English);
                                        });
        avdatSpanishButton.onClick.AddListener(async() =>
                                        {
                                            await DownloadAVDATTracks(avdatSpanishButton, AVDATLanguage.Spanish);
                                        });
        letterNumberButton.onClick.AddListener(async () =>
                                              {
                                                  await DownloadLetterNumberTracks();
                                              });
        er40Button.onClick.AddListener(async () =>
                                      {
                                          await DownloadER40Stimuli();
                                      });
        knowledgeBuilderButton.onClick.AddListener(async () =>
                                                  {
                                                      await DownloadKnowledgeBuilderStimuli();
                                                  });
        // The three battery buttons take synchronous handlers; the study and server-code handlers
        // only open input dialogs, and the work continues in the submission callbacks.
        standardBatteriesButton.onClick.AddListener(DownloadStandardBatteries);
        studyBatteriesButton.onClick.AddListener(DownloadStudyBatteries);
        serverCodeBatteriesButton.onClick.AddListener(DownloadServerCodeBatteries);
    }

    #region SubFrame Overrides

    /// <summary>
    /// The manifest is requested only while the state is Unchecked, so later focuses reuse the
    /// first answer. Until AcquiredBatteryManifest responds, UpdateButtonStates shows Checking...,
    /// and the callback refreshes the buttons itself.
    /// </summary>
    public override void FocusAcquired()
    {
        if (batteryDownloadState == BatteryDownloadState.Unchecked)
        {
            CheckBatteryDownloads();
        }
        UpdateButtonStates();
    }

    public override void FocusLost()
    {
    }
    
    #endregion
    
    /// <summary>
    /// Recomputes button labels from installed content. A button in activeDownloads keeps whatever
    /// its downloader set; any other stimulus button handled here is re-enabled and reads
    /// Redownload when its library reports the content present, Download otherwise. It is called
    /// from focus and from several callbacks, and only its Downloading branch does more than set
    /// labels, because that branch can finish an update.
    /// </summary>
    private void UpdateButtonStates()
    {
        // A download can answer after the page has closed; FocusAcquired shows its state when the page opens again.
        if (!isActiveAndEnabled)
        {
            return;
        }

        // Stimuli
        if (!activeDownloads.Contains(englishTalkerButton))
        {
            englishTalkerButton.interactable = true;
            bool completedDownload = true;
            for (int i = 0; i < 8; i++)
            {
                if (!SpatialReleaseLibrary.GetCRMTalkerAvailable((Talker)i, TalkerLanguage.English))
                {
                    completedDownload = false;
                    break;
                }
            }
            if (completedDownload)
            {
                englishTalkerButton.GetComponentInChildren<Text>().text = "Redownload";
            }
            else
            {
                englishTalkerButton.GetComponentInChildren<Text>().text = "Download";
            }
        }

        // Same eight-talker check for Spanish; a single missing talker out of the eight is enough
        // to show Download.
        if (!activeDownloads.Contains(spanishTalkerButton))
        {
            spanishTalkerButton.interactable = true;
            bool completedDownload = true;
            for (int i = 0; i < 8; i++)
            {
                if (!SpatialReleaseLibrary.GetCRMTalkerAvailable((Talker)i, TalkerLanguage.Spanish))
                {
                    completedDownload = false;
                    break;
                }
            }
            if (completedDownload)
            {
                spanishTalkerButton.GetComponentInChildren<Text>().text = "Redownload";
            }
            else
            {
                spanishTalkerButton.GetComponentInChildren<Text>().text = "Download";
            }
        }

        if (!activeDownloads.Contains(tenButton))
        {
            tenButton.interactable = true;
            if (PreBuiltNoiseLibrary.GetTENAvailable())
            {
                tenButton.GetComponentInChildren<Text>().text = "Redownload";
            }
            else
            {
                tenButton.GetComponentInChildren<Text>().text = "Download";
            }
        }

        if (!activeDownloads.Contains(dsiEnglishButton))
        {
            dsiEnglishButton.interactable = true;
            if (DichoticSentencesLibrary.GetDichoticSentencesAvailable(SentenceLanguage.English))
            {
                dsiEnglishButton.GetComponentInChildren<Text>().text = "Redownload";
            }
            else
            {
                dsiEnglishButton.GetComponentInChildren<Text>().text = "Download";
            }
        }

        if (!activeDownloads.Contains(dsiSpanishButton))
        {
            dsiSpanishButton.interactable = true;
            if (DichoticSentencesLibrary.GetDichoticSentencesAvailable(SentenceLanguage.Spanish))
            {
                dsiSpanishButton.GetComponentInChildren<Text>().text = "Redownload";
            }
            else
            {
                dsiSpanishButton.GetComponentInChildren<Text>().text = "Download";
            }
        }

        if (!activeDownloads.Contains(digitsButtonEnglish))
        {
            digitsButtonEnglish.interactable = true;
            if (DigitSequenceLibrary.GetDigitsAvailable(AVDATLanguage.English))
            {
                digitsButtonEnglish.GetComponentInChildren<Text>().text = "Redownload";
            }
            else
            {
                digitsButtonEnglish.GetComponentInChildren<Text>().text = "Download";
            }
        }

        if (!activeDownloads.Contains(digitsButtonSpanish))
        {
            digitsButtonSpanish.interactable = true;
            if (DigitSequenceLibrary.GetDigitsAvailable(AVDATLanguage.Spanish))
            {
                digitsButtonSpanish.GetComponentInChildren<Text>().text = "Redownload";
            }
            else
            {
                digitsButtonSpanish.GetComponentInChildren<Text>().text = "Download";
            }
        }

        // ACT exposes availability as a property with no language argument, so its one button
        // needs no language check.
        if (!activeDownloads.Contains(actButton))
        {
            actButton.interactable = true;
            if (ACTLibrary.IsAvailable)
            {
                actButton.GetComponentInChildren<Text>().text = "Redownload";
            }
            else
            {
                actButton.GetComponentInChildren<Text>().text = "Download";
            }
        }

        if (!activeDownloads.Contains(avdatEnglishButton))
        {
            avdatEnglishButton.interactable = true;
            if (AVDATLibrary.GetAVDATAudioAvailable(AVDATLanguage.English))
            {
                avdatEnglishButton.GetComponentInChildren<Text>().text = "Redownload";
            }
            else
            {
                avdatEnglishButton.GetComponentInChildren<Text>().text = "Download";
            }
        }

        if (!activeDownloads.Contains(avdatSpanishButton))
        {
            avdatSpanishButton.interactable = true;
            if (AVDATLibrary.GetAVDATAudioAvailable(AVDATLanguage.Spanish))
            {
                avdatSpanishButton.GetComponentInChildren<Text>().text = "Redownload";
            }
            else
            {
                avdatSpanishButton.GetComponentInChildren<Text>().text = "Download";
            }
        }
        
        if (!activeDownloads.Contains(er40Button))
        {
            er40Button.interactable = true;
            if (ER40Library.GetStimuliAvailable())
            {
                er40Button.GetComponentInChildren<Text>().text = "Redownload";
            }
            else
            {
                er40Button.GetComponentInChildren<Text>().text = "Download";
            }
        }

        if (!activeDownloads.Contains(knowledgeBuilderButton))
        {
            knowledgeBuilderButton.interactable = true;
            if (KnowledgeBuilderLibrary.GetStimuliAvailable())
            {
                knowledgeBuilderButton.GetComponentInChildren<Text>().text = "Redownload";
            }
            else
            {
                knowledgeBuilderButton.GetComponentInChildren<Text>().text = "Download";
            }
        }
        // Standard battery download button
        switch (batteryDownloadState)
        {
        // No manifest answer yet in either state, so the button stays disabled.
        case BatteryDownloadState.Unchecked:
        case BatteryDownloadState.Checking:
            standardBatteriesButton.interactable = false;
            standardBatteriesButton.GetComponentInChildren<Text>().text = "Checking...";
            break;
        // The manifest carried a newer Version, so a click starts DownloadStandardBatteries.
        case BatteryDownloadState.Available:
            standardBatteriesButton.interactable = true;
            standardBatteriesButton.GetComponentInChildren<Text>().text = "Update";
            break;
        // Both completion callbacks call this method, and the call after the second one finds both
        // flags true and commits the update. While the page is inactive, the early return above
        // defers this until FocusAcquired calls again.
        case BatteryDownloadState.Downloading:
            if(downloadedBatteries && downloadedAssessments)
            {
                // CompleteBatteryDownloads sets UpToDate before it calls this method again, so the
                // nested call takes the UpToDate branch and the recursion stops after one level.
                CompleteBatteryDownloads();
            }
            else
            {
                standardBatteriesButton.interactable = false;
                standardBatteriesButton.GetComponentInChildren<Text>().text = "Updating...";
            }

            break;
        case BatteryDownloadState.UpToDate:
            standardBatteriesButton.interactable = false;
            standardBatteriesButton.GetComponentInChildren<Text>().text = "Updated";
            break;
        // Reached after a failed manifest request, an unparsable manifest, or an Update click made
        // with no manifest held.
        case BatteryDownloadState.MAX:
            standardBatteriesButton.interactable = false;
            standardBatteriesButton.GetComponentInChildren<Text>().text = "Download Error";
            break;
        default:
            Debug.LogError($"Unexpected batteryDownloadState: {batteryDownloadState}");
            standardBatteriesButton.interactable = false;
            standardBatteriesButton.GetComponentInChildren<Text>().text = "Updated";
            break;
        }
    }

    #region Stimuli Downloaders

    /// <summary>
    /// Downloads the eight talkers one after another for the given language. An exception from any
    /// talker stops the remaining ones, shows the error dialog and sets the label to Download;
    /// talkers fetched before the failure are not removed here.
    /// </summary>
    private async Task DownloadCRMTalkersAsync(Button talkerButton, TalkerLanguage language)
    {
        Text talkerButtonText = talkerButton.GetComponentInChildren<Text>();
        // Registered before the first await so that an UpdateButtonStates call during the download
        // leaves this button disabled.
        activeDownloads.Add(talkerButton);
        talkerButton.interactable = false;
        talkerButtonText.text = "Downloading...";

        try
        {
            // The awaits run in sequence: talker i+1 starts only after talker i finishes, so a
            // failure on the third talker means the last five are never requested.
            for (int i = 0; i < 8; i++)
            {
                await SpatialReleaseLibrary.DownloadCRMTalker((Talker)i, language);
            }
            
            // Reached only after all eight awaits have succeeded.
            talkerButtonText.text = "Redownload";
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX,
                                        "Download Error",
                                        $"There was an error downloading module.\n{e}");
            // The dialog receives the full exception text including its stack trace, and the log
            // receives the exception object.
            Debug.LogException(e);
            talkerButtonText.text = "Download";
        }
        finally
        {
            talkerButton.interactable = true;
            activeDownloads.Remove(talkerButton);
        }
    }

    /// <summary>
    /// Same busy and label pattern as the CRM downloader, for the single TEN download from
    /// PreBuiltNoiseLibrary.
    /// </summary>
    private async Task DownloadTENTrack()
    {
        activeDownloads.Add(tenButton);
            
        Text buttonText = tenButton.GetComponentInChildren<Text>();
        tenButton.interactable = false;
        buttonText.text = "Downloading...";

        try
        {
            await PreBuiltNoiseLibrary.DownloadTEN();

            buttonText.text = "Redownload";
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX,
                                        "Download Error",
                                        $"There was an error downloading module.\n{e}");
            Debug.LogException(e);
            buttonText.text = "Download";
        }
        finally
        {
            tenButton.interactable = true;
            activeDownloads.Remove(tenButton);
        }
    }
        
    /// <summary>
    /// One library call per language. The clicked button is passed in, so English and Spanish are
    /// tracked as separate entries in activeDownloads.
    /// </summary>
    private async Task DownloadDSITracks(Button dsiSentenceButton, SentenceLanguage language)
    {
        Text dsiSentenceButtonText = dsiSentenceButton.GetComponentInChildren<Text>();
        activeDownloads.Add(dsiSentenceButton);
        dsiSentenceButton.interactable = false;
        dsiSentenceButtonText.text = "Downloading...";

        try
        {
            await DichoticSentencesLibrary.DownloadDichoticSentences(language);
            
            dsiSentenceButtonText.text = "Redownload";
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX,
                                        "Download Error",
                                        $"There was an error downloading module.\n{e}");
            Debug.LogException(e);
            dsiSentenceButtonText.text = "Download";
        }
        finally
        {
            dsiSentenceButton.interactable = true;
            activeDownloads.Remove(dsiSentenceButton);
        }
    }

    /// <summary>
    /// Takes an AVDATLanguage, the same enum the AVDAT buttons use, and tracks the clicked button
    /// on its own.
    /// </summary>
    private async Task DownloadDigitsTracks(Button languageButton, AVDATLanguage language)
    {
        Text buttonText = languageButton.GetComponentInChildren<Text>();
        activeDownloads.Add(languageButton);
        languageButton.interactable = false;
        buttonText.text = "Downloading...";

        try
        {
            await DigitSequenceLibrary.DownloadDigits(language);

            buttonText.text = "Redownload";
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX,
                                        "Download Error",
                                        $"There was an error downloading module.\n{e}");
            Debug.LogException(e);
            buttonText.text = "Download";
        }
        finally
        {
            languageButton.interactable = true;
            activeDownloads.Remove(languageButton);
        }
    }

    /// <summary>
    /// Single-button form of the pattern, because ACTLibrary.Download takes no language argument.
    /// </summary>
    private async Task DownloadACTTracks()
    {
        activeDownloads.Add(actButton);
        
        Text buttonText = actButton.GetComponentInChildren<Text>();
        actButton.interactable = false;
        buttonText.text = "Downloading...";

        try
        {
            await ACTLibrary.Download();

            buttonText.text = "Redownload";
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX,
                                        "Download Error",
                                        $"There was an error downloading module.\n{e}");
            Debug.LogException(e);
            buttonText.text = "Download";
        }
        finally
        {
            actButton.interactable = true;
            activeDownloads.Remove(actButton);
        }
    }

    /// <summary>
    /// Same pattern per language; the button passed in is the one disabled and relabelled.
    /// </summary>
    private async Task DownloadAVDATTracks(Button languageButton, AVDATLanguage language)
    {
        Text buttonText = languageButton.GetComponentInChildren<Text>();
        activeDownloads.Add(languageButton);
        languageButton.interactable = false;
        buttonText.text = "Downloading...";

        try
        {
            await AVDATLibrary.DownloadAVDATAudio(language);

            buttonText.text = "Redownload";
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX,
                                        "Download Error",
                                        $"There was an error downloading module.\n{e}");
            Debug.LogException(e);
            buttonText.text = "Download";
        }
        finally
        {
            languageButton.interactable = true;
            activeDownloads.Remove(languageButton);
        }
    }

    /// <summary>
    /// Same pattern; its label changes only here, because UpdateButtonStates does not touch
    /// letterNumberButton.
    /// </summary>
    private async Task DownloadLetterNumberTracks()
    {
        activeDownloads.Add(letterNumberButton);

        Text buttonText = letterNumberButton.GetComponentInChildren<Text>();
        letterNumberButton.interactable = false;
        buttonText.text = "Downloading...";

        try
        {
            await LetterNumberLibrary.DownloadLetterNumberAudio();

            buttonText.text = "Redownload";
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX,
                                        "Download Error",
                                        $"There was an error downloading module.\n{e}");
            Debug.LogException(e);
            buttonText.text = "Download";
        }
        finally
        {
            letterNumberButton.interactable = true;
            activeDownloads.Remove(letterNumberButton);
        }
    }
    
    /// <summary>
    /// Same pattern for the ER40 stimuli; on the next refresh its label comes from
    /// ER40Library.GetStimuliAvailable.
    /// </summary>
    private async Task DownloadER40Stimuli()
    {
        activeDownloads.Add(er40Button);
            
        Text buttonText = er40Button.GetComponentInChildren<Text>();
        er40Button.interactable = false;
        buttonText.text = "Downloading...";

        try
        {
            await ER40Library.DownloadER40Stimuli();
            
            buttonText.text = "Redownload";
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX,
                                        "Download Error",
                                        $"There was an error downloading module.\n{e}");
            Debug.LogException(e);
            buttonText.text = "Download";
        }
        finally
        {
            er40Button.interactable = true;
            activeDownloads.Remove(er40Button);
        }
    }

    /// <summary>
    /// Same pattern for the Knowledge Builder stimuli; later refreshes read
    /// KnowledgeBuilderLibrary.GetStimuliAvailable.
    /// </summary>
    private async Task DownloadKnowledgeBuilderStimuli()
    {
        activeDownloads.Add(knowledgeBuilderButton);
            
        Text buttonText = knowledgeBuilderButton.GetComponentInChildren<Text>();
        knowledgeBuilderButton.interactable = false;
        buttonText.text = "Downloading...";

        try
        {
            await KnowledgeBuilderLibrary.DownloadKnowledgeBuilderStimuli();
            
            buttonText.text = "Redownload";
        }
        catch (Exception e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX,
                                        "Download Error",
                                        $"There was an error downloading module.\n{e}");
            Debug.LogException(e);
            buttonText.text = "Download";
        }
        finally
        {
            knowledgeBuilderButton.interactable = true;
            activeDownloads.Remove(knowledgeBuilderButton);
        }
    }
    #endregion
    
    #region Battery Downloaders

    /// <summary>
    /// Starts the manifest request with the AWSServer header. The answer arrives later in
    /// AcquiredBatteryManifest, which sets the state and refreshes the buttons.
    /// </summary>
    private void CheckBatteryDownloads()
    {
        RALNOFEN.Web.Utility.Rest.GetRequest(MANIFEST_ADDRESS, 
                                    AWSServer.Header(),
                                    AcquiredBatteryManifest,
                                    0);
    }

    /// <summary>
    /// Turns the manifest response into a battery download state and keeps the manifest only when
    /// it offers a newer version.
    /// </summary>
    private void AcquiredBatteryManifest(WebRequestResponseWithHandler response)
    {
        // Transport errors go straight to MAX. The button then shows Download Error, and because
        // FocusAcquired checks again only while Unchecked, the state stays there.
        if (response.HasError)
        {
            Debug.LogError($"Battery Download Error: {response.Error}");
            batteryDownloadState = BatteryDownloadState.MAX;
            UpdateButtonStates();
            return;
        }

        try
        {
            onlineManifest = (JsonObject)response.DownloadAsJsonValue;
            // Example: a stored StandardDataVersion of 3 and a manifest Version of 4 give
            // Available and keep the manifest for the download, while 4 against 4, or 5 against 4,
            // give UpToDate and drop it.
            if (SystemSettings.StandardDataVersion < onlineManifest["Version"].AsInteger)
            {
                batteryDownloadState = BatteryDownloadState.Available;
            }
            else
            {
                batteryDownloadState = BatteryDownloadState.UpToDate;
                onlineManifest = null;
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Manifest Parse Error: " + e.Message);
            batteryDownloadState = BatteryDownloadState.MAX;
            onlineManifest = null;
        }
        UpdateButtonStates();
    }

    /// <summary>
    /// Runs on the Update click and starts the battery and assessment downloads listed in the held
    /// manifest.
    /// </summary>
    private void DownloadStandardBatteries()
    {
        // Guards a click made after the manifest was cleared, since a download cannot start
        // without its file lists.
        if (onlineManifest == null)
        {
            Debug.LogError("Manifest Download Error: Null");
            batteryDownloadState = BatteryDownloadState.MAX;
            UpdateButtonStates();
            return;
        }
        
        // Disabling the button and moving to Downloading first means callbacks that call
        // UpdateButtonStates show Updating... instead of re-enabling the button.
        standardBatteriesButton.interactable = false;
        batteryDownloadState = BatteryDownloadState.Downloading;

        // Manifest entries are bare names, and .json is appended, so an entry Foo becomes
        // Foo.json.
        var batteryList = onlineManifest["Batteries"].AsJsonArray.Select(x => x.AsString + ".json").ToArray();
        var assessmentsList = onlineManifest["Assessments"].AsJsonArray.Select(x => x.AsString + ".json").ToArray();
        // Both flags start true and are cleared only for a non-empty list, so an empty side counts
        // as done. When both lists are empty nothing is requested, and the next UpdateButtonStates
        // in the Downloading state commits the version.
        downloadedAssessments = true;
        downloadedBatteries = true;

        if (batteryList.Length > 0)
        {
            downloadedBatteries = false;
            // The empty second argument sits where the server-code flow passes its server code
            // name.
            BatterySerialization.DownloadBatteries(batteryList, "", 
                                                         () =>
                                                         {
                                                             downloadedBatteries = true;
                                                             UpdateButtonStates();
                                                         }, 
                                                         (code, message) =>
                                                         {
                                                             ModalDialog.ShowSimpleModal(
                                                                                        ModalDialog.Mode.MESSAGE_BOX,
                                                                                        $"Download Error {code}",
                                                                                        $"There was an error downloading batteries.\n{message}");
                                                             // A failure returns the state to Available so the
                                                             // button offers Update again; the other half's flag
                                                             // keeps whatever value it has reached.
                                                             batteryDownloadState = BatteryDownloadState.Available;
                                                             UpdateButtonStates();
                                                         });
        }


        if (assessmentsList.Length > 0)
        {
            downloadedAssessments = false;
            // Assessments are passed as a deferred LINQ sequence built again from the manifest,
            // with the same .json names, rather than as the array above.
            AssessmentSerialization.DownloadAssessments(onlineManifest["Assessments"].AsJsonArray.Select(x => x.AsString + ".json"), () =>
                                                        {
                                                            downloadedAssessments = true;
                                                            UpdateButtonStates();
                                                        }, 
                                                        (code, message) =>
                                                        {
                                                            ModalDialog.ShowSimpleModal(
                                                                                        ModalDialog.Mode.MESSAGE_BOX,
                                                                                        $"Download Error {code}",
                                                                                        $"There was an error downloading Assessments.\n{message}");
                                                            batteryDownloadState = BatteryDownloadState.Available;
                                                            UpdateButtonStates();
													    });
           
        }
    }
    
    /// <summary>
    /// Opens a text-and-toggle dialog; the battery name and the Force Refresh setting arrive in
    /// DownloadStudyBatterySubmission.
    /// </summary>
    private void DownloadStudyBatteries()
    {
        ModalDialog.ShowInputToggleModal("Download Battery", "Enter the name of the Battery to download",
                                              "Force Refresh", DownloadStudyBatterySubmission);
    }

    /// <summary>
    /// Same dialog for a server code name; the answer goes to DownloadServerCodeBatterySubmission.
    /// </summary>
    private void DownloadServerCodeBatteries()
    {
        ModalDialog.ShowInputToggleModal("Download Battery", "Enter the name of the Server Code to download batteries from",
                                         "Force Refresh", DownloadServerCodeBatterySubmission);
    }

    /// <summary>
    /// Cancel does nothing and a blank or whitespace name shows a message; any other name starts
    /// the download, which is not awaited.
    /// </summary>
    private void DownloadStudyBatterySubmission(ModalDialog.Response response, string batteryName, bool forceRefresh)
    {
        if (response == ModalDialog.Response.CANCEL)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(batteryName))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX, "Bad Battery Name",
                                             "Cannot download battery without a name.");
            return;
        }

        // DownloadBatteries is async void, so this returns at its first await, and download
        // failures are reported through its own dialog.
        DownloadBatteries(batteryName, forceRefresh);
    }

    /// <summary>
    /// Same checks as the study submission, but it awaits the three-stage server-code flow:
    /// configuration, protocol, then batteries.
    /// </summary>
    private async Task DownloadServerCodeBatterySubmission(ModalDialog.Response response, string serverCodeName,
                                                           bool forceRefresh)
    {
        if (response == ModalDialog.Response.CANCEL)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(serverCodeName))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX, 
                                             "Bad Battery Name",
                                             "Cannot download battery without a name.");
            return;
        }
        
        await DownloadProtocolConfiguration(serverCodeName, forceRefresh);
    }

    /// <summary>
    /// Downloads a named battery and every battery it refers to, directly or through other
    /// batteries. Each pass walks every name known so far, collects names not yet stored plus newly
    /// found sub-batteries, downloads that batch and reloads all batteries. The loop ends when a
    /// pass finds nothing missing or a batch fails MAX_RETRIES times.
    /// </summary>
    private async void DownloadBatteries(string batteryName, bool forceRefresh)
    {
        // With Force Refresh the requested battery is deleted first, so the first pass finds it
        // missing and fetches it again.
        if (forceRefresh && BatterySerialization.HasBattery(batteryName))
        {
            BatterySerialization.DeleteBattery(batteryName);
        }
        
        // Holds every name seen across passes; membership decides whether a sub-battery is new.
        HashSet<string> batteries = new HashSet<string> { batteryName };

        // Example: A is stored and lists B and C, so pass one downloads B and C. Pass two reads B
        // and C, and if C lists D, pass three downloads D. A pass in which every known name is
        // stored and lists nothing new ends the loop.
        while (true)
        {
            // Rebuilt from all known names on every pass, so batteries downloaded in the previous
            // pass are now checked for their own sub-batteries.
            Queue<string> unfoundBatteries = new Queue<string>(batteries);
            HashSet<string> missingBatteries = new HashSet<string>();
            while (unfoundBatteries.Count > 0)
            {
                string unknownBattery = unfoundBatteries.Dequeue();
                if (BatterySerialization.HasBattery(unknownBattery))
                {
                    string[] subBatteries = BatterySerialization.GetSubBatteries(unknownBattery);
                    foreach (string subBattery in subBatteries)
                    {
                        // Add returns false for a name already seen, so each sub-battery is
                        // deleted and queued at most once. This stops a force-refreshed battery
                        // from being deleted again after an earlier pass downloaded it.
                        if (batteries.Add(subBattery))
                        {
                            if (forceRefresh && BatterySerialization.HasBattery(subBattery))
                            {
                                BatterySerialization.DeleteBattery(subBattery);
                            }
                            // A newly found sub-battery is requested even when it was already
                            // stored and not refreshed.
                            missingBatteries.Add(subBattery);
                        }
                    }
                }
                else
                {
                    // Only names known at the start of the pass reach this branch, because
                    // sub-batteries found during the pass are not queued until the next one.
                    missingBatteries.Add(unknownBattery);
                }
            }

            if (missingBatteries.Count == 0)
            {
                break;
            }

            GetConfigurationResult result = null;
            int numAttempts = 0;
            // Repeats the whole batch until one attempt reports no error or five attempts are
            // spent; each attempt awaits a new TaskCompletionSource that the success or the error
            // callback completes.
            while (numAttempts < MAX_RETRIES && (result == null || result.ErrorMessage != null))
            {
                TaskCompletionSource<GetConfigurationResult> tcs = new TaskCompletionSource<GetConfigurationResult>();

                // Names pass through GetSanitizedBatteryFilename, and the empty server code
                // matches the standard battery download.
                BatterySerialization.DownloadBatteries(missingBatteries.Select(BatterySerialization.GetSanitizedBatteryFilename), 
                                                             "", 
                                                             () =>
                                                             {
                                                                 tcs.SetResult(new GetConfigurationResult());
                                                             },
                                                             (code, error) =>
                                                             {
                                                                 // The error callback keeps only the message; the
                                                                 // code is dropped.
                                                                 tcs.SetResult(new GetConfigurationResult
                                                                                   { ErrorMessage = error });
                                                             });
                result = await tcs.Task;
                numAttempts++;
            }

            // After five failures numAttempts is 5; the dialog quotes only the last error, and
            // nothing from this pass is reloaded.
            if (result.ErrorMessage != null)
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX,
                                                 "Download Error",
                                                 $"Downloads failed to finish without errors over {numAttempts} attempts. Last Error:\n{result.ErrorMessage}");
                return;
            }

            // Reloads all batteries before the next pass calls HasBattery and GetSubBatteries
            // again.
            BatterySerialization.DeserializeAll();
        }
    }

    /// <summary>
    /// Result carrier for the callback-based downloads: a null ErrorMessage means success, and only
    /// the configuration lookup fills ProtocolPath.
    /// </summary>
    private class GetConfigurationResult
    {
        public string ProtocolPath { get; set; }
        public string ErrorMessage { get; set; }

    }
    
    /// <summary>
    /// First server-code stage. It asks AWSServer for the server code's configuration, takes the
    /// protocol file name from it and hands off to DownloadServerCodeProtocol, with a progress
    /// notice shown during the request and closed before any result dialog.
    /// </summary>
    private async Task DownloadProtocolConfiguration(string serverCodeName, bool forceRefresh)
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.PROGRESS_NOTICE, 
                                         "Server Code Battery",
                                         "Downloading protocol file...");
        TaskCompletionSource<GetConfigurationResult> tcs = new TaskCompletionSource<GetConfigurationResult>();
        AWSServer.GetConfiguration(serverCodeName, 
                                   "PART", 
                                   null,
                                   (body, statusCode) =>
                                   {
                                       // Only status 200 is parsed; any other status becomes an
                                       // error result that quotes the code.
                                       if (statusCode == 200)
                                       {
                                           try
                                           {
                                               JsonValue response = JsonReader.Parse(new StringReader(body));
                                               // Reads data.jsonProtocolPath and keeps only its
                                               // file name, so a path a/b/protocol.json becomes
                                               // protocol.json; a wrong type or shape throws into
                                               // the catch below.
                                               string serverProtocolPath = Path.GetFileName((string)((JsonObject)response["data"])["jsonProtocolPath"]);

                                               tcs.SetResult(new GetConfigurationResult
                                                                 { ProtocolPath = serverProtocolPath });
                                           }
                                           catch (Exception e)
                                           {
                                               tcs.SetResult(new GetConfigurationResult
                                                                 { ErrorMessage = $"Failed to download protocol: {e.Message}." });
                                               Debug.LogError(e);
                                           }
                                       }
                                       else
                                       {
                                           tcs.SetResult(new GetConfigurationResult
                                                             { ErrorMessage = $"Failed to download protocol with status code {statusCode}" });
                                       }
                                   });

        // Waits for the callback once; this stage is not retried.
        GetConfigurationResult result = await tcs.Task;
        // Closes the progress notice before either the error dialog or the next stage's own notice
        // appears.
        ModalDialog.CloseCurrentModal();
        if (result.ErrorMessage != null)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX, "Protocol Download", result.ErrorMessage);
        }
        else
        {
            await DownloadServerCodeProtocol(serverCodeName, result.ProtocolPath, forceRefresh);
        }
    }

    /// <summary>
    /// Second stage. It downloads the protocol file for the server code and collects the battery
    /// names its entries refer to, retrying up to MAX_RETRIES times, then passes those names to
    /// DownloadServerCodeBatteries.
    /// </summary>
    private async Task DownloadServerCodeProtocol(string serverCodeName, string protocolString, bool forceRefresh)
    {
        HashSet<string> protocol = new HashSet<string> { protocolString };
        // Shared across attempts; as a set, it gains nothing from entries read again in a later
        // attempt.
        HashSet<string> serverCodeBatteries = new HashSet<string>();
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.PROGRESS_NOTICE, 
                                         "Server Code Battery",
                                         "Downloading the protocol from server code...");

        GetConfigurationResult result = null;
        // Same rule as the battery batches: stop at the first attempt without an ErrorMessage or
        // after MAX_RETRIES attempts.
        for (int numAttempts = 0; numAttempts < MAX_RETRIES && (result == null || result.ErrorMessage != null); numAttempts++)
        {
            TaskCompletionSource<GetConfigurationResult> tcs = new TaskCompletionSource<GetConfigurationResult>();
            BatterySerialization.DownloadServerCodeProtocol(protocol, serverCodeName, 
                                                                   (r) =>
                                                                   {
                                                                       try
                                                                       {
                                                                           // The callback argument is indexed as a JSON array;
                                                                           // each element whose object has a Battery key
                                                                           // contributes that string. Example: three entries,
                                                                           // two with Battery X and one without, give the set
                                                                           // {X}.
                                                                           for (int i = 0; i < r.Count; i++)
                                                                           {
                                                                               if (r[i].AsJsonObject.ContainsKey("Battery"))
                                                                               {
                                                                                   serverCodeBatteries.Add((string)r[i]["Battery"]);
                                                                               }
                                                                           }
                                                                            // Success is signalled only after every element is
                                                                            // read. An exception partway keeps the names already
                                                                            // added but marks the attempt failed, so the loop
                                                                            // tries again.
                                                                            tcs.SetResult(new GetConfigurationResult());
                                                                       }
                                                                       catch (Exception e)
                                                                       {
                                                                           tcs.SetResult(new GetConfigurationResult 
                                                                                             { ErrorMessage = $"Failed to download protocol: Error:\n{e.Message}" });
                                                                           Debug.LogError(e);
                                                                       }
                                                                   }, (code, error) =>
                                                                   {
                                                                       tcs.SetResult(new GetConfigurationResult
                                                                                         { ErrorMessage = $"Failed to download protocol. Error:\n{code}: {error}." });
                                                                   });
            result = await tcs.Task;
        }
        // The progress notice opened above is closed once, after all attempts.
        ModalDialog.CloseCurrentModal();
        if (result.ErrorMessage != null)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX,
                                             "Protocol Download", 
                                             result.ErrorMessage);
        }
        else
        {
            // An empty battery set still reaches the next stage, which returns at once.
            await DownloadServerCodeBatteries(serverCodeName, forceRefresh, serverCodeBatteries);
        }
    }

    /// <summary>
    /// Final stage. It runs the same sub-battery resolution as DownloadBatteries, but every batch
    /// is fetched with the server code name, and a progress notice surrounds each batch.
    /// </summary>
    private async Task DownloadServerCodeBatteries(string serverCodeName, bool forceRefresh, HashSet<string> batteries)
    {
        // Force Refresh deletes the protocol's own batteries up front, and sub-batteries are
        // deleted when first found, as in DownloadBatteries.
        if (forceRefresh)
        {
            foreach (string battery in batteries)
            {
                if (BatterySerialization.HasBattery(battery))
                {
                    BatterySerialization.DeleteBattery(battery);
                }
            }
        }

        // A protocol that names no battery ends the flow without a message.
        if (batteries.Count == 0)
        {
            return;
        }
        while (true)
        {
            // Example: the protocol names X and Y and neither is stored. Pass one downloads both,
            // the next pass reads their sub-batteries, and the loop ends on a pass with nothing
            // missing.
            Queue<string> unfoundBatteries = new Queue<string>(batteries);
            HashSet<string> missingBatteries = new HashSet<string>();
            while (unfoundBatteries.Count > 0)
            {
                string unknownBattery = unfoundBatteries.Dequeue();
                if (BatterySerialization.HasBattery(unknownBattery))
                {
                    string[] subBatteries = BatterySerialization.GetSubBatteries(unknownBattery);
                    foreach (string subBattery in subBatteries)
                    {
                        if (batteries.Add(subBattery))
                        {
                            if (forceRefresh && BatterySerialization.HasBattery(subBattery))
                            {
                                BatterySerialization.DeleteBattery(subBattery);
                            }
                            missingBatteries.Add(subBattery);
                        }
                    }
                }
                else
                {
                    missingBatteries.Add(unknownBattery);
                }
            }

            if (missingBatteries.Count == 0)
            {
                break;
            }
            
            // Shown on each pass and closed after that pass's attempts, so a multi-pass download
            // opens and closes several notices.
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.PROGRESS_NOTICE, 
                                             "Server Code Battery",
                                             "Downloading batteries from server code...");

            GetConfigurationResult result = null;
            int numAttempts = 0;
            while (numAttempts < MAX_RETRIES && (result == null || result.ErrorMessage != null))
            {
                TaskCompletionSource<GetConfigurationResult> tcs = new TaskCompletionSource<GetConfigurationResult>();
                // Passing serverCodeName here, where the other flows pass an empty string, ties
                // the batch to the server code.
                BatterySerialization.DownloadBatteries(missingBatteries.Select(BatterySerialization.GetSanitizedBatteryFilename), 
                                                      serverCodeName, 
                                                      () =>
                                                      {
                                                          tcs.SetResult(new GetConfigurationResult());
                                                      },
                                                      (code, error) =>
                                                      {
                                                          tcs.SetResult(new GetConfigurationResult
                                                                            { ErrorMessage = $"Failed to download batteries with {numAttempts} attempts.\n\n{code}: {error}." });
                                                      });
                result = await tcs.Task;
                numAttempts++;
            }

            ModalDialog.CloseCurrentModal();
            // A failed batch stops the whole flow; batteries saved by earlier passes are not
            // removed here.
            if (result.ErrorMessage != null)
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.MESSAGE_BOX,
                                                 "Download Error",
                                                 result.ErrorMessage);
                return;
            }

            BatterySerialization.DeserializeAll();
        }
    }

    /// <summary>
    /// Commits a finished standard update. The manifest Version becomes the stored
    /// StandardDataVersion and is serialized, so the next manifest check compares against it, and
    /// the state moves to UpToDate before UpdateButtonStates runs so the nested call does not
    /// complete again. Assessments are reloaded before batteries, each in its own try, so a failure
    /// in one is logged and the other still loads.
    /// </summary>
    private void CompleteBatteryDownloads()
    {
        // The Version has to be read before the field is cleared below, because the cleared
        // manifest cannot be read again.
        SystemSettings.StandardDataVersion = onlineManifest["Version"].AsInteger;
        SystemSettings.Serialize();
        onlineManifest = null;
        batteryDownloadState = BatteryDownloadState.UpToDate;
        UpdateButtonStates();

        try
        {
            AssessmentSerialization.DeserializeAll();
        }
        catch (Exception e)
        {
            LogManager.LogException(e, "AssessmentSerialization.DeserializeAll() Failed");
        }

        try
        {
            BatterySerialization.DeserializeAll();
            
        }
        catch (Exception e)
        {
            LogManager.LogException(e, "BatterySerialization.DeserializeAll() Failed");
        }
    }

    #endregion
}
