/// <summary>
/// Lists the selectable algorithm kinds; MAX's value, 11, equals the count of members before it.
/// </summary>
public enum AlgorithmType
{
    StaircaseClassic,
    MiniBlockModerate,
    MiniBlockDifficult,
    MiniBlockReset,
    StaircaseModerate,
    StaircaseDifficult,
    Accuracy,
    NearTransfer,
    OnlineWeightedAccuracyModerate,
    OnlineWeightedAccuracyDifficult,
    StickyOnlineWeightedAccuracy,
    MAX
}
