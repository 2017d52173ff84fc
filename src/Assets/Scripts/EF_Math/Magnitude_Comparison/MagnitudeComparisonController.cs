using UnityEngine;

using RALNOFEN.Scripting;
using System;
using EvvoNexMagnitude;
using Stimuli;

namespace EvvoNexMagnitude
{
  public class MagnitudeComparisonController
  {
    private MagnitudeComparisonControllerConfig _config;
    private Action _controllerDone;

    public MagnitudeComparisonController(MagnitudeComparisonControllerConfig config)
    {
      _config = config;
    }

    public void Begin(Action controllerDone)
    {
      _controllerDone = controllerDone;

      _config.viewElements.tempTaskEngine.PARTStart(EngineDone);
    }

    void EngineDone()
    {
      End();
    }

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
