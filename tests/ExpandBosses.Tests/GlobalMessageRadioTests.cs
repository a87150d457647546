/*
 * Checks that a broadcast reaches only objects that listen for that message and still exist: the
 * burner hears it, the sniper listens for another message, and the third object is destroyed
 * first.
 */
using System.Collections.Generic;
using ExpandBosses.Code;
using UnityEngine;
using Xunit;

namespace ExpandBosses.Tests
{
    public class GlobalMessageRadioTests
    {
        [Fact]
        public void BroadcastReachesOnlyLiveListenersOfThatMessage()
        {
            var heard = new List<string>();
            var burner = new GameObject("burner");
            var sniper = new GameObject("sniper");
            var destroyed = new GameObject("destroyed");
            // Each callback records the object's name and the message, so the list shows exactly
            // who heard what.
            GlobalMessageRadio.RegisterObjectToRadio(burner, new List<string> { "TheWorldBurns", "Sniperaa" }, (go, m) => heard.Add(go.name + ":" + m));
            GlobalMessageRadio.RegisterObjectToRadio(sniper, new List<string> { "Sniperaa" }, (go, m) => heard.Add(go.name + ":" + m));
            GlobalMessageRadio.RegisterObjectToRadio(destroyed, new List<string> { "TheWorldBurns" }, (go, m) => heard.Add(go.name + ":" + m));
            // Unity destroys objects at the end of a frame, so the step is needed for the object
            // to be gone before the broadcast.
            Object.Destroy(destroyed);
            Frames.Step();

            GlobalMessageRadio.BroadcastMessage("TheWorldBurns");

            Assert.Equal(new[] { "burner:TheWorldBurns" }, heard);
        }
    }
}
