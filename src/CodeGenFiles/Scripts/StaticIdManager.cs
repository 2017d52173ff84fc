/// <summary>
/// Hands out the ids of the visual stimuli of a task run: 1, 2, 3, ... in the order the stimuli are created,
/// starting over after <see cref="Reset"/>.
/// </summary>
public static class StaticIdManager
{
    private static int lastId;

    public static int NextId()
    {
        return ++lastId;
    }

    public static void Reset()
    {
        lastId = 0;
    }
}
