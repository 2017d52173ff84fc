namespace Study
{
    /// <summary>
    /// A place in a session: the id of the element held there, and that element (a <see cref="BatterySessionElement"/>
    /// or a <see cref="MessageSessionElement"/>).
    /// </summary>
    public class SessionElementReference
    {
        public string id;
        public object Element;
    }
}
