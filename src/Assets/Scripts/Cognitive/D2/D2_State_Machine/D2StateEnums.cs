/*
 * Holds two enums named as state flags and triggers; StateBool has only None, while StateTrigger
 * names steps toward explanation, practice, assessment, remedial and next-trial states.
 */
namespace D2StateEnums
{
    public enum StateBool
    {
        None
    }

    public enum StateTrigger
    {
        None,
        ExplanationDone,
        NextState,
        NextTrial,
        Remedial,
        NextLetterState,
        NextMonkeysOnlyState,
        NextMonkeyAssessmentState,
        NextLetterAssessmentState,
        NextMonkeyPracticeState,
        NextDogPracticeState,
        NextLetterPracticeState,
        NextMixedPracticeState,
        NextAssessmentState
    }
}
