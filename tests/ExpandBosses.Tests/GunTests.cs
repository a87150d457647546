/*
 * Runs the plug-in's guns in the shared started game. Room places enemies and enters their room,
 * Give hands a gun to the player through the loot engine, Fire spawns the gun's projectile at its
 * barrel, and Hit raises the collision events by hand. Each test then reads health, effects and
 * components to check stuck shots, each gun's configured values, the photon charge and the earth
 * scorcher's flames. Fire steps one frame, so a projectile has started before any Hit uses it.
 */
using System.Linq;
using Dungeonator;
using UnityEngine;
using Xunit;

namespace ExpandBosses.Tests
{
    [Collection("game")]
    public class GunTests
    {
        /// <summary>
        /// Supplied by xunit through the "game" collection; every test here shares its player and
        /// its room entry.
        /// </summary>
        private readonly StartedGame game;

        public GunTests(StartedGame game)
        {
            this.game = game;
        }

        [Theory]
        [InlineData("exb:weed_whacker")]
        [InlineData("exb:leafshotgun")]
        [InlineData("exb:gunslingersidearm")]
        public void StuckShotsBurstFromTheEnemyWhenItDies(string id)
        {
            // One Gunslinger at cell (10, 10) of a 30 by 30 room; the player enters at (2, 2).
            RoomHandler room = Room(Gunslinger.guid, new Vector2(10f, 10f));
            AIActor enemy = room.activeEnemies[0];
            Gun gun = Give(id);

            int hits = 0;
            // Hits are counted until death, not looped a fixed number of times, so a change in
            // damage shows up as a different count.
            while (!enemy.healthHaver.IsDead)
            {
                Hit(Fire(gun), enemy);
                hits++;
            }

            // A Gunslinger's 45 health takes ten shots of 4.5: ten sticks, of which six count.
            Assert.Equal(10, hits);
            // Each hit leaves one child whose name ends in "(stuck)", so the stuck count must
            // equal the hit count.
            Assert.Equal(hits, enemy.transform.Cast<Transform>().Count(t => t.name.EndsWith("(stuck)")));
            // Burst shots are the projectiles that list the dead enemy's rigidbody as a collision
            // exception.
            var burst = room.GetComponentsInRoom<Projectile>().Where(p => p.specRigidbody.SpecificCollisionExceptions.Contains(enemy.specRigidbody)).ToList();
            Assert.Equal(6, burst.Count);
            // Every burst shot belongs to the player, not to the dead enemy.
            Assert.All(burst, p => Assert.Same(game.Player, p.Owner));
        }

        /// <summary>
        /// Each row gives an id and the values its gun should carry: quality, class, handedness,
        /// idle and shoot clip names, ammo type, reload time, clip size, maximum ammo and
        /// projectile damage.
        /// </summary>
        [Theory]
        [InlineData("exb:weed_whacker", PickupObject.ItemQuality.C, GunClass.PISTOL, GunHandedness.TwoHanded, "voltigunner_grunt_idle", "voltigunner_grunt_gun_fire", "ammo type 339", 0.35f, 7, 280, 4.5f)]
        [InlineData("exb:leafshotgun", PickupObject.ItemQuality.EXCLUDED, GunClass.SHOTGUN, GunHandedness.OneHanded, "leafshotgun_idle", "leafshotgun_fire", "ammo type 339", 0.35f, 7, 280, 4.5f)]
        [InlineData("exb:gunslingersidearm", PickupObject.ItemQuality.EXCLUDED, GunClass.PISTOL, GunHandedness.TwoHanded, "gunslinger_idle", "gunslinger_fire", "ammo type 339", 0.35f, 7, 280, 4.5f)]
        [InlineData("exb:photon_phaser", PickupObject.ItemQuality.S, GunClass.EXPLOSIVE, GunHandedness.TwoHanded, "photon_idle", "photon_fire", "ammo type 130", 1.8f, 11, 77, 25f)]
        [InlineData("exb:earth_scorcher", PickupObject.ItemQuality.A, GunClass.FIRE, GunHandedness.OneHanded, "flamer_idle", "flamer_fire", "ammo type 518", 3f, 100, 2000, 1.5f)]
        public void GivenGunCarriesWhatItsInitSets(string id, PickupObject.ItemQuality quality, GunClass gunClass, GunHandedness hands, string idle, string shoot, string ammo, float reload, int clip, int maxAmmo, float damage)
        {
            Gun gun = Give(id);

            // Giving the gun parents it under the player's transform.
            Assert.Same(game.Player.transform, gun.transform.parent);
            // The item registered under the id is the same object the pickup database returns for
            // the gun's id.
            Assert.Same(Gungeon.Game.Items[id], PickupObjectDatabase.GetById(gun.PickupObjectId));
            Assert.Equal((quality, gunClass, hands), (gun.quality, gun.gunClass, gun.gunHandedness));
            Assert.Equal((idle, shoot), (gun.idleAnimation, gun.shootAnimation));
            // The reload clip is also checked here: all three clip names must resolve in the gun's
            // sprite animator.
            Assert.All(new[] { gun.idleAnimation, gun.shootAnimation, gun.reloadAnimation }, clip => Assert.NotNull(gun.spriteAnimator.GetClipByName(clip)));
            Assert.Equal((ammo, reload, clip, maxAmmo), (gun.DefaultModule.customAmmoType, gun.reloadTime, gun.DefaultModule.numberOfShotsInClip, gun.maxAmmo));
            // Damage is read from a fired projectile, so the value checked is the one the shot
            // actually carries.
            Assert.Equal(damage, Fire(gun).baseData.damage);
        }

