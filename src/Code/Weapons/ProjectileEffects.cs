/*
 * Behaviours the Earth Scorcher gives its flame projectile. MaintainDamageOnPierce keeps the
 * flame's damage the same after every enemy it pierces. FlamethrowerFire sets what it hits on
 * fire, with the projectile's fire chance and effect.
 */
using UnityEngine;

namespace ExpandBosses
{
    public class MaintainDamageOnPierce : MonoBehaviour
    {
        private Projectile projectile;
        private float damage;

        public void Start()
        {
            projectile = GetComponent<Projectile>();
            damage = projectile.baseData.damage;
            projectile.OnHitEnemy += (self, enemy, killed) => self.baseData.damage = damage;
        }
    }

    public class FlamethrowerFire : MonoBehaviour
    {
        public void Start()
        {
            GetComponent<Projectile>().OnHitEnemy += Burn;
        }

        private void Burn(Projectile projectile, SpeculativeRigidbody enemy, bool killed)
        {
            if (enemy && enemy.aiActor && !killed && projectile.fireEffect != null && UnityEngine.Random.value < projectile.FireApplyChance)
            {
                enemy.aiActor.ApplyEffect(projectile.fireEffect);
            }
        }
    }
}
