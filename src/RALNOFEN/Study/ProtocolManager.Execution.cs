using RALNOFEN.Users;
using Serialization;
using Study;

namespace RALNOFEN.Study
{
    // The part of ProtocolManager that runs batteries (it needs BatteryManager and MenuManager).
    public static partial class ProtocolManager
    {
        // Whether the battery running now is an element of the study (its end runs the next element).
        private static bool elementRunning;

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
            elementRunning = true;
            return ProtocolStatus.Ok;
        }

        /// <summary>
        /// A battery ended (BatteryManager.AbortBattery). When it was an element of the study and ran to its end, the
        /// session's next element runs; after the session's last, the device locks down, and after the study's last
        /// session the user's study is finished. A quit element leaves the session to be resumed from the login page.
        /// </summary>
        public static void BatteryEnded(bool completed)
        {
            if (!elementRunning)
            {
                return;
            }
            elementRunning = false;
            if (!completed)
            {
                return;
            }
            int session = SessionNumber + 1;
            ProtocolStatus status = ExecuteNextElement(true);
            if (status == ProtocolStatus.Finished)
            {
                RALNOFENScience.SetStudyFinished();
            }
            if (status == ProtocolStatus.SessionFinished || status == ProtocolStatus.Finished)
            {
                string message = status == ProtocolStatus.Finished
                    ? "You are finished with the study."
                    : "Session " + session + " is complete. Thank you!";
                UnityEngine.Object.FindObjectOfType<MenuManager>().InitiateLockdown(message, !PlayerData.GlobalData.IsLocked);
            }
        }
    }
}
