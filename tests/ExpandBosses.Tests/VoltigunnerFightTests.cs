/*
 * Tests of the Voltigunner boss fight on the shared started game. Before each test, the
 * constructor builds the Jungle floor's boss room with the player inside and finds the one
 * VoltigunnerController in it, and Dispose tears that room down after the test. Helpers end the
 * intro by stepping frames, collect radio messages, force a chosen attack from the boss's attack
 * group and wait for it to finish, measure a bullet's aim against the player, and list the spawned
 * minions. The facts cover prop placement, the intro, every attack, the burnt phase at minimum
 * health and the death explosions.
 */
using System.Collections.Generic;
using System.Linq;
using Brave.BulletScript;
using Dungeonator;
using ExpandBosses.Code;
using ExpandBosses.Code.Objects;
using ExpandTheGungeon.ExpandPrefab;
using UnityEngine;
using Xunit;
using static ExpandBosses.VoltigunnerBoss;

namespace ExpandBosses.Tests
{
    /// <summary>
    /// Every class in the "game" collection gets the same StartedGame, and xUnit runs a
    /// collection's tests one at a time, so only one test's room is in use at any moment.
    /// </summary>
    [Collection("game")]
    public class VoltigunnerFightTests : System.IDisposable
    {
        private readonly StartedGame game;
        private RoomHandler room;
        private VoltigunnerController boss;

        /// <summary>
        /// Picks the first BOSS node of the Jungle's first flow and enters its exact room at cell
        /// (17, 5). Single fails the setup unless the room holds exactly one VoltigunnerController.
        /// </summary>
        public VoltigunnerFightTests(StartedGame game)
        {
            this.game = game;
            // The player is on the Jungle floor and walks into its boss node's room.
            Dungeon jungle = ExpandDungeonPrefabs.Base_Jungle.GetComponent<Dungeon>();
            GameManager.Instance.Dungeon = jungle;
            var node = jungle.PatternSettings.flows[0].AllNodes.First(n => n.roomCategory == PrototypeDungeonRoom.RoomCategory.BOSS);
            // EnterRoom shifts each new room 1000 cells further along x, so this room does not
            // overlap the rooms of earlier tests.
            room = game.EnterRoom(node.overrideExactRoom, new Vector2(17, 5));
            boss = room.GetComponentsInRoom<VoltigunnerController>().Single();
        }

        /// <summary>
        /// Unity's Object.Destroy takes effect at the end of the frame, so a frame is stepped after
        /// the room is removed to clear its objects before the next test builds a room.
        /// </summary>
        public void Dispose()
        {
            // The player object is skipped because every test in the collection shares it.
            foreach (Transform t in room.GetComponentsInRoom<Transform>()) if (t.gameObject != game.Player.gameObject) Object.Destroy(t.gameObject);
            room.Remove();
            Frames.Step();
        }

        /// <summary>
        /// Steps one frame at a time while the boss's GenericIntroDoer reports the intro as
        /// playing.
        /// </summary>
        private void EndIntro() { while (boss.GetComponent<GenericIntroDoer>().IsIntroPlaying) Frames.Step(); }

        /// <summary>
        /// Registers a new listener object for the given messages and returns its list. The list
        /// fills as messages are broadcast, so call this before the event is triggered.
        /// </summary>
        private List<string> Heard(params string[] messages)
        {
            var heard = new List<string>();
            GlobalMessageRadio.RegisterObjectToRadio(new GameObject("listener"), messages.ToList(), (go, m) => heard.Add(m));
            return heard;
        }

        [Fact]
        public void BossPlacesBushesAndTreesOnTheRoomsMarkers()
        {
            var bushes = room.GetComponentsInRoom<RoomObjects.Bush>();
            var trees = room.GetComponentsInRoom<RoomObjects.Tree>();
            var bushMarkers = room.GetComponentsInRoom<RoomObjects.PotentialBushPosition>().Select(p => p.transform.position);
            var treeMarkers = room.GetComponentsInRoom<RoomObjects.PotentialTreePosition>().Select(p => p.transform.position);

            // Intersect compares exact positions and drops duplicates, so these counts are the
            // distinct markers that hold a prop: 8 for bushes and 6 for trees.
            Assert.Equal(8, bushes.Select(b => b.transform.position).Intersect(bushMarkers).Count());
            Assert.Equal(6, trees.Select(t => t.transform.position).Intersect(treeMarkers).Count());
            Assert.Equal(4, boss.CombatBushes.Count);
            // The fake bushes must be exactly the boss's CombatBushes. The breakables of all
            // bushes and trees must be exactly its majorBreakables. SetEquals ignores order.
            Assert.True(bushes.Where(b => b.isFake).ToHashSet().SetEquals(boss.CombatBushes));
            Assert.Equal(2, trees.Count(t => t.isFake));
            Assert.True(bushes.Select(b => b.breakable).Concat(trees.Select(t => t.breakable)).ToHashSet().SetEquals(boss.majorBreakables));
        }

