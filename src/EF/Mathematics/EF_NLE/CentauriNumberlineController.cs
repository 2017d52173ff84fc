/*
 * Runs one number-line session and changes the picture behind it. Begin stores the caller's
 * callback, records the start time, opens a general log from the stage info and script context,
 * and starts the engine with EngineDone as its completion callback. When the engine finishes,
 * EngineDone closes that log, adds a "NumberLine" entry to the battery log that points to the log
 * file, and calls End, which fires the caller's callback at most once. A separate dropdown
 * component maps the selected option index to a background sprite and tint.
 */
using System;
using RALNOFEN.Scripting;
using UnityEngine;
using Stimuli;
using LightJson;
using RALNOFEN.Utility;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace EvvoNexNumberLine
{
        /// <summary>
        /// Holds the callback and the log between Begin and the engine's completion, so a single
        /// instance runs one session at a time.
        /// </summary>
        public class NumberLineController
        {
                NumberLineControllerConfig _config = null;
                Action _controllerDone = null;
                GeneralPartLog _log = null;
                /// <summary>
                /// Set from Epoch.Time in Begin and written as the timestamp of the battery log
                /// entry once the engine finishes.
                /// </summary>
                double _startTime;

                public NumberLineController(NumberLineControllerConfig config) {
                        _config = config;
                }

                public void Begin(Action controllerDone) {
                        _controllerDone = controllerDone;

                        //begin engine
                        _startTime = Epoch.Time;
                        // The log is created before the engine starts because the engine receives
                        // it and writes into it while it runs.
                        _log = LogManager.CreateGeneralLog("NumberLine", _config.baseStageInfo.Serialize(), _config.scriptContext.Serialize());
                        _config.viewElements.tempTaskEngine.PARTStart(EngineDone, _log);
                }

                void EngineDone() {
                        // The file is closed before its JsonFilename goes into the battery entry,
                        // so that entry points to a finished file.
                        _log.CloseFile(true);
                        LogManager.GetBatteryLog().LogJsonObject("NumberLine", _startTime, new JsonObject { { "Parameters", _config.baseStageInfo.Serialize() }, { "Log", _log.JsonFilename } });
                        End();
                }

                /// <summary>
                /// Clearing the callback after the call means a second End, whether called directly
                /// or through EngineDone, does nothing.
                /// </summary>
                public void End() {
                        if (_controllerDone != null) {
                                _controllerDone();
                                _controllerDone = null;
                        }
                }
        }

        public class NumberLineControllerConfig {

                public NumberLineControllerViewElements viewElements;
                public NumberLineTaskStageInfo baseStageInfo;
                public GlobalRuntimeContext scriptContext;
                public bool studyMode;
        }

        /// <summary>
        /// As a MonoBehaviour with a public field, the engine reference can be assigned in the
        /// Unity Inspector.
        /// </summary>
        public class NumberLineControllerViewElements : MonoBehaviour {
                public NumberLineEngine tempTaskEngine;
        }

        /// <summary>
        /// Class to manage changing of the backgrounds. 
        /// </summary>
        public class BackgroundSelectDropdown : MonoBehaviour
        {
                /// <summary>
                /// Dividing the Vector4 by 255 turns 0–255 byte values into Unity's 0–1 colour
                /// range. For example, 73/255 ≈ 0.29 gives a dark grey, and 255/255 = 1 gives full
                /// opacity.
                /// </summary>
                Color defaultBackgroundColor = new Vector4(73, 73, 73, 255) / 255;
                /// <summary>
                /// 150/255 ≈ 0.59 gives a lighter grey. The Image multiplies its sprite by this
                /// colour, so pictures are shown dimmed.
                /// </summary>
                Color pictureBackgroundColor = new Vector4(150, 150, 150, 255) / 255;

                [SerializeField] Image background;

                [SerializeField] Sprite room;
                [SerializeField] Sprite sunset;
                [SerializeField] Sprite sky;
                [SerializeField] Sprite castle;
                [SerializeField] Sprite fantasy;
                [SerializeField] Sprite autumn;


                TMPro.TMP_Dropdown dropdown;

                void Awake()
                {
                        // This needs a TMP_Dropdown on the same GameObject. Without one, dropdown
                        // is null and the next line throws.
                        dropdown = GetComponent<TMPro.TMP_Dropdown>();
                        // The listener ignores the index argument and reads dropdown.value
                        // instead, so both give the same selection.
                        dropdown.onValueChanged.AddListener((x)=>HandleDropDownValueChange());
                }

                void HandleDropDownValueChange()
                {
                        // The case numbers must match the order of the options in the dropdown.
                        // For example, option index 3 shows the sky sprite, and index 0 shows no
                        // picture.
                        switch(dropdown.value)
                        {
                                case 0: deactivateBackground(); break;
                                case 1: activateRoom(); break;
                                case 2: activateSunset(); break;
                                case 3: activateSky(); break;
                                case 4: activateCastle(); break;
                                case 5: activateFantasy(); break;
                                case 6: activateAutumn(); break;
                                // An index with no case gets the plain background and a console
                                // message, so new dropdown options need a matching case here.
                                default:
                                        deactivateBackground();
                                        Debug.Log($"Dropdown value {dropdown.value} not found.");
                                        break;
                        }


                }
                void deactivateBackground()
                {
                        // With no sprite, the Image draws a solid rectangle in its colour, so only
                        // the default grey remains.
                        background.sprite = null;
                        background.color = defaultBackgroundColor;
                }

                void activateRoom()
                {
                        background.sprite = room;
                        background.color = pictureBackgroundColor;
                }
                void activateSunset()
                {
                        background.sprite = sunset;
                        background.color = pictureBackgroundColor;
                }
                void activateSky()
                {
                        background.sprite = sky;
                        background.color = pictureBackgroundColor;
                }
                void activateCastle()
                {
                        background.sprite = castle;
                        background.color = pictureBackgroundColor;
                }
                void activateFantasy()
                {
                        background.sprite = fantasy;
                        background.color = pictureBackgroundColor;
                }
                void activateAutumn()
                {
                        background.sprite = autumn;
                        background.color = pictureBackgroundColor;
                }
        }
}
