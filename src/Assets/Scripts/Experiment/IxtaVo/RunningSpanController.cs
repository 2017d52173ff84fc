/*
 * Runs the running-span engine as one battery step. Begin opens a general log and starts the
 * engine. When the engine finishes, the log is closed, a battery entry holding the parameters and
 * the log filename is written, and the completion callback runs.
 */
using Stimuli;
using LightJson;
using RALNOFEN.Utility;

namespace IxtaVo
{

public class RunningSpanController
{

  RunningSpanControllerConfig _config;
  System.Action _controllerDone;
  GeneralPartLog _log;
  double _startTime;

  public RunningSpanController(RunningSpanControllerConfig config)
  {
    _config = config;
  }

  public void Begin(System.Action controllerDone)
  {
    _controllerDone = controllerDone;
    _startTime = Epoch.Time;
    _log = LogManager.CreateGeneralLog("RunningSpan", _config.baseStageInfo.Serialize(), _config.scriptContext.Serialize());
    _config.viewElements.tempTaskEngine.PARTStart(EngineDone, _log);
  }

  void EngineDone()
  {
    _log.CloseFile(true);
    LogManager.GetBatteryLog().LogJsonObject("RunningSpan", _startTime, new JsonObject { { "Parameters", _config.baseStageInfo.Serialize() }, { "Log", _log.JsonFilename } });
    End();
  }

  public void End()
  {
    _controllerDone?.Invoke();
    // Clearing the callback makes any second End call invoke nothing.
    _controllerDone = null;
  }

}
}
