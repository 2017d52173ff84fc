namespace GeneralTask.Presenter
{
    /// <summary>
    /// Delegate to obtain a specific affordance. This generally corresponds to a
    /// stimulus request for a responder affordance, or vice versa.
    /// 
    /// The implementing class should use its knowledge about what affordance made
    /// the request to return the associated counterpart.
    /// </summary>
    public interface IAffordanceSelectorDelegate
    {
        /// <summary>
        /// requester is a plain object, so any caller type compiles; the implementation must
        /// recognize it itself.
        /// </summary>
        IGeneralAffordance SelectAffordance(object requester);
    }
}
