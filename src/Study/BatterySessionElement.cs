namespace Study
{
    /// <summary>A battery element of a study session (<see cref="SessionElementType.Battery"/>): the battery it runs.</summary>
    public class BatterySessionElement
    {
        public string batteryName;
    }
}
