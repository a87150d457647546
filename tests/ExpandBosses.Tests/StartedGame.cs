using System.Linq;
using UnityEngine;
using Xunit;

namespace ExpandBosses.Tests
{
    /// <summary>
    /// Starts the plug-in once for the tests that need its content, as the host does: BepInEx puts
    /// it on an object, frames run, and the game's GameManager starts with a player.
    /// </summary>
    public class StartedGame
    {
        public readonly PlayerController Player;
        public readonly int LogLinesAtStart;

        public StartedGame()
        {
            new GameObject("BepInEx_Manager").AddComponent<ExpandedModule>();
            Frames.Step();
            Player = new GameObject("Player").AddComponent<PlayerController>();
            new GameObject("_GameManager").AddComponent<GameManager>().PrimaryPlayer = Player;
            Frames.Step();
            LogLinesAtStart = ETGModConsole.Lines.Count;
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<StartedGame> { }
}
