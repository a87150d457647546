// Stand-in for Alexandria, the modding helper library: prefabs, the game's enemy guids, goop kinds,
// projectile pooling, and other small helpers the plug-in calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alexandria
{
    /// <summary>Guids of the game's enemies.</summary>
    public static class EnemyGUIDs
    {
        public const string Bullet_Kin_GUID = "01972dee89fc4404a5c408d50007dad5";
        public const string Bullet_King_GUID = "ffca09398635467da3b1f4a54bcfda80";
        public const string Gun_Nut_GUID = "ec8ea75b557d4e7b8ceeaacdf6f8238c";
        public const string Pinhead_GUID = "4d37ce3d666b4ddda8039929225b7ede";
        public const string Black_Stache_GUID = "8b913eea3d174184be1af362d441910d";
        public const string Shotgrub_GUID = "044a9f39712f456597b9762893fbc19c";
        public const string Helicopter_Agunim_GUID = "41ee1c8538e8474a82a74c4aff99c712";
        public const string Beholster_GUID = "4b992de5b4274168a8878ef9bf7ea36b";
        public const string Resourceful_Rat_Boss_GUID = "6868795625bd46f3ae3e4377adce288b";
    }
}

namespace Alexandria.PrefabAPI
{
    public static class PrefabBuilder
    {
        /// <summary>An inactive object kept out of the scene, to be used as a prefab.</summary>
        public static GameObject BuildObject(string name)
        {
            var go = new GameObject(name);
            FakePrefab.MarkAsFakePrefab(go);
            return go;
        }
    }
}

namespace Alexandria.Misc
{
    /// <summary>The game's goop kinds.</summary>
    public static class GoopUtility
    {
        public static GoopDefinition OilDef = new GoopDefinition("OilDef");
        public static GoopDefinition FireDef = new GoopDefinition("FireDef");
        public static GoopDefinition PoisonDef = new GoopDefinition("PoisonDef");
        public static GoopDefinition BlobulonGoopDef = new GoopDefinition("BlobulonGoopDef");
    }

    public static class ProjectileUtility
    {
        /// <summary>The projectiles taken out of the game's pool (there is no pool here).</summary>
        public static readonly List<Projectile> RemovedFromPool = new List<Projectile>();

        public static void RemoveFromPool(Projectile projectile)
        {
            RemovedFromPool.Add(projectile);
        }
    }
}
