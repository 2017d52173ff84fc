namespace RALNOFEN.Mathematics
{
    /// <summary>
    /// A random number source for programmers' use. Named by ReadingSpeedTaskEngine's alias, which uses none of its members.
    /// </summary>
    public class ProgrammerRng
    {
    }
}
