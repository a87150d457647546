using Dungeonator;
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

        public StartedGame()
        {
            new GameObject("BepInEx_Manager").AddComponent<ExpandedModule>();
            Frames.Step();
            Player = new GameObject("Player").AddComponent<PlayerController>();
            // A body and a sprite, as the game's player has (enemies target and chase them).
            Player.gameObject.AddComponent<SpeculativeRigidbody>();
            Player.gameObject.AddComponent<tk2dSprite>();
            new GameObject("_GameManager").AddComponent<GameManager>().PrimaryPlayer = Player;
            Frames.Step();
        }

        /// <summary>
        /// Makes a room from the prototype, as the dungeon does, runs a frame so its objects start,
        /// then walks the player in at the given cell of the room.
        /// </summary>
        public RoomHandler EnterRoom(PrototypeDungeonRoom prototype, Vector2 playerCell)
        {
            var basePosition = new IntVector2(1000 * ++roomsMade, 0);
            RoomHandler room = RoomHandler.Create(prototype, basePosition);
            Frames.Step();
            Player.transform.position = basePosition.ToVector2() + playerCell;
            room.OnEntered(Player);
            return room;
        }

        private int roomsMade;
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<StartedGame> { }
}
