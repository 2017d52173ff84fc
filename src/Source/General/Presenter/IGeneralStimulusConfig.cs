/*
 * Empty config type, which GeneralStimulus.Configure accepts and ignores.
 */
namespace GeneralTask.Presenter
{
	public class IGeneralStimulusConfig
	{
	}
}
