// Stand-in for ExpandTheGungeon, another mod this plug-in depends on: the dungeon prefabs whose
// flows RoomProcess edits, the jungle tree prefab whose break effects the plug-in reuses, the old
// key's pickup id, and the namespaces the plug-in imports. Their content is set by the stand-in's
// base content (Game/BaseContent.cs).
using UnityEngine;

namespace ExpandTheGungeon.ExpandPrefab
{
    public static class ExpandDungeonPrefabs
    {
        /// <summary>Objects holding a Dungeon whose PatternSettings.flows have boss nodes.</summary>
        public static GameObject Base_Jungle;
        public static GameObject Base_Belly;
    }

    public static class ExpandPrefabs
    {
        /// <summary>A tree holding a MajorBreakable whose breakVfx the plug-in reads.</summary>
        public static GameObject ExpandJungleTree_Medium;
    }
}
namespace ExpandTheGungeon.ItemAPI
{
    public static class ExpandKeyBulletPickup
    {
        /// <summary>The pickup id of the old key; -1 until the pickup is registered.</summary>
        public static int OldKeyID = -1;
    }
}
namespace ExpandTheGungeon.SharedMethods { internal static class NamespaceMarker { } }
namespace ExpandTheGungeon.ModdedPickups.BossKeys { internal static class NamespaceMarker { } }
namespace ExpandTheGungeon.ModInteractions { internal static class NamespaceMarker { } }
namespace ExpandTheGungeon.ModIntegration { internal static class NamespaceMarker { } }
namespace ExpandTheGungeon.ModCode { internal static class NamespaceMarker { } }
