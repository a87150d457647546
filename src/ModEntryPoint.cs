/*
 * Acts as the BepInEx plugin entry point: it waits for the GameManager, loads the asset bundle and
 * then registers all content in a fixed order. That content covers sprite collections, room
 * objects, sounds, music, hooks, enemies, guns and room processing, followed by a console group
 * and ammonomicon icons. StaticCollections holds the sprite collections and animation libraries,
 * loaded once from the bundle and read by the gun and enemy builders, so it is filled first. If
 * the bundle fails to load, nothing is registered.
 */
using BepInEx;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MonoMod;
using GungeonAPI;
using Alexandria;
using Alexandria.Assetbundle;
using Alexandria.PrefabAPI;
using Alexandria.ItemAPI;
using Alexandria.BossAPI;
using Alexandria.Misc;
using Alexandria.EnemyAPI;
using System.Reflection;
using MonsterAPI;
using BepInEx.Configuration;
using ItemAPI;
using ExpandBosses;
using Dungeonator;
using ExpandTheGungeon.ModIntegration;
using Gungeon;
using ExpandBosses.SoundAPI;
using ExpandBosses.Storage;
using ExpandBosses.Code;

namespace ExpandBosses
{
    /// <summary>
    /// These are hard dependencies, so BepInEx loads this plugin only when all three are present,
    /// and loads them first.
    /// </summary>
    [BepInDependency("etgmodding.etg.mtgapi", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("ApacheThunder.etg.ExpandTheGungeon", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("alexandria.etgmod.alexandria", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(GUID, NAME, VERSION)]
    public class ExpandedModule : BaseUnityPlugin
    {
        /// <summary>
        /// BepInEx identifies the plugin by GUID, and NAME and VERSION appear in the log messages
        /// below.
        /// </summary>
        public const string GUID = "exampledev.etg.expandedbossfights";
        public const string NAME = "Expanded Bossfights";
        public const string VERSION = "1.0.2";
        /// <summary>
        /// The default color for this plugin's console log lines.
        /// </summary>
        public const string TEXT_COLOR = "#651f12";

        public void Start()
        {
            // Setup is deferred to GMStart, which runs once the GameManager has started, because
            // the work needs the game's item database and managers.
            ETGModMainBehaviour.WaitForGameManagerStart(GMStart);
        }

        #pragma warning disable 414
        /// <summary>
        /// Null until GMStart loads it; StaticCollections reads every asset from here.
        /// </summary>
        public static AssetBundle AssetBundle;
        public static string FilePathFolder;

        public void GMStart(GameManager g)
        {
            FilePathFolder = ETGMod.FolderPath(this);
            AssetBundle = AssetBundleLoader.LoadAssetBundleFromLiterallyAnywhere("expandedbossfightsbundle");

            // Returning here skips every later step, so no enemies, guns or icons are registered.
            if (AssetBundle == null)
            {
                Log($"{NAME}: Failed To Load Assetbundle!", TEXT_COLOR);
                return;
            }

            // Collections come first because WeedWhacker, LeafShotgun and the other builders take
            // sprites and animations from StaticCollections.
            StaticCollections.InitCollections();
            Code.Objects.RoomObjects.Init();
            Code.Objects.RoomObjects_ParasiticAbomination.Init();
            SoundManager.Init();
            MusicManager.Init();
            Code.Hooks.Setup();
            EnemyBuilder.Init();

            //Initializes this monster
            FleshMonster.BuildPrefab();

            //Initializes this monster
            BurntSniperGoon.BuildPrefab();

            //Initializes this monster
            ParasiticAbomination.BuildPrefab();

            //Initializes the Weed Whacker gun
            WeedWhacker.Init();

            //Initializes the leaf shotgun
            LeafShotgun.Init();

            // Gunslinger's sidearm
            GunslingersSidearm.Init();

            // Flamethrower
            FlameThrower.Init();

            // phaser
            PhotonPhaser.Init();

            //Initializes the voltigoon prefab
            Grunt.BuildPrefab();

            //Initializes the voltigoon prefab
            Gunslinger.BuildPrefab();

            //Initializes the voltigoon prefab
            VoltigunnerBoss.BuildPrefab();
            // Runs after every prefab above has been built.
            RoomProcess.Init();

            // The group's own callback does nothing, so entering the bare "exb" command has no
            // effect.
            ETGModConsole.Commands.AddGroup("exb", args =>
            {
            })
            .AddUnit("crate", BroadcastTheWorldBurns)
            .AddUnit("ca", BroadcastSniperaa)
            .AddUnit("fleshfalfl", BroadcastFleshFall);

            // Copies the two icon sprite definitions into the ammonomicon collection, where
            // entries can find them by name; this needs InitCollections to have run.
            SpriteBuilder.AddSpriteToCollection(StaticCollections.VoltigunnerCollection.GetSpriteDefinition("voltigunners_icon_ammonomicon"), SpriteBuilder.ammonomiconCollection);
            SpriteBuilder.AddSpriteToCollection(StaticCollections.AbominationMiscCollection.GetSpriteDefinition("parasitic_abomination_icon_ammonomicon"), SpriteBuilder.ammonomiconCollection);
            
            Log($"{NAME} v{VERSION} started successfully.", TEXT_COLOR);
        }
        #pragma warning restore 414

        /// <summary>
        /// Used as a coroutine, this resumes exactly one frame later.
        /// </summary>
        public IEnumerator FrameDelay()
        {
            yield return null;
        }

        /// <summary>
        /// Broadcasts a fixed message through GlobalMessageRadio; the string array fits the console
        /// command signature and is ignored.
        /// </summary>
        public static void BroadcastTheWorldBurns(string[] s)
        {
            GlobalMessageRadio.BroadcastMessage("TheWorldBurns");
        }

        public static void BroadcastSniperaa(string[] s)
        {
            GlobalMessageRadio.BroadcastMessage("Sniperaa");
        }

        public static void BroadcastFleshFall(string[] s)
        {
            GlobalMessageRadio.BroadcastMessage("FleshFall");
        }

        /// <summary>
        /// Wraps the text in a rich-text color tag, white by default.
        /// </summary>
        public static void Log(string text, string color = "#FFFFFF")
        {
            ETGModConsole.Log($"<color={color}>{text}</color>");
        }
    }

    /// <summary>
    /// Shared, static sprite collections and animation libraries; each field stays null until
    /// InitCollections runs.
    /// </summary>
    public class StaticCollections
    {
        public static tk2dSpriteCollectionData WeaponCollection;
        public static tk2dSpriteAnimation WeaponAnimation;

        public static tk2dSpriteCollectionData VoltigunnerCollection;
        public static tk2dSpriteAnimation VoltigunnerAnimation;

        public static tk2dSpriteCollectionData VoltigoonsCollection;
        public static tk2dSpriteAnimation VoltigoonsAnimation;
        public static tk2dSpriteAnimation VoltigoonGunslingerAnimation;
        public static tk2dSpriteAnimation VoltigoonGruntAnimation;

        public static tk2dSpriteCollectionData AbominationMiscCollection;
        public static tk2dSpriteAnimation AbominationMiscAnimation;

        public static tk2dSpriteCollectionData AbominationBossCollection;
        public static tk2dSpriteAnimation AbominationBossAnimation;
        public static void InitCollections()
        {
           
            WeaponCollection = DoFastSetup(ExpandedModule.AssetBundle, "VoltigunnerWeaponCollection", "voltigunnermaterial material.mat");
            // Writes data into the collection returned above, so it must follow DoFastSetup.
            Storage.GunInt.EmbedJsonDataFromAssembly(Assembly.GetExecutingAssembly(), WeaponCollection, "ExpandBosses/GunJsons");
            WeaponAnimation = ExpandedModule.AssetBundle.LoadAsset<GameObject>("VoltigunnerWeaponAnimation").GetComponent<tk2dSpriteAnimation>();

            VoltigunnerCollection = DoFastSetup(ExpandedModule.AssetBundle, "VoltigunnerCollection", "voltgunner material.mat");
            VoltigunnerAnimation = ExpandedModule.AssetBundle.LoadAsset<GameObject>("VoltigunnerAnimation").GetComponent<tk2dSpriteAnimation>();

            VoltigoonsCollection = DoFastSetup(ExpandedModule.AssetBundle, "VoltigoonsCollection", "foltigoons material.mat");
            VoltigoonsAnimation = ExpandedModule.AssetBundle.LoadAsset<GameObject>("VoltigoonsAnimation").GetComponent<tk2dSpriteAnimation>();
            VoltigoonGunslingerAnimation = ExpandedModule.AssetBundle.LoadAsset<GameObject>("VoltigunnerSlingerAnimation").GetComponent<tk2dSpriteAnimation>();
            VoltigoonGruntAnimation = ExpandedModule.AssetBundle.LoadAsset<GameObject>("VoltigunnerGruntAnimation").GetComponent<tk2dSpriteAnimation>();

            AbominationMiscCollection = DoFastSetup(ExpandedModule.AssetBundle, "ParasticAbominationMiscCollection", "abominationmisc material.mat");
            AbominationMiscAnimation = ExpandedModule.AssetBundle.LoadAsset<GameObject>("AbominationMiscAnimation").GetComponent<tk2dSpriteAnimation>();

            AbominationBossCollection = DoFastSetup(ExpandedModule.AssetBundle, "AbominationBossCollection", "abominatioboss material.mat");
            AbominationBossAnimation = ExpandedModule.AssetBundle.LoadAsset<GameObject>("AbominationBossAnimation").GetComponent<tk2dSpriteAnimation>();
        }

        /// <summary>
        /// Loads a collection prefab and its material from the bundle, then makes that material the
        /// only one every sprite uses. If either name is missing, Unity's LoadAsset returns null
        /// and the next member access throws.
        /// </summary>
        public static tk2dSpriteCollectionData DoFastSetup(AssetBundle bundle, string CollectionName, string MaterialName)
        {
            tk2dSpriteCollectionData data = bundle.LoadAsset<GameObject>(CollectionName).GetComponent<tk2dSpriteCollectionData>();
            // Keeps the collection alive across scene loads so later scenes can still use it.
            UnityEngine.Object.DontDestroyOnLoad(data.gameObject);
            Material ourmaterial = bundle.LoadAsset<Material>(MaterialName);
            Texture tex = ourmaterial.GetTexture("_MainTex");
            // Point filtering stops pixel art from blurring when sprites are scaled.
            tex.filterMode = FilterMode.Point;
            ourmaterial.SetTexture("_MainTex", tex);
            data.material = ourmaterial;
            // The material arrays hold exactly this one material, which is why every sprite below
            // can use index 0.
            data.materials = new Material[] { ourmaterial };
            data.materialInsts = new Material[] { ourmaterial };
            // Points every sprite definition at that single material; an empty definition array
            // leaves the loop unrun.
            for (int i = 0; i < data.spriteDefinitions.Length; i++)
            {
                data.spriteDefinitions[i].material = data.materials[0];
                data.spriteDefinitions[i].materialInst = data.materials[0];
                data.spriteDefinitions[i].materialId = 0;
            }
            return data;
        }
    }
}
