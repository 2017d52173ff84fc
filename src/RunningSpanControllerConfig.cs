/*
 * Holds the view elements, stage parameters, script context and study flag for
 * RunningSpanController.
 */
using Stimuli;
using RALNOFEN.Scripting;

namespace IxtaVo
{
public class RunningSpanControllerConfig
{
  public RunningSpanControllerViewElements viewElements;
  public RunningSpanTaskStageInfo baseStageInfo;
  public GlobalRuntimeContext scriptContext;
  public bool studyMode;
}
}
