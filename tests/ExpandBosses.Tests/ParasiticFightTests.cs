/*
 * Fights the Parasitic Abomination in the room RoomProcess built, using the shared started game.
 * Fight enters that room, points every enemy at the player and returns the boss with its
 * behaviour. Attack pulls one attack by nick name and starts it. Step runs frames until a
 * condition holds, failing after 3000. Fired gathers every bullet a script fires and counts them
 * by bank. Goop checks the recorded goop calls, and the tests drive eyes, broadcasts and health
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brave.BulletScript;
using Alexandria.DungeonAPI;
using Dungeonator;
using UnityEngine;
using Xunit;
using static ContinuousBehaviorResult;
using static ExpandBosses.Code.GlobalMessageRadio;
using static ExpandBosses.Code.Objects.RoomObjects_ParasiticAbomination;
using Shoot = ExpandBosses.Code.Enemies.Behaviors.AbominationShootBehavior;
using Slop = ExpandBosses.Code.Enemies.Behaviors.AbominationTeleportToNewSpace;
using Boss = ExpandBosses.ParasiticAbomination.AbominationBehaviour;

namespace ExpandBosses.Tests;

// The Parasitic Abomination's fight in the room RoomProcess built.
[Collection("game")]
public class ParasiticFightTests
{
    private readonly StartedGame game;
    /// <summary>
    /// Set by each Fight call; the marker, pickup and head lookups read the room from here.
    /// </summary>
    private RoomHandler room;

    public ParasiticFightTests(StartedGame game) { this.game = game; }

    /// <summary>
    /// Passes only if the goop manager recorded that exact call text: the position in Vector2
    /// string form, followed by the remaining arguments as given.
    /// </summary>
    private static void Goop(Vector3 at, string rest) => Assert.Contains("TimedAddGoopCircle " + (Vector2)at + " " + rest, DeadlyDeadlyGoopManager.AllCalls);

    private (AIActor, Boss) Fight()
    {
        room = game.EnterRoom(RoomProcess.room_Parasite, new Vector2(20, 10));
        // Every enemy in the room, heads included, targets the player's body.
        room.activeEnemies.ForEach(e => e.behaviorSpeculator.TargetRigidbody = game.Player.specRigidbody);
        AIActor boss = room.activeEnemies.Single(e => e.EnemyGuid == ParasiticAbomination.guid);
        return (boss, boss.GetComponent<Boss>());
    }

    private static T Attack<T>(AIActor boss, string nickName) where T : BasicAttackBehavior
    {
        // Single fails if the nick name is missing or repeated; Init and Start then run before the
        // test drives the attack.
        var attack = (T)boss.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors.Single(a => a.NickName == nickName).Behavior;
        attack.Init(boss.gameObject, boss, boss.aiShooter);
        attack.Start();
        return attack;
    }

    private static void Step(Func<bool> done)
    {
        for (int i = 0; !done(); i++)
        {
            // Fails the test after 3000 frames, so a condition that never comes true cannot hang
            // the run.
            Assert.True(i < 3000, "timed out");
            Frames.Step();
        }
    }

    /// <summary>
    /// Instantiates a registered custom object by its key at the given position.
    /// </summary>
    private static GameObject Place(string key, Vector3 at) => UnityEngine.Object.Instantiate(StaticReferences.customObjects[key], at, Quaternion.identity);

    private static string Clip(Component c) => c.GetComponent<tk2dSpriteAnimator>().CurrentClip.name;

    private static void Hit(HealthHaver health, float damage) => health.ApplyDamage(damage, Vector2.zero, "");

    // Bullets fired until the script ends, by bank (not spore2: random); a hand grabs the player at frame 30.
    private string Fired(BulletScriptSource source)
    {
        var fired = new List<Bullet>();
        Step(() =>
        {
            // Bullets are gathered every frame, because early ones may be gone before the script
            // ends.
            fired.AddRange(source.ActiveBullets.Except(fired));
            foreach (var hand in fired.Where(b => b.GetType().Name == "HandBullet" && b.Tick == 30).ToList())
            {
                // Raises a collision with the player on each hand bullet at its thirtieth tick.
                hand.Projectile.specRigidbody.OnCollision(new CollisionData { MyRigidbody = hand.Projectile.specRigidbody, OtherRigidbody = game.Player.specRigidbody });
            }
            return source.IsEnded;
        });
        // Picks up bullets spawned on the frame the script ended.
        fired.AddRange(source.ActiveBullets.Except(fired));
        // Vanishing them keeps stray bullets out of the next test.
        fired.ForEach(b => b.Vanish());
        // Gives text like "big:20 gross:17", sorted by bank name; it is empty when no other bank
        // fired.
        return string.Join(" ", fired.Where(b => b.BankName != "spore2").GroupBy(b => b.BankName).OrderBy(g => g.Key).Select(g => g.Key + ":" + g.Count()));
    }

    [Fact]
    public void AttackIsReadyBetweenIdleEventsWhileItsEyeLives()
    {
        var (boss, ab) = Fight();
        var attack = Attack<Shoot>(boss, "CenterEye1");
        Step(() => ab.CanAttack);
        Assert.True(attack.IsReady());
        Step(() => !ab.CanAttack);
        Assert.False(attack.IsReady());
        // A dead first eye makes the attack unready even while CanAttack holds.
        ab.BodyParts[0].Dead = true;
        Step(() => ab.CanAttack);
        Assert.False(attack.IsReady());
        ab.BodyParts[0].Dead = false;

        // Starting the attack puts the boss on "attackdud" and the first eye on its own attack
        // clip.
        Assert.Equal(BehaviorResult.RunContinuous, attack.Update());
        Assert.Equal("attackdud", Clip(boss));
        Assert.Equal("centerEye_attack", ab.BodyParts[0].animator.CurrentClip.name);
        var source = attack.ShootPoint.GetComponent<BulletScriptSource>();
        Step(() => attack.ContinuousUpdate() == Continue && source.ActiveBullets.Count > 0);
        var big = source.ActiveBullets.Where(b => b.BankName == "big").ToList();
        // The big bullets leave in five directions, 45 degrees apart from -90 to 90, at close to
        // speed 20.
        Assert.Equal(new float[] { -90, -45, 0, 45, 90 }, big.Select(b => b.Direction).Distinct().OrderBy(d => d));
        Assert.All(big, b => Assert.InRange(b.Speed, 19.7f, 20f));
        Step(() => attack.ContinuousUpdate() == Finished);
        attack.EndContinuousUpdate();
    }

    [Fact]
    public void EyeHitTwiceOnBossDiesAtNextLoopThirdKills()
    {
        var (boss, ab) = Fight();
        var slopped = Attack<Slop>(boss, "Slopped");
        // A nonzero cooldown lets the test see the eye's death reset it to 0.
        slopped.m_cooldownTimer = 17f;
        HealthHaver health = boss.healthHaver;
        var eye = ab.BodyParts[0];
        Hit(eye.bodyPart.healthHaver, 100f);
        Hit(health, 100f);
        // A 100 hit on the eye and a 100 hit on the boss leave 5800.
        Assert.Equal(5800f, health.currentHealth);

        Hit(eye.bodyPart.healthHaver, 1000f);
        Assert.Equal(5282f, health.currentHealth);
        var second = ab.BodyParts[1];
        Hit(second.bodyPart.healthHaver, 100f);
        Step(() => eye.Dead);
        // Written as 5082 less 1800: the 100 hit on the second eye took 5282 to 5082, and the
        // first eye's death took 1800 more.
        Assert.Equal(5082f - 1800f, health.currentHealth);
        // The speculator is off while the eye dies and is back on afterward.
        Step(() => boss.behaviorSpeculator.enabled);
        Assert.Equal(0f, slopped.m_cooldownTimer);

        // The dead eye healed the others: a 50 hit on one takes 100 from the boss.
        Hit(second.bodyPart.healthHaver, 50f);
        Assert.Equal(5082f - 1900f, health.currentHealth);

        // An eye that dies as the boss goes under in Slopped leaves the boss and the last eye up and hittable.
        Step(() => ab.CanAttack);
        Hit(second.bodyPart.healthHaver, 1000f);
        Assert.Equal(BehaviorResult.RunContinuous, boss.behaviorSpeculator.StartAttack(slopped));
        Step(() => second.Dead);
        Step(() => boss.behaviorSpeculator.enabled);
        var last = ab.BodyParts[2];
        Assert.True(boss.renderer.enabled && boss.specRigidbody.enabled && last.bodyPart.Render);
        // The last eye becomes hittable again only after some frames.
        Step(() => !last.bodyPart.healthHaver.PreventAllDamage);

        Hit(last.bodyPart.healthHaver, 1000f);
        Step(() => last.Dead);
        // The last eye's death kills the boss.
        Assert.True(health.IsDead);
    }

    [Fact]
    public void SloppedEmergesAtAnotherMarkerFacingEyeAttacks()
    {
        var (boss, ab) = Fight();
        var slopped = Attack<Slop>(boss, "Slopped");
        // Offset from the boss's position at which the goop circles land.
        Vector3 dive = new Vector3(3.625f, 4f), start = boss.transform.position;
        Step(() => slopped.Update() == BehaviorResult.RunContinuous);
        Assert.Equal("submerge_body", Clip(boss));
        Step(() => slopped.ContinuousUpdate() == Finished);
        slopped.EndContinuousUpdate();
        // A larger poison circle where the boss dives, and a smaller one where it comes up.
        Goop(start + dive, "12 2.4 [PoisonDef]");
        Goop(boss.transform.position + dive, "10 1 [PoisonDef]");
        Assert.Equal("gross:360", Fired(slopped.Shootpoint.GetComponent<BulletScriptSource>()));

        // Exactly one marker must sit at the boss's new position.
        var marker = room.GetComponentsInRoom<PotentialAbominationPosition>().Single(m => m.transform.position == boss.transform.position);
        Assert.All(ab.BodyParts, p => Assert.True(p.bodyPart.Render && !p.bodyPart.healthHaver.PreventAllDamage));
        var facing = ab.BodyParts.Single(p => p.type == marker.type);
        // An attack has positive probability exactly when its nick name belongs to the eye whose
        // type matches the marker's.
        Assert.All(boss.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors, a => Assert.Equal(facing.attackNickNames.Contains(a.NickName), a.Probability > 0f));
    }

    [Fact]
    public void EachScriptFiresItsVariantByTheDeadEyes()
    {
        // Each entry reads: nick name, dead eye count, then the bank counts Fired returns.
        // "Warhead 0 " ends in a space because Fired returned nothing.
        string expected = "CenterEye1 0 big:20 gross:17|CenterEye1 2 big:63 gross:144|CenterEye2 0 gross:18 spore1:5|CenterEye2 2 gross:40 spore1:7|"
            + "LeftEye1 0 gross:51 teeth_wave:48|LeftEye1 2 gross:255 teeth_wave:240|LeftEye2 0 teeth_football:60|LeftEye2 2 teeth_football:90|"
            + "RightEye1 0 donut:2 gross:30|RightEye1 2 donut:5 gross:205|RightEye2 0 gross:48 homing:3|RightEye2 2 gross:40 homing:5|Warhead 0 |Warhead 2 teeth_wave:126";
        var actual = new List<string>();
        foreach (string[] run in expected.Split('|').Select(e => e.Split(' ')))
        {
            // Each run enters the room afresh, so one run's dead eyes and bullets don't carry into
            // the next.
            var (boss, ab) = Fight();
            ab.DeadParts = int.Parse(run[1]);
            var attack = Attack<Shoot>(boss, run[0]);
            // Forced true so the attack fires without waiting for an idle event.
            ab.CanAttack = true;
            attack.Update();
            actual.Add(run[0] + " " + run[1] + " " + Fired(attack.ShootPoint.GetComponent<BulletScriptSource>()));
            if (run[0] == "Warhead")
            {
                // The Warhead occupies two fleshball slots, plus two more for each dead eye, and
                // all are free again after 40 seconds.
                Assert.Equal(2 + 2 * ab.DeadParts, ab.potentialFleshballs.Count(p => p.Occupied));
                Frames.Run(40f, 0.1f);
                Assert.DoesNotContain(ab.potentialFleshballs, p => p.Occupied);
            }
        }
        Assert.Equal(expected, string.Join("|", actual));
    }

    [Fact]
    public void HandClearedBeforeItsPullEndsTheScriptAndItsArm()
    {
        var (boss, ab) = Fight();
        var attack = Attack<Shoot>(boss, "LeftEye1");
        ab.CanAttack = true;
        attack.Update();
        var source = attack.ShootPoint.GetComponent<BulletScriptSource>();
        Step(() => source.ActiveBullets.Any(b => b.GetType().Name == "HandBullet"));
        // As a blank clears it.
        UnityEngine.Object.Destroy(source.ActiveBullets.First(b => b.GetType().Name == "HandBullet").ProjectileObject);
        Step(() => source.IsEnded && source.ActiveBullets.Count == 0);
    }

    [Fact]
    public void IntroRunsWhenThePlayerTriggersTheBoss()
    {
        var (boss, ab) = Fight();
        // The eyes are hidden first, so the test shows the trigger making them render.
        ab.BodyParts.ForEach(p => p.bodyPart.Render = false);
        var intro = boss.GetComponent<GenericIntroDoer>();
        intro.TriggerSequence(game.Player);
        Assert.Equal("preintro", Clip(boss));
        Assert.All(ab.BodyParts, p => Assert.True(p.bodyPart.Render));
        Step(() => Clip(boss) == "intro");
        // The most recent posted sound event belongs to the boss.
        Assert.Same(boss.gameObject, AkSoundEngine.PostedEvents.Last().gameObject);
        Step(() => !intro.IsIntroPlaying);
        Assert.True(boss.HasBeenEngaged);
        // After the intro, the boss's health appears in the boss health bar controller.
        Assert.Contains(boss.healthHaver, GameUIRoot.Instance.bossController.m_healthHavers);
    }

    [Fact]
    public void DeathHidesEyesRetractsSpikesDropsOldKey()
    {
        var (boss, ab) = Fight();
        var spike = Place("exb:fleshSpike", boss.transform.position);
        // One frame lets the spike start before the boss dies.
        Frames.Step();
        // Earlier deaths may have left particles of their own.
        for (GameObject old; (old = GameObject.Find("MeatFleshParticles(Clone)")) != null;) old.name = "spent";
        // As the third eye's agony deals it.
        boss.healthHaver.PreventAllDamage = false;
        boss.healthHaver.minimumHealth = 0f;
        // Read before the killing hit, so the particles must appear where the boss's sprite center
        // was.
        Vector2 center = boss.sprite.WorldCenter;
        Hit(boss.healthHaver, 100000000f);

        Assert.All(ab.BodyParts, p => Assert.False(p.bodyPart.Render));
        // The spike has a pending "Delay" invoke, which is its retraction.
        Assert.True(spike.GetComponent<FleshSpikeBehavior>().IsInvoking("Delay"));
        Assert.Equal(center, (Vector2)GameObject.Find("MeatFleshParticles(Clone)").transform.position);
        Frames.Run(1.6f);
        PickupObject key = room.GetComponentsInRoom<PickupObject>().Single();
        Assert.Equal(ExpandTheGungeon.ItemAPI.ExpandKeyBulletPickup.OldKeyID, key.PickupObjectId);
        Vector3 reward = room.GetBestRewardLocation(IntVector2.One, RoomHandler.RewardLocationStyle.PlayerCenter, false).ToCenterVector3(0f);
        // The old key lands within half a unit of six units below the room's best reward spot, in
        // a small poison circle.
        Assert.True(Vector3.Distance(key.transform.position, reward + new Vector3(0f, -6f)) < 0.5f);
        Goop(key.transform.position, "2 0.5 [PoisonDef]");
    }

    [Fact]
    public void FleshFallDropsBombIntoPoisonAndSpikesRetract()
    {
        var (boss, ab) = Fight();
        Vector3 at = ab.potentialFleshballs[0].transform.position;
        // The bomb is placed at the first fleshball position, with a spike one unit to its right.
        var bomb = Place("exb:fleshBomb", at).GetComponent<FleshBombController>();
        var spike = Place("exb:fleshSpike", at + Vector3.right);
        Frames.Step();
        BroadcastMessage("FleshFall");
        // FleshFall drops the bomb; the step waits until it is destroyed.
        Step(() => !bomb);
        Vector3 burst = at + new Vector3(0.5f, -5.5f);
        Goop(burst, "4.5 0.5 [PoisonDef]");
        // The explosion at the burst point uses GoeyBlast with force and no damage.
        Assert.Contains(Exploder.Explosions, e => e.Position == burst && e.Data == GoeyBlast && e.Data.doForce && !e.Data.doDamage);

        BroadcastMessage("RetractFleshSpikes");
        // After about four seconds the spike is destroyed.
        Frames.Run(3.9f);
        Step(() => !spike);
    }

    [Fact]
    public void FleshFallWakesHeadOnceDeathFiresSplurge()
    {
        Fight();
        var heads = room.activeEnemies.Where(e => e.EnemyGuid == FleshMonster.guid).ToList();
        // The first head is killed without being woken and fires the hard splurge, with ten gross
        // bullets.
        Assert.Equal("SplurgeHard:gross:10", Death(heads[0]));

        BroadcastMessage("FleshFall");
        // A second FleshFall must not wake the head again; the single GoopDoer below shows it.
        BroadcastMessage("FleshFall");
        AIActor head = heads[1];
        Assert.Equal("idle_float", head.aiAnimator.OverrideIdleAnimation);
        Frames.Run(1.1f);
        Vector2 toPlayer = game.Player.sprite.WorldBottomCenter - head.sprite.WorldCenter;
        // After 1.1 seconds the woken head moves toward the player's bottom center, within 0.02 in
        // direction.
        Assert.True((head.BehaviorVelocity.normalized - toPlayer.normalized).magnitude < 0.02f);
        Assert.Single(head.GetComponents<GoopDoer>());
        Goop(head.transform.position, "0.7 0.2 [BlobulonGoopDef]");
        Frames.Run(0.5f);
        // Killed after waking, a head fires the plain splurge with four gross bullets.
        Assert.Equal("Splurge:gross:4", Death(head));
    }

    private string Death(AIActor head)
    {
        Hit(head.healthHaver, 100f);
        // The bullet script moves off the head to a child named "death bullet script"; its root
        // bullet's type and bank counts are returned.
        Assert.Null(head.GetComponent<BulletScriptSource>());
        var source = head.transform.Find("death bullet script").GetComponent<BulletScriptSource>();
        return source.RootBullet.GetType().Name + ":" + Fired(source);
    }
}
