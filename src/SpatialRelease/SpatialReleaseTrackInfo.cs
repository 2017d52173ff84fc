using LightJson;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// One CRM sentence track of a spatial-release trial: which recording it plays (talker, language, callsign,
    /// color, number) and whether it sounds at all. A value of MAX means "none chosen".
    /// </summary>
    public struct SpatialReleaseTrackInfo
    {
        public Callsign callsign;
        public SelectionColor color;
        public SelectionNumber number;
        public Talker talker;
        public TalkerLanguage language;
        public bool enabled;

        /// <summary>
        /// The track for a trial log; the caller may add further entries (level, offset) to the returned object.
        /// </summary>
        public JsonObject Serialize()
        {
            return new JsonObject
            {
                { "callsign", callsign.ToString() },
                { "color", color.ToString() },
                { "number", number.ToString() },
                { "talker", talker.ToLogName() },
                { "language", language.ToString() },
                { "enabled", enabled }
            };
        }
    }
}
