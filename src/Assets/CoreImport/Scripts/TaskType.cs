/// <summary>
/// Types of <see cref="ITask"/>s.
/// </summary>
public enum TaskType
{
    /// <summary>
    /// The leading underscore is needed because C# identifiers cannot begin with a digit. MAX ends
    /// up as 13.
    /// </summary>
    _3I2A,          // RetroCuedTaskFree_3I_2A
    _4I2A,          // RetroCuedTaskFree_4I_2A
    _4I2C,          // RetroCuedTaskWheel
    CRMGrid,        // CoherentRandomMotion
    CRMPipes,       // Contours
    SpaceRacePipes, // ZigZags
    DigitSequence,  // Numbers
    REABX,          // same-different task
    DSI,            // Diagonal Scan
    DialTask,       // Hit when clock says dangerous time, don't otherwise
    YesNo,          // Hit when notified. otherwise, don't
    OpenInterval,   // 4-Tone tasks (accuracy, modmel, etc.)
    CustomSelection,// Response depends on gamestate
    MAX
}