        [Fact]
        public void PhotonHitsChargeTheEnemyAndAFurtherHitOrItsDeathReleasesTheCharge()
        {
            // Two grunts four units apart on one row; the first gets 500 maximum health so it
            // survives several hits.
            RoomHandler room = Room(Grunt.guid, new Vector2(10f, 10f), new Vector2(14f, 10f));
            AIActor charged = room.activeEnemies[0], near = room.activeEnemies[1];
            charged.healthHaver.SetHealthMaximum(500f, 470f);
            Gun gun = Give("exb:photon_phaser");
            var freezes = Pixelator.Instance.FreezeFrames;
            int freezesBefore = freezes.Count;

            for (int i = 0; i < 3; i++)
            {
                Hit(Fire(gun), charged);
            }
            // Four seconds pass with no hit; the count, light and health checks below show that
            // the charge outlasts the wait.
            Frames.Run(4f);

            Assert.Equal(3, charged.GetComponent<PhotonPhaser.PhotonCharge>().ChargeCount);
            var light = charged.GetComponent<AdditionalBraveLight>();
            Assert.Equal(Color.cyan, light.LightColor);
            Assert.Equal((5.5f, 21f), (light.LightRadius, light.LightIntensity));
            // Three 25 hits take 75 from the charged grunt's 500, leaving 425, while the untouched
            // neighbour stays at 30.
            Assert.Equal(425f, charged.healthHaver.currentHealth);
            Assert.Equal(30f, near.healthHaver.currentHealth);

            // The fourth hit releases 20 to both, then deals its own 25.
            Hit(Fire(gun), charged);

            // 425 less 20 released, less 25 dealt, gives 380; the neighbour gets 30 less 20, which
            // is 10.
            Assert.Equal(380f, charged.healthHaver.currentHealth);
            Assert.Equal(10f, near.healthHaver.currentHealth);
            Frames.Step();
            // The light is gone one frame after the release; Unity's destroyed-object check makes
            // the missing component test false.
            Assert.False(charged.GetComponent<AdditionalBraveLight>());
            // One freeze frame is added per release.
            Assert.Equal(freezesBefore + 1, freezes.Count);

            // The neighbour, at 10, dies to one 25 hit. Its death releases its own one-hit charge,
            // which takes 20 from the charged grunt (380 to 360) and adds a second freeze frame.
            Hit(Fire(gun), near);

            Assert.True(near.healthHaver.IsDead);
            Assert.Equal(360f, charged.healthHaver.currentHealth);
            Assert.Equal(freezesBefore + 2, freezes.Count);
        }

