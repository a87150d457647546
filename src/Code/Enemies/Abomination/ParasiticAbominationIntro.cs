/*
 * The Parasitic Abomination's part in its boss intro, beside the GenericIntroDoer that runs it.
 * The eyes are separate sprites with their own animators: they are shown when the player walks
 * in and keep animating while the intro plays.
 */
using System.Collections.Generic;
using ExpandBosses.Code.Enemies.Abomination;

namespace ExpandBosses
{
    public class ParasiticAbominationIntro : SpecificIntroDoer
    {
        public ParasiticAbomination.AbominationBehaviour abominationBehaviour;

        public override void PlayerWalkedIn(PlayerController player, List<tk2dSpriteAnimator> animators)
        {
            base.PlayerWalkedIn(player, animators);
            foreach (AbominationPart part in abominationBehaviour.BodyParts)
            {
                part.bodyPart.Render = true;
                part.animator.AnimateDuringBossIntros = true;
            }
        }

        public override void StartIntro(List<tk2dSpriteAnimator> animators)
        {
            base.StartIntro(animators);
            foreach (AbominationPart part in abominationBehaviour.BodyParts)
            {
                animators.Add(part.animator);
            }
        }
    }
}
