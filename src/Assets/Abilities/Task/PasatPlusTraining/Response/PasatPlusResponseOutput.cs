/*
 * Response output carrying the number chosen on the response buttons.
 */
using GeneralTask.Response;
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatPlusResponseOutput : GeneralResponseOutput
    {
        public int selectedNumber;
    }
}
