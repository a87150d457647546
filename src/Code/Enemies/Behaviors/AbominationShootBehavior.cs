/*
 * Runs one ranged attack for a multi-part boss. It starts only when the abomination allows attacks
 * and, if required, its linked body part is alive. Update checks readiness, applies temporary
 * changes such as speed, facing lock, hidden gun and goop clearing, and picks the first phase.
 * ContinuousUpdate then advances each frame through charge, tell, firing and post-fire animation.
 * Fire spawns either a bullet script or one banked bullet from ShootPoint. The state setter runs
 * EndState and BeginState on each change, and EndContinuousUpdate reverts the temporary changes;
 * Init and Start must run before Update because they cache the rigidbody, bullet bank and
 * abomination component.
 */
using System;
using FullInspector;
using UnityEngine;
using ExpandTheGungeon;
using Dungeonator;
using ExpandBosses.Code.Enemies.Abomination;

namespace ExpandBosses.Code.Enemies.Behaviors
{
    /// <summary>
    /// Attack behavior driven by the behavior speculator; readiness is gated on the abomination's
    /// CanAttack flag and on Part, layered over the base cooldown checks.
    /// </summary>
    public class AbominationShootBehavior : BasicAttackBehavior
    {
        /// <summary>
        /// When true, IsReady refuses to attack while Part is null or dead, and Fire plays Part's
        /// attack animation only while this stays true.
        /// </summary>
        public bool requiresPart = true;
        /// <summary>
        /// Multiplier on the actor's MovementSpeed for the duration of the attack; for example
        /// speed 6 with 0.5 gives 3 until EndContinuousUpdate restores the cached 6. A value of
        /// exactly 1 skips both the scaling and the restore.
        /// </summary>
        public float MoveSpeedModifier = 1f;
        /// <summary>
        /// When true, Update returns Continue without starting anything while the speculator has no
        /// target rigidbody.
        /// </summary>
        public bool RequiresTarget = true;
		
		/// <summary>
		/// Body part tied to this attack: its AttackAnimation plays on fire, while every other
		/// entry of BodyParts is sent back to its ReturnIdle animation.
		/// </summary>
		public AbominationPart Part;

        /// <summary>
        /// Cached in Init from the speculator; its hitbox center is the origin for computing facing
        /// direction toward the target.
        /// </summary>
        private SpeculativeRigidbody m_specRigidbody;
        /// <summary>
        /// Cached in Init; supplies single bullets and is assigned as BulletManager of the bullet
        /// script source.
        /// </summary>
        private AIBulletBank m_bulletBank;
        /// <summary>
        /// Added to ShootPoint the first time a bullet script fires and reused afterwards;
        /// CeaseFire and IsBulletScriptEnded read it.
        /// </summary>
        private BulletScriptSource m_bulletSource;

        /// <summary>
        /// Shown only while BulletName is empty; if both are set, SpawnProjectiles uses the bullet
        /// script.
        /// </summary>
        [InspectorShowIf("ShowBulletScript")]
        public BulletScriptSelector BulletScript;
        [InspectorShowIf("ShowBulletName")]
        public string BulletName;
        /// <summary>
        /// Blend factor from the current target center toward the predicted intercept point; 0 aims
        /// at the target itself, 1 fully at the prediction.
        /// </summary>
        [InspectorShowIf("IsSingleBullet")]
        public float LeadAmount;
        /// <summary>
        /// Picks when movement stops: Charge stops on entering the charge, Tell and TellOnly on
        /// entering the tell, and every value except None and TellOnly also stops at Fire. TellOnly
        /// resumes movement at Fire. None and TellOnly make Update return RunContinuous, the rest
        /// RunContinuousInClass.
        /// </summary>
        public ShootBehavior.StopType StopDuring;
        [InspectorShowIf("ShowImmobileDuringStop")]
        public bool ImmobileDuringStop;

        /// <summary>
        /// Turns the animator toward the target when the attack starts and keeps its facing locked
        /// until EndContinuousUpdate unlocks it.
        /// </summary>
        public bool LockFacingDirection;
        [InspectorIndent, InspectorShowIf("LockFacingDirection")]
        public bool ContinueAimingDuringTell;
        [InspectorIndent, InspectorShowIf("LockFacingDirection")]
        public bool ReaimOnFire;

        /// <summary>
        /// Lets "fire" animation events call Fire again while already Firing, so one animation can
        /// shoot several times.
        /// </summary>
        public bool MultipleFireEvents;
        /// <summary>
        /// Sets SuppressTargetSwitch on the actor from attack start until the end.
        /// </summary>
        public bool PreventTargetSwitching;
        /// <summary>
        /// IsOverridable returns the negation of this flag.
        /// </summary>
        public bool Uninterruptible;
        [InspectorShowIf("ShowBulletName")]
        public bool ShouldOverrideFireDirection;
        [InspectorIndent, InspectorShowIf("ShowOverrideFireDirection")]
        public float OverrideFireDirection;
        /// <summary>
        /// Registers an ungoopable circle of ClearGoopRadius around the actor's center when the
        /// attack starts and removes it when the attack ends.
        /// </summary>
        public bool ClearGoop;
        [InspectorIndent, InspectorShowIf("ClearGoop")]
        public float ClearGoopRadius = 2f;

