/// <summary>
/// Five near-transfer stimulus sets; MAX, valued 5, ends the list.
/// </summary>
public enum NearTransferSet
{
    Animals,
    FruitsAndVeggies,
    Vehicles,
    AudioTones,
    AudioLetters,
    MAX,
}
