/*
 * MonoBehaviour whose only member is a public tk2dSpriteAnimator reference.
 */
using Alexandria.ItemAPI;
using UnityEngine;
using BepInEx;
using Dungeonator;

namespace ExpandBosses.Code.Objects
{
    public class CampfireController : MonoBehaviour
    {
        public tk2dSpriteAnimator Fire;
    }
}
