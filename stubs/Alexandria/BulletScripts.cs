// Stand-in for Alexandria's bullet script selector (Alexandria.EnemyAPI.CustomBulletScriptSelector):
// a selector that makes its script from a type.
using System;
using Brave.BulletScript;

namespace Alexandria.EnemyAPI
{
    [Serializable]
    public class CustomBulletScriptSelector : BulletScriptSelector
    {
        public Type bulletType;

        public CustomBulletScriptSelector(Type bulletType)
        {
            this.bulletType = bulletType;
            scriptTypeName = bulletType.FullName;
        }

        public override Script CreateInstance() { return (Script)Activator.CreateInstance(bulletType); }
    }
}
