/*
 * Session element kinds from Battery (0) to ScriptedEnd (4); MAX implicitly equals 5.
 */
namespace Study
{
    public enum SessionElementType : int
    {
        Battery = 0,
        Message = 1,
        Script = 2,
        End = 3,
        ScriptedEnd = 4,
        MAX
    }
}
