// Stand-in for the game's dungeon (Dungeonator): room prototypes and the rooms the host makes
// from them, the dungeon with its flows, cells, and the position-to-room look-ups (Pathfinding's
// CellValidator too). Every cell inside a room is floor, every other cell wall.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dungeonator;

namespace Dungeonator
{
    /// <summary>
    /// A room's design: its category, its size in cells and what it places (enemies by GUID and
    /// objects by prefab), at positions in cells from the room's bottom-left corner.
    /// </summary>
    public class PrototypeDungeonRoom : UnityEngine.Object
    {
        public enum RoomCategory { CONNECTOR, HUB, NORMAL, BOSS, REWARD, SPECIAL, SECRET, ENTRANCE, EXIT }

        public RoomCategory category = RoomCategory.NORMAL;
        public int Width;
        public int Height;
        public List<PrototypePlacedObjectData> placedObjects = new List<PrototypePlacedObjectData>();
    }

    /// <summary>One thing a room places: an enemy (enemyGuid) or an object (placeable).</summary>
    [Serializable]
    public class PrototypePlacedObjectData
    {
        public string enemyGuid;
        /// <summary>The key the placeable was named by in the room file.</summary>
        public string placeableGuid;
        public GameObject placeable;
        public Vector2 position;
    }

    /// <summary>Room settings that can change while it is played.</summary>
    [Serializable]
    public class RuntimePrototypeRoomData
    {
        public bool usesCustomAmbient;
        public Color customAmbient;
        public Color customAmbientLowQuality;
    }

    /// <summary>The cells a room covers: from basePosition, dimensions wide and high.</summary>
    public class CellArea
    {
        public IntVector2 basePosition;
        public IntVector2 dimensions;
        public PrototypeDungeonRoom prototypeRoom;
        public RuntimePrototypeRoomData runtimePrototypeData = new RuntimePrototypeRoomData();

        public CellArea(IntVector2 basePosition, IntVector2 dimensions)
        {
            this.basePosition = basePosition;
            this.dimensions = dimensions;
        }

        /// <summary>The middle of the area in units.</summary>
        public Vector2 Center { get { return basePosition.ToVector2() + dimensions.ToVector2() / 2f; } }

        public bool Contains(IntVector2 cell)
        {
            return cell.x >= basePosition.x && cell.y >= basePosition.y && cell.x < basePosition.x + dimensions.x && cell.y < basePosition.y + dimensions.y;
        }

        public bool Contains(Vector2 position)
        {
            return position.x >= basePosition.x && position.y >= basePosition.y && position.x < basePosition.x + dimensions.x && position.y < basePosition.y + dimensions.y;
        }
    }

    /// <summary>
    /// A room in play. The host makes one from a prototype with Create, which places the
    /// prototype's objects and enemies; every room made is in AllRooms, which the position
    /// look-ups search.
    /// </summary>
    public class RoomHandler
    {
        public enum VisibilityStatus { OBSCURED, VISITED, CURRENT, REOBSCURED }
        public enum RewardLocationStyle { CameraCenter, PlayerCenter, Original }
        public enum ActiveEnemyType { All, RoomClear }

        public static readonly List<RoomHandler> AllRooms = new List<RoomHandler>();

        public CellArea area;
        public VisibilityStatus visibility = VisibilityStatus.OBSCURED;
        public readonly List<AIActor> activeEnemies = new List<AIActor>();
        /// <summary>The objects the room placed when it was made.</summary>
        public readonly List<GameObject> placedObjects = new List<GameObject>();

        public RoomHandler(CellArea area)
        {
            this.area = area;
            AllRooms.Add(this);
        }

        /// <summary>
        /// Makes a room from the prototype with its bottom-left cell at basePosition, and places
        /// copies of its objects and enemies (active) at their positions. Enemies are registered.
        /// </summary>
        public static RoomHandler Create(PrototypeDungeonRoom prototype, IntVector2 basePosition)
        {
            var area = new CellArea(basePosition, new IntVector2(prototype.Width, prototype.Height)) { prototypeRoom = prototype };
            var room = new RoomHandler(area);
            foreach (var data in prototype.placedObjects)
            {
                Vector3 at = basePosition.ToVector2() + data.position;
                if (!string.IsNullOrEmpty(data.enemyGuid))
                {
                    AIActor enemyPrefab = EnemyDatabase.GetOrLoadByGuid(data.enemyGuid);
                    GameObject enemy = Place(enemyPrefab ? enemyPrefab.gameObject : null, at);
                    AIActor actor = enemy ? enemy.GetComponent<AIActor>() : null;
                    if (actor)
                    {
                        actor.ParentRoom = room;
                        room.RegisterEnemy(actor);
                    }
                }
                else
                {
                    GameObject placed = Place(data.placeable, at);
                    if (placed) room.placedObjects.Add(placed);
                }
            }
            return room;
        }

