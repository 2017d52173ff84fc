namespace RALNOFEN.StateMachine
{
    /// <summary>
    /// The bool inputs of a state machine that has none: the engines that declare only their own triggers
    /// build a StateMachine&lt;StateBool, StateTrigger&gt; with this one (D2's D2StateEnums.StateBool is the same).
    /// </summary>
    public enum StateBool
    {
        None
    }
}
