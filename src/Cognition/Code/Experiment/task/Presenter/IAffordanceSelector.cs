namespace KBGeneralTask.Presenter {

/// <summary>
/// Subscribe to select an affordance at point of usage.
/// </summary>
/// <example>
/// This example shows how to select random affordances from a common pool at the point of use in a GeneralResponder.<br/>
/// First, the delegate class is configured to know how to select one of the affordances used by the responder
/// The delegate class must implement the IAffordanceSelectorDelegate interface
/// public class CallBackClass : IAffordanceSelectorDelegate {
///     // Constructor
///     CallBackClass() {
///         // Generate a random sequence of buttons
///         randomSequence = Random.Range(0, buttonsCount-1);
///     }
///
///     // Selection implementatio
///     public GeneralAffordance SelectAffordance(object requester) {
///
///         // Requester is important if the delegate needs to decide based on location in the process, like an object pool
///         // for this demonstration it's not needed
///         // The instance needs to select the next instance in the random sequence and return it
///         IGeneralAffordance selectedAffordance = buttons[randomSequence[selectedIndex]];
///
///         // Next selection index
///         selectedInstance = (selectedInstance + 1) % randomSequence.Length;
///
///         Return selected affordance
///         return selectedAffordance;
///     }
///
///     // Random order of buttons
///     protected int[] randomSequence;
///
///     // Selected instance index
///     int selectedInstance = 0;
/// }
/// then pass the delegate to the configuration:
/// <code>
/// {
///     CallBackClass selectAffordanceDelegate = new CallBackClass();
///     generalResponder.Configure(configuration).SetAffordanceSelectorDelegate(selectAffordanceDelegate);
/// }
/// </code>
/// </example>
public interface IAffordanceSelectorDelegate {
    /// <summary>
    /// Selects and affordance. Called just before the responder uses the affordance instance.<br/>
    /// The requester allows using the same callBack class to select from different classes
    /// </summary>
    IGeneralAffordance SelectAffordance(object requester);
}
}
