/// <summary>
/// Implementers receive a new integer N level through UpdateNLevel.
/// </summary>
public interface INLevelUpdateListener
{
    void UpdateNLevel(int nLevel);
}