        [Fact]
        public void PlayerEnteringPlaysTheIntroWithCampfireAndMinions()
        {
            var intro = boss.GetComponent<VoltigunnerBossIntro>();
            var fire = intro.Campfire.GetComponent<CampfireController>().Fire;
            var light = intro.Campfire.GetComponentInChildren<AdditionalBraveLight>();
            Assert.Equal("newBonfire_play", fire.CurrentClip.name);
            Assert.Equal(3.5f, light.LightRadius);
            Assert.Equal(boss.sprite.WorldBottomCenter + new Vector2(1.25f, -1.5f), (Vector2)intro.IntroGrunt.transform.position);
            Assert.Equal(boss.sprite.WorldBottomCenter + new Vector2(-4f, -1.5f), (Vector2)intro.IntroSlinger.transform.position);
            Assert.Contains("BossIntroEnd", intro.IntroGrunt.aiShooter.m_gunHiddenReasons);

            var seen = new List<string>();
            // For each boss animation event, records the frame's eventInfo together with the
            // campfire's clip and the slinger's and grunt's animator states at that moment.
            boss.spriteAnimator.AnimationEventTriggered += (a, clip, f) => seen.Add($"{clip.GetFrame(f).eventInfo}:{fire.CurrentClip.name},{intro.IntroSlinger.aiAnimator.m_currentState.Name},{intro.IntroGrunt.aiAnimator.m_currentState.Name}");
            EndIntro();

            string[] events = { "Campfire:newBonfire_putOut,preintro,preintro", "Anim:newBonfire_putOut,intro,preintro", "Anim2:newBonfire_putOut,intro,intro" };
            // Frames whose eventInfo is empty produce entries that start with ":", so they are
            // dropped. What is left is the Campfire, Anim and Anim2 events, in that order, with
            // each minion leaving preintro one event after the other.
            Assert.Equal(events, seen.Where(s => !s.StartsWith(":")));
            Assert.Equal(0f, light.LightRadius);
            Assert.Empty(intro.IntroGrunt.aiShooter.m_gunHiddenReasons);
            Assert.Empty(intro.IntroSlinger.aiShooter.m_gunHiddenReasons);
        }

        /// <summary>
        /// Starts the behavior at the given index of the attack group and reads the continuous
        /// behavior it activates. With toTheEnd, frames are stepped until a different behavior is
        /// active. The bullet source comes from a ShootBehavior or a ShootGunBehavior if the
        /// behavior is one of those. Any other behavior is cast to DashBehavior, and the source is
        /// taken from its ShootPoint.
        /// </summary>
        private BulletScriptSource Attack(int index, bool toTheEnd = true)
        {
            BehaviorSpeculator speculator = boss.behaviorSpeculator;
            speculator.StartAttack(speculator.AttackBehaviorGroup.AttackBehaviors[index].Behavior);
            var behavior = speculator.m_activeContinuousBehavior;
            while (toTheEnd && speculator.m_activeContinuousBehavior == behavior) Frames.Step();
            return (behavior as ShootBehavior)?.m_bulletSource ?? (behavior as ShootGunBehavior)?.m_bulletSource ?? (behavior as DashBehavior).ShootPoint.GetComponent<BulletScriptSource>();
        }

        /// <summary>
        /// Returns the signed angle from the bullet-to-player direction to the bullet's direction,
        /// rounded to a whole degree. For example, an aim of 90° and a direction of 105° give 15,
        /// and 0 means the bullet flies straight at the player.
        /// </summary>
        private float Aimed(Bullet b) { return (float)System.Math.Round(Mathf.DeltaAngle(((Vector2)game.Player.transform.position - b.Position).ToAngle(), b.Direction)); }

        /// <summary>
        /// Lists every AIActor in the room except the boss and the two intro minions, so it holds
        /// only actors spawned during the fight.
        /// </summary>
        private List<AIActor> Minions()
        {
            var intro = boss.GetComponent<VoltigunnerBossIntro>();
            return room.GetComponentsInRoom<AIActor>().Except(new[] { boss.aiActor, intro.IntroGrunt, intro.IntroSlinger }).ToList();
        }

