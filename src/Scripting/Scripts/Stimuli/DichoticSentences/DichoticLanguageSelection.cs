namespace Stimuli.DichoticSentences
{
    /// <summary>
    /// The language to use for this stimulus
    /// </summary>
    public enum SentenceLanguage
    {
        English = 0, // One sentence in english
        Spanish,
        /// <summary>
        /// English is 0 and Spanish is 1, so MAX, at 2, is the language count.
        /// </summary>
        MAX
    }

    /// <summary>
    /// The interface for selecting the two languages to use in this dichotic task
    /// </summary>
    public interface IDichoticLanguageSelection : RALNOFEN.Parameters.IPropertyGroup
    {
        SentenceLanguage LanguageSelected();
    }

    internal interface IDichoticLanguageUser
    {
        /// <summary>
        /// Internal, so only this assembly's types can implement it.
        /// </summary>
        bool GetUsesLanguage(SentenceLanguage language);
    }
}
