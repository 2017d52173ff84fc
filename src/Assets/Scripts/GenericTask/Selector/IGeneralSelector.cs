namespace GenericTask.Selector
{
    /// <summary>
    /// This file contains interfaces for selecting stimuli and response pairs for the general tasks.
    /// </summary>
    public interface IGeneralSelectorConfig { }

    /// <summary>
    /// Key and output are empty markers; implementations cast them to their own types.
    /// </summary>
    public interface IGeneralSelectorKey { }

    public interface IGeneralSelectorOutput { }

    /// <summary>
    /// Lives in GenericTask.Selector, not GeneralTask, although IGeneralTaskController uses it.
    /// </summary>
    public interface IGeneralSelector
    {
        /// <summary>
        /// Setup method to configure the general selector.
        /// </summary>
        /// <param name="config">Adopter of IGeneralSelectorConfig.</param>
        /// <returns>self</returns>
        IGeneralSelector Configure(IGeneralSelectorConfig config);

        /// <summary>
        /// Method for selecting a pair given a key.
        /// </summary>
        /// <param name="key">Adopter of IGeneralSelectorKey.</param>
        /// <returns>IGeneralSelectorOutput</returns>
        IGeneralSelectorOutput SelectWithKey(IGeneralSelectorKey key);
    }
}
