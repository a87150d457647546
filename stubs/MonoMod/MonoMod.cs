// Stand-in for MonoMod, the runtime hooking library. Hook registers a detour of one of the
// game's methods; the stand-in's game methods that the plug-in hooks run their detours through
// Hook.Run, the last hook registered being the outermost, each given the next as `orig`.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MonoMod { internal static class NamespaceMarker { } }

namespace MonoMod.RuntimeDetour
{
    public class Hook : IDisposable
    {
        static readonly List<Hook> active = new List<Hook>();
        readonly MethodBase from;
        readonly MethodInfo to;

        public Hook(MethodBase from, MethodInfo to)
        {
            this.from = from;
            this.to = to;
            active.Add(this);
        }

        public void Dispose() { active.Remove(this); }

        internal static TResult Run<T, TResult>(MethodBase from, Func<T, TResult> orig, T arg)
        {
            Func<T, TResult> call = orig;
            foreach (var hook in active.Where(h => h.from == from).ToList())
            {
                var inner = call;
                var target = hook.to;
                call = a => (TResult)target.Invoke(null, new object[] { inner, a });
            }
            return call(arg);
        }
    }
}
