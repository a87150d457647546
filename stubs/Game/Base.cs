// Stand-in for the game's own assembly: the base of its behaviours, and the namespaces that
// hold nothing the plug-in calls. The rest of the game is split by area beside this file.
using System;
using UnityEngine;

/// <summary>
/// The game's base behaviour: shortcuts to the sibling components of its object, found on first use
/// and settable.
/// </summary>
public class BraveBehaviour : MonoBehaviour
{
    public AIActor aiActor { get { return m_aiActor ? m_aiActor : (m_aiActor = GetComponent<AIActor>()); } set { m_aiActor = value; } }
    AIActor m_aiActor;
    public GameActor gameActor { get { return m_gameActor ? m_gameActor : (m_gameActor = GetComponent<GameActor>()); } set { m_gameActor = value; } }
    GameActor m_gameActor;
    public HealthHaver healthHaver { get { return m_healthHaver ? m_healthHaver : (m_healthHaver = GetComponent<HealthHaver>()); } set { m_healthHaver = value; } }
    HealthHaver m_healthHaver;
    public SpeculativeRigidbody specRigidbody { get { return m_specRigidbody ? m_specRigidbody : (m_specRigidbody = GetComponent<SpeculativeRigidbody>()); } set { m_specRigidbody = value; } }
    SpeculativeRigidbody m_specRigidbody;
    public tk2dBaseSprite sprite { get { return m_sprite ? m_sprite : (m_sprite = GetComponent<tk2dBaseSprite>()); } set { m_sprite = value; } }
    tk2dBaseSprite m_sprite;
    public tk2dSpriteAnimator spriteAnimator { get { return m_spriteAnimator ? m_spriteAnimator : (m_spriteAnimator = GetComponent<tk2dSpriteAnimator>()); } set { m_spriteAnimator = value; } }
    tk2dSpriteAnimator m_spriteAnimator;
    public AIAnimator aiAnimator { get { return m_aiAnimator ? m_aiAnimator : (m_aiAnimator = GetComponent<AIAnimator>()); } set { m_aiAnimator = value; } }
    AIAnimator m_aiAnimator;
    public AIShooter aiShooter { get { return m_aiShooter ? m_aiShooter : (m_aiShooter = GetComponent<AIShooter>()); } set { m_aiShooter = value; } }
    AIShooter m_aiShooter;
    public BehaviorSpeculator behaviorSpeculator { get { return m_behaviorSpeculator ? m_behaviorSpeculator : (m_behaviorSpeculator = GetComponent<BehaviorSpeculator>()); } set { m_behaviorSpeculator = value; } }
    BehaviorSpeculator m_behaviorSpeculator;
    public KnockbackDoer knockbackDoer { get { return m_knockbackDoer ? m_knockbackDoer : (m_knockbackDoer = GetComponent<KnockbackDoer>()); } set { m_knockbackDoer = value; } }
    KnockbackDoer m_knockbackDoer;
    public AIBulletBank bulletBank { get { return m_bulletBank ? m_bulletBank : (m_bulletBank = GetComponent<AIBulletBank>()); } set { m_bulletBank = value; } }
    AIBulletBank m_bulletBank;
    public EncounterTrackable encounterTrackable { get { return m_encounterTrackable ? m_encounterTrackable : (m_encounterTrackable = GetComponent<EncounterTrackable>()); } set { m_encounterTrackable = value; } }
    EncounterTrackable m_encounterTrackable;
    public MinorBreakable minorBreakable { get { return m_minorBreakable ? m_minorBreakable : (m_minorBreakable = GetComponent<MinorBreakable>()); } set { m_minorBreakable = value; } }
    MinorBreakable m_minorBreakable;
    public DebrisObject debris { get { return m_debris ? m_debris : (m_debris = GetComponent<DebrisObject>()); } set { m_debris = value; } }
    DebrisObject m_debris;
    public Projectile projectile { get { return m_projectile ? m_projectile : (m_projectile = GetComponent<Projectile>()); } set { m_projectile = value; } }
    Projectile m_projectile;
    public Gun gun { get { return m_gun ? m_gun : (m_gun = GetComponent<Gun>()); } set { m_gun = value; } }
    Gun m_gun;
    public Renderer renderer { get { return m_renderer ? m_renderer : (m_renderer = GetComponent<Renderer>()); } set { m_renderer = value; } }
    Renderer m_renderer;
}

namespace FullInspector
{
    /// <summary>
    /// These constructors throw away their string argument, unlike the real FullInspector
    /// attributes, which keep the category name and the condition member's name in public fields.
    /// Nothing can read a category or a show-if condition back from these stubs.
    /// </summary>
    public class InspectorCategoryAttribute : Attribute { public InspectorCategoryAttribute(string c) { } }
    public class InspectorShowIfAttribute : Attribute { public InspectorShowIfAttribute(string m) { } }
    public class InspectorIndentAttribute : Attribute { }
}
namespace HutongGames.PlayMaker { internal static class NamespaceMarker { } }