        static GameObject Place(GameObject prefab, Vector3 position)
        {
            if (!prefab) return null;
            GameObject copy = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
            if (!copy.activeSelf) copy.SetActive(true);
            return copy;
        }

        /// <summary>Raised when a player enters the room.</summary>
        public Action<PlayerController> Entered;

        /// <summary>The game's call when a player walks in: the room becomes the player's and is raised as entered.</summary>
        public void OnEntered(PlayerController player)
        {
            player.CurrentRoom = this;
            visibility = VisibilityStatus.CURRENT;
            if (Entered != null) Entered(player);
        }

        /// <summary>Takes the room out of AllRooms.</summary>
        public void Remove() { AllRooms.Remove(this); }

        /// <summary>The first room whose area holds the position, else null.</summary>
        public static RoomHandler GetRoomAt(Vector2 position)
        {
            foreach (var room in AllRooms)
            {
                if (room.area.Contains(position)) return room;
            }
            return null;
        }

        /// <summary>The components of type T on active objects standing in the room.</summary>
        public List<T> GetComponentsInRoom<T>()
        {
            var found = new List<T>();
            foreach (var go in GameObject.all.ToList())
            {
                if (go && go.activeInHierarchy && area.Contains((Vector2)go.transform.position)) found.AddRange(go.GetComponents<T>());
            }
            return found;
        }

        public void RegisterEnemy(AIActor enemy)
        {
            if (enemy && !activeEnemies.Contains(enemy)) activeEnemies.Add(enemy);
        }

        /// <summary>The registered enemies that still exist (both kinds give the same list).</summary>
        public List<AIActor> GetActiveEnemies(ActiveEnemyType type)
        {
            activeEnemies.RemoveAll(e => !e);
            return new List<AIActor>(activeEnemies);
        }

        /// <summary>Calls action(enemy, distance) for each active enemy within radius of position.</summary>
        public void ApplyActionToNearbyEnemies(Vector2 position, float radius, Action<AIActor, float> action)
        {
            foreach (var enemy in GetActiveEnemies(ActiveEnemyType.All))
            {
                Vector2 at = enemy.specRigidbody ? enemy.specRigidbody.UnitCenter : (Vector2)enemy.transform.position;
                float distance = Vector2.Distance(at, position);
                if (distance <= radius) action(enemy, distance);
            }
        }

        /// <summary>
        /// A random cell of the room such that the clearance box from it lies on the room's cells
        /// of the given types (floor by default) and the validator accepts it; null if none.
        /// Occupation is not tracked, so canPassOccupied changes nothing.
        /// </summary>
        public IntVector2? GetRandomAvailableCell(IntVector2? clearance = null, CellTypes? passableCellTypes = null, bool canPassOccupied = false, Pathfinding.CellValidator cellValidator = null)
        {
            IntVector2 size = clearance ?? IntVector2.One;
            CellTypes types = passableCellTypes ?? CellTypes.FLOOR;
            var candidates = new List<IntVector2>();
            for (int x = area.basePosition.x; x < area.basePosition.x + area.dimensions.x; x++)
            {
                for (int y = area.basePosition.y; y < area.basePosition.y + area.dimensions.y; y++)
                {
                    var cell = new IntVector2(x, y);
                    if (BoxFits(cell, size, types) && (cellValidator == null || cellValidator(cell))) candidates.Add(cell);
                }
            }
            if (candidates.Count == 0) return null;
            return candidates[UnityEngine.Random.Range(0, candidates.Count)];
        }

