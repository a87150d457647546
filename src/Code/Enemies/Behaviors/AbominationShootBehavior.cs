using System;
using FullInspector;
using UnityEngine;
using ExpandTheGungeon;
using Dungeonator;
using ExpandBosses.Code.Enemies.Abomination;

namespace ExpandBosses.Code.Enemies.Behaviors
{
    public class AbominationShootBehavior : BasicAttackBehavior
    {
        public bool requiresPart = true;
        public float MoveSpeedModifier = 1f;
        public bool RequiresTarget = true;
		
		public AbominationPart Part;

        private SpeculativeRigidbody m_specRigidbody;
        private AIBulletBank m_bulletBank;
        private BulletScriptSource m_bulletSource;

        [InspectorShowIf("ShowBulletScript")]
        public BulletScriptSelector BulletScript;
        [InspectorShowIf("ShowBulletName")]
        public string BulletName;
        [InspectorShowIf("IsSingleBullet")]
        public float LeadAmount;
        public ShootBehavior.StopType StopDuring;
        [InspectorShowIf("ShowImmobileDuringStop")]
        public bool ImmobileDuringStop;

        public bool LockFacingDirection;
        [InspectorIndent, InspectorShowIf("LockFacingDirection")]
        public bool ContinueAimingDuringTell;
        [InspectorIndent, InspectorShowIf("LockFacingDirection")]
        public bool ReaimOnFire;

        public bool MultipleFireEvents;
        public bool PreventTargetSwitching;
        public bool Uninterruptible;
        [InspectorShowIf("ShowBulletName")]
        public bool ShouldOverrideFireDirection;
        [InspectorIndent, InspectorShowIf("ShowOverrideFireDirection")]
        public float OverrideFireDirection;
        public bool ClearGoop;
        [InspectorIndent, InspectorShowIf("ClearGoop")]
        public float ClearGoopRadius = 2f;

        [InspectorCategory("Visuals")]
        public AIAnimator SpecifyAiAnimator;
        [InspectorCategory("Visuals")]
        public string ChargeAnimation;
        [InspectorCategory("Visuals"), InspectorShowIf("ShowChargeTime")]
        public float ChargeTime;
        [InspectorCategory("Visuals")]
        public string TellAnimation;
        [InspectorCategory("Visuals")]
        public string FireAnimation;
        [InspectorCategory("Visuals")]
        public string PostFireAnimation;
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
        [InspectorShowIf("UseVfx"), InspectorIndent, InspectorCategory("Visuals")]
        public string Vfx;

        [InspectorCategory("Visuals")]
        public bool HideGun = true;
        [InspectorCategory("Visuals")]
        public GameObject[] EnabledDuringAttack;

        private float m_chargeTimer;
        private bool m_beganInactive;
        private bool m_isAimLocked;
        private int m_goopExceptionId = -1;

        private float m_cachedMovementSpeed;
        private Vector2 m_cachedTargetCenter;
		
		public ParasiticAbomination.AbominationBehaviour abominationBehaviour;

        public GameObject ShootPoint;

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

