/*
 * One eye of the Parasitic Abomination: a body part with its own rigidbody and health. Render
 * shows or hides the part together with its rigidbody, and FlashesOnHit makes the part flash red
 * when its health takes damage.
 */
using System.Collections;
using UnityEngine;

namespace ExpandBosses
{
    public class AdvancedBodyPartController : BraveBehaviour
    {
        public string Name;
        public SpeculativeRigidbody ownBody;
        public HealthHaver ownHealthHaver;
        public bool FlashesOnHit = true;

        private bool m_render = true;

        public bool Render
        {
            get
            {
                return m_render;
            }
            set
            {
                m_render = value;
                if (renderer)
                {
                    renderer.enabled = value;
                }
                if (ownBody)
                {
                    ownBody.enabled = value;
                }
            }
        }

        public void Start()
        {
            if (ownHealthHaver)
            {
                ownHealthHaver.OnDamaged += (resultValue, maxValue, damageTypes, damageCategory, damageDirection) =>
                {
                    if (FlashesOnHit && sprite)
                    {
                        StartCoroutine(Flash());
                    }
                };
            }
        }

        private IEnumerator Flash()
        {
            sprite.color = Color.red;
            yield return new WaitForSeconds(0.1f);
            sprite.color = Color.white;
        }
    }
}
