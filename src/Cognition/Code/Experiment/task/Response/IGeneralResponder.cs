using System;

namespace KBGeneralTask.Response {

/// <summary>
/// Interface for the class that listens to subject responses. Affordances monitor and respond to the behavior the subject can produce.<br/>
/// Presenters communicate to the subject through affordance, so they work in the same realm but in opposite directions
/// </summary>
public interface IGeneralResponder {
    /// <summary>
    /// Currently active input affordance
    /// </summary>
    IGeneralAffordance Affordance {
        // Settable directly or through SetAffordance. Begin returns void, so the IResponderOutput
        // reaches the caller through its callback. Unlike Present, that parameter has no default.
        get; set;
    }

    /// <summary>
    /// Configures the responder. Returns self
    /// </summary>
    IGeneralResponder Configure(IGeneralResponderConfig config);

    /// <summary>
    /// Sets the active affordance
    /// </summary>
    IGeneralResponder SetAffordance(IGeneralAffordance responderAffordance);

    /// <summary>
    /// Start the responder. Returns the<br/>
    /// filled responder output structure
    /// </summary>
    void Begin(Action<IResponderOutput> responderDone);
}
}
