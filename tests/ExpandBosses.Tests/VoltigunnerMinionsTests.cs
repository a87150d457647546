/*
 * Tests of the Voltigunner minions and room props outside the boss fight. Most tests build a plain
 * 30 × 30 room with the chosen enemies at cell (5, 5) and walk the shared player in at (10, 12).
 * They then drive behavior by stepping frames and broadcasting radio messages such as
 * "TheWorldBurns". Fire copies an AI shot by putting a BulletScriptSource on a chosen object and
 * starting it with the actor's first attack script. Place instantiates a custom prop in the
 * current room, and Left lists the names of the sprites still there.
 */
using System.Collections.Generic;
using System.Linq;
using Alexandria.DungeonAPI;
using Brave.BulletScript;
using Dungeonator;
using ExpandBosses.Code;
using ExpandBosses.Code.Objects;
using UnityEngine;
using Xunit;

namespace ExpandBosses.Tests
{
    /// <summary>
    /// The primary constructor receives the collection's shared StartedGame. Each Enter replaces
    /// room, so helpers always act on the latest room.
    /// </summary>
    [Collection("game")]
    public class VoltigunnerMinionsTests(StartedGame game)
    {
        private RoomHandler room;

        /// <summary>
        /// Places every given enemy at the same cell, then enters the room and returns all of its
        /// active enemies.
        /// </summary>
        private AIActor[] Enter(params string[] enemyGuids)
        {
            var prototype = new PrototypeDungeonRoom { Width = 30, Height = 30 };
            prototype.placedObjects.AddRange(enemyGuids.Select(g => new PrototypePlacedObjectData { enemyGuid = g, position = new Vector2(5f, 5f) }));
            room = game.EnterRoom(prototype, new Vector2(10f, 12f));
            return room.GetActiveEnemies(RoomHandler.ActiveEnemyType.All).ToArray();
        }

        /// <summary>
        /// Casting through object lets any T compile. A wrong T throws InvalidCastException.
        /// </summary>
        private static T Attack<T>(AIActor a) => (T)(object)a.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[0].Behavior;

        // The AI's part: it chose the attack and fires its bullet script from the gun.
        private static List<Bullet> Fire(AIActor actor, GameObject from = null)
        {
            // An existing source on the object is reused, so its ActiveBullets can still hold
            // earlier shots. That is why later shots are read with Last.
            var source = (from ?? actor.aiShooter.gunAttachPoint.gameObject).GetOrAddComponent<BulletScriptSource>();
            source.BulletManager = actor.bulletBank;
            // When a shoot point is given, the script comes from a ShootBehavior. Otherwise it
            // comes from a ShootGunBehavior.
            source.BulletScript = from ? Attack<ShootBehavior>(actor).BulletScript : Attack<ShootGunBehavior>(actor).BulletScript;
            source.Initialize();
            return source.ActiveBullets;
        }

        /// <summary>
        /// Returns the signed whole-degree offset of the bullet's direction from the line to the
        /// player. For example, −5 means five degrees below the aim.
        /// </summary>
        private int FromAim(Bullet b) => Mathf.RoundToInt(Mathf.DeltaAngle(((Vector2)game.Player.transform.position - b.Position).ToAngle(), b.Direction));
        /// <summary>
        /// The Unity truth test on each gun drops null or destroyed guns before their ids are
        /// joined.
        /// </summary>
        private static string Guns(AIActor a) => string.Join(",", a.aiShooter.Inventory.AllGuns.Where(g => g).Select(g => g.PickupObjectId));

        /// <summary>
        /// Packs the whole burnt state into one string so two actors can be compared with a single
        /// equality. In "… 275 hidden:0 1 7 1 speed:1.5", the last three numbers are the time
        /// between shots, the reload speed and the magazine capacity.
        /// </summary>
        private static string BurntState(AIActor a)
        {
            var shoot = Attack<ShootGunBehavior>(a);
            return $"{a.aiAnimator.OverrideIdleAnimation} {a.healthHaver.overrideDeathAnimation} {Guns(a)} hidden:{a.aiShooter.m_gunHiddenReasons.Count} {shoot.TimeBetweenShots} {shoot.ReloadSpeed} {shoot.MagazineCapacity} speed:{a.MovementSpeed}";
        }

