/*
 * Names the problem set. The algorithm's _currentProblemSet starts at Training, its only member.
 */
namespace PasatPlusTraining
{
    public enum TrialProblemSet
    {
        Training
    }
}