        /// <summary>
        /// When assigned, Start replaces the base animator with it, so every animation, vfx and
        /// facing call below goes to this animator.
        /// </summary>
        [InspectorCategory("Visuals")]
        public AIAnimator SpecifyAiAnimator;
        [InspectorCategory("Visuals")]
        public string ChargeAnimation;
        /// <summary>
        /// Seconds the charge lasts, counted down in Upkeep; at 0 or below the charge instead ends
        /// when ChargeAnimation stops playing.
        /// </summary>
        [InspectorCategory("Visuals"), InspectorShowIf("ShowChargeTime")]
        public float ChargeTime;
        /// <summary>
        /// A non-empty tell also makes Start subscribe to animation events, which is what lets
        /// "fire" and "stopAiming" frames act.
        /// </summary>
        [InspectorCategory("Visuals")]
        public string TellAnimation;
        [InspectorCategory("Visuals")]
        public string FireAnimation;
        [InspectorCategory("Visuals")]
        public string PostFireAnimation;
        /// <summary>
        /// Applies OverrideIdleAnim and OverrideMoveAnim when the attack starts and sets them back
        /// to null at the end.
        /// </summary>
        [InspectorCategory("Visuals")]
        public bool OverrideBaseAnims;
        [InspectorShowIf("OverrideBaseAnims"), InspectorIndent, InspectorCategory("Visuals")]
        public string OverrideIdleAnim;
        [InspectorShowIf("OverrideBaseAnims"), InspectorIndent, InspectorCategory("Visuals")]
        public string OverrideMoveAnim;

        [InspectorCategory("Visuals")]
        public bool UseVfx;
        [InspectorShowIf("UseVfx"), InspectorIndent, InspectorCategory("Visuals")]
        public string ChargeVfx;
        [InspectorShowIf("UseVfx"), InspectorIndent, InspectorCategory("Visuals")]
        public string TellVfx;
        [InspectorShowIf("UseVfx"), InspectorIndent, InspectorCategory("Visuals")]
        public string FireVfx;
        /// <summary>
        /// Played once when the attack starts and stopped at the end, while the other three vfx
        /// follow the state transitions.
        /// </summary>
        [InspectorShowIf("UseVfx"), InspectorIndent, InspectorCategory("Visuals")]
        public string Vfx;

        /// <summary>
        /// Hides the shooter's gun and hands during tell and fire under the "ShootBulletScript"
        /// key; EndContinuousUpdate shows them again.
        /// </summary>
        [InspectorCategory("Visuals")]
        public bool HideGun = true;
        /// <summary>
        /// Activated in Fire and deactivated in EndContinuousUpdate; a null array skips both.
        /// </summary>
        [InspectorCategory("Visuals")]
        public GameObject[] EnabledDuringAttack;

        /// <summary>
        /// Reset to ChargeTime on entering WaitingForCharge and decremented by Upkeep only in that
        /// state.
        /// </summary>
        private float m_chargeTimer;
        /// <summary>
        /// Set when Update had to activate an inactive game object, so the attack end deactivates
        /// it again.
        /// </summary>
        private bool m_beganInactive;
        /// <summary>
        /// Set by a "stopAiming" event to freeze aiming during the tell; entering WaitingForTell
        /// clears it.
        /// </summary>
        private bool m_isAimLocked;
        /// <summary>
        /// Handle from RegisterUngoopableCircle; -1 means nothing is registered.
        /// </summary>
        private int m_goopExceptionId = -1;

        /// <summary>
        /// Movement speed saved before MoveSpeedModifier is applied.
        /// </summary>
        private float m_cachedMovementSpeed;
        /// <summary>
        /// Last known target hitbox center, refreshed in Update and each ContinuousUpdate;
        /// SpawnProjectiles falls back to it when the target is gone.
        /// </summary>
        private Vector2 m_cachedTargetCenter;
		
		/// <summary>
		/// Fetched from the actor in Start; IsReady reads its CanAttack and Fire walks its
		/// BodyParts.
		/// </summary>
		public ParasiticAbomination.AbominationBehaviour abominationBehaviour;

        /// <summary>
        /// Spawn origin for both bullet scripts and single bullets, and the origin GetOrigin
        /// returns for ShootPoint.
        /// </summary>
        public GameObject ShootPoint;

        /// <summary>
        /// Phases of one attack: Idle, optional charge, optional tell, Firing, then an optional
        /// post-fire animation.
        /// </summary>
        private enum State
        {
            Idle,
            WaitingForCharge,
            WaitingForTell,
            Firing,
            WaitingForPostAnim
        }

        public enum StopType
        {
            None,
            Tell,
            Attack,
            Charge,
            TellOnly
        }

        public enum TargetAreaOrigin
        {
            HitboxCenter,
            ShootPoint
        }

        /// <summary>
        /// Range test against the target center, relative to an origin selected by
        /// targetAreaOrigin.
        /// </summary>
        public abstract class FiringAreaStyle
        {
            public ShootBehavior.TargetAreaOrigin targetAreaOrigin;
            public abstract bool TargetInFiringArea(Vector2 origin, Vector2 targetCenter);
            public abstract void DrawDebugLines(Vector2 origin, Vector2 targetCenter, AIActor actor);
        }