        [Fact]
        public void GruntEngagesShootsAndBurnsUpOnce()
        {
            AIActor grunt = Enter(Grunt.guid)[0];
            Assert.False(grunt.HasBeenEngaged);
            Frames.Run(0.6f);
            Assert.Equal((true, WeedWhacker.ID.ToString()), (grunt.HasBeenEngaged, Guns(grunt)));
            Bullet spore = Fire(grunt).Single();
            Assert.Equal(("spore2", 7f, 0), (spore.BankName, spore.Speed, FromAim(spore)));

            // The second broadcast must be ignored: burnup is played once.
            GlobalMessageRadio.BroadcastMessage("TheWorldBurns");
            GlobalMessageRadio.BroadcastMessage("TheWorldBurns");
            Assert.Equal((1, "burnup", false), (grunt.aiAnimator.m_playedNames.Count(n => n == "burnup"), grunt.spriteAnimator.currentClip.name, grunt.behaviorSpeculator.enabled));
            Frames.Run(5.5f);
            Assert.Equal(("idle_burnt_right", true), (grunt.spriteAnimator.currentClip.name, grunt.behaviorSpeculator.enabled));
            Assert.Equal("idle_burnt death_burnt 275 hidden:0 1 7 1 speed:1.5", BurntState(grunt));
            Bullet flare = Fire(grunt).Last();
            Assert.Equal(("missile", 10f, true), (flare.BankName, flare.Speed, Mathf.Abs(FromAim(flare)) <= 12));

            // A Grunt that the boss's Spawner brings in burns up at once, into the same state.
            AIActor spawned = Enter(Grunt.guid)[0];
            spawned.GetComponent<Grunt.GunslingerBehavior>().InstaBurnUp();
            Assert.Equal(BurntState(grunt), BurntState(spawned));
        }

        [Fact]
        public void GunslingerShootsBurnsUpAndMayThrowMolotovOnDeath()
        {
            AIActor slinger = Enter(Gunslinger.guid)[0];
            Frames.Run(0.6f);
            // The three sniper bullets leave at −5°, 0° and 5° from the aim, the middle one faster
            // (8 against 6).
            Assert.Equal(new[] { "sniper 6 -5", "sniper 8 0", "sniper 6 5" }, Fire(slinger).Select(b => $"{b.BankName} {b.Speed} {FromAim(b)}"));

            GlobalMessageRadio.BroadcastMessage("TheWorldBurns");
            Frames.Run(6f);
            Bullet deckard = Fire(slinger).Last();
            Assert.Equal(("81", "DeckardBullet", 13f), (Guns(slinger), deckard.GetType().Name, deckard.Speed));
            Frames.Run(2.6f);
            Assert.True(deckard.Destroyed);
            // After 2.6 s the Deckard bullet is gone and has left 10 spore bullets whose parent it
            // is.
            Assert.Equal(10, deckard.Source.ActiveBullets.Count(b => b.Parent == deckard && b.BankName.StartsWith("spore")));

            // Burnt, half of its deaths play burntExplode, whose "fire" frame throws the molotov.
            for (int tries = 0; ; tries++)
            {
                AIActor burnt = Enter(Gunslinger.guid)[0];
                burnt.GetComponent<Gunslinger.GunslingerBehavior>().InstaBurnUp();
                // The clip is read right after this hit, so 100 damage is taken to be lethal.
                burnt.healthHaver.ApplyDamage(100f, Vector2.zero, "test");
                string death = burnt.spriteAnimator.currentClip.name;
                Frames.Run(1f);
                var source = burnt.GetComponent<BulletScriptSource>();
                Assert.Equal(death == "burntExplode", source != null);
                if (source == null && tries < 30) continue;
                Assert.IsType<ArcProjectile>(source.ActiveBullets.Single(b => b.BankName == "molotov").Projectile);
                break;
            }
        }

