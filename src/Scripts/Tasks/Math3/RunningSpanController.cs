using Stimuli;

namespace IxtaVo
{

public class RunningSpanController
{

  RunningSpanControllerConfig _config;
  System.Action _controllerDone;

  public RunningSpanController(RunningSpanControllerConfig config)
  {
    _config = config;
  }

  public void Begin(System.Action controllerDone)
  {
    _controllerDone = controllerDone;
    _config.viewElements.tempTaskEngine.PARTStart();
  }

  public void End()
  {
    _controllerDone?.Invoke();
    _controllerDone = null;
  }

}
}
