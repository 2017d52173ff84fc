// Stand-in for UnityEngine.Debug (Unity engine): the console log. Messages go to standard error, so standard output stays the host's.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, Format(message));
        }

        /// <summary>
        /// The context object is ignored in this stub; Unity uses it to link the message to that
        /// object in the editor.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, Format(message));
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Format(message));
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Format(message));
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, Format(message));
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception == null ? "Null" : exception.ToString());
        }

        private static string Format(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        private static void Write(LogType type, string text)
        {
            Console.Error.WriteLine(type == LogType.Log ? text : type + ": " + text);
        }
    }
}
