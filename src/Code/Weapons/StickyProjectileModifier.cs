/*
 * Makes a projectile stick to what it hits. When the projectile hits an enemy (with
 * StickToEnemies set), a copy of its sprite is left on that enemy, parented to it so that it moves
 * with it, and OnStick is called with that copy and the enemy's rigidbody.
 */
using System;
using UnityEngine;

namespace ExpandBosses.Code.Weapons
{
    public class StickyProjectileModifier : MonoBehaviour
    {
        public bool StickToEnemies;

        /// <summary>
        /// The projectile that sticks; the projectile on this object when left unset.
        /// </summary>
        public Projectile currentObject;

        /// <summary>
        /// Called with the stuck object, this modifier, the stuck sprite, the owning player (null
        /// when an enemy fired) and the rigidbody that was hit.
        /// </summary>
        public Action<GameObject, StickyProjectileModifier, tk2dBaseSprite, PlayerController, SpeculativeRigidbody> OnStick;

        public void Start()
        {
            if (!currentObject)
            {
                currentObject = GetComponent<Projectile>();
            }
            currentObject.OnHitEnemy += HandleHitEnemy;
        }

        private void HandleHitEnemy(Projectile projectile, SpeculativeRigidbody enemy, bool killedEnemy)
        {
            if (!StickToEnemies || !enemy || !enemy.aiActor)
            {
                return;
            }
            GameObject stuck = new GameObject(projectile.name + " (stuck)");
            stuck.transform.position = projectile.transform.position;
            stuck.transform.rotation = projectile.transform.rotation;
            stuck.transform.parent = enemy.transform;
            tk2dSprite stuckSprite = stuck.AddComponent<tk2dSprite>();
            if (projectile.sprite)
            {
                stuckSprite.SetSprite(projectile.sprite.Collection, projectile.sprite.spriteId);
            }
            if (OnStick != null)
            {
                OnStick(stuck, this, stuckSprite, projectile.Owner as PlayerController, enemy);
            }
        }
    }
}
