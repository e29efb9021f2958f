// Stand-in for the Unity engine's native object registry and message dispatch (internal to the stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Object> assets = new List<Object>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> delayed = new List<KeyValuePair<Object, float>>();
        static readonly List<Object> pending = new List<Object>();

        internal sealed class Invocation
        {
            internal readonly MonoBehaviour target;
            internal readonly string method;
            internal readonly float due;
            internal Invocation(MonoBehaviour target, string method, float due) { this.target = target; this.method = method; this.due = due; }
        }
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        // Answers a stand-in service gives a frame later, as a platform answers asynchronously.
        internal static readonly List<Action> nextFrame = new List<Action>();

        internal static void RunInvokes()
        {
            Action[] answers = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action a in answers)
            {
                try { a(); }
                catch (Exception e) { EngineLoop.Report(e); }
            }
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.target && i.due > Time.time) continue;
                invokes.Remove(i);
                if (i.target && !Messages.Send(i.target, i.method, null))
                    Console.Error.WriteLine("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        internal static void Register(GameObject g) { gameObjects.Add(g); }
        internal static void RegisterAsset(Object o) { assets.Add(o); }
        internal static GameObject[] GameObjects() { return gameObjects.ToArray(); }
        /// <summary>
        /// Roots are counted across all scenes together, in the order they were created. Unity
        /// orders root objects within each scene separately and lets that order be changed.
        /// </summary>
        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject g in gameObjects)
            {
                if (g.transform == t) return i;
                if (g.transform.parent == null) i++;
            }
            return -1;
        }

        // Live objects of a type: scene components/objects (active only unless includeInactive) and loaded assets.
        internal static List<Object> Find(Type type, bool includeInactive)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject g in GameObjects())
            {
                if (g.destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) found.Add(g);
                foreach (Component c in g.components)
                    if (!c.destroyed && type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            foreach (Object a in assets) if (!a.destroyed && type.IsInstanceOfType(a)) found.Add(a);
            return found;
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (!c.go.activeInHierarchy) return;
            Wake(mb);
            if (mb.enabled && !mb.destroyed) Messages.Call(mb, "OnEnable");
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Messages.Call(mb, "Awake");
        }

        internal static void ActiveChanged(GameObject g, bool nowActive)
        {
            foreach (Component c in g.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (nowActive)
                {
                    Wake(mb);
                    if (mb.enabled && !mb.destroyed && g.activeInHierarchy) Messages.Call(mb, "OnEnable");
                }
                else
                {
                    mb.StopAllCoroutines();
                    if (mb.enabled && mb.awoken) Messages.Call(mb, "OnDisable");
                }
            }
            foreach (Transform child in g.transform.children.ToArray())
                if (child.gameObject.activeSelf && !child.gameObject.destroyed) ActiveChanged(child.gameObject, nowActive);
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (!(b is MonoBehaviour mb)) return;
            Wake(mb);
            Messages.Call(mb, value ? "OnEnable" : "OnDisable");
        }

        internal static void QueueDestroy(Object o, float delay)
        {
            if (delay > 0f) delayed.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
            else if (!pending.Contains(o)) pending.Add(o);
        }

        internal static void FlushDelayed()
        {
            for (int i = delayed.Count - 1; i >= 0; i--)
                if (delayed[i].Value <= Time.time) { QueueDestroy(delayed[i].Key, 0f); delayed.RemoveAt(i); }
        }

        internal static void FlushDestroyed()
        {
            while (pending.Count > 0)
            {
                Object[] batch = pending.ToArray();
                pending.Clear();
                foreach (Object o in batch) if (o) DestroyNow(o);
            }
        }

        static readonly HashSet<object> dying = new HashSet<object>(ReferenceEqualityComparer.Instance);

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed || !dying.Add(o)) return;
            try { Teardown(o); }
            finally { dying.Remove(o); }
        }

        static void Teardown(Object o)
        {
            if (o is GameObject g)
            {
                bool active = g.activeInHierarchy;
                foreach (Transform child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in g.components.ToArray()) Teardown(c, active);
                g.transform.Detach();
                gameObjects.Remove(g);
                foreach (Component c in g.components) c.destroyed = true;
                g.destroyed = true;
            }
            else if (o is Transform)
            {
                // Here destroying a Transform destroys its whole GameObject, while Unity refuses
                // to destroy a Transform component and only logs an error.
                DestroyNow(((Transform)o).gameObject);
            }
            else if (o is Component c)
            {
                Teardown(c, c.go != null && c.go.activeInHierarchy);
                if (c.go != null) c.go.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                if (o is ScriptableObject) { Messages.Call(o, "OnDisable"); Messages.Call(o, "OnDestroy"); }
                assets.Remove(o);
                o.destroyed = true;
            }
        }

        static void Teardown(Component c, bool active)
        {
            if (!(c is MonoBehaviour mb)) return;
            mb.StopAllCoroutines();
            if (active && mb.enabled && mb.awoken) Messages.Call(mb, "OnDisable");
            if (mb.awoken) Messages.Call(mb, "OnDestroy");
            behaviours.Remove(mb);
        }

        // Destroys the scene objects not marked DontDestroyOnLoad (all of them when everything is true).
        internal static void UnloadScene(bool everything)
        {
            foreach (GameObject g in GameObjects())
                if (!g.destroyed && g.transform.parent == null && (everything || g.sceneIndex != -1)) DestroyNow(g);
            if (everything)
            {
                foreach (Object a in assets.ToArray()) DestroyNow(a);
                pending.Clear();
                delayed.Clear();
                invokes.Clear();
                nextFrame.Clear();
                behaviours.Clear();
            }
        }
    }

    // Finds a script's message methods by name (private ones too, and in base classes), caching per type.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // [0]: the method without parameters, [1]: the one with one parameter (the most derived of each).
        static MethodInfo[] Find(Type type, string name)
        {
            (Type, string) key = (type, name);
            MethodInfo[] found;
            if (cache.TryGetValue(key, out found)) return found;
            found = new MethodInfo[2];
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name == name && n <= 1 && !m.IsGenericMethodDefinition && found[n] == null) found[n] = m;
                }
            cache[key] = found;
            return found;
        }

        internal static void Call(Object target, string name) { Send(target, name, null); }

        // Calls the method (one taking an argument gets value). Exceptions are reported and the loop goes on, as in Unity.
        internal static bool Send(Object target, string name, object value)
        {
            MethodInfo[] ms = Find(target.GetType(), name);
            MethodInfo m = value != null ? ms[1] ?? ms[0] : ms[0] ?? ms[1];
            if (m == null) return false;
            try
            {
                object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                    mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { EngineLoop.Report(e.InnerException ?? e); }
            catch (ArgumentException e) { EngineLoop.Report(e); }
            return true;
        }
    }
}
