/*
 * Hides an actor and makes it immune to damage and player collisions for 1.5 seconds after
 * spawning. It then shows the actor, restores damage and collisions, enables its behaviors and
 * marks it engaged. StartIntro runs the intro only once: m_isStarted blocks the calls from Awake
 * or Start after the first, as well as the call at the end of DoIntro. IsFinished turns true only
 * when the coroutine completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Brave.BulletScript;

namespace ExpandBosses
{
	public class DefaultSpawnEngage : CustomEngageDoer
	{
		public void Awake()
		{
			this.StartIntro();
		}

		public void Start()
		{
			this.StartIntro();
		}

		public void Update()
		{
		}

		public override void StartIntro()
		{
			if (this.m_isFinished || this.m_isStarted)
			{
				return;
			}
			this.m_isStarted = true;
			base.StartCoroutine(this.DoIntro());
		}

		private IEnumerator DoIntro()
		{
			this.m_isFinished = false;
			// Everything is switched off first and the state set to Awakening; then only the parts
			// needed during the hidden wait are switched back on.
			aiActor.enabled = false;
			behaviorSpeculator.enabled = false;
			aiActor.ToggleRenderers(false);
			specRigidbody.enabled = false;
			aiActor.IsGone = true;
			aiActor.ToggleRenderers(false);
			aiActor.State = AIActor.ActorState.Awakening;
			if (aiShooter)
			{
				aiShooter.ToggleGunAndHandRenderers(false, "DefaultSpawnToggle");
			}
			aiActor.healthHaver.PreventAllDamage = true;
			aiActor.enabled = true;
			specRigidbody.enabled = true;
			aiActor.IsGone = false;
			aiActor.IgnoreForRoomClear = false;
			aiActor.ToggleRenderers(true);
			// The renderers are toggled on, but the main renderer stays off, so the sprite remains
			// invisible during the wait.
			aiActor.renderer.enabled = false;
			aiActor.State = AIActor.ActorState.Awakening;
			// The player collider and hitbox layers are ignored during the wait; the same mask is
			// removed from the ignore list afterwards.
			int playerMask = CollisionMask.LayerToMask(CollisionLayer.PlayerCollider, CollisionLayer.PlayerHitBox);
			aiActor.specRigidbody.AddCollisionLayerIgnoreOverride(playerMask);
			behaviorSpeculator.enabled = false;
			if (aiShooter)
			{
				aiShooter.ToggleGunAndHandRenderers(false, "DefaultSpawnToggle");
			}
			if (aiShooter)
			{
				aiShooter.ToggleGunAndHandRenderers(true, "DefaultSpawnToggle");
			}
			yield return new WaitForSeconds(1.5f);
			aiActor.healthHaver.PreventAllDamage = false;
			behaviorSpeculator.enabled = true;
			aiActor.renderer.enabled = true;
			aiActor.specRigidbody.RemoveCollisionLayerIgnoreOverride(playerMask);
			aiActor.HasBeenEngaged = true;
			aiActor.State = AIActor.ActorState.Normal;
			this.StartIntro();
			this.m_isFinished = true;
		}

		public override bool IsFinished
		{
			get
			{
				return this.m_isFinished;
			}
		}

		private bool m_isFinished;

		private bool m_isStarted;
	}
}
