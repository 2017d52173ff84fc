namespace RALNOFEN.Mathematics
{
    /// <summary>
    /// A random number source for programmers' use.
    /// </summary>
    public class ProgrammerRng
    {
    }
}