        [Fact]
        public void BurntSniperMissileLeavesTheMouthItFacesHomesAndBursts()
        {
            AIActor sniper = Enter(BurntSniperGoon.guid)[0];
            var shoot = Attack<ShootBehavior>(sniper);
            Bullet missile = null;
            // Runs facing left, then right. The right mouth's missile is kept for the homing and
            // burst checks.
            foreach (var (facing, mouth) in new[] { (180f, "L"), (0f, "R") })
            {
                sniper.aiAnimator.FacingDirection = facing;
                sniper.aiAnimator.PlayUntilFinished(shoot.FireAnimation);
                missile = Fire(sniper, shoot.ShootPoint).Last();
                Assert.Equal(("missile", 6f), (missile.BankName, missile.Speed));
                Assert.Equal((Vector2)sniper.transform.Find(mouth).position, missile.Position);
                Assert.InRange(missile.Direction, -10f, 10f);
            }
            float fired = missile.Direction;
            Frames.Run(1f);
            // Over one second the missile turns 25° to 35°.
            Assert.InRange(missile.Direction - fired, 25f, 35f);

            Object.Destroy(missile.ProjectileObject);
            Frames.Step();
            List<Bullet> spores = missile.Source.ActiveBullets.Where(b => b.Parent == missile).ToList();
            // Destroying the missile's object bursts it into six spore2 bullets, 60° apart, each
            // at speed 5.
            Assert.Equal("spore2 0 5,spore2 60 5,spore2 120 5,spore2 180 5,spore2 240 5,spore2 300 5", string.Join(",", spores.Select(b => $"{b.BankName} {b.Direction} {b.Speed}")));
        }

        private T Place<T>(string key, Vector2 cell) where T : Component =>
            Object.Instantiate(StaticReferences.customObjects[key], room.area.basePosition.ToVector2() + cell, Quaternion.identity).GetComponent<T>();

        private string[] Left() => room.GetComponentsInRoom<tk2dSprite>().Select(s => s.name).ToArray();

        [Fact]
        public void BushSnipesOnSniperaaBurnsAndBreaksIntoItsStump()
        {
            Enter();
            var bush = Place<RoomObjects.Bush>("_bush", new Vector2(5f, 5f));
            Frames.Step();
            GlobalMessageRadio.BroadcastMessage("Sniperaa");
            Assert.Equal("sniperSpawn", bush.animator.currentClip.name);
            List<Projectile> shots = null;
            // Waits up to 900 frames for the first projectiles. While a tiled sprite is in the
            // room, the bush's angle must follow the player to one decimal.
            for (int i = 0; i < 900 && !(shots = room.GetComponentsInRoom<Projectile>()).Any(); i++)
            {
                Frames.Step();
                if (room.GetComponentsInRoom<tk2dTiledSprite>().Any()) Assert.Equal(bush.PlayerAngle, bush.CurrentAngle, 1);
            }
            Assert.Equal(new[] { 40f, 45f, 50f }, shots.Select(p => p.Speed));
            Assert.All(shots, p => Assert.Equal(bush.PlayerAngle, p.transform.rotation.eulerAngles.z, 1));

            GlobalMessageRadio.BroadcastMessage("TheWorldBurns");
            Assert.Equal("burnt_bush_001", bush.sprite.GetCurrentSpriteDef().name);
            Assert.Contains(Left(), n => n.Contains("metal_gibs"));
            // After the burn, two hits of 30 break the bush. It leaves the burnt stump and burnt
            // branches.
            for (int i = 0; i < 2; i++) bush.breakable.ApplyDamage(30f, Vector2.right, false);
            Frames.Step();
            Assert.True(bush == null && Left().Contains("Bush_Stump_Burnt") && Left().Any(n => n.Contains("branches_burnt")));
        }

