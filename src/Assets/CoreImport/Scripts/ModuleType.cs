/// <summary>
/// Modules, several split into English and Spanish variants; MAX's value, 13, counts the members
/// before it.
/// </summary>
public enum ModuleType
{
    CoordinateResponse_EN,
    CoordinateResponse_SP,
    DichoticSentences_EN,
    DichoticSentences_SP,
    TENoise,
    Digits_EN,
    Digits_SP,
    ACT,
    AVDAT_EN,
    AVDAT_SP,
    LetterNumber,
    ER40,
    KnowledgeBuilder,

    MAX
}
