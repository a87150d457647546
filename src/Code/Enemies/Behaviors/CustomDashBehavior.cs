/*
 * The game's dash attack, made to dash AmountOfDashes times in a row before it ends. Each dash
 * after the first starts as soon as the previous one finishes, with its own direction and, when
 * fireAtDashStart is set, its own bullet script.
 */
using UnityEngine;

namespace ExpandBosses
{
    public class CustomDashBehavior : DashBehavior
    {
        public int AmountOfDashes = 1;

        private int m_dashesLeft;

        public override BehaviorResult Update()
        {
            BehaviorResult result = base.Update();
            if (result != BehaviorResult.Continue)
            {
                m_dashesLeft = AmountOfDashes - 1;
            }
            return result;
        }

        public override ContinuousBehaviorResult ContinuousUpdate()
        {
            ContinuousBehaviorResult result = base.ContinuousUpdate();
            if (result == ContinuousBehaviorResult.Finished && m_dashesLeft > 0)
            {
                m_dashesLeft--;
                StartDash();
                return ContinuousBehaviorResult.Continue;
            }
            return result;
        }
    }
}