        /// <summary>
        /// Passes when the angle from origin to target lies inside the sweep that starts at
        /// StartAngle and spans SweepAngle degrees.
        /// </summary>
        public class ArcFiringArea : ShootBehavior.FiringAreaStyle
        {
            public float StartAngle;
            public float SweepAngle;

            public override bool TargetInFiringArea(Vector2 origin, Vector2 targetCenter)
            {
                return BraveMathCollege.IsAngleWithinSweepArea((targetCenter - origin).ToAngle(), StartAngle, SweepAngle);
            }

            public override void DrawDebugLines(Vector2 origin, Vector2 targetCenter, AIActor actor)
            {
                // Only bumps the shared arc counter; nothing is drawn.
                BasicAttackBehavior.m_arcCount++;
            }
        }

        /// <summary>
        /// Axis-aligned box placed at origin plus AreaOriginOffset, with containment tested on
        /// inclusive edges.
        /// </summary>
        public class RectFiringArea : ShootBehavior.FiringAreaStyle
        {
            public Vector2 AreaOriginOffset;
            public Vector2 AreaDimensions;

            /// <summary>
            /// Normalizes negative sizes; for example offset (1,0) with dimensions (-3,2) yields
            /// offset (-2,0) and size (3,2), so the box spans x from -2 to 1 relative to origin.
            /// </summary>
            private Vector2 offset
            {
                get
                {
                    Vector2 result = AreaOriginOffset;
                    if (AreaDimensions.x < 0f)
                    {
                        result.x += AreaDimensions.x;
                    }
                    if (AreaDimensions.y < 0f)
                    {
                        result.y += AreaDimensions.y;
                    }
                    return result;
                }
            }

            private Vector2 dimensions
            {
                get
                {
                    return new Vector2(Mathf.Abs(AreaDimensions.x), Mathf.Abs(AreaDimensions.y));
                }
            }

            public override bool TargetInFiringArea(Vector2 origin, Vector2 targetCenter)
            {
                origin += offset;
                return targetCenter.x >= origin.x && targetCenter.x <= origin.x + dimensions.x && targetCenter.y >= origin.y && targetCenter.y <= origin.y + dimensions.y;
            }

            public override void DrawDebugLines(Vector2 origin, Vector2 targetCenter, AIActor actor)
            {
                // Shifts the origin but draws nothing.
                origin += offset;
            }
        }

        /// <summary>
        /// The setter runs EndState for the old phase and BeginState for the new one only when the
        /// value differs; assigning the current phase does nothing.
        /// </summary>
        private ShootBehavior.State state
        {
            get
            {
                return this.m_state;
            }
            set
            {
                if (this.m_state != value)
                {
                    this.EndState(this.m_state);
                    this.m_state = value;
                    this.BeginState(this.m_state);
                }
            }
        }

        private ShootBehavior.State m_state;

        /// <summary>
        /// Predicates named by the InspectorShowIf attributes, deciding which fields the inspector
        /// shows.
        /// </summary>
        private bool ShowBulletScript()
        {
            return string.IsNullOrEmpty(this.BulletName);
        }

        private bool ShowBulletName()
        {
            return this.BulletScript == null || this.BulletScript.IsNull;
        }

        private bool ShowImmobileDuringStop()
        {
            return this.StopDuring != ShootBehavior.StopType.None;
        }

        private bool ShowChargeTime()
        {
            return !string.IsNullOrEmpty(this.ChargeAnimation);
        }

        private bool ShowOverrideFireDirection()
        {
            return this.ShowBulletName() && this.ShouldOverrideFireDirection;
        }

        /// <summary>
        /// True when a selector with a script type name is set; it decides the branch in
        /// SpawnProjectiles and whether CeaseFire and IsBulletScriptEnded consult the bullet
        /// source.
        /// </summary>
        public bool IsBulletScript
        {
            get
            {
                return this.BulletScript != null && !string.IsNullOrEmpty(this.BulletScript.scriptTypeName);
            }
        }

        public bool IsSingleBullet
        {
            get
            {
                return !string.IsNullOrEmpty(this.BulletName);
            }
        }

        /// <summary>
        /// Swaps in the specified animator first, so the event subscriptions below attach to
        /// whichever animator will actually play the attack.
        /// </summary>
        public override void Start()
        {
            base.Start();
            if (SpecifyAiAnimator)
            {
                m_aiAnimator = SpecifyAiAnimator;
            }
            if (!string.IsNullOrEmpty(this.TellAnimation))
            {
                tk2dSpriteAnimator spriteAnimator = this.m_aiAnimator.spriteAnimator;
                // Delegate.Combine appends the handler and keeps any handlers already attached.
                spriteAnimator.AnimationEventTriggered = (Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int>)Delegate.Combine(spriteAnimator.AnimationEventTriggered, new Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int>(this.AnimEventTriggered));
                if (this.m_aiAnimator.ChildAnimator)
                {
                    tk2dSpriteAnimator spriteAnimator2 = this.m_aiAnimator.ChildAnimator.spriteAnimator;
                    spriteAnimator2.AnimationEventTriggered = (Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int>)Delegate.Combine(spriteAnimator2.AnimationEventTriggered, new Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int>(this.AnimEventTriggered));
                }
            }
			this.abominationBehaviour = m_aiActor.GetComponent<ParasiticAbomination.AbominationBehaviour>();
        }

