// Stand-in for Alexandria's dungeon helpers (Alexandria.DungeonAPI): the registry of custom
// placeable objects, and the room factory that reads a room file embedded in a plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Dungeonator;

namespace Alexandria.DungeonAPI
{
    public static class StaticReferences
    {
        /// <summary>Placeable objects by the key room files name them with.</summary>
        public static Dictionary<string, GameObject> customObjects = new Dictionary<string, GameObject>();
    }

    public static class RoomFactory
    {
        /// <summary>What a room file gives.</summary>
        public class RoomData
        {
            public PrototypeDungeonRoom room;
        }

        /// <summary>
        /// Reads the room file embedded in the calling assembly (the manifest name is the path
        /// with '/' as '.') and builds its room.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RoomData BuildNewRoomFromResource(string resourcePath)
        {
            Assembly assembly = Assembly.GetCallingAssembly();
            string manifestName = resourcePath.Replace('/', '.');
            using (var stream = assembly.GetManifestResourceStream(manifestName))
            {
                if (stream == null) throw new FileNotFoundException("No embedded room resource " + manifestName, resourcePath);
                using (var reader = new StreamReader(stream))
                {
                    return BuildRoomFromText(reader.ReadToEnd(), Path.GetFileNameWithoutExtension(resourcePath));
                }
            }
        }

        /// <summary>
        /// Builds a room from the JSON text of a room file: roomSize, category, enemyPositions
        /// with enemyGUIDs, and placeablePositions with placeableGUIDs (resolved through
        /// StaticReferences.customObjects; an unknown key places nothing). Positions are in cells
        /// from the room's bottom-left corner, as {"x":..,"y":..}.
        /// </summary>
        static RoomData BuildRoomFromText(string json, string name)
        {
            JObject o = JObject.Parse(json);
            var room = new PrototypeDungeonRoom { name = name };
            Vector2 size = ReadVector(o["roomSize"]);
            room.Width = (int)size.x;
            room.Height = (int)size.y;
            room.category = (PrototypeDungeonRoom.RoomCategory)Enum.Parse(typeof(PrototypeDungeonRoom.RoomCategory), (string)o["category"], true);
            List<Vector2> enemyPositions = ReadVectors(o["enemyPositions"]);
            List<string> enemyGuids = ReadStrings(o["enemyGUIDs"]);
            for (int i = 0; i < Math.Min(enemyPositions.Count, enemyGuids.Count); i++)
            {
                room.placedObjects.Add(new PrototypePlacedObjectData { enemyGuid = enemyGuids[i], position = enemyPositions[i] });
            }
            List<Vector2> placeablePositions = ReadVectors(o["placeablePositions"]);
            List<string> placeableGuids = ReadStrings(o["placeableGUIDs"]);
            for (int i = 0; i < Math.Min(placeablePositions.Count, placeableGuids.Count); i++)
            {
                GameObject prefab;
                if (!StaticReferences.customObjects.TryGetValue(placeableGuids[i], out prefab)) continue;
                room.placedObjects.Add(new PrototypePlacedObjectData { placeableGuid = placeableGuids[i], placeable = prefab, position = placeablePositions[i] });
            }
            return new RoomData { room = room };
        }

        static Vector2 ReadVector(JToken t)
        {
            return new Vector2((float)t["x"], (float)t["y"]);
        }

        static List<Vector2> ReadVectors(JToken t)
        {
            return t is JArray a ? a.Select(ReadVector).ToList() : new List<Vector2>();
        }

        static List<string> ReadStrings(JToken t)
        {
            return t is JArray a ? a.Select(x => (string)x).ToList() : new List<string>();
        }
    }
}
