/*
 * Response timing: start in seconds since the level loaded, plus elapsed seconds.
 */
using UnityEngine;

namespace KBGeneralTask.Response
{
    public class GeneralResponderOutput : IResponderOutput
    {
        public float startTime;
        public float elapsedTime;
    }

}
