/*
 * Runs one magnitude-comparison session. Begin records a start time, opens a general log and hands
 * it to the engine. The engine's completion callback then closes that log, adds a summary entry to
 * the battery log and reports back to the caller. The config bundles the engine reference with the
 * stage and script context that are serialized into the logs.
 */
using UnityEngine;

using RALNOFEN.Scripting;
using System;
using EvvoNexMagnitude;
using Stimuli;
using LightJson;
using RALNOFEN.Utility;

namespace EvvoNexMagnitude
{
  public class MagnitudeComparisonController
  {
    private MagnitudeComparisonControllerConfig _config;
    private Action _controllerDone;
    private GeneralPartLog _log;
    private double _startTime;

    public MagnitudeComparisonController(MagnitudeComparisonControllerConfig config)
    {
      _config = config;
    }

    public void Begin(Action controllerDone)
    {
      _controllerDone = controllerDone;

      _startTime = Epoch.Time;
      _log = LogManager.CreateGeneralLog("MagnitudeComparison", _config.baseStageInfo.Serialize(), _config.scriptContext.Serialize());
      _config.viewElements.tempTaskEngine.PARTStart(EngineDone, _log);
    }

    void EngineDone()
    {
      _log.CloseFile(true);
      LogManager.GetBatteryLog().LogJsonObject("MagnitudeComparison", _startTime, new JsonObject { { "Parameters", _config.baseStageInfo.Serialize() }, { "Log", _log.JsonFilename } });
      End();
    }

    /// <summary>
    /// The callback is cleared after it runs, so a second End call does nothing.
    /// </summary>
    public void End()
    {
      _controllerDone?.Invoke();
      _controllerDone = null;
    }
  }

  public class MagnitudeComparisonControllerConfig
  {
    public MagnitudeComparisonControllerViewElements viewElements = null;
    public MagnitudeComparisonTaskStageInfo baseStageInfo = null;
    public GlobalRuntimeContext scriptContext;
    public bool studyMode;
  }

  public class MagnitudeComparisonControllerViewElements : MonoBehaviour
  {
    public MagnitudeComparisonEngine tempTaskEngine;
  }
}
