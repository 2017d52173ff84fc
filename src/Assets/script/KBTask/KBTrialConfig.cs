/*
 * Holds a trial's stimulus and response configs together with the question's info text, correct
 * choice index, difficulty and question index.
 */
using UnityEngine;

namespace KnowledgeBuilder
{
    public class KBTrialConfig : KBGeneralTask.Trial.ITrialConfig
    {
        public KBGeneralTask.Presenter.IGeneralStimulusConfig StimulusConfig {get; set;}
        public KBGeneralTask.Response.IGeneralResponseConfig ResponseConfig {get; set;}
        public string info;
        public int correctChoice;
        public int difficulty;
        public int questionIndex;
    }

}