        /// <summary>
        /// The charge timer advances only during WaitingForCharge; ContinuousUpdate compares it
        /// against zero.
        /// </summary>
        public override void Upkeep()
        {
            base.Upkeep();
            if (this.state == ShootBehavior.State.WaitingForCharge)
            {
                this.DecrementTimer(ref this.m_chargeTimer, false);
            }
        }

        /// <summary>
        /// Checks the abomination's CanAttack flag first, then the part requirement, then the base
        /// cooldown rules.
        /// </summary>
        public override bool IsReady()
        {
			if (this.abominationBehaviour.CanAttack == false) return false;
			if (requiresPart)
			{
				if (this.Part == null) return false;
				if (this.Part.Dead) return false;
			}
            return base.IsReady();
        }

        public override BehaviorResult Update()
        {
            // A non-Continue result from the base passes through unchanged.
            BehaviorResult behaviorResult = base.Update();
            BehaviorResult result;
            if (behaviorResult != BehaviorResult.Continue)
            {
                result = behaviorResult;
            }
            else
            {
                if (!this.IsReady())
                {
                    result = BehaviorResult.Continue;
                }
                else
                {
                    if (this.RequiresTarget && this.m_behaviorSpeculator.TargetRigidbody == null)
                    {
                        result = BehaviorResult.Continue;
                    }
                    else
                    {
                        if (this.UseVfx)
                        {
                            if (!string.IsNullOrEmpty(this.Vfx))
                            {
                                this.m_aiAnimator.PlayVfx(this.Vfx, null, null, null);
                            }
                        }
                        // Activates an inactive object for the attack and records that so the end
                        // can deactivate it.
                        if (!this.m_gameObject.activeSelf)
                        {
                            this.m_gameObject.SetActive(true);
                            this.m_beganInactive = true;
                        }
                        if (this.m_behaviorSpeculator.TargetRigidbody)
                        {
                            this.m_cachedTargetCenter = this.m_behaviorSpeculator.TargetRigidbody.GetUnitCenter(ColliderType.HitBox);
                        }
                        if (this.ClearGoop)
                        {
                            this.SetGoopClearing(true);
                        }
                        // Resetting to Idle makes the next assignment a real change, so BeginState
                        // runs for the chosen first phase.
                        this.state = ShootBehavior.State.Idle;
                        // With no charge and no tell, fire at once; with only a tell, enter
                        // WaitingForTell; with a charge, enter WaitingForCharge and leave the tell
                        // to ContinuousUpdate.
                        if (string.IsNullOrEmpty(this.ChargeAnimation))
                        {
                            if (string.IsNullOrEmpty(this.TellAnimation))
                            {
                                this.Fire();
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(this.TellAnimation))
                                {
                                    // Played until cancelled; a one-shot tell ends on its own and
                                    // ContinuousUpdate then fires, while a looping one needs a
                                    // "fire" event.
                                    this.m_aiAnimator.PlayUntilCancelled(this.TellAnimation, true, null, -1f, false);
                                }
                                else
                                {
                                    this.m_aiAnimator.PlayUntilFinished(this.TellAnimation, true, null, -1f, false);
                                }
                                this.state = ShootBehavior.State.WaitingForTell;
                                if (this.HideGun && this.m_aiShooter)
                                {
                                    this.m_aiShooter.ToggleGunAndHandRenderers(false, "ShootBulletScript");
                                }
                            }
                        }
                        else
                        {
                            this.m_aiAnimator.PlayUntilFinished(this.ChargeAnimation, true, null, -1f, false);
                            this.state = ShootBehavior.State.WaitingForCharge;
                        }
                        if (this.MoveSpeedModifier != 1f)
                        {
                            this.m_cachedMovementSpeed = this.m_aiActor.MovementSpeed;
                            this.m_aiActor.MovementSpeed *= this.MoveSpeedModifier;
                        }
                        if (this.LockFacingDirection)
                        {
                            this.m_aiAnimator.FacingDirection = (this.m_behaviorSpeculator.TargetRigidbody.GetUnitCenter(ColliderType.HitBox) - this.m_specRigidbody.GetUnitCenter(ColliderType.HitBox)).ToAngle();
                            this.m_aiAnimator.LockFacingDirection = true;
                        }
                        if (this.PreventTargetSwitching)
                        {
                            if (this.m_aiActor)
                            {
                                this.m_aiActor.SuppressTargetSwitch = true;
                            }
                        }
                        this.m_updateEveryFrame = true;
                        if (this.OverrideBaseAnims)
                        {
                            if (this.m_aiAnimator)
                            {
                                if (!string.IsNullOrEmpty(this.OverrideIdleAnim))
                                {
                                    this.m_aiAnimator.OverrideIdleAnimation = this.OverrideIdleAnim;
                                }
                                if (!string.IsNullOrEmpty(this.OverrideMoveAnim))
                                {
                                    this.m_aiAnimator.OverrideMoveAnimation = this.OverrideMoveAnim;
                                }
                            }
                        }
                        // None and TellOnly return RunContinuous; the other stop types return
                        // RunContinuousInClass.
                        if (this.StopDuring == ShootBehavior.StopType.None || this.StopDuring == ShootBehavior.StopType.TellOnly)
                        {
                            result = BehaviorResult.RunContinuous;
                        }
                        else
                        {
                            result = BehaviorResult.RunContinuousInClass;
                        }
                    }
                }
            }
            return result;
        }

