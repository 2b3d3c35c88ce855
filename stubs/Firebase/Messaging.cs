// Stand-in for Firebase Cloud Messaging (FirebaseMessaging's TokenReceived and MessageReceived
// events): a token is raised once handlers attach, and each message the Player pushes.
using System;
using UnityEngine;

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token;
    }

    public class FirebaseMessage
    {
        public string From;
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message;
    }

    public static class FirebaseMessaging
    {
        static EventHandler<TokenReceivedEventArgs> tokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                string token = "token-" + SystemInfo.deviceUniqueIdentifier;
                Engine.Later(() => value(null, new TokenReceivedEventArgs { Token = token }));
            }
            remove { tokenReceived -= value; }
        }

        /// <summary>A message arrives from a sender (the Player's push command).</summary>
        public static void Push(string from)
        {
            if (MessageReceived != null)
            {
                MessageReceived(null, new MessageReceivedEventArgs { Message = new FirebaseMessage { From = from } });
            }
        }
    }
}
