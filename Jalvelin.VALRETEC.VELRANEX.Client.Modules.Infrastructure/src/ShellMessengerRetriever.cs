/*
 * Carries shell messages to the modules through one shared ShellMessenger. Modules register typed
 * actions. Send copies the list of registrants and calls, in registration order, each action that
 * is an Action of the sent message type.
 */
using System;
using System.Collections.Generic;
using Jalvelin.VALRETEC.VELRANEX.Client.Common.AppInterfaces;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Modules.Infrastructure
{
    /// <summary>
    /// Hands out the one messenger over which the shell tells its modules where to go.
    /// </summary>
    public class ShellMessengerRetriever
    {
        /// <summary>
        /// Static, so every ShellMessengerRetriever instance hands out the same messenger.
        /// </summary>
        private static readonly ShellMessenger _messenger = new ShellMessenger();

        public ShellMessenger Messenger
        {
            get { return _messenger; }
        }
    }

    /// <summary>
    /// Send hands a message to every registrant of its type, on the sender's thread.
    /// </summary>
    public class ShellMessenger
    {
        /// <summary>
        /// Kept as Delegate so actions for different message types share one list; an action
        /// registered twice is called twice.
        /// </summary>
        private readonly List<Delegate> _registrants = new List<Delegate>();

        public void Register<T>(Action<T> action)
        {
            lock (_registrants)
            {
                _registrants.Add(action);
            }
        }

        public void Register(Action<IShellMessage> action)
        {
            Register<IShellMessage>(action);
        }

        public void Send<T>(T message)
        {
            List<Delegate> registrants;
            lock (_registrants)
            {
                // Actions run on a copy made outside the lock, so an action that registers another
                // does not change the list being walked.
                registrants = new List<Delegate>(_registrants);
            }
            foreach (Delegate registrant in registrants)
            {
                // A registrant for another message type gives null here and is skipped.
                Action<T> action = registrant as Action<T>;
                if (action != null)
                {
                    // If an action throws, the loop stops; later registrants miss the message, and
                    // the exception reaches the sender.
                    action(message);
                }
            }
        }
    }

    public class ShellMessage : IShellMessage
    {
        public ShellMessage(string command, object data)
        {
            Command = command;
            Data = data;
        }

        public string Command { get; set; }
        public object Data { get; set; }
    }
}
