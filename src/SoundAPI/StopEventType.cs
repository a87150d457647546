/*
 * Defines four plain values: None, Music, Weapon and Object.
 */
namespace ExpandBosses.SoundAPI
{
    public enum StopEventType
    {
        None,
        Music,
        Weapon,
        Object
    }
}