        bool BoxFits(IntVector2 cell, IntVector2 size, CellTypes types)
        {
            for (int i = 0; i < Math.Max(1, size.x); i++)
            {
                for (int j = 0; j < Math.Max(1, size.y); j++)
                {
                    var c = new IntVector2(cell.x + i, cell.y + j);
                    if (!area.Contains(c) || (DungeonData.CellTypeAt(c) & types) == 0) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The bottom-left cell of a box of that size centred in the room (every style uses the
        /// room's centre); with giveChestBuffer the box keeps a cell clear of the walls.
        /// </summary>
        public IntVector2 GetBestRewardLocation(IntVector2 size, RewardLocationStyle style = RewardLocationStyle.CameraCenter, bool giveChestBuffer = true)
        {
            int margin = giveChestBuffer ? 1 : 0;
            int x = area.basePosition.x + (area.dimensions.x - size.x) / 2;
            int y = area.basePosition.y + (area.dimensions.y - size.y) / 2;
            x = Math.Max(area.basePosition.x + margin, Math.Min(x, area.basePosition.x + area.dimensions.x - size.x - margin));
            y = Math.Max(area.basePosition.y + margin, Math.Min(y, area.basePosition.y + area.dimensions.y - size.y - margin));
            return new IntVector2(x, y);
        }
    }

    /// <summary>The cells of the dungeon, read from the rooms made (RoomHandler.AllRooms).</summary>
    public class DungeonData
    {
        public List<RoomHandler> rooms { get { return RoomHandler.AllRooms; } }

        /// <summary>FLOOR inside a room, WALL elsewhere.</summary>
        public static CellTypes CellTypeAt(IntVector2 cell)
        {
            foreach (var room in RoomHandler.AllRooms)
            {
                if (room.area.Contains(cell)) return CellTypes.FLOOR;
            }
            return CellTypes.WALL;
        }

        public CellData this[int x, int y] { get { return new CellData { position = new IntVector2(x, y), type = CellTypeAt(new IntVector2(x, y)) }; } }

        /// <summary>A wall cell right above a floor cell.</summary>
        public bool isTopWall(int x, int y)
        {
            return CellTypeAt(new IntVector2(x, y)) == CellTypes.WALL && CellTypeAt(new IntVector2(x, y - 1)) != CellTypes.WALL;
        }
    }

    /// <summary>A node of a flow: the kind of room it makes, or the exact room if overridden.</summary>
    [Serializable]
    public class DungeonFlowNode
    {
        public PrototypeDungeonRoom.RoomCategory roomCategory;
        public PrototypeDungeonRoom overrideExactRoom;
    }

    /// <summary>A plan of rooms for a floor. AddNode builds one plainly.</summary>
    public class DungeonFlow : UnityEngine.Object
    {
        public List<DungeonFlowNode> AllNodes = new List<DungeonFlowNode>();

        public DungeonFlow() { }
        public DungeonFlow(string name) { this.name = name; }

        public DungeonFlowNode AddNode(PrototypeDungeonRoom.RoomCategory category, PrototypeDungeonRoom exactRoom = null)
        {
            var node = new DungeonFlowNode { roomCategory = category, overrideExactRoom = exactRoom };
            AllNodes.Add(node);
            return node;
        }
    }

    /// <summary>The flows a floor chooses from.</summary>
    [Serializable]
    public class PatternSettings
    {
        public List<DungeonFlow> flows = new List<DungeonFlow>();
    }

    /// <summary>A floor of the dungeon: its flows and its cells.</summary>
    public class Dungeon : BraveBehaviour
    {
        public PatternSettings PatternSettings = new PatternSettings();
        public DungeonData data = new DungeonData();
    }
}

namespace Pathfinding
{
    public delegate bool CellValidator(IntVector2 cell);
}

[Flags]
public enum CellTypes
{
    WALL = 1,
    FLOOR = 2,
    PIT = 4,
}

/// <summary>One cell of the dungeon.</summary>
public class CellData
{
    public IntVector2 position;
    public CellTypes type;
}

/// <summary>Which room a position or an object stands in.</summary>
public static class DungeonPositionExtensions
{
    public static RoomHandler GetAbsoluteRoom(this Vector2 position) { return RoomHandler.GetRoomAt(position); }
    public static RoomHandler GetAbsoluteRoom(this Vector3 position) { return RoomHandler.GetRoomAt(position); }

    /// <summary>The room the object's transform stands in, else null.</summary>
    public static RoomHandler GetAbsoluteParentRoom(this BraveBehaviour self) { return RoomHandler.GetRoomAt(self.transform.position); }
}
