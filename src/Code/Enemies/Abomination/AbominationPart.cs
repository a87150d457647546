/*
 * Ties one damageable body part to its parent boss: damage to the part is mirrored as a doubled
 * health change on the boss, and a part held at its 1-health floor is declared dead on the boss's
 * next animation loop. Start sets the floors and subscribes the handlers. Animlooped then launches
 * BossInAgony, which counts dead parts on the shared AbominationBehaviour, lowers the boss's
 * health floor, deals a scripted hit, pauses the boss's behaviors and partly heals the surviving
 * parts. Submerge and Emerge run dive coroutines that hide or show the part and switch its damage
 * immunity, picking dead or living animations by the Dead flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExpandBosses.Code.Enemies.Behaviors;
using ExpandBosses.Code.Objects;
using static ExpandBosses.ParasiticAbomination;
using UnityEngine;

namespace ExpandBosses.Code.Enemies.Abomination
{
    public class AbominationPart : MonoBehaviour
    {
        public void Start()
        {
            // A floor of 1 keeps the part from dying from damage, and reaching exactly 1 is what
            // Animlooped treats as the part being destroyed.
            bodyPart.ownHealthHaver.minimumHealth = 1f;
            if (abomination)
            {
                abomination.OnAnimationLoop += new Action(Animlooped);
            }
            bodyPart.ownHealthHaver.OnDamaged += new HealthHaver.OnDamagedEvent(OwnHealthHaver_OnDamaged);
            // Baseline for the difference computed in OwnHealthHaver_OnDamaged, so it must match
            // the health before the first hit.
            currentHealthbeforeDamage = bodyPart.ownHealthHaver.currentHealth;
            // The boss cannot fall below half its maximum while all parts live; BossInAgony lowers
            // this floor to 10% after the first dead part and to 0 after the second.
            abomination.healthHaver.minimumHealth = abomination.healthHaver.GetMaxHealth() * 0.5f;
            SpriteOutlineManager.AddOutlineToSprite(GetComponent<tk2dBaseSprite>(), new Color(0.4f, 0, 0), 0.5f, 0f, SpriteOutlineManager.OutlineType.NORMAL);
            // Black-phantom bosses have their phantom gradient and contrast copied onto this
            // part's material.
            if (abomination.aiActor.IsBlackPhantom)
            {
                sprite.renderer.material.shader = ShaderCache.Acquire("Brave/LitCutoutUberPhantom");
                sprite.renderer.material.SetFloat("_PhantomGradientScale", abomination.aiActor.BlackPhantomProperties.GradientScale);
                sprite.renderer.material.SetFloat("_PhantomContrastPower", abomination.aiActor.BlackPhantomProperties.ContrastPower);
                sprite.renderer.material.SetFloat("_ApplyFade", 0.3f);
            }
        }

        private void OwnHealthHaver_OnDamaged(float resultValue, float maxValue, CoreDamageTypes damageTypes, DamageCategory damageCategory, Vector2 damageDirection)
        {
            // The OR does not short-circuit, so the body runs for a living part, or for a dead
            // part whose health is still above 1.
            if (!Dead | (bodyPart.ownHealthHaver.currentHealth > 1))
            {
                // Passes the doubled signed change since the last hit, capped at the part's
                // maximum: stored 100 and resultValue 80 give Min(-20, max) × 2 = -40. Moving the
                // baseline afterwards counts each hit once.
                abomination.aiActor.healthHaver.ApplyHealing(Mathf.Min(resultValue - currentHealthbeforeDamage, bodyPart.ownHealthHaver.GetMaxHealth()) * 2f);
                currentHealthbeforeDamage = resultValue;
            }
        }

        public void Update()
        {
        }

        public void Animlooped()
        {
            // Only one part can start dying per boss animation loop, guarded by the shared
            // PartDiedThisLoop flag, and Dead stops the same part from dying twice.
            if (bodyPart.ownHealthHaver.currentHealth == 1 && !Dead && !abomination.PartDiedThisLoop)
            {
                abomination.PartDiedThisLoop = true;
                StartCoroutine(BossInAgony());
            }
        }

        public IEnumerator BossInAgony()
        {
            // DeadParts is shared by all parts, so the switch and the damage below depend on how
            // many parts have died so far, not on which one.
            abomination.DeadParts++;
            SpriteOutlineManager.RemoveOutlineFromSprite(sprite, false);
            bodyPart.FlashesOnHit = false;
            switch (abomination.DeadParts)
            {
                case 1:
                    {
                        abomination.healthHaver.minimumHealth = abomination.healthHaver.GetMaxHealth() * 0.1f;
                        break;
                    }
                case 2:
                    {
                        abomination.healthHaver.minimumHealth = 0f;
                        break;
                    }
                default:
                    {
                        abomination.healthHaver.minimumHealth = 0f;
                        break;
                    }
            }
            Dead = true;
            animator.Stop();
            aIAnimator.OverrideIdleAnimation = OverrideDeadAnimation;
            aIAnimator.Play(OverrideDeadAnimation + "_burst", AIAnimator.AnimatorState.StateEndType.UntilFinished, -1f, -1f, false, "");
            abomination.aiActor.healthHaver.PreventAllDamage = false;
            // Damage is unblocked only for this scripted hit: 30% of the boss's maximum for the
            // first two dead parts, and 100000000 on the third, when the floor is already 0.
            abomination.aiActor.healthHaver.ApplyDamage((abomination.DeadParts < 3) ? abomination.aiActor.healthHaver.GetMaxHealth() * 0.3f : 100000000f, Vector2.zero , "A booboo", CoreDamageTypes.SpecialBossDamage, DamageCategory.Unstoppable, true, null, true);
            abomination.aiActor.healthHaver.PreventAllDamage = true;
            AkSoundEngine.PostEvent("Play_ParasitePain", gameObject);
            AkSoundEngine.PostEvent("Play_ENM_creecher_burst_01", gameObject);
            // Boss behaviors are stopped and every part is made immune during the burst; both are
            // restored after the loop below.
            abomination.aiActor.behaviorSpeculator.InterruptAndDisable();
            foreach (AbominationPart abominationPart in abomination.BodyParts)
            {
                abominationPart.bodyPart.healthHaver.PreventAllDamage = true;
            }
            float time = 0f;
            float burstTime = 0f;
            GameObject goreEffect = UnityEngine.Object.Instantiate<GameObject>(ExpandedModule.AssetBundle.LoadAsset<GameObject>("EyeGore"), ParticlePoint.transform.position, Quaternion.identity);
            goreEffect.SetLayerRecursively(LayerMask.NameToLayer("Unoccluded"));
            goreEffect.transform.localScale *= 0.5f;
            Destroy(goreEffect, 4f);
            // Waits for the burst clip, capped at 3 seconds; after the first second a distortion
            // wave fires about every 0.4 seconds, since burstTime resets on each wave.
            while (aIAnimator.IsPlaying(OverrideDeadAnimation + "_burst") && time < 3f)
            {
                time += BraveTime.DeltaTime;
                burstTime += BraveTime.DeltaTime;
                if (burstTime > 0.4f && time > 1f)
                {
                    burstTime = 0f;
                    Exploder.DoDistortionWave(abomination.aiActor.sprite.WorldCenter, 4.5f, 0.1f, 60f, 0.6f);
                }
                yield return null;
            }
            // Zeroes the cooldown of the attack nicknamed Slopped, so its teleport is ready as
            // soon as behaviors resume.
            foreach (AttackBehaviorGroup.AttackGroupItem entry in abomination.aiActor.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors)
            {
                if (entry.NickName == "Slopped")
                {
                    (entry.Behavior as AbominationTeleportToNewSpace).m_cooldownTimer = 0f;
                }
            }
            foreach (AbominationPart entry in abomination.BodyParts)
            {
                if (!entry.Dead)
                {
                    // Living parts regain 65% of their missing health, e.g. max 200 at 60 heals 91
                    // to reach 151; resetting the baseline stops that heal from counting as part
                    // of the next damage event's change.
                    entry.bodyPart.ownHealthHaver.ApplyHealing((entry.bodyPart.ownHealthHaver.GetMaxHealth() - entry.bodyPart.ownHealthHaver.currentHealth) * 0.65f);
                    entry.currentHealthbeforeDamage = entry.bodyPart.ownHealthHaver.currentHealth;
                }
            }
            abomination.aiActor.behaviorSpeculator.enabled = true;
            foreach (AbominationPart abominationPart2 in abomination.BodyParts)
            {
                abominationPart2.bodyPart.healthHaver.PreventAllDamage = false;
            }
            // The boss returns to idle only while fewer than three parts are dead and it is still
            // alive.
            if (abomination.DeadParts < 3 && !abomination.aiActor.healthHaver.IsDead)
            {
                abomination.aiAnimator.Play("idle", AIAnimator.AnimatorState.StateEndType.Duration, -1f, -1f, false, "");
            }
            yield break;
        }

        public void Submerge()
        {
            // Immunity is set before the dive starts, so the part cannot be hit while going under.
            bodyPart.ownHealthHaver.PreventAllDamage = true;
            StartCoroutine(DoDive());
        }

        public IEnumerator DoDive()
        {
            string toPlay = Dead ? DeadSubmergeAnimation : DefaultSubmergeAnimation;
            aIAnimator.Play(toPlay, AIAnimator.AnimatorState.StateEndType.Duration, -1f, -1f, false, "");
            while (aIAnimator.IsPlaying(toPlay))
            {
                yield return null;
            }
            // The part is hidden only after the dive animation ends.
            bodyPart.Render = false;
        }

        public string ReturnIdle
        {
            get
            {
                // Dead parts idle on their dead animation instead of the living one.
                return Dead ? OverrideDeadAnimation : DefaultIdleAnimation;
            }
        }

        public void Emerge()
        {
            StartCoroutine(DoUndive());
        }

        public IEnumerator DoUndive()
        {
            bodyPart.Render = true;
            string toPlay = Dead ? DeadEmergeAnimation : DefaultEmergeAnimation;
            aIAnimator.Play(toPlay, AIAnimator.AnimatorState.StateEndType.UntilFinished, -1f, -1f, false, "");
            while (aIAnimator.IsPlaying(toPlay))
            {
                yield return null;
            }
            // Dead parts stay immune after resurfacing; only living parts become damageable again.
            if (!Dead)
            {
                bodyPart.ownHealthHaver.PreventAllDamage = false;
            }
        }

        //Type
        public ExpandBosses.Code.Objects.RoomObjects_ParasiticAbomination.PotentialAbominationPosition.Type type = ExpandBosses.Code.Objects.RoomObjects_ParasiticAbomination.PotentialAbominationPosition.Type.DOWN;

        public AIAnimator aIAnimator;

        public tk2dSpriteAnimator animator;

        public tk2dSprite sprite;

        public AdvancedBodyPartController bodyPart;

        public AbominationBehaviour abomination;

        /// <summary>
        /// Health at the previous damage event, used to turn each new health value into a change.
        /// </summary>
        public float currentHealthbeforeDamage;

        /// <summary>
        /// Position where BossInAgony spawns the gore effect.
        /// </summary>
        public GameObject ParticlePoint;

        public string DefaultSubmergeAnimation = "";

        public string DefaultEmergeAnimation = "";

        public string DeadSubmergeAnimation = "";

        public string DeadEmergeAnimation = "";

        public string DefaultIdleAnimation = " ";

        /// <summary>
        /// Dead idle animation, and also the base name of the "_burst" clip played on death.
        /// </summary>
        public string OverrideDeadAnimation = " ";

        public string AttackAnimation = "";

        /// <summary>
        /// Set only by BossInAgony; nothing here clears it.
        /// </summary>
        public bool Dead = false;

        public List<string> attackNickNames = new List<string>();
    }
}
