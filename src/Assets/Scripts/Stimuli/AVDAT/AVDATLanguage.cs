/*
 * English and Spanish options, with MAX valued 2 after them.
 */
namespace AVDAT
{
    public enum AVDATLanguage
    {
        English,
        Spanish,
        MAX
    }
}
