/*
 * Scene component exposing the running-span engine that RunningSpanController starts.
 */
using UnityEngine;

namespace IxtaVo
{

public class RunningSpanControllerViewElements: MonoBehaviour
{
	public RunningSpanEngine tempTaskEngine;
}
}