        public override ContinuousBehaviorResult ContinuousUpdate()
        {
            base.ContinuousUpdate();
            if (this.m_behaviorSpeculator.TargetRigidbody)
            {
                this.m_cachedTargetCenter = this.m_behaviorSpeculator.TargetRigidbody.GetUnitCenter(ColliderType.HitBox);
            }
            ContinuousBehaviorResult result;
            if (this.state == ShootBehavior.State.WaitingForCharge)
            {
                // Charge ends on the timer when ChargeTime is positive, otherwise when
                // ChargeAnimation stops; with ChargeTime 0.5 it ends on the first frame after half
                // a second of decrements.
                if ((this.ChargeTime > 0f && this.m_chargeTimer <= 0f) || (this.ChargeTime <= 0f && !this.m_aiAnimator.IsPlaying(this.ChargeAnimation)))
                {
                    // After a charge the tell plays until finished, then fires when it stops; with
                    // no tell, Fire runs right away.
                    if (!string.IsNullOrEmpty(this.TellAnimation))
                    {
                        this.m_aiAnimator.PlayUntilFinished(this.TellAnimation, true, null, -1f, false);
                        this.state = ShootBehavior.State.WaitingForTell;
                    }
                    else
                    {
                        this.Fire();
                    }
                }
                result = ContinuousBehaviorResult.Continue;
            }
            else
            {
                if (this.state == ShootBehavior.State.WaitingForTell)
                {
                    // Follows the target during the tell until a "stopAiming" event locks aim.
                    if (this.LockFacingDirection && this.ContinueAimingDuringTell && !this.m_isAimLocked && this.m_behaviorSpeculator.TargetRigidbody)
                    {
                        this.m_aiAnimator.FacingDirection = (this.m_behaviorSpeculator.TargetRigidbody.GetUnitCenter(ColliderType.HitBox) - this.m_specRigidbody.GetUnitCenter(ColliderType.HitBox)).ToAngle();
                    }
                    if (!this.m_aiAnimator.IsPlaying(this.TellAnimation))
                    {
                        this.Fire();
                    }
                    result = ContinuousBehaviorResult.Continue;
                }
                else
                {
                    if (this.state == ShootBehavior.State.Firing)
                    {
                        // Firing waits for the bullet script to end, then for a one-shot tell or
                        // fire animation to finish, then goes to the post-fire animation or
                        // finishes.
                        if (this.IsBulletScriptEnded)
                        {
                            tk2dSpriteAnimationClip.WrapMode wrapMode;
                            if (!string.IsNullOrEmpty(this.TellAnimation) && this.m_aiAnimator.IsPlaying(this.TellAnimation) && this.m_aiAnimator.GetWrapType(this.TellAnimation, out wrapMode) && wrapMode == tk2dSpriteAnimationClip.WrapMode.Once)
                            {
                                result = ContinuousBehaviorResult.Continue;
                                return result;
                            }
                            if (!string.IsNullOrEmpty(this.FireAnimation) && this.m_aiAnimator.IsPlaying(this.FireAnimation) && this.m_aiAnimator.GetWrapType(this.FireAnimation, out wrapMode) && wrapMode == tk2dSpriteAnimationClip.WrapMode.Once)
                            {
                                result = ContinuousBehaviorResult.Continue;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(this.PostFireAnimation))
                                {
                                    this.state = ShootBehavior.State.WaitingForPostAnim;
                                    this.m_aiAnimator.PlayUntilFinished(this.PostFireAnimation, false, null, -1f, false);
                                    result = ContinuousBehaviorResult.Continue;
                                }
                                else
                                {
                                    result = ContinuousBehaviorResult.Finished;
                                }
                            }
                        }
                        else
                        {
                            result = ContinuousBehaviorResult.Continue;
                        }
                    }
                    else
                    {
                        if (this.state == ShootBehavior.State.WaitingForPostAnim)
                        {
                            if (!this.m_aiAnimator.IsPlaying(this.PostFireAnimation))
                            {
                                result = ContinuousBehaviorResult.Finished;
                            }
                            else
                            {
                                result = ContinuousBehaviorResult.Continue;
                            }
                        }
                        else
                        {
                            // Idle falls through here, so a run whose state never left Idle ends
                            // at once.
                            result = ContinuousBehaviorResult.Finished;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reverts what Update and Fire changed and returns to Idle; assigning Idle calls EndState
        /// for the last phase.
        /// </summary>
        public override void EndContinuousUpdate()
        {
            base.EndContinuousUpdate();
            // Force-stops a bullet script that is still running.
            this.CeaseFire();
            if (this.ClearGoop)
            {
                this.SetGoopClearing(false);
            }
            if (this.HideGun && this.m_aiShooter)
            {
                this.m_aiShooter.ToggleGunAndHandRenderers(true, "ShootBulletScript");
            }
            if (!string.IsNullOrEmpty(this.ChargeAnimation))
            {
                this.m_aiAnimator.EndAnimationIf(this.ChargeAnimation);
            }
            if (!string.IsNullOrEmpty(this.TellAnimation))
            {
                this.m_aiAnimator.EndAnimationIf(this.TellAnimation);
            }
            if (!string.IsNullOrEmpty(this.FireAnimation))
            {
                this.m_aiAnimator.EndAnimationIf(this.FireAnimation);
            }
            if (this.UseVfx)
            {
                if (!string.IsNullOrEmpty(this.Vfx))
                {
                    this.m_aiAnimator.StopVfx(this.Vfx);
                }
                if (!string.IsNullOrEmpty(this.ChargeVfx))
                {
                    this.m_aiAnimator.StopVfx(this.ChargeVfx);
                }
                if (!string.IsNullOrEmpty(this.TellVfx))
                {
                    this.m_aiAnimator.StopVfx(this.TellVfx);
                }
                if (!string.IsNullOrEmpty(this.FireVfx))
                {
                    this.m_aiAnimator.StopVfx(this.FireVfx);
                }
            }
            if (this.EnabledDuringAttack != null)
            {
                for (int i = 0; i < this.EnabledDuringAttack.Length; i++)
                {
                    this.EnabledDuringAttack[i].SetActive(false);
                }
            }
            if (this.m_beganInactive)
            {
                this.m_gameObject.SetActive(false);
                this.m_beganInactive = false;
            }
            if (this.MoveSpeedModifier != 1f)
            {
                // Restores the speed cached in Update, under the same not-equal-to-1 condition.
                this.m_aiActor.MovementSpeed = this.m_cachedMovementSpeed;
            }
            if (this.StopDuring == ShootBehavior.StopType.TellOnly)
            {
                this.m_behaviorSpeculator.PreventMovement = false;
            }
            if (this.m_aiActor && this.StopDuring != ShootBehavior.StopType.None && this.ImmobileDuringStop)
            {
                this.m_aiActor.knockbackDoer.SetImmobile(false, "ShootBulletScript");
            }
            if (this.LockFacingDirection)
            {
                this.m_aiAnimator.LockFacingDirection = false;
            }
            if (this.PreventTargetSwitching)
            {
                if (this.m_aiActor)
                {
                    this.m_aiActor.SuppressTargetSwitch = false;
                }
            }
            if (this.OverrideBaseAnims)
            {
                if (this.m_aiAnimator)
                {
                    if (!string.IsNullOrEmpty(this.OverrideIdleAnim))
                    {
                        this.m_aiAnimator.OverrideIdleAnimation = null;
                    }
                    if (!string.IsNullOrEmpty(this.OverrideMoveAnim))
                    {
                        this.m_aiAnimator.OverrideMoveAnimation = null;
                    }
                }
            }
            this.m_updateEveryFrame = false;
            this.state = ShootBehavior.State.Idle;
            // Starts the cooldown once the attack has fully ended.
            this.UpdateCooldowns();
        }

        /// <summary>
        /// Caches the rigidbody and bullet bank; the base Init must run first to set the
        /// speculator.
        /// </summary>
        public override void Init(GameObject gameObject, AIActor aiActor, AIShooter aiShooter)
        {
            base.Init(gameObject, aiActor, aiShooter);
            this.m_specRigidbody = this.m_behaviorSpeculator.specRigidbody;
            this.m_bulletBank = this.m_behaviorSpeculator.bulletBank;
        }

        public override bool IsOverridable()
        {
            return !this.Uninterruptible;
        }

        /// <summary>
        /// Optional re-aim, fire animation and part animations, fire vfx, projectiles, enabling
        /// objects, movement handling, then the switch to Firing.
        /// </summary>
        private void Fire()
        {
            if (this.LockFacingDirection && this.ReaimOnFire && this.m_behaviorSpeculator.TargetRigidbody)
            {
                this.m_aiAnimator.FacingDirection = (this.m_behaviorSpeculator.TargetRigidbody.GetUnitCenter(ColliderType.HitBox) - this.m_specRigidbody.GetUnitCenter(ColliderType.HitBox)).ToAngle();
            }
            if (!string.IsNullOrEmpty(this.FireAnimation))
            {
                // Ends whatever is playing, such as the tell, before the fire animation starts.
                this.m_aiAnimator.EndAnimation();
                this.m_aiAnimator.PlayUntilFinished(this.FireAnimation, false, null, -1f, false);
				if (Part != null)
				{
					if (requiresPart == true && !Part.Dead)
					{
						this.Part.aIAnimator.PlayUntilFinished(this.Part.AttackAnimation, false, null, -1f, false);
					}
				}
				// Runs only when FireAnimation is set; every body part except Part loops its
				// ReturnIdle, and all of them do when Part is null.
				foreach (AbominationPart i in this.abominationBehaviour.BodyParts)
				{
					if (Part == null)
					{
						i.aIAnimator.PlayUntilCancelled(i.ReturnIdle, false, null, -1f, false);
					}
					else if (i != this.Part)
					{
						i.aIAnimator.PlayUntilCancelled(i.ReturnIdle, false, null, -1f, false);
					}
				}
			}
            if (this.UseVfx)
            {
                if (!string.IsNullOrEmpty(this.FireVfx))
                {
                    this.m_aiAnimator.PlayVfx(this.FireVfx, null, null, null);
                }
            }
            this.SpawnProjectiles();
            if (this.EnabledDuringAttack != null)
            {
                for (int i = 0; i < this.EnabledDuringAttack.Length; i++)
                {
                    this.EnabledDuringAttack[i].SetActive(true);
                }
            }
            // TellOnly releases the stop and immobility at fire; other non-None types stop moving
            // here.
            if (this.StopDuring == ShootBehavior.StopType.TellOnly)
            {
                this.m_behaviorSpeculator.PreventMovement = false;
                if (this.m_aiActor && this.ImmobileDuringStop)
                {
                    this.m_aiActor.knockbackDoer.SetImmobile(false, "ShootBulletScript");
                }
            }
            else
            {
                if (this.StopDuring != ShootBehavior.StopType.None)
                {
                    this.StopMoving();
                }
            }
            // Entering Firing runs EndState for the previous phase, which stops its vfx.
            this.state = ShootBehavior.State.Firing;
            if (this.HideGun && this.m_aiShooter)
            {
                this.m_aiShooter.ToggleGunAndHandRenderers(false, "ShootBulletScript");
            }
        }

        private void CeaseFire()
        {
            if (this.IsBulletScript && this.m_bulletSource && !this.m_bulletSource.IsEnded)
            {
                this.m_bulletSource.ForceStop();
            }
        }

        /// <summary>
        /// Clears the path; TellOnly also blocks speculator movement, and ImmobileDuringStop sets
        /// knockback immobility under the same key that the releases use.
        /// </summary>
        private void StopMoving()
        {
            if (this.m_aiActor)
            {
                this.m_aiActor.ClearPath();
                if (this.StopDuring == ShootBehavior.StopType.TellOnly)
                {
                    this.m_behaviorSpeculator.PreventMovement = true;
                }
                if (this.ImmobileDuringStop)
                {
                    this.m_aiActor.knockbackDoer.SetImmobile(true, "ShootBulletScript");
                }
            }
        }

        /// <summary>
        /// The ShootPoint option uses the ShootPoint object's position; any other origin defers to
        /// the base.
        /// </summary>
        public override Vector2 GetOrigin(ShootBehavior.TargetAreaOrigin origin)
        {
            Vector2 result;
            if (origin == ShootBehavior.TargetAreaOrigin.ShootPoint)
            {
                result = this.ShootPoint.transform.position.XY();
            }
            else
            {
                result = base.GetOrigin(origin);
            }
            return result;
        }

        private void SpawnProjectiles()
        {
            if (this.IsBulletScript)
            {
                if (!this.m_bulletSource)
                {
                    // Created once on ShootPoint; later fires reuse it.
                    this.m_bulletSource = this.ShootPoint.GetOrAddComponent<BulletScriptSource>();
                }
                this.m_bulletSource.BulletManager = this.m_bulletBank;
                this.m_bulletSource.BulletScript = this.BulletScript;
                // Re-initializing restarts the script with the current bank and selector on each
                // fire.
                this.m_bulletSource.Initialize();
            }
            else
            {
                if (this.IsSingleBullet)
                {
                    AIBulletBank.Entry bullet = this.m_bulletBank.GetBullet(this.BulletName);
                    GameObject bulletObject = bullet.BulletObject;
                    Vector2 targetCenter = this.m_cachedTargetCenter;
                    // A live target takes priority over the cached center.
                    if (this.m_behaviorSpeculator.TargetRigidbody)
                    {
                        targetCenter = this.m_behaviorSpeculator.TargetRigidbody.GetUnitCenter(ColliderType.HitBox);
                    }
                    float fireAngle;
                    if (this.ShouldOverrideFireDirection)
                    {
                        fireAngle = this.OverrideFireDirection;
                    }
                    else
                    {
                        if (this.LeadAmount > 0f)
                        {
                            Vector2 origin = this.ShootPoint.transform.position;
                            // Passes the bank entry's speed only when the entry overrides its
                            // projectile; otherwise null is passed.
                            float? projSpeed = (!bullet.OverrideProjectile) ? null : new float?(bullet.ProjectileData.speed);
                            Projectile projectile = bulletObject.GetComponent<Projectile>();
                            Vector2 predictedTargetPosition = projectile.GetPredictedTargetPosition(targetCenter, this.m_behaviorSpeculator.TargetVelocity, new Vector2?(origin), projSpeed);
                            // For example, a target at (10,0) with prediction (14,0) and
                            // LeadAmount 0.5 aims at (12,0).
                            targetCenter = Vector2.Lerp(targetCenter, predictedTargetPosition, this.LeadAmount);
                        }
                        Vector2 toTarget = targetCenter - (Vector2)this.ShootPoint.transform.position;
                        // Converts to degrees; a toTarget of (0,5) gives 90.
                        fireAngle = Mathf.Atan2(toTarget.y, toTarget.x) * Mathf.Rad2Deg;
                    }
                    GameObject projectileObject = this.m_bulletBank.CreateProjectileFromBank(this.ShootPoint.transform.position, fireAngle, this.BulletName, null, false, true, false);
                    // Listeners receive the shoot point's name as the source.
                    if (this.m_bulletBank.OnProjectileCreatedWithSource != null)
                    {
                        this.m_bulletBank.OnProjectileCreatedWithSource(this.ShootPoint.transform.name, projectileObject.GetComponent<Projectile>());
                    }
                    ArcProjectile arcProjectile = projectileObject.GetComponent<ArcProjectile>();
                    if (arcProjectile)
                    {
                        // Arc projectiles retune their speed to land on the chosen target center.
                        arcProjectile.AdjustSpeedToHit(targetCenter);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when ClearGoop is on and the actor has a rigidbody; true registers a circle,
        /// false deregisters the stored handle and resets it to -1.
        /// </summary>
        private void SetGoopClearing(bool value)
        {
            if (this.ClearGoop && this.m_aiActor && this.m_aiActor.specRigidbody)
            {
                if (value)
                {
                    this.m_goopExceptionId = DeadlyDeadlyGoopManager.RegisterUngoopableCircle(this.m_aiActor.specRigidbody.UnitCenter, this.ClearGoopRadius);
                }
                else
                {
                    if (this.m_goopExceptionId != -1)
                    {
                        DeadlyDeadlyGoopManager.DeregisterUngoopableCircle(this.m_goopExceptionId);
                        this.m_goopExceptionId = -1;
                    }
                    else
                    {
                        this.m_goopExceptionId = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Single bullets count as ended at once, so Firing moves on in the next update unless a
        /// one-shot animation is still playing.
        /// </summary>
        public bool IsBulletScriptEnded
        {
            get
            {
                bool result;
                if (this.IsBulletScript)
                {
                    result = this.m_bulletSource.IsEnded;
                }
                else
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Charge entry plays ChargeVfx, stops movement for Charge and resets the timer; tell entry
        /// plays TellVfx, stops for Tell or TellOnly and clears the aim lock. Other phases do
        /// nothing.
        /// </summary>
        private void BeginState(ShootBehavior.State state)
        {
            if (state != ShootBehavior.State.WaitingForCharge)
            {
                if (state == ShootBehavior.State.WaitingForTell)
                {
                    if (this.UseVfx)
                    {
                        if (!string.IsNullOrEmpty(this.TellVfx))
                        {
                            this.m_aiAnimator.PlayVfx(this.TellVfx, null, null, null);
                        }
                    }
                    if (this.StopDuring == ShootBehavior.StopType.Tell || this.StopDuring == ShootBehavior.StopType.TellOnly)
                    {
                        this.StopMoving();
                    }
                    this.m_isAimLocked = false;
                }
            }
            else
            {
                if (this.UseVfx)
                {
                    if (!string.IsNullOrEmpty(this.ChargeVfx))
                    {
                        this.m_aiAnimator.PlayVfx(this.ChargeVfx, null, null, null);
                    }
                }
                if (this.StopDuring == ShootBehavior.StopType.Charge)
                {
                    this.StopMoving();
                }
                this.m_chargeTimer = this.ChargeTime;
            }
        }

        /// <summary>
        /// Stops the vfx of the phase being left; leaving the tell also reapplies override
        /// animations and ends the tell animation when OverrideBaseAnims is on.
        /// </summary>
        private void EndState(ShootBehavior.State state)
        {
            if (state != ShootBehavior.State.WaitingForCharge)
            {
                if (state != ShootBehavior.State.WaitingForTell)
                {
                    if (state == ShootBehavior.State.Firing)
                    {
                        if (this.UseVfx)
                        {
                            if (!string.IsNullOrEmpty(this.FireVfx))
                            {
                                this.m_aiAnimator.StopVfx(this.FireVfx);
                            }
                        }
                    }
                }
                else
                {
                    if (this.UseVfx)
                    {
                        if (!string.IsNullOrEmpty(this.TellVfx))
                        {
                            this.m_aiAnimator.StopVfx(this.TellVfx);
                        }
                    }
                    if (this.OverrideBaseAnims)
                    {
                        if (!string.IsNullOrEmpty(this.OverrideIdleAnim))
                        {
                            this.m_aiAnimator.OverrideIdleAnimation = this.OverrideIdleAnim;
                        }
                        if (!string.IsNullOrEmpty(this.OverrideMoveAnim))
                        {
                            this.m_aiAnimator.OverrideMoveAnimation = this.OverrideMoveAnim;
                        }
                        if (!string.IsNullOrEmpty(this.TellAnimation))
                        {
                            this.m_aiAnimator.EndAnimationIf(this.TellAnimation);
                        }
                    }
                }
            }
            else
            {
                if (this.UseVfx)
                {
                    if (!string.IsNullOrEmpty(this.ChargeVfx))
                    {
                        this.m_aiAnimator.StopVfx(this.ChargeVfx);
                    }
                }
            }
        }

        /// <summary>
        /// Handles events from both the base and child sprite animators.
        /// </summary>
        private void AnimEventTriggered(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip, int frameNum)
        {
            tk2dSpriteAnimationFrame frame = clip.GetFrame(frameNum);
            // Events fire only during the tell, or also while Firing when MultipleFireEvents
            // allows repeats.
            bool canFire = this.state == ShootBehavior.State.WaitingForTell;
            if (this.MultipleFireEvents)
            {
                canFire |= (this.state == ShootBehavior.State.Firing);
            }
            if (canFire && frame.eventInfo == "fire")
            {
                this.Fire();
            }
            // "stopAiming" freezes tell aiming only when both facing options are on.
            if (this.LockFacingDirection && this.ContinueAimingDuringTell && frame.eventInfo == "stopAiming")
            {
                this.m_isAimLocked = true;
            }
        }
    }
}
