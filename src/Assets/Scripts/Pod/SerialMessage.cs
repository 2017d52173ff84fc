/*
 * Holds serial text to send, one line or several, together with an optional prompt string.
 * `HasPrompt` lets callers check whether a prompt exists before using `GetMessagePrompt`.
 * Subclasses expose the text both as one string and as an array of lines.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Stimuli.Pod
{
    public abstract class SerialMessage
    {
        private readonly string messagePrompt;

        public abstract string GetMessage();

        public abstract string[] GetMessages();

        public SerialMessage(string messagePrompt)
        {
            this.messagePrompt = messagePrompt;
        }

        /// <summary>
        /// True for any non-null prompt, including an empty string.
        /// </summary>
        public bool HasPrompt { get { return !(messagePrompt == null); } }

        public string GetMessagePrompt()
        {
            return messagePrompt;
        }
    }

    public class SimpleSerialMessage : SerialMessage
    {
        private readonly string message;
        public SimpleSerialMessage(string message, string messagePrompt) : base(messagePrompt)
        {
            this.message = message;
        }
        public override string GetMessage()
        {
            return message;
        }

        /// <summary>
        /// Wraps the single message in a new one-element array on each call.
        /// </summary>
        public override string[] GetMessages()
        {
            return new string[] { message };
        }
    }

    public class MultiLineSerialMessage : SerialMessage
    {
        private readonly string[] messages;

        public int Length { get { return messages.Length; } }

        public string this[int i] => messages[i];

        /// <summary>
        /// Copies the list into an array, so later changes to the list do not affect this message.
        /// </summary>
        public MultiLineSerialMessage(List<string> messages, string messagePrompt) : base(messagePrompt)
        {
            this.messages = messages.ToArray();
        }

        /// <summary>
        /// Joins lines with "\n" only; an empty list gives an empty string.
        /// </summary>
        public override string GetMessage()
        {
            return string.Join("\n", messages);
        }

        public override string[] GetMessages()
        {
            // Returns the stored array itself, so changes made by a caller show up in this
            // message.
            return messages;
        }
    }
}
