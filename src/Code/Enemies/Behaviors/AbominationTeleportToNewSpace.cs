/*
 * The Parasitic Abomination's "Slopped" attack. Ready, like AbominationShootBehavior, only while
 * the body's idle loop allows attacks. The boss plays teleportOutAnim while its eyes submerge and
 * fires teleportOutBulletScript on the clip's "fire" frame, stays gone for GoneTime seconds, then
 * comes up at another position marker of its room: it plays teleportInAnim, its eyes emerge,
 * teleportInBulletScript fires, and the attacks of the eye that faces the new position are turned
 * on while those of the other eyes are turned off. Interrupted before it comes up, the boss shows
 * again where it is and its living eyes stop diving and emerge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExpandBosses.Code.Enemies.Abomination;
using ExpandBosses.Code.Objects;
using UnityEngine;

namespace ExpandBosses.Code.Enemies.Behaviors
{
    /// <summary>
    /// A state machine in m_state drives the attack. Update starts a run in Out and turns on
    /// per-frame ContinuousUpdate, which moves Out to Gone once the out clip stops and Gone to In
    /// when the timer runs out, calling Emerge to move and show the boss. AnimEventTriggered,
    /// subscribed in Start, shoots the out script at most once per run, gated by m_state and
    /// m_firedOut. EndContinuousUpdate sets the state back to Idle, and restores the boss only if
    /// the run ended before Emerge.
    /// </summary>
    public class AbominationTeleportToNewSpace : BasicAttackBehavior
    {
        public string teleportOutAnim;
        public string teleportInAnim;
        public BulletScriptSelector teleportOutBulletScript;
        public BulletScriptSelector teleportInBulletScript;
        public Transform Shootpoint;
        /// <summary>
        /// Seconds spent hidden in Gone; at zero or below, Emerge runs on the first Gone frame.
        /// </summary>
        public float GoneTime = 1f;

        private enum TeleportState
        {
            Idle,
            Out,
            Gone,
            In
        }

        /// <summary>
        /// Idle outside a run; the animation handler and EndContinuousUpdate read it to tell how
        /// far the run got.
        /// </summary>
        private TeleportState m_state;
        private bool m_firedOut;
        private float m_goneTimer;
        private ParasiticAbomination.AbominationBehaviour m_abomination;

        public override void Start()
        {
            base.Start();
            // Fetched once and used by IsReady, Update, Emerge and EndContinuousUpdate, so the
            // actor must carry an AbominationBehaviour.
            m_abomination = m_aiActor.GetComponent<ParasiticAbomination.AbominationBehaviour>();
            // Every animation event of the actor arrives here for the behaviour's whole life,
            // which is why the handler checks the state first.
            m_aiActor.spriteAnimator.AnimationEventTriggered += AnimEventTriggered;
        }

        public override bool IsReady()
        {
            return m_abomination.CanAttack && base.IsReady();
        }

        public override BehaviorResult Update()
        {
            BehaviorResult result = base.Update();
            // A run starts only when the base checks return Continue and the body allows attacks;
            // any other result is passed back unchanged.
            if (result != BehaviorResult.Continue || !IsReady())
            {
                return result;
            }
            // Cleared each run so the out script can fire again on the next teleport.
            m_firedOut = false;
            m_state = TeleportState.Out;
            m_aiAnimator.PlayUntilFinished(teleportOutAnim, true, null, -1f, false);
            foreach (AbominationPart part in m_abomination.BodyParts)
            {
                part.Submerge();
            }
            // Needed so the Gone timer is counted down every frame rather than at the speculator's
            // slower pace.
            m_updateEveryFrame = true;
            return BehaviorResult.RunContinuous;
        }

        private void AnimEventTriggered(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame)
        {
            // Later "fire" frames in the same run are ignored, so the out script shoots once even
            // if the clip has several.
            if (m_state == TeleportState.Out && !m_firedOut && clip.GetFrame(frame).eventInfo == "fire")
            {
                m_firedOut = true;
                ShootBulletScript(teleportOutBulletScript);
            }
        }

        public override ContinuousBehaviorResult ContinuousUpdate()
        {
            base.ContinuousUpdate();
            switch (m_state)
            {
                case TeleportState.Out:
                    if (!m_aiAnimator.IsPlaying(teleportOutAnim))
                    {
                        // With renderer and rigidbody off, the boss can neither be seen nor hit
                        // while Gone.
                        m_aiActor.renderer.enabled = false;
                        m_aiActor.specRigidbody.enabled = false;
                        m_goneTimer = GoneTime;
                        m_state = TeleportState.Gone;
                    }
                    return ContinuousBehaviorResult.Continue;
                case TeleportState.Gone:
                    DecrementTimer(ref m_goneTimer, false);
                    // Emerge sets the state to In, so this branch calls it only once per run.
                    if (m_goneTimer <= 0f)
                    {
                        Emerge();
                    }
                    return ContinuousBehaviorResult.Continue;
                case TeleportState.In:
                    // The behaviour finishes when the in clip stops, which lets
                    // EndContinuousUpdate start the cooldown.
                    return m_aiAnimator.IsPlaying(teleportInAnim) ? ContinuousBehaviorResult.Continue : ContinuousBehaviorResult.Finished;
                default:
                    return ContinuousBehaviorResult.Finished;
            }
        }

        private void Emerge()
        {
            List<RoomObjects_ParasiticAbomination.PotentialAbominationPosition> positions = m_aiActor.GetAbsoluteParentRoom().GetComponentsInRoom<RoomObjects_ParasiticAbomination.PotentialAbominationPosition>();
            Vector2 here = m_aiActor.transform.position;
            // The marker nearest the boss is taken as where it stands now. With markers A, B and C
            // and A nearest, the target is B or C at random. With one marker the boss returns to
            // it. With none, target is null and the boss reappears where it was, with its attacks
            // unchanged.
            RoomObjects_ParasiticAbomination.PotentialAbominationPosition current = positions.OrderBy(p => Vector2.Distance(p.transform.position, here)).FirstOrDefault();
            List<RoomObjects_ParasiticAbomination.PotentialAbominationPosition> others = positions.Where(p => p != current).ToList();
            RoomObjects_ParasiticAbomination.PotentialAbominationPosition target = others.Count > 0 ? others[UnityEngine.Random.Range(0, others.Count)] : current;
            if (target)
            {
                m_aiActor.transform.position = target.transform.position;
                // Reinitialize makes the rigidbody take up the new position after the transform
                // has moved.
                m_aiActor.specRigidbody.Reinitialize();
                EnableFacingAttacks(target.type);
            }

            m_aiActor.renderer.enabled = true;
            m_aiActor.specRigidbody.enabled = true;
            m_aiAnimator.PlayUntilFinished(teleportInAnim, true, null, -1f, false);
            foreach (AbominationPart part in m_abomination.BodyParts)
            {
                part.Emerge();
            }
            ShootBulletScript(teleportInBulletScript);
            m_state = TeleportState.In;
        }

        /// <summary>
        /// Gives the attacks named by the eye facing type a chance to be picked, and takes it from
        /// the attacks that only the other eyes name.
        /// </summary>
        private void EnableFacingAttacks(RoomObjects_ParasiticAbomination.PotentialAbominationPosition.Type type)
        {
            // No eye with the marker's type leaves every attack's probability as it was.
            AbominationPart facing = m_abomination.BodyParts.FirstOrDefault(p => p.type == type);
            if (facing == null)
            {
                return;
            }
            foreach (AttackBehaviorGroup.AttackGroupItem item in m_aiActor.behaviorSpeculator.AttackBehaviorGroup.AttackBehaviors)
            {
                if (facing.attackNickNames.Contains(item.NickName))
                {
                    // A probability above zero is kept as set; only a disabled attack is raised to
                    // 1. An attack named by both the facing eye and another eye takes this branch,
                    // and attacks named by no eye are never touched.
                    if (item.Probability == 0f)
                    {
                        item.Probability = 1f;
                    }
                }
                else if (m_abomination.BodyParts.Any(p => p.attackNickNames.Contains(item.NickName)))
                {
                    item.Probability = 0f;
                }
            }
        }

        private void ShootBulletScript(BulletScriptSelector script)
        {
            if (script == null)
            {
                return;
            }
            // Shootpoint must be set whenever a script is given. The source component is found or
            // added once and reused, pointed at the new script before Initialize.
            BulletScriptSource source = Shootpoint.gameObject.GetOrAddComponent<BulletScriptSource>();
            source.BulletManager = m_aiActor.bulletBank;
            source.BulletScript = script;
            source.Initialize();
        }

        public override void EndContinuousUpdate()
        {
            base.EndContinuousUpdate();
            // Out or Gone means Emerge never ran, so the boss is still hidden at its old place.
            // After In, Emerge has already restored everything.
            if (m_state == TeleportState.Out || m_state == TeleportState.Gone)
            {
                m_aiActor.renderer.enabled = true;
                m_aiActor.specRigidbody.enabled = true;
                foreach (AbominationPart part in m_abomination.BodyParts.Where(p => !p.Dead))
                {
                    // Stopping the part's coroutines first halts a submerge still in progress
                    // before Emerge runs.
                    part.StopAllCoroutines();
                    part.Emerge();
                }
            }
            m_state = TeleportState.Idle;
            m_updateEveryFrame = false;
            // The cooldown starts only when the run ends, however it ended.
            UpdateCooldowns();
        }
    }
}
