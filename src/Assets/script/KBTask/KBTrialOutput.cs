/*
 * Extends the general trial output with the index of the chosen answer.
 */
using UnityEngine;

namespace KnowledgeBuilder
{
    public class KBTrialOutput : KBGeneralTask.Trial.GeneralTrialOutput
    {
        public int selectedChoice;
    }

}