        public abstract class FiringAreaStyle
        {
            public ShootBehavior.TargetAreaOrigin targetAreaOrigin;
            public abstract bool TargetInFiringArea(Vector2 origin, Vector2 targetCenter);
            public abstract void DrawDebugLines(Vector2 origin, Vector2 targetCenter, AIActor actor);
        }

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
                BasicAttackBehavior.m_arcCount++;
            }
        }

        public class RectFiringArea : ShootBehavior.FiringAreaStyle
        {
            public Vector2 AreaOriginOffset;
            public Vector2 AreaDimensions;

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
                origin += offset;
            }
        }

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
                spriteAnimator.AnimationEventTriggered = (Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int>)Delegate.Combine(spriteAnimator.AnimationEventTriggered, new Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int>(this.AnimEventTriggered));
                if (this.m_aiAnimator.ChildAnimator)
                {
                    tk2dSpriteAnimator spriteAnimator2 = this.m_aiAnimator.ChildAnimator.spriteAnimator;
                    spriteAnimator2.AnimationEventTriggered = (Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int>)Delegate.Combine(spriteAnimator2.AnimationEventTriggered, new Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int>(this.AnimEventTriggered));
                }
            }
			this.abominationBehaviour = m_aiActor.GetComponent<ParasiticAbomination.AbominationBehaviour>();
        }

        public override void Upkeep()
        {
            base.Upkeep();
            if (this.state == ShootBehavior.State.WaitingForCharge)
            {
                this.DecrementTimer(ref this.m_chargeTimer, false);
            }
        }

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
            BehaviorResult behaviorResult = base.Update();
            bool flag = behaviorResult != BehaviorResult.Continue;
            BehaviorResult result;
            if (flag)
            {
                result = behaviorResult;
            }
            else
            {
                bool flag2 = !this.IsReady();
                if (flag2)
                {
                    result = BehaviorResult.Continue;
                }
                else
                {
                    bool flag3 = this.RequiresTarget && this.m_behaviorSpeculator.TargetRigidbody == null;
                    if (flag3)
                    {
                        result = BehaviorResult.Continue;
                    }
                    else
                    {
                        bool useVfx = this.UseVfx;
                        if (useVfx)
                        {
                            bool flag4 = !string.IsNullOrEmpty(this.Vfx);
                            if (flag4)
                            {
                                this.m_aiAnimator.PlayVfx(this.Vfx, null, null, null);
                            }
                        }
                        bool activeSelf = this.m_gameObject.activeSelf;
                        if (!activeSelf)
                        {
                            this.m_gameObject.SetActive(true);
                            this.m_beganInactive = true;
                        }
                        bool flag5 = this.m_behaviorSpeculator.TargetRigidbody;
                        if (flag5)
                        {
                            this.m_cachedTargetCenter = this.m_behaviorSpeculator.TargetRigidbody.GetUnitCenter(ColliderType.HitBox);
                        }
                        bool clearGoop = this.ClearGoop;
                        if (clearGoop)
                        {
                            this.SetGoopClearing(true);
                        }
                        this.state = ShootBehavior.State.Idle;
                        bool isNullOrEmpty = string.IsNullOrEmpty(this.ChargeAnimation);
                        if (isNullOrEmpty)
                        {
                            bool isNullOrEmpty2 = string.IsNullOrEmpty(this.TellAnimation);
                            if (isNullOrEmpty2)
                            {
                                this.Fire();
                            }
                            else
                            {
                                bool flag6 = !string.IsNullOrEmpty(this.TellAnimation);
                                if (flag6)
                                {
                                    this.m_aiAnimator.PlayUntilCancelled(this.TellAnimation, true, null, -1f, false);
                                }
                                else
                                {
                                    this.m_aiAnimator.PlayUntilFinished(this.TellAnimation, true, null, -1f, false);
                                }
                                this.state = ShootBehavior.State.WaitingForTell;
                                bool flag7 = this.HideGun && this.m_aiShooter;
                                if (flag7)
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
                        bool flag8 = this.MoveSpeedModifier != 1f;
                        if (flag8)
                        {
                            this.m_cachedMovementSpeed = this.m_aiActor.MovementSpeed;
                            this.m_aiActor.MovementSpeed *= this.MoveSpeedModifier;
                        }
                        bool lockFacingDirection = this.LockFacingDirection;
                        if (lockFacingDirection)
                        {
                            this.m_aiAnimator.FacingDirection = (this.m_behaviorSpeculator.TargetRigidbody.GetUnitCenter(ColliderType.HitBox) - this.m_specRigidbody.GetUnitCenter(ColliderType.HitBox)).ToAngle();
                            this.m_aiAnimator.LockFacingDirection = true;
                        }
                        bool preventTargetSwitching = this.PreventTargetSwitching;
                        if (preventTargetSwitching)
                        {
                            bool flag9 = this.m_aiActor;
                            if (flag9)
                            {
                                this.m_aiActor.SuppressTargetSwitch = true;
                            }
                        }
                        this.m_updateEveryFrame = true;
                        bool overrideBaseAnims = this.OverrideBaseAnims;
                        if (overrideBaseAnims)
                        {
                            bool flag10 = this.m_aiAnimator;
                            if (flag10)
                            {
                                bool flag11 = !string.IsNullOrEmpty(this.OverrideIdleAnim);
                                if (flag11)
                                {
                                    this.m_aiAnimator.OverrideIdleAnimation = this.OverrideIdleAnim;
                                }
                                bool flag12 = !string.IsNullOrEmpty(this.OverrideMoveAnim);
                                if (flag12)
                                {
                                    this.m_aiAnimator.OverrideMoveAnimation = this.OverrideMoveAnim;
                                }
                            }
                        }
                        bool flag13 = this.StopDuring == ShootBehavior.StopType.None || this.StopDuring == ShootBehavior.StopType.TellOnly;
                        if (flag13)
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
            bool flag = this.m_behaviorSpeculator.TargetRigidbody;
            if (flag)
            {
                this.m_cachedTargetCenter = this.m_behaviorSpeculator.TargetRigidbody.GetUnitCenter(ColliderType.HitBox);
            }
            bool flag2 = this.state == ShootBehavior.State.WaitingForCharge;
            ContinuousBehaviorResult result;
            if (flag2)
            {
                bool flag3 = (this.ChargeTime > 0f && this.m_chargeTimer <= 0f) || (this.ChargeTime <= 0f && !this.m_aiAnimator.IsPlaying(this.ChargeAnimation));
                if (flag3)
                {
                    bool flag4 = !string.IsNullOrEmpty(this.TellAnimation);
                    if (flag4)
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
                bool flag5 = this.state == ShootBehavior.State.WaitingForTell;
                if (flag5)
                {
                    bool flag6 = this.LockFacingDirection && this.ContinueAimingDuringTell && !this.m_isAimLocked && this.m_behaviorSpeculator.TargetRigidbody;
                    if (flag6)
                    {
                        this.m_aiAnimator.FacingDirection = (this.m_behaviorSpeculator.TargetRigidbody.GetUnitCenter(ColliderType.HitBox) - this.m_specRigidbody.GetUnitCenter(ColliderType.HitBox)).ToAngle();
                    }
                    bool flag7 = !this.m_aiAnimator.IsPlaying(this.TellAnimation);
                    if (flag7)
                    {
                        this.Fire();
                    }
                    result = ContinuousBehaviorResult.Continue;
                }
                else
                {
                    bool flag8 = this.state == ShootBehavior.State.Firing;
                    if (flag8)
                    {
                        bool isBulletScriptEnded = this.IsBulletScriptEnded;
                        if (isBulletScriptEnded)
                        {
                            bool flag9 = !string.IsNullOrEmpty(this.TellAnimation) && this.m_aiAnimator.IsPlaying(this.TellAnimation);
                            tk2dSpriteAnimationClip.WrapMode wrapMode;
                            if (flag9 && this.m_aiAnimator.GetWrapType(this.TellAnimation, out wrapMode) && wrapMode == tk2dSpriteAnimationClip.WrapMode.Once)
                            {
                                result = ContinuousBehaviorResult.Continue;
                                return result;
                            }
                            bool flag10 = !string.IsNullOrEmpty(this.FireAnimation) && this.m_aiAnimator.IsPlaying(this.FireAnimation) && this.m_aiAnimator.GetWrapType(this.FireAnimation, out wrapMode) && wrapMode == tk2dSpriteAnimationClip.WrapMode.Once;
                            if (flag10)
                            {
                                result = ContinuousBehaviorResult.Continue;
                            }
                            else
                            {
                                bool flag11 = !string.IsNullOrEmpty(this.PostFireAnimation);
                                if (flag11)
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
                        bool flag12 = this.state == ShootBehavior.State.WaitingForPostAnim;
                        if (flag12)
                        {
                            bool flag13 = !this.m_aiAnimator.IsPlaying(this.PostFireAnimation);
                            if (flag13)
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
                            result = ContinuousBehaviorResult.Finished;
                        }
                    }
                }
            }
            return result;
        }

        public override void EndContinuousUpdate()
        {
            base.EndContinuousUpdate();
            this.CeaseFire();
            bool clearGoop = this.ClearGoop;
            if (clearGoop)
            {
                this.SetGoopClearing(false);
            }
            bool flag = this.HideGun && this.m_aiShooter;
            if (flag)
            {
                this.m_aiShooter.ToggleGunAndHandRenderers(true, "ShootBulletScript");
            }
            bool flag2 = !string.IsNullOrEmpty(this.ChargeAnimation);
            if (flag2)
            {
                this.m_aiAnimator.EndAnimationIf(this.ChargeAnimation);
            }
            bool flag3 = !string.IsNullOrEmpty(this.TellAnimation);
            if (flag3)
            {
                this.m_aiAnimator.EndAnimationIf(this.TellAnimation);
            }
            bool flag4 = !string.IsNullOrEmpty(this.FireAnimation);
            if (flag4)
            {
                this.m_aiAnimator.EndAnimationIf(this.FireAnimation);
            }
            bool useVfx = this.UseVfx;
            if (useVfx)
            {
                bool flag5 = !string.IsNullOrEmpty(this.Vfx);
                if (flag5)
                {
                    this.m_aiAnimator.StopVfx(this.Vfx);
                }
                bool flag6 = !string.IsNullOrEmpty(this.ChargeVfx);
                if (flag6)
                {
                    this.m_aiAnimator.StopVfx(this.ChargeVfx);
                }
                bool flag7 = !string.IsNullOrEmpty(this.TellVfx);
                if (flag7)
                {
                    this.m_aiAnimator.StopVfx(this.TellVfx);
                }
                bool flag8 = !string.IsNullOrEmpty(this.FireVfx);
                if (flag8)
                {
                    this.m_aiAnimator.StopVfx(this.FireVfx);
                }
            }
            bool flag9 = this.EnabledDuringAttack != null;
            if (flag9)
            {
                for (int i = 0; i < this.EnabledDuringAttack.Length; i++)
                {
                    this.EnabledDuringAttack[i].SetActive(false);
                }
            }
            bool beganInactive = this.m_beganInactive;
            if (beganInactive)
            {
                this.m_gameObject.SetActive(false);
                this.m_beganInactive = false;
            }
            bool flag10 = this.MoveSpeedModifier != 1f;
            if (flag10)
            {
                this.m_aiActor.MovementSpeed = this.m_cachedMovementSpeed;
            }
            bool stopDuring = this.StopDuring == ShootBehavior.StopType.TellOnly;
            if (stopDuring)
            {
                this.m_behaviorSpeculator.PreventMovement = false;
            }
            bool flag11 = this.m_aiActor && this.StopDuring != ShootBehavior.StopType.None && this.ImmobileDuringStop;
            if (flag11)
            {
                this.m_aiActor.knockbackDoer.SetImmobile(false, "ShootBulletScript");
            }
            bool lockFacingDirection = this.LockFacingDirection;
            if (lockFacingDirection)
            {
                this.m_aiAnimator.LockFacingDirection = false;
            }
            bool preventTargetSwitching = this.PreventTargetSwitching;
            if (preventTargetSwitching)
            {
                bool flag12 = this.m_aiActor;
                if (flag12)
                {
                    this.m_aiActor.SuppressTargetSwitch = false;
                }
            }
            bool overrideBaseAnims = this.OverrideBaseAnims;
            if (overrideBaseAnims)
            {
                bool flag13 = this.m_aiAnimator;
                if (flag13)
                {
                    bool flag14 = !string.IsNullOrEmpty(this.OverrideIdleAnim);
                    if (flag14)
                    {
                        this.m_aiAnimator.OverrideIdleAnimation = null;
                    }
                    bool flag15 = !string.IsNullOrEmpty(this.OverrideMoveAnim);
                    if (flag15)
                    {
                        this.m_aiAnimator.OverrideMoveAnimation = null;
                    }
                }
            }
            this.m_updateEveryFrame = false;
            this.state = ShootBehavior.State.Idle;
            this.UpdateCooldowns();
        }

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

        private void Fire()
        {
            bool flag = this.LockFacingDirection && this.ReaimOnFire && this.m_behaviorSpeculator.TargetRigidbody;
            if (flag)
            {
                this.m_aiAnimator.FacingDirection = (this.m_behaviorSpeculator.TargetRigidbody.GetUnitCenter(ColliderType.HitBox) - this.m_specRigidbody.GetUnitCenter(ColliderType.HitBox)).ToAngle();
            }
            bool flag2 = !string.IsNullOrEmpty(this.FireAnimation);
            if (flag2)
            {
                this.m_aiAnimator.EndAnimation();
                this.m_aiAnimator.PlayUntilFinished(this.FireAnimation, false, null, -1f, false);
				if (Part != null)
				{
					if (requiresPart == true && !Part.Dead)
					{
						this.Part.aIAnimator.PlayUntilFinished(this.Part.AttackAnimation, false, null, -1f, false);
					}
				}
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
            bool useVfx = this.UseVfx;
            if (useVfx)
            {
                bool flag3 = !string.IsNullOrEmpty(this.FireVfx);
                if (flag3)
                {
                    this.m_aiAnimator.PlayVfx(this.FireVfx, null, null, null);
                }
            }
            this.SpawnProjectiles();
            bool flag4 = this.EnabledDuringAttack != null;
            if (flag4)
            {
                for (int i = 0; i < this.EnabledDuringAttack.Length; i++)
                {
                    this.EnabledDuringAttack[i].SetActive(true);
                }
            }
            bool flag5 = this.StopDuring == ShootBehavior.StopType.TellOnly;
            if (flag5)
            {
                this.m_behaviorSpeculator.PreventMovement = false;
                bool flag6 = this.m_aiActor && this.ImmobileDuringStop;
                if (flag6)
                {
                    this.m_aiActor.knockbackDoer.SetImmobile(false, "ShootBulletScript");
                }
            }
            else
            {
                bool flag7 = this.StopDuring != ShootBehavior.StopType.None;
                if (flag7)
                {
                    this.StopMoving();
                }
            }
            this.state = ShootBehavior.State.Firing;
            bool flag8 = this.HideGun && this.m_aiShooter;
            if (flag8)
            {
                this.m_aiShooter.ToggleGunAndHandRenderers(false, "ShootBulletScript");
            }
        }

        private void CeaseFire()
        {
            bool flag = this.IsBulletScript && this.m_bulletSource && !this.m_bulletSource.IsEnded;
            if (flag)
            {
                this.m_bulletSource.ForceStop();
            }
        }

        private void StopMoving()
        {
            bool flag = !this.m_aiActor;
            if (!flag)
            {
                this.m_aiActor.ClearPath();
                bool flag2 = this.StopDuring == ShootBehavior.StopType.TellOnly;
                if (flag2)
                {
                    this.m_behaviorSpeculator.PreventMovement = true;
                }
                bool immobileDuringStop = this.ImmobileDuringStop;
                if (immobileDuringStop)
                {
                    this.m_aiActor.knockbackDoer.SetImmobile(true, "ShootBulletScript");
                }
            }
        }

        public override Vector2 GetOrigin(ShootBehavior.TargetAreaOrigin origin)
        {
            bool flag = origin == ShootBehavior.TargetAreaOrigin.ShootPoint;
            Vector2 result;
            if (flag)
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
            bool isBulletScript = this.IsBulletScript;
            if (isBulletScript)
            {
                bool flag = !this.m_bulletSource;
                if (flag)
                {
                    this.m_bulletSource = this.ShootPoint.GetOrAddComponent<BulletScriptSource>();
                }
                this.m_bulletSource.BulletManager = this.m_bulletBank;
                this.m_bulletSource.BulletScript = this.BulletScript;
                this.m_bulletSource.Initialize();
            }
            else
            {
                bool isSingleBullet = this.IsSingleBullet;
                if (isSingleBullet)
                {
                    AIBulletBank.Entry bullet = this.m_bulletBank.GetBullet(this.BulletName);
                    GameObject bulletObject = bullet.BulletObject;
                    Vector2 vector = this.m_cachedTargetCenter;
                    bool flag2 = this.m_behaviorSpeculator.TargetRigidbody;
                    if (flag2)
                    {
                        vector = this.m_behaviorSpeculator.TargetRigidbody.GetUnitCenter(ColliderType.HitBox);
                    }
                    float num;
                    bool shouldOverrideFireDirection = this.ShouldOverrideFireDirection;
                    if (shouldOverrideFireDirection)
                    {
                        num = this.OverrideFireDirection;
                    }
                    else
                    {
                        bool flag3 = this.LeadAmount > 0f;
                        if (flag3)
                        {
                            Vector2 origin = this.ShootPoint.transform.position;
                            float? projSpeed = (!bullet.OverrideProjectile) ? null : new float?(bullet.ProjectileData.speed);
                            Projectile component = bulletObject.GetComponent<Projectile>();
                            Vector2 predictedTargetPosition = component.GetPredictedTargetPosition(vector, this.m_behaviorSpeculator.TargetVelocity, new Vector2?(origin), projSpeed);
                            vector = Vector2.Lerp(vector, predictedTargetPosition, this.LeadAmount);
                        }
                        Vector2 vector2 = vector - (Vector2)this.ShootPoint.transform.position;
                        num = Mathf.Atan2(vector2.y, vector2.x) * 57.29578f;
                    }
                    GameObject bullet2 = this.m_bulletBank.CreateProjectileFromBank(this.ShootPoint.transform.position, num, this.BulletName, null, false, true, false);
                    bool flag4 = this.m_bulletBank.OnProjectileCreatedWithSource != null;
                    if (flag4)
                    {
                        this.m_bulletBank.OnProjectileCreatedWithSource(this.ShootPoint.transform.name, bullet2.GetComponent<Projectile>());
                    }
                    ArcProjectile component2 = bullet2.GetComponent<ArcProjectile>();
                    bool flag5 = component2;
                    if (flag5)
                    {
                        component2.AdjustSpeedToHit(vector);
                    }
                }
            }
        }

        private void SetGoopClearing(bool value)
        {
            bool flag = !this.ClearGoop || !this.m_aiActor || !this.m_aiActor.specRigidbody;
            if (!flag)
            {
                if (value)
                {
                    this.m_goopExceptionId = DeadlyDeadlyGoopManager.RegisterUngoopableCircle(this.m_aiActor.specRigidbody.UnitCenter, this.ClearGoopRadius);
                }
                else
                {
                    bool flag2 = this.m_goopExceptionId != -1;
                    if (flag2)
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

        public bool IsBulletScriptEnded
        {
            get
            {
                bool flag = this.IsBulletScript;
                bool result;
                if (flag)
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

        private void BeginState(ShootBehavior.State state)
        {
            if (state != ShootBehavior.State.WaitingForCharge)
            {
                if (state == ShootBehavior.State.WaitingForTell)
                {
                    bool useVfx = this.UseVfx;
                    if (useVfx)
                    {
                        bool flag = !string.IsNullOrEmpty(this.TellVfx);
                        if (flag)
                        {
                            this.m_aiAnimator.PlayVfx(this.TellVfx, null, null, null);
                        }
                    }
                    bool flag2 = this.StopDuring == ShootBehavior.StopType.Tell || this.StopDuring == ShootBehavior.StopType.TellOnly;
                    if (flag2)
                    {
                        this.StopMoving();
                    }
                    this.m_isAimLocked = false;
                }
            }
            else
            {
                bool useVfx2 = this.UseVfx;
                if (useVfx2)
                {
                    bool flag3 = !string.IsNullOrEmpty(this.ChargeVfx);
                    if (flag3)
                    {
                        this.m_aiAnimator.PlayVfx(this.ChargeVfx, null, null, null);
                    }
                }
                bool flag4 = this.StopDuring == ShootBehavior.StopType.Charge;
                if (flag4)
                {
                    this.StopMoving();
                }
                this.m_chargeTimer = this.ChargeTime;
            }
        }

        private void EndState(ShootBehavior.State state)
        {
            if (state != ShootBehavior.State.WaitingForCharge)
            {
                if (state != ShootBehavior.State.WaitingForTell)
                {
                    if (state == ShootBehavior.State.Firing)
                    {
                        bool useVfx = this.UseVfx;
                        if (useVfx)
                        {
                            bool flag = !string.IsNullOrEmpty(this.FireVfx);
                            if (flag)
                            {
                                this.m_aiAnimator.StopVfx(this.FireVfx);
                            }
                        }
                    }
                }
                else
                {
                    bool useVfx2 = this.UseVfx;
                    if (useVfx2)
                    {
                        bool flag2 = !string.IsNullOrEmpty(this.TellVfx);
                        if (flag2)
                        {
                            this.m_aiAnimator.StopVfx(this.TellVfx);
                        }
                    }
                    bool overrideBaseAnims = this.OverrideBaseAnims;
                    if (overrideBaseAnims)
                    {
                        bool flag3 = !string.IsNullOrEmpty(this.OverrideIdleAnim);
                        if (flag3)
                        {
                            this.m_aiAnimator.OverrideIdleAnimation = this.OverrideIdleAnim;
                        }
                        bool flag4 = !string.IsNullOrEmpty(this.OverrideMoveAnim);
                        if (flag4)
                        {
                            this.m_aiAnimator.OverrideMoveAnimation = this.OverrideMoveAnim;
                        }
                        bool flag5 = !string.IsNullOrEmpty(this.TellAnimation);
                        if (flag5)
                        {
                            this.m_aiAnimator.EndAnimationIf(this.TellAnimation);
                        }
                    }
                }
            }
            else
            {
                bool useVfx3 = this.UseVfx;
                if (useVfx3)
                {
                    bool flag6 = !string.IsNullOrEmpty(this.ChargeVfx);
                    if (flag6)
                    {
                        this.m_aiAnimator.StopVfx(this.ChargeVfx);
                    }
                }
            }
        }

        private void AnimEventTriggered(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip, int frameNum)
        {
            tk2dSpriteAnimationFrame frame = clip.GetFrame(frameNum);
            bool flag = this.state == ShootBehavior.State.WaitingForTell;
            if (this.MultipleFireEvents)
            {
                flag |= (this.state == ShootBehavior.State.Firing);
            }
            bool flag2 = flag && frame.eventInfo == "fire";
            if (flag2)
            {
                this.Fire();
            }
            bool flag3 = this.LockFacingDirection && this.ContinueAimingDuringTell && frame.eventInfo == "stopAiming";
            if (flag3)
            {
                this.m_isAimLocked = true;
            }
        }
    }
}