        [Fact]
        public void EachAttackFiresWhatItsScriptSays()
        {
            EndIntro();
            var shotgun = Attack(0, false).ActiveBullets;
            // For an odd count, pairs is the number of bullets on each side of the centre. Five
            // bullets give pairs = 2 and expected angles −30, −15, 0, 15 and 30.
            int pairs = shotgun.Count / 2;
            Assert.InRange(pairs, 1, 3);
            Assert.Equal(Enumerable.Range(-pairs, 2 * pairs + 1).Select(i => 15f * i), shotgun.Select(Aimed).OrderBy(d => d));
            Assert.All(shotgun, b => Assert.Equal(7f, b.Speed));

            var snipers = boss.CombatBushes.Take(2).ToList();
            // Flare: the one projectile owned by the boss flies at 15. After 4.5 s the flare is
            // gone, the two first combat bushes have their animators enabled and are no longer
            // combat bushes, and one minion has appeared.
            Attack(1, false);
            Projectile flare = room.GetComponentsInRoom<Projectile>().Single(p => p.Owner == boss.aiActor);
            Assert.Equal(15f, flare.Speed);
            Frames.Run(4.5f);
            Assert.True(flare == null);
            Assert.All(snipers, b => Assert.True(b.aIAnimator.enabled));
            Assert.Equal(2, boss.CombatBushes.Except(snipers).Count());
            Assert.Single(Minions());

            // The player breaks one of the two combat bushes left; the next Flare raises the other.
            var left = boss.CombatBushes.ToList();
            // Two hits of 30 break the first remaining bush. The Flare's cooldown from its first
            // use is cleared before it is started again.
            for (int i = 0; i < 2; i++) left[0].breakable.ApplyDamage(30f, Vector2.right, false);
            ((ShootBehavior)boss.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[1].Behavior).m_cooldownTimer = 0f;
            Attack(1, false);
            Frames.Run(4.5f);
            Assert.True(left[1].aIAnimator.enabled);
            Assert.Empty(boss.CombatBushes);

            Vector3 playerAt = game.Player.transform.position;
            // The player is placed 8 units left of the boss's centre for the flamethrower and put
            // back afterwards.
            game.Player.transform.position = boss.sprite.WorldCenter + new Vector2(-8f, 0f);
            BulletScriptSource thrower = Attack(4);
            var flames = thrower.ActiveBullets.Where(b => b.BankName == "frogger").ToList();
            Assert.Equal(29, flames.Count);
            // Each flame leaves 1.5 from the boss's centre, towards the player as aimed from the shoot point.
            Vector2 player = game.Player.transform.position;
            // Finds the point 1.5 units from the boss's centre, in the direction from the shoot
            // point to the player, and takes the angle from that point to the player. Each flame
            // must be within 15° of this angle.
            float aim = (player - boss.sprite.WorldCenter - Toolbox.GetUnitOnCircle((player - (Vector2)thrower.transform.position).ToAngle(), 1.5f)).ToAngle();
            Assert.All(flames, b => Assert.InRange(Mathf.DeltaAngle(aim, b.Direction), -15f, 15f));
            game.Player.transform.position = playerAt;

            Attack(5);
            // The summons bring the minion count to five. The fourth minion is burnt (idle_burnt,
            // speed 1.5) and the fifth is a BurntSniperGoon.
            Assert.Equal(5, Minions().Count);
            Assert.Equal(("idle_burnt", 1.5f), (Minions()[3].aiAnimator.OverrideIdleAnimation, Minions()[3].MovementSpeed));
            Assert.Equal(BurntSniperGoon.guid, Minions()[4].EnemyGuid);

            int calls = DeadlyDeadlyGoopManager.AllCalls.Count;
            Attack(6);
            // AllCalls holds one string per goop call, with the method name as its first word.
            // Skipping the earlier entries leaves only this attack's calls: one circle of goop,
            // three ignitions and three arcs.
            var goop = DeadlyDeadlyGoopManager.AllCalls.Skip(calls).Select(c => c.Split(' ')[0]).ToList();
            Assert.Equal(new[] { 1, 3, 3 }, new[] { "TimedAddGoopCircle", "IgniteGoopsCircle", "TimedAddGoopArc" }.Select(c => goop.Count(g => g == c)));

            Attack(7);
            Assert.Equal(2, room.GetComponentsInRoom<SkyRocket>().Count(r => r.ExplosionData.ignoreList.Contains(boss.specRigidbody)));

            var dash = (CustomDashBehavior)boss.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors[3].Behavior;
            dash.AmountOfDashes = 2;
            var fired = Attack(3, false).ActiveBullets;
            // The dash fires from the same source as the flamethrower, so the list still starts
            // with the 29 flames. Skipping them leaves the first dash's seven daggers. After 2 s
            // the second dash has added seven more.
            var daggers = fired.Skip(flames.Count).ToList();
            Assert.Equal(new[] { 0f, 0f, 0f, 20f, -20f, -32f, 32f }, daggers.Select(Aimed));
            Assert.Equal(new[] { -15f, -20f, -25f, -15f, -15f, -15f, -15f }, daggers.Select(b => b.Speed));
            Frames.Run(2f);
            Assert.Equal(flames.Count + 2 * 7, fired.Count);
        }

