/*
 * Builds two custom boss rooms from packaged room resources and makes every boss node in the
 * Base_Jungle and Base_Belly dungeon flows use them. Init reads those two prefabs directly, so
 * they must already be assigned when it runs.
 */
using UnityEngine;
using MonoMod.RuntimeDetour;
using Alexandria.PrefabAPI;
using ExpandTheGungeon.ExpandPrefab;
using static ExpandTheGungeon.ExpandPrefab.ExpandDungeonPrefabs;
using System.Linq;
using System;
using MonoMod;
using Dungeonator;
using Alexandria.DungeonAPI;

namespace ExpandBosses
{
    public class RoomProcess
    {
        /// <summary>
        /// Kept in a static field so the built room stays referenced. Every boss node in the
        /// Base_Jungle flows points at this one instance.
        /// </summary>
        public static PrototypeDungeonRoom room;
        public static PrototypeDungeonRoom room_Parasite;
        public static void Init()
        {
            room = RoomFactory.BuildNewRoomFromResource("ExpandBosses/Rooms/voltiGunnerBossRoom.newroom").room;
            foreach (var flow in Base_Jungle.GetComponent<Dungeon>().PatternSettings.flows)
            {
                // Collects every boss-category node in this flow. A flow without one gives an
                // empty list and is left unchanged.
                var bossNodes = flow.AllNodes.Where(node => node.roomCategory == PrototypeDungeonRoom.RoomCategory.BOSS).ToList();
                if (bossNodes.Count() > 0)
                {
                    foreach (var node in bossNodes)
                    {
                        // With an exact override, this node uses this room instead of picking one
                        // from its usual pool.
                        node.overrideExactRoom = room;
                    }
                }
            }
		
		room_Parasite = RoomFactory.BuildNewRoomFromResource("ExpandBosses/Rooms/ParasiticBossRoom.newroom").room;
            foreach (var flow in Base_Belly.GetComponent<Dungeon>().PatternSettings.flows)
            {
                // Same pass as above, applied to the Base_Belly flows with the second room.
                var bossNodes = flow.AllNodes.Where(node => node.roomCategory == PrototypeDungeonRoom.RoomCategory.BOSS).ToList();
                if (bossNodes.Count() > 0)
                {
                    foreach (var node in bossNodes)
                    {
                        node.overrideExactRoom = room_Parasite;
                    }
                }
            }
        }
    }
}
