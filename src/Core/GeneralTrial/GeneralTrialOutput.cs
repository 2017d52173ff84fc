/*
 * Trial result holding the output produced by the trial's response.
 */
using UnityEngine;

namespace KBGeneralTask.Trial
{
    public class GeneralTrialOutput : IGeneralTrialOutput
    {
        public Response.IResponseOutput responseOutput;
    }

}
