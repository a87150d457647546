/*
 * A global message board for room objects and enemies. Each registrant names the messages it
 * listens to and a callback; BroadcastMessage calls every live registrant that listens to the
 * message with its own object and the message. Nothing unregisters: a registrant whose object has
 * been destroyed is skipped and dropped at the next broadcast.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ExpandBosses.Code
{
    public static class GlobalMessageRadio
    {
        private class Registrant
        {
            public GameObject gameObject;
            public List<string> messages;
            public Action<GameObject, string> onMessage;
        }

        private static readonly List<Registrant> registrants = new List<Registrant>();

        public static void RegisterObjectToRadio(GameObject gameObject, List<string> messages, Action<GameObject, string> onMessage)
        {
            registrants.Add(new Registrant { gameObject = gameObject, messages = messages, onMessage = onMessage });
        }

        public static void BroadcastMessage(string message)
        {
            registrants.RemoveAll(r => r.gameObject == null);
            // A listener may register, or destroy itself, while it handles the message, so the
            // broadcast walks a copy.
            foreach (var registrant in registrants.ToArray())
            {
                if (registrant.gameObject != null && registrant.messages.Contains(message))
                {
                    registrant.onMessage(registrant.gameObject, message);
                }
            }
        }
    }
}
