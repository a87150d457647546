// Stand-in for Alexandria, the modding helper library: its helpers that build enemies (Alexandria.EnemyAPI).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alexandria.EnemyAPI
{
    public static class EnemyBuildingTools
    {
        /// <summary>Adds (or replaces) a named directional animation on the animator.</summary>
        public static void AddNewDirectionAnimation(this AIAnimator animator, string prefix, string[] animNames, DirectionalAnimation.FlipType[] flipType, DirectionalAnimation.DirectionType directionType = DirectionalAnimation.DirectionType.Single)
        {
            if (animator.OtherAnimations == null) animator.OtherAnimations = new List<AIAnimator.NamedDirectionalAnimation>();
            animator.OtherAnimations.RemoveAll(n => n != null && n.name == prefix);
            animator.OtherAnimations.Add(new AIAnimator.NamedDirectionalAnimation
            {
                name = prefix,
                anim = new DirectionalAnimation
                {
                    Type = directionType,
                    Prefix = prefix,
                    AnimNames = animNames,
                    Flipped = flipType,
                },
            });
        }

        /// <summary>Gives the actor a beam it can fire from a transform. Beams are not rebuilt: a no-op.</summary>
        public static void AddAIBeamShooter(this AIActor enemy, Transform transform, string name, Projectile beamProjectile, ProjectileModule beamModule = null, float angle = 0f)
        {
        }
    }
}
