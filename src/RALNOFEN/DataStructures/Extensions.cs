namespace RALNOFEN.DataStructures
{
    /// <summary>
    /// Extension helpers of the data structures. FlankerEngine imports its static members and uses none of them.
    /// </summary>
    public static class Extensions
    {
    }
}
