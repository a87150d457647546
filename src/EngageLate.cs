/*
 * Keeps the actor's rigidbody off while its state is anything other than Normal, then turns it on
 * once. Start records the actor's room.
 */
using System.Collections;
using ExpandBosses;
using UnityEngine;
using Dungeonator;
namespace ExpandBosses
{
    public class EngageLate : CustomEngageDoer
    {
        private bool HasEnabled;
        /// <summary>
        /// After the first switch to Normal, HasEnabled stays true. A later non-Normal state
        /// therefore still disables the rigidbody, and nothing turns it back on.
        /// </summary>
        private void Update()
        {
            if (base.aiActor.State != AIActor.ActorState.Normal)
            {
                base.specRigidbody.enabled = false;
            }
            else
            {
                if (!HasEnabled)
                {
                    HasEnabled = true;
                    base.specRigidbody.enabled = true;
                }
            }
        }

        private RoomHandler m_StartRoom;
        //Checks player room.
        private void CheckPlayerRoom()
        {
            if (GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() != null && GameManager.Instance.PrimaryPlayer.GetAbsoluteParentRoom() == this.m_StartRoom)
            {
                GameManager.Instance.StartCoroutine(LateEngage());
            }
        }

        private IEnumerator LateEngage()
        {
            // Engages the actor 0.8 seconds after the coroutine starts, without checking the
            // player's room again.
            yield return new WaitForSeconds(0.8f);
            aiActor.HasBeenEngaged = true;
        }


        private void Start()
        {
            HasEnabled = false;
            m_StartRoom = base.aiActor.GetAbsoluteParentRoom();
        }
    }
}
