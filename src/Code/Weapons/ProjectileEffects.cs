/*
 * Behaviours the Earth Scorcher gives its flame projectile. MaintainDamageOnPierce keeps the
 * flame's damage the same on every enemy it pierces, where the game lowers it by its pierce
 * scaling. FlamethrowerFire makes the flame's damage count as fire.
 */
using UnityEngine;

namespace ExpandBosses
{
    public class MaintainDamageOnPierce : MonoBehaviour
    {
        private Projectile projectile;
        private float damage;
        private int hits;

        public void Start()
        {
            projectile = GetComponent<Projectile>();
            damage = projectile.baseData.damage;
            float[] scaling = GameManager.Instance.PierceDamageScaling;
            projectile.OnHitEnemy += (self, enemy, killed) => self.baseData.damage = damage / scaling[Mathf.Clamp(hits++, 0, scaling.Length - 1)];
        }
    }

    public class FlamethrowerFire : MonoBehaviour
    {
        public void Start()
        {
            GetComponent<Projectile>().damageTypes |= CoreDamageTypes.Fire;
        }
    }
}