        [Fact]
        public void TreeBurnsIntoHeavyTurretUnlessFakeExplodesAndBreaks()
        {
            Enter();
            // The player is shared, so the combat flag is cleared again after the 11 s run.
            game.Player.IsInCombat = true;
            var heavy = Place<RoomObjects.Tree>("_tree", new Vector2(5f, 5f));
            var fake = Place<RoomObjects.Tree>("_tree", new Vector2(15f, 5f));
            fake.isFake = true;
            Frames.Step();
            GlobalMessageRadio.BroadcastMessage("TheWorldBurns");
            Assert.Equal("burnt_tree_001", heavy.sprite.GetCurrentSpriteDef().name);
            Assert.Contains(Left(), n => n.Contains("leaves_burnt"));
            Frames.Run(11f);
            game.Player.IsInCombat = false;
            // Only the real tree turns into the heavy turret. The fake tree plays nothing.
            Assert.Equal("heavyidle", heavy.aIAnimator.m_playedNames.First());
            Assert.Empty(fake.aIAnimator.m_playedNames);
            List<Projectile> shots = room.GetComponentsInRoom<Projectile>();
            Assert.Equal(new[] { "reversible 7", "poundSmall 6" }, shots.TakeLast(2).Select(p => p.name + " " + p.Speed));
            Assert.InRange(Mathf.DeltaAngle(heavy.PlayerAngle, shots[^2].transform.rotation.eulerAngles.z), -12f, 12f);

            // The explosion count and the tree's foot are read before the broadcast, since the
            // heavy tree is destroyed by it.
            int explosions = Exploder.Explosions.Count;
            Vector2 foot = heavy.sprite.WorldBottomCenter;
            GlobalMessageRadio.BroadcastMessage("BlowTheFuckUp");
            Frames.Run(0.5f);
            Assert.True(heavy == null && fake != null && Exploder.Explosions.Skip(explosions).Any(e => (Vector2)e.Position == foot));

            var tree = Place<RoomObjects.Tree>("_tree", new Vector2(25f, 20f));
            Frames.Step();
            // An unburnt tree breaks after five hits of 20 and leaves a plain stump.
            for (int i = 0; i < 5; i++) tree.breakable.ApplyDamage(20f, Vector2.right, false);
            Frames.Step();
            Assert.True(tree == null && Left().Contains("Tree_Stump"));
        }

        [Fact]
        public void CampfirePlaysItsFireUntilTheIntroPutsItOut()
        {
            // Enters the campfire room, whose fire is playing on entry. After 3 s it has switched
            // to newBonfire_putOut and its light intensity is 0.
            room = game.EnterRoom(RoomProcess.room, new Vector2(10f, 4f));
            var campfire = room.GetComponentsInRoom<CampfireController>().Single();
            Assert.True(campfire.Fire.IsPlaying("newBonfire_play"));
            Frames.Run(3f);
            Assert.Equal("newBonfire_putOut", campfire.Fire.currentClip.name);
            Assert.Equal(0f, campfire.GetComponent<AdditionalBraveLight>().LightIntensity);
        }

        [Fact]
        public void EngageDoersAttachToNothingAndDoWhatTheyAreWritten()
        {
            // No enemy prefab in EnemyBuilder.Dictionary carries a CustomEngageDoer.
            Assert.All(EnemyBuilder.Dictionary.Values, p => Assert.Null(p.GetComponent<CustomEngageDoer>()));
            AIActor[] actors = Enter(Grunt.guid, Grunt.guid);
            var spawn = actors[0].gameObject.AddComponent<DefaultSpawnEngage>();
            // This is checked right after AddComponent, which runs Awake. The Grunt is already
            // awakening, hidden and protected from damage.
            Assert.Equal((AIActor.ActorState.Awakening, false, true), (actors[0].State, actors[0].renderer.enabled, actors[0].healthHaver.PreventAllDamage));
            var late = actors[1].gameObject.AddComponent<EngageLate>();
            Frames.Step();
            Assert.True(actors[1].specRigidbody.enabled);
            // Awake and Start both ask for the intro: one runs.
            Assert.Single(actors[0].specRigidbody.CollisionLayerIgnoreOverrides);

            // Once done, the intro does not start over and hide the Grunt again.
            Frames.Run(2f);
            // At 2 s the Grunt is normal and visible again.
            Assert.Equal((AIActor.ActorState.Normal, true), (actors[0].State, actors[0].renderer.enabled));
            Frames.Run(2f);
            // At 4 s it is still visible, so the intro has not restarted. The doer is finished,
            // the Grunt is engaged, and it can take damage.
            Assert.True(spawn.IsFinished && actors[0].HasBeenEngaged && actors[0].behaviorSpeculator.enabled);
            Assert.Equal((AIActor.ActorState.Normal, true, false), (actors[0].State, actors[0].renderer.enabled, actors[0].healthHaver.PreventAllDamage));
            // The Grunt engages by its own code; EngageLate never finishes, so it stays awakening with its body off.
            Assert.Equal((true, false, AIActor.ActorState.Awakening, false), (actors[1].HasBeenEngaged, late.IsFinished, actors[1].State, actors[1].specRigidbody.enabled));
        }
    }
}
