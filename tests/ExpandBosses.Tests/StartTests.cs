/*
 * Checks what the plug-in's start leaves in the shared started game: its console line, the guns
 * and their values, the enemies by GUID and id, the boss rooms set on the jungle and belly flows,
 * custom objects, ammonomicon icons, the weapon collection and sound banks. A second test moves
 * the asset bundle aside and checks that start then only reports failure and registers nothing; a
 * third runs a console command and checks its broadcast.
 */
using System.IO;
using System.Linq;
using Alexandria.DungeonAPI;
using Alexandria.ItemAPI;
using Dungeonator;
using ExpandBosses.Code;
using ExpandBosses.Code.Objects;
using ExpandTheGungeon.ExpandPrefab;
using UnityEngine;
using Xunit;

namespace ExpandBosses.Tests
{
    [Collection("game")]
    public class StartTests
    {
        private readonly StartedGame game;

        public StartTests(StartedGame game)
        {
            this.game = game;
        }

        [Fact]
        public void StartRegistersGunsEnemiesRoomsObjectsIconsAndBanks()
        {
            Assert.Contains("<color=#651f12>Expanded Bossfights v1.0.2 started successfully.</color>", ETGModConsole.Lines);

            Gun whacker = Gungeon.Game.Items["exb:weed_whacker"] as Gun;
            // The registered gun's pickup id must equal WeedWhacker.ID.
            Assert.Equal(WeedWhacker.ID, whacker.PickupObjectId);
            Assert.Equal(4.5f, whacker.DefaultModule.projectiles[0].baseData.damage);
            Assert.Equal(GunClass.SHOTGUN, (Gungeon.Game.Items["exb:leafshotgun"] as Gun).gunClass);
            Assert.Equal(0.35f, (Gungeon.Game.Items["exb:gunslingersidearm"] as Gun).reloadTime);
            Assert.Equal(3f, (Gungeon.Game.Items["exb:earth_scorcher"] as Gun).reloadTime);
            Assert.Equal(25f, (Gungeon.Game.Items["exb:photon_phaser"] as Gun).DefaultModule.projectiles[0].baseData.damage);

            var enemies = new[]
            {
                (VoltigunnerBoss.guid, "exb:voltigunner_boss"), (ParasiticAbomination.guid, "exb:parasitic_abomination"),
                (FleshMonster.guid, "exb:flesh_monster"), (BurntSniperGoon.guid, "exb:burnt_sniper_goon"),
                (Grunt.guid, "exb:grunt_goon"), (Gunslinger.guid, "exb:gunslinger_goon"),
            };
            foreach (var (guid, id) in enemies)
            {
                // The GUID lookup and the id lookup return the same enemy.
                Assert.Same(EnemyDatabase.GetOrLoadByGuid(guid), Gungeon.Game.Enemies[id]);
            }
            Assert.True(EnemyDatabase.GetEntry("exb:voltigunner_boss").isInBossTab);

            // Collects the nodes of every jungle and belly flow whose category is boss.
            var jungleBosses = ExpandDungeonPrefabs.Base_Jungle.GetComponent<Dungeon>().PatternSettings.flows.SelectMany(f => f.AllNodes).Where(n => n.roomCategory == PrototypeDungeonRoom.RoomCategory.BOSS).ToList();
            var bellyBosses = ExpandDungeonPrefabs.Base_Belly.GetComponent<Dungeon>().PatternSettings.flows.SelectMany(f => f.AllNodes).Where(n => n.roomCategory == PrototypeDungeonRoom.RoomCategory.BOSS).ToList();
            Assert.NotEmpty(jungleBosses);
            // Every jungle boss node is overridden with RoomProcess.room, and every belly boss
            // node with room_Parasite.
            Assert.All(jungleBosses, n => Assert.Same(RoomProcess.room, n.overrideExactRoom));
            Assert.All(bellyBosses, n => Assert.Same(RoomProcess.room_Parasite, n.overrideExactRoom));
            // Exactly ten potential bushes are placed in the jungle boss room.
            Assert.Equal(10, RoomProcess.room.placedObjects.Count(o => o.placeableGuid == "exb:potential_bush"));
            Assert.Contains(RoomProcess.room_Parasite.placedObjects, o => o.enemyGuid == ParasiticAbomination.guid);

            foreach (string key in new[] { "exb:potential_tree", "exb:potential_bush", "_bush", "_tree", "bonfire", "exb:fleshBomb", "exb:fleshSpike", "exb:potential_fleshChandelier", "potential_fleshmonster" })
            {
                // Passing the key as the message makes a failure name the missing object.
                Assert.True(StaticReferences.customObjects.ContainsKey(key), key);
            }
            Assert.NotNull(SpriteBuilder.ammonomiconCollection.GetSpriteDefinition("voltigunners_icon_ammonomicon"));
            Assert.NotNull(SpriteBuilder.ammonomiconCollection.GetSpriteDefinition("parasitic_abomination_icon_ammonomicon"));
            Assert.Contains(StaticCollections.WeaponCollection.spriteDefinitions, d => d.attachPoints.Any(p => p.name == "PrimaryHand"));
            Assert.Contains("ExpandBossesSounds.bnk", AkSoundEngine.LoadedBanks);
            Assert.Contains("ExpandBossesMusic.bnk", AkSoundEngine.LoadedBanks);
        }

        [Fact]
        public void WithoutTheBundleNothingIsRegistered()
        {
            // A plug-in object left inactive, so that the frames other tests run don't start it again.
            var host = new GameObject("BepInEx_Manager");
            host.SetActive(false);
            var module = host.AddComponent<ExpandedModule>();
            // The bundle file sits in the module's folder; moving it aside makes GMStart find no
            // bundle.
            string bundle = Path.Combine(ETGMod.FolderPath(module), "expandedbossfightsbundle");
            AssetBundle loaded = ExpandedModule.AssetBundle;
            File.Move(bundle, bundle + ".away");
            try
            {
                // Counts are taken before start, so equal counts afterward mean nothing was added.
                int items = Gungeon.Game.Items.Entries.Count, enemies = EnemyDatabase.Instance.Entries.Count;
                module.GMStart(GameManager.Instance);

                Assert.Equal("<color=#651f12>Expanded Bossfights: Failed To Load Assetbundle!</color>", ETGModConsole.Lines.Last());
                Assert.Equal(items, Gungeon.Game.Items.Entries.Count);
                Assert.Equal(enemies, EnemyDatabase.Instance.Entries.Count);
            }
            finally
            {
                File.Move(bundle + ".away", bundle);
                // The file and the static bundle reference are both restored, so later tests still
                // see the loaded bundle.
                ExpandedModule.AssetBundle = loaded;
            }
        }

        [Fact]
        public void ConsoleCommandBroadcastsItsMessage()
        {
            string heard = null;
            GlobalMessageRadio.RegisterObjectToRadio(new GameObject("listener"), new System.Collections.Generic.List<string> { "FleshFall" }, (go, m) => heard = m);

            // RunCommand returns true for the command text as written, and the listener hears
            // "FleshFall".
            Assert.True(ETGModConsole.RunCommand("exb fleshfalfl"));

            Assert.Equal("FleshFall", heard);
        }
    }
}
