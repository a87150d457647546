/*
 * Marks enemies hit by a sticky projectile and makes them burst into new projectiles when they
 * die. WeedWhackerProj hooks the sticky modifier's stick callback. Each stick calls
 * EnemyStick.Setup, which counts hits on that enemy up to Max. On the enemy's pre-death event, one
 * projectile is fired for each counted hit.
 */
using Alexandria.Misc.CustomActions;
using Dungeonator;
using Pathfinding;
using System;
using UnityEngine;

namespace ExpandBosses.Code.Weapons
{
    public class WeedWhackerProj : MonoBehaviour
    {
        public Projectile self;
        public StickyProjectileModifier stickyProjectile;

        /// <summary>
        /// Runs before the first frame, so stickyProjectile must already be assigned. It hands the
        /// modifier this projectile and sends its stick callback here.
        /// </summary>
        public void Start()
        {
            stickyProjectile.currentObject = self;
            stickyProjectile.OnStick = OnStick;
        }

        public void OnStick(GameObject obj, StickyProjectileModifier modifier, tk2dBaseSprite sprite, PlayerController player, SpeculativeRigidbody body)
        {
            if (body != null && body.aiActor != null)
            {
                //stick to enemy, eventually spawn projectiles
                EnemyStick Stick = body.aiActor.gameObject.GetOrAddComponent<EnemyStick>();
                Stick.enemy = body.aiActor;
                Stick.Setup();
            }
        }
    }

    public class EnemyStick : MonoBehaviour
    {
        public AIActor enemy;
        public int Max = 6;
        public int Count = 0;

        public void Setup()
        {

            // Subscribes only on the first stick, so a death fires exactly one burst however many
            // sticks landed.
            if (Count == 0)
                enemy.healthHaver.OnPreDeath += HealthHaver_OnPreDeath;

            // Count stops at Max, so a seventh stick still gives six shots.
            if (Count == Max)
                return;
            else
                Count++;
        }

        private void HealthHaver_OnPreDeath(Vector2 obj)
        {
            for (int i = 0; i < Count; i++)
            {
                // The integer Range excludes 360, so each shot takes a whole-degree angle from 0
                // to 359.
                var angle = UnityEngine.Random.Range(0, 360);

                UnityEngine.Object.Instantiate(WeedWhacker.cactusMuzzleflash, enemy.sprite.WorldCenter, Quaternion.Euler(0, 0, angle));
                var spawned = SpawnManager.SpawnProjectile(WeedWhacker.weedWhackerProj.gameObject, enemy.sprite.WorldCenter, Quaternion.Euler(0, 0, angle));
                var projectile = spawned.GetComponent<Projectile>();
                if (projectile != null)
                {
                    projectile.Owner = GameManager.Instance.BestActivePlayer;
                    projectile.Shooter = GameManager.Instance.BestActivePlayer.specRigidbody;
                    // Keeps each new shot from colliding with the dying enemy it spawns from.
                    projectile.specRigidbody.RegisterSpecificCollisionException(enemy.specRigidbody);
                }
            }
        }
    }
}
