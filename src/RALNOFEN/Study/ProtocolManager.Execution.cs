using RALNOFEN.Users;
using Serialization;
using Study;

namespace RALNOFEN.Study
{
    // The part of ProtocolManager that runs batteries (it needs BatteryManager and MenuManager).
    public static partial class ProtocolManager
    {
        /// <summary>
        /// Runs the current session's next element (from its first when not <paramref name="resuming"/>); past the
        /// session's last element, moves on to the next session instead.
        /// </summary>
        public static ProtocolStatus ExecuteNextElement(bool resuming)
        {
            if (currentProtocol == null)
            {
                return ProtocolStatus.Uninitialized;
            }
            if (SessionNumber >= currentProtocol.sessions.Count)
            {
                return ProtocolStatus.Finished;
            }
            if (!resuming)
            {
                ElementNumber = 0;
            }
            if (ElementNumber >= currentSession.sessionElements.Count)
            {
                ProtocolStatus next = Place(SessionNumber + 1, 0);
                PlayerData.Save();
                return next == ProtocolStatus.Finished ? ProtocolStatus.Finished : ProtocolStatus.SessionFinished;
            }

            object element = currentSession.sessionElements[ElementNumber].Element;
            MenuManager menuManager = UnityEngine.Object.FindObjectOfType<MenuManager>();
            if (element is MessageSessionElement message)
            {
                BatteryManager.RunBreak(message, menuManager);
            }
            else
            {
                var battery = BatterySerialization.GetBattery(((BatterySessionElement)element).batteryName);
                if (battery == null)
                {
                    return ProtocolStatus.InvalidProtocol;
                }
                BatteryManager.RunBattery(battery, menuManager);
            }
            ElementNumber++;
            return ProtocolStatus.Ok;
        }
    }
}