        [Fact]
        public void EarthScorcherFlamesSlowDownPierceWithTheirDamageAndBurnAtTheFireChance()
        {
            // Three grunts in one column, four units apart; the third gets a 1000 maximum so it
            // outlives the burn loop.
            RoomHandler room = Room(Grunt.guid, new Vector2(10f, 10f), new Vector2(10f, 14f), new Vector2(10f, 18f));
            AIActor first = room.activeEnemies[0], second = room.activeEnemies[1], third = room.activeEnemies[2];
            third.healthHaver.SetHealthMaximum(1000f, 970f);
            CoreDamageTypes dealt = CoreDamageTypes.None;
            // Records the damage types of the most recent hit on the first grunt.
            first.healthHaver.OnDamaged += (result, max, types, category, direction) => dealt = types;
            Gun gun = Give("exb:earth_scorcher");

            // An angle of 90 degrees fires straight along +y, toward the column of grunts.
            Projectile flame = Fire(gun, 90f);
            Vector3 start = flame.transform.position;
            Assert.Equal(30f, flame.Speed, 0);
            Frames.Run(1f);
            // After one second the flame has slowed from 30 to 6 and moved 17 to 19 units up, with
            // no sideways drift.
            Assert.Equal(6f, flame.Speed, 2);
            Assert.InRange(flame.transform.position.y - start.y, 17f, 19f);
            Assert.Equal(0f, flame.transform.position.x - start.x, 3);

            Hit(flame, first);
            Hit(flame, second);
            Hit(flame, third);
            // Each of the three hits deals 1.5: 30 becomes 28.5, and the third grunt's 1000
            // becomes 998.5.
            Assert.Equal(28.5f, first.healthHaver.currentHealth);
            Assert.Equal(28.5f, second.healthHaver.currentHealth);
            Assert.Equal(998.5f, third.healthHaver.currentHealth);
            Assert.Equal(CoreDamageTypes.Fire, dealt);
            Assert.Equal(100, flame.GetComponent<BounceProjModifier>().numberOfBounces);

            // 297 more hits on the living third enemy, from three flames: about 35% burn it.
            Random.InitState(7);
            int burns = third.m_activeEffects.Count;
            for (int i = 3; i < 300; i++)
            {
                // Flames are replaced at i = 100 and 200, so each flame takes exactly 100 hits
                // (the first counts its three above). Each one is checked to be still alive before
                // it is replaced.
                if (i % 100 == 0)
                {
                    Assert.False(flame.HasDied);
                    flame = Fire(gun, 90f);
                }
                Hit(flame, third);
            }
            Assert.InRange(third.m_activeEffects.Count - burns, 89, 119);
            // Every effect on the third grunt must be a fire effect, so nothing else was applied.
            Assert.All(third.m_activeEffects, e => Assert.IsType<GameActorFireEffect>(e));

            // With a certain fire chance, a hit that kills the first grunt (set to 1 health) still
            // adds no new effect to it.
            flame.FireApplyChance = 1f;
            burns = first.m_activeEffects.Count;
            first.healthHaver.ForceSetCurrentHealth(1f);
            Hit(flame, first);
            Assert.True(first.healthHaver.IsDead);
            Assert.Equal(burns, first.m_activeEffects.Count);
        }

        private Gun Give(string id)
        {
            // Relies on the given gun becoming the player's current gun.
            LootEngine.TryGivePrefabToPlayer(Gungeon.Game.Items[id].gameObject, game.Player);
            return game.Player.CurrentGun;
        }

        /// <summary>As the game fires a gun: its module's projectile at its barrel, owned by the player; a frame starts it.</summary>
        private Projectile Fire(Gun gun, float angle = 0f)
        {
            GameObject shot = SpawnManager.SpawnProjectile(gun.DefaultModule.projectiles[0].gameObject, gun.barrelOffset.position, Quaternion.Euler(0f, 0f, angle));
            var projectile = shot.GetComponent<Projectile>();
            // Owner and shooter are set as for a player shot, which the ownership checks above
            // depend on.
            projectile.Owner = game.Player;
            projectile.Shooter = game.Player.specRigidbody;
            Frames.Step();
            return projectile;
        }

        /// <summary>As the game raises a hit: the bodies meet, then the projectile hits the enemy.</summary>
        private static void Hit(Projectile projectile, AIActor enemy)
        {
            // The pre-collision handlers run before HitEnemy, and no collider is passed for the
            // projectile's own side.
            projectile.specRigidbody.OnPreRigidbodyCollision?.Invoke(projectile.specRigidbody, null, enemy.specRigidbody, enemy.specRigidbody.HitboxPixelCollider);
            projectile.HitEnemy(enemy.specRigidbody);
        }

        private RoomHandler Room(string enemyGuid, params Vector2[] enemyCells)
        {
            // Each given cell becomes one placed enemy in a 30 by 30 prototype; the player enters
            // at (2, 2).
            var prototype = new PrototypeDungeonRoom { Width = 30, Height = 30 };
            foreach (var cell in enemyCells)
            {
                prototype.placedObjects.Add(new PrototypePlacedObjectData { enemyGuid = enemyGuid, position = cell });
            }
            return game.EnterRoom(prototype, new Vector2(2f, 2f));
        }
    }
}
