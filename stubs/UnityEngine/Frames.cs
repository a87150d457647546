// Stand-in for the Unity engine's player loop: the host calls Frames.Step to advance one frame.
// Awake, OnEnable, Start, Update, coroutines, Invoke and delayed Destroy run as Unity runs them;
// Instantiate copies objects as Unity does (Cloner).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Frames
    {
        class Pending { public MonoBehaviour target; public string method; public float at; }
        static readonly List<Pending> invokes = new List<Pending>();
        static readonly List<(Object target, float at)> destroys = new List<(Object, float)>();

        /// <summary>Advances the game by one frame of dt seconds.</summary>
        public static void Step(float dt = 1f / 60f)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            var behaviours = GameObject.all.ToList().Where(g => g && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in behaviours)
                if (b && b.enabled && b.gameObject.activeInHierarchy && !b.started) { b.started = true; Lifecycle.Call(b, "Start"); }
            foreach (var b in behaviours)
                if (b && b.enabled && b.gameObject.activeInHierarchy && b.started) Lifecycle.Call(b, "Update");
            foreach (var inv in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(inv);
                if (inv.target && inv.target.gameObject.activeInHierarchy) Lifecycle.Call(inv.target, inv.method);
            }
            foreach (var b in behaviours)
                if (b) foreach (var co in b.coroutines.ToList()) co.Tick();
            foreach (var b in behaviours)
                if (b && b.enabled && b.gameObject.activeInHierarchy && b.started) Lifecycle.Call(b, "LateUpdate");
            var due = destroys.Where(d => d.at <= Time.time).ToList();
            destroys.RemoveAll(d => d.at <= Time.time);
            foreach (var d in due)
                if (d.target) d.target.DestroyNow();
        }

        /// <summary>Runs frames for the given number of seconds.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0; t < seconds; t += dt) Step(dt);
        }

        internal static void ScheduleDestroy(Object obj, float delay) { destroys.Add((obj, Time.time + delay)); }
        internal static void ScheduleInvoke(MonoBehaviour target, string method, float delay) { invokes.Add(new Pending { target = target, method = method, at = Time.time + delay }); }
        internal static void CancelInvokes(MonoBehaviour target, string method) { invokes.RemoveAll(i => i.target == target && (method == null || i.method == method)); }
        internal static bool IsInvoking(MonoBehaviour target, string method) { return invokes.Any(i => i.target == target && i.method == method); }
    }

    public static class Time
    {
        public static float deltaTime = 1f / 60f;
        public static float time;
        public static int frameCount;
    }

    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(Component c, string method)
        {
            var key = (c.GetType(), method);
            if (!messages.TryGetValue(key, out var m)) messages[key] = m = FindMessage(key.Item1, method);
            if (m == null) return;
            // An exception thrown by a message is rethrown and ends Step at once, so later
            // behaviours miss that frame; Unity instead logs it and goes on with the rest. A Start
            // that returns an IEnumerator only has its iterator made and dropped here, while Unity
            // runs it as a coroutine.
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        /// <summary>The most derived parameterless method of that name, as Unity finds its messages.</summary>
        static MethodInfo FindMessage(Type type, string method)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static void Awaken(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb && mb.enabled) Call(mb, "OnEnable");
        }

        internal static void Disable(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            foreach (var co in mb.coroutines.ToList()) co.Stop();
            if (mb.enabled && mb.awoken) Call(mb, "OnDisable");
        }

        internal static void HierarchyActiveChanged(GameObject g, bool nowActive)
        {
            foreach (var c in g.components.ToList()) if (nowActive) Awaken(c); else Disable(c);
            foreach (var child in g.transform.children.ToList())
                if (child.gameObject.activeSelf) HierarchyActiveChanged(child.gameObject, nowActive);
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        internal readonly IEnumerator Routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float resumeAt;
        Coroutine waitingOn;
        internal bool done;
        int steppedFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; Routine = routine; stack.Push(routine); }

        internal void Stop() { done = true; owner.coroutines.Remove(this); }

        internal void Tick()
        {
            if (done || steppedFrame == Time.frameCount || Time.time + 1e-4f < resumeAt || (waitingOn != null && !waitingOn.done)) return;
            Step();
        }

        internal void Step()
        {
            waitingOn = null;
            resumeAt = 0;
            steppedFrame = Time.frameCount;
            while (!done && stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                else if (y is Coroutine c) waitingOn = c;
                return;
            }
            if (stack.Count == 0) Stop();
        }
    }

    /// <summary>Copies an object as Instantiate does.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (copy.activeInHierarchy) Lifecycle.HierarchyActiveChanged(copy, true);
            return original is GameObject ? copy : (Object)map[original];
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name);
            copy.SetActiveSilently(source.activeSelf || global::FakePrefab.IsFakePrefab(source));
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.owner = copy;
                cc.name = copy.name;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        /// <summary>
        /// The fields a copy takes. A component's readonly fields keep what its constructor made;
        /// a plain object is made without its constructor, so it takes them all.
        /// </summary>
        static IEnumerable<FieldInfo> Fields(Type t, bool withReadonly)
        {
            var key = (t, withReadonly);
            if (fields.TryGetValue(key, out var found)) return found;
            var list = new List<FieldInfo>();
            for (; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (withReadonly || !f.IsInitOnly) list.Add(f);
            return fields[key] = list;
        }

        static readonly Dictionary<(Type, bool), List<FieldInfo>> fields = new Dictionary<(Type, bool), List<FieldInfo>>();

        static void CopyFields(object src, object dst, Dictionary<object, object> map, bool withReadonly = false)
        {
            // Every non-readonly instance field is copied, private and non-serialized ones
            // included, whereas Unity's Instantiate copies only serialized fields and leaves the
            // rest as the new object's constructor made them.
            foreach (var f in Fields(src.GetType(), withReadonly))
            {
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                if (f.DeclaringType == typeof(MonoBehaviour) || f.DeclaringType == typeof(Component)) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Type || v is Delegate) return v;
            if (map.TryGetValue(v, out var seen)) return seen;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = copy;
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (var e in list) copy.Add(CopyValue(e, map));
                return copy;
            }
            // The copy shares the original's dictionary here; Unity does not serialize
            // dictionaries, so its copy keeps the one its own field initializer made.
            if (v is IDictionary) return v;
            if (t.IsValueType)
            {
                foreach (var f in Fields(t, true)) f.SetValue(v, CopyValue(f.GetValue(v), map));
                return v;
            }
            if (!t.IsSerializable && t.Assembly == typeof(Cloner).Assembly) return v;
            var obj = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
            map[v] = obj;
            CopyFields(v, obj, map, true);
            return obj;
        }

        sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            internal static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
        }
    }
}