        [Fact]
        public void AtItsMinimumHealthTheBossBurnsAndFightsAgain()
        {
            EndIntro();
            var heard = Heard("TheWorldBurns");
            HealthHaver health = boss.healthHaver;
            // 1000 damage brings the boss to its minimum health rather than killing it. This
            // starts the phase change, during which the speculator is off and the attack
            // probabilities are reweighted.
            health.ApplyDamage(1000f, Vector2.zero, "player");
            Frames.Step();

            Assert.Equal("burntidle_right", boss.aiAnimator.ResolveClipName("idle"));
            Assert.Equal("changephase", boss.aiAnimator.m_currentState.Name);
            Assert.False(boss.behaviorSpeculator.enabled);
            Assert.Equal(new[] { 0f, 0f, 0f, 0f, 1f, 5f, 1f, 20f }, boss.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors.Select(a => a.Probability));

            Frames.Run(6f);
            Assert.Equal(new[] { "TheWorldBurns" }, heard);
            Assert.All(room.GetComponentsInRoom<RoomObjects.Bush>(), b => Assert.Equal("burnt_bush_001", b.sprite.GetCurrentSpriteDef().name));
            Assert.Equal(Gungeon.Game.Items["exb:earth_scorcher"].PickupObjectId, boss.aiShooter.Inventory.m_currentGun.PickupObjectId);
            // 630 × 0.3 + 320 = 509, and health refills to that value. The later hit of 400 leaves
            // 509 − 400 = 109.
            Assert.Equal(630f * 0.3f + 320f, health.maximumHealth);
            Assert.Equal(health.maximumHealth, health.currentHealth);
            Assert.True(boss.behaviorSpeculator.enabled);
            health.ApplyDamage(400f, Vector2.zero, "player");
            Assert.Equal(109f, health.currentHealth);
        }

        [Fact]
        public void WithNoBreakableLeftTheBossBurnsOnce()
        {
            EndIntro();
            var heard = Heard("TheWorldBurns");
            // Breaking every major breakable triggers the burn. Only one "TheWorldBurns" is heard,
            // and the boss takes 1.2 times damage from then on.
            foreach (var breakable in boss.majorBreakables.ToList()) breakable.Break(Vector2.zero);
            Frames.Run(6f);

            Assert.Equal(new[] { "TheWorldBurns" }, heard);
            Assert.Equal(1.2f, boss.healthHaver.AllDamageMultiplier, 3);
        }

        [Fact]
        public void DeathBlowsUpTheRoom()
        {
            EndIntro();
            // The first hit only triggers the phase change. Running 12 s lets it finish, and the
            // listener and event recorder are attached only afterwards, so they see the death
            // alone.
            boss.healthHaver.ApplyDamage(1000f, Vector2.zero, "player");
            Frames.Run(12f);
            var heard = Heard("BlowTheFuckUp");
            var events = new List<string>();
            // Each explode frame records how many large explosion animators exist at that moment.
            // Counts of 1 to 4 show that each frame adds one.
            boss.spriteAnimator.AnimationEventTriggered += (a, clip, frame) => events.Add(clip.GetFrame(frame).eventInfo + ":" + room.GetComponentsInRoom<tk2dSpriteAnimator>().Count(s => s.name.StartsWith(boss.LargeExplosion.name)));

            boss.healthHaver.ApplyDamage(10000f, Vector2.zero, "player");
            Frames.Run(1.5f);

            Assert.Equal(new[] { "BlowTheFuckUp" }, heard);
            Assert.Equal(new[] { "explode1:1", "explode2:2", "explode3:3", "explode4:4" }, events);
            Assert.Empty(room.GetComponentsInRoom<RoomObjects.Bush>());
            Assert.DoesNotContain(room.GetComponentsInRoom<RoomObjects.Tree>(), t => !t.isFake);
            Vector2 gibsAt = boss.specRigidbody.GetUnitCenter(ColliderType.HitBox);
            // The metal gibs at the boss's hitbox centre must number between 3 × 4 + 12 = 24 and 3
            // × 6 + 20 = 38.
            Assert.InRange(room.GetComponentsInRoom<DebrisObject>().Count(d => d.name.Contains("metal_gibs") && Vector2.Distance(d.transform.position, gibsAt) < 0.01f), 3 * 4 + 12, 3 * 6 + 20);
        }
    }
}
