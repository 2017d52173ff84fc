namespace RALNOFEN.DataStructures
{
    /// <summary>
    /// Extension helpers of the data structures.
    /// </summary>
    public static class Extensions
    {
    }
}
