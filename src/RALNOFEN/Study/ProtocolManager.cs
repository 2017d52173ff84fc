using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LightJson;
using LightJson.Serialization;
using RALNOFEN.IO;
using Study;

namespace RALNOFEN.Study
{
    /// <summary>
    /// The logged-in user's place in their study protocol: which session they are in, and which element of it.
    /// Tasks log these with their results.
    /// A protocol set is a JSON file Protocols/SET.json in the data folder:
    /// { "Elements": [ { "Id", "Type": "Battery", "Battery" } or { "Id", "Type": "Message", "Message", "TimeLimit",
    /// "AutoProgress", "PreventSkip" } ], "Sessions": [ { "Id", "Password", "Elements": [element ids] } ],
    /// "Protocols": { KEY: [session ids] } }.
    /// </summary>
    public static partial class ProtocolManager
    {
        private const string ProtocolDirectory = "Protocols";

        public static int SessionNumber
        {
            get => global::Study.RALNOFENScience.SessionNumber;
            set => global::Study.RALNOFENScience.SessionNumber = value;
        }

        public static int ElementNumber
        {
            get => global::Study.RALNOFENScience.ElementNumber;
            set => global::Study.RALNOFENScience.ElementNumber = value;
        }

        /// <summary>Whether the current session has begun and not yet finished.</summary>
        public static bool SessionInProgress => ElementNumber > 0;

        public static Protocol currentProtocol { get; private set; }

        /// <summary>The session at <see cref="SessionNumber"/>; an empty one once the protocol is finished.</summary>
        public static Session currentSession { get; private set; }

        /// <summary>
        /// Loads protocol <paramref name="key"/> (the set's first when the key is empty) of protocol set
        /// <paramref name="set"/> and places the user at the given session and element.
        /// </summary>
        public static ProtocolStatus TryUpdateProtocol(string set, string key, int sessionNumber, int elementNumber)
        {
            JsonObject json;
            try
            {
                json = JsonReader.Parse(File.ReadAllText(DataManagement.PathForDataFile(ProtocolDirectory, set + ".json"))).AsJsonObject;
            }
            catch (Exception)
            {
                return ProtocolStatus.Uninitialized;
            }
            if (json == null)
            {
                return ProtocolStatus.Uninitialized;
            }

            try
            {
                var elements = json["Elements"].AsJsonArray.ToDictionary(e => e["Id"].AsString, e => ReadElement(e.AsJsonObject));
                var sessions = json["Sessions"].AsJsonArray.ToDictionary(s => s["Id"].AsString, s => new Session
                {
                    password = s["Password"].AsString,
                    sessionElements = s["Elements"].AsJsonArray
                        .Select(id => new SessionElementReference { id = id.AsString, Element = elements[id.AsString] }).ToList()
                });
                JsonObject protocols = json["Protocols"].AsJsonObject;
                JsonArray protocol = string.IsNullOrEmpty(key) ? protocols.First().Value.AsJsonArray : protocols[key].AsJsonArray;
                currentProtocol = new Protocol
                {
                    sessions = protocol.Select(id => new ProtocolSession { id = id.AsString, Session = sessions[id.AsString] }).ToList()
                };
            }
            catch (Exception)
            {
                return ProtocolStatus.InvalidProtocol;
            }
            return Place(sessionNumber, elementNumber);
        }

        private static object ReadElement(JsonObject element)
        {
            switch (Enum.Parse<SessionElementType>(element["Type"].AsString))
            {
                case SessionElementType.Battery:
                    return new BatterySessionElement { batteryName = element["Battery"].AsString };
                case SessionElementType.Message:
                    return new MessageSessionElement
                    {
                        message = element["Message"].AsString,
                        timeLimit = (float)element["TimeLimit"].AsNumber,
                        autoProgress = element["AutoProgress"].AsBoolean,
                        preventSkip = element["PreventSkip"].AsBoolean
                    };
                default:
                    throw new FormatException("Unsupported session element type " + element["Type"].AsString);
            }
        }

        private static ProtocolStatus Place(int sessionNumber, int elementNumber)
        {
            SessionNumber = sessionNumber;
            ElementNumber = elementNumber;
            if (sessionNumber >= currentProtocol.sessions.Count)
            {
                currentSession = new Session { sessionElements = new List<SessionElementReference>() };
                return ProtocolStatus.Finished;
            }

            currentSession = currentProtocol.sessions[sessionNumber].Session;
            return elementNumber > currentSession.sessionElements.Count ? ProtocolStatus.SessionElementLimitExceeded : ProtocolStatus.Ok;
        }
    }
}
