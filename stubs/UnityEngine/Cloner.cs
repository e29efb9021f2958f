// Stand-in for Unity's Instantiate copying (internal): clones a hierarchy with the components' serialized values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly object Skip = new object();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            if (srcGo == null)
            {
                Object copy = (Object)NewInstance(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    // A new data asset is enabled as it is made, as Unity does.
                    Engine.RegisterAsset(copy);
                    Messages.Call(copy, "Awake");
                    Messages.Call(copy, "OnEnable");
                }
                return copy;
            }
            GameObject root = new GameObject(srcGo.name + "(Clone)", srcGo.transform is RectTransform);
            root.SetActive(false);
            Build(srcGo, root, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);

            Transform src = srcGo.transform, t = root.transform;
            if (parent == null && pos == null) { t.position = src.position; t.rotation = src.rotation; }
            else if (parent != null && worldStays && pos == null) { t.position = src.position; t.rotation = src.rotation; t.SetParent(parent, true); }
            else t.SetParent(parent, false);
            if (pos != null) { t.position = pos.Value; t.rotation = rot.Value; }
            root.SetActive(srcGo.activeSelf);
            return map[original];
        }

        static void Build(GameObject src, GameObject dst, Dictionary<Object, Object> map)
        {
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.CopyFrom(src.transform);
            dst.layer = src.layer;
            dst.tag = src.tag;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)NewInstance(c.GetType());
                copy.go = dst;
                if (c is Behaviour b) ((Behaviour)copy).isEnabled = b.isEnabled;
                dst.components.Add(copy);
                Engine.Added(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject g = new GameObject(child.name, child is RectTransform);
                g.SetActive(child.gameObject.activeSelf);
                g.transform.SetParent(dst.transform, false);
                Build(child.gameObject, g, map);
            }
        }

        static object NewInstance(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        static bool IsEngine(Type t) { return t.Assembly == typeof(Object).Assembly; }
        #pragma warning disable SYSLIB0050
        internal static bool IsSerializable(Type t) { return (t.Attributes & TypeAttributes.Serializable) != 0; }
#pragma warning restore SYSLIB0050

        // Engine components copy every field they hold; other types copy what Unity serializes.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            // Only engine components copy every field. A cloned engine asset gets just its public
            // and [SerializeField] fields, so a copied AudioClip keeps neither sample count nor
            // rate and its length is 0, where Unity's copy keeps the asset's own data.
            bool all = src is Component && IsEngine(src.GetType());
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (!all && !IsSerialized(f)) continue;
                    object v = Copy(f.GetValue(src), map, all, 0);
                    if (v != Skip) f.SetValue(dst, v);
                }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static object Copy(object v, Dictionary<Object, Object> map, bool all, int depth)
        {
            // A null field of a [Serializable] class type stays null in the clone here, whereas
            // Unity's serializer gives the clone a new default instance in its place.
            if (v == null) return null;
            Object uo = v as Object;
            if (!ReferenceEquals(uo, null)) { Object m; return map.TryGetValue(uo, out m) ? m : uo; }
            Type type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || v is decimal) return v;
            if (depth > 10) return Skip;
            // Arrays and lists held inside arrays or lists are copied element by element here;
            // Unity does not serialize such nested collections, so its clones keep those fields at
            // their initializer values.
            if (v is Array arr)
            {
                if (arr.Rank != 1) return all ? v : Skip;
                Array copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) { object e = Copy(arr.GetValue(i), map, all, depth + 1); if (e != Skip) copy.SetValue(e, i); }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object e in (IList)v) { object c = Copy(e, map, all, depth + 1); copy.Add(c == Skip ? null : c); }
                return copy;
            }
            if (type.IsValueType && IsEngine(type)) return v;
            if (IsSerializable(type) && !(v is Delegate) && !(v is IDictionary))
            {
                object copy = type.IsValueType ? RuntimeHelpers.GetUninitializedObject(type) : NewInstance(type);
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Flags))
                    {
                        if (!IsSerialized(f)) continue;
                        object e = Copy(f.GetValue(v), map, false, depth + 1);
                        if (e != Skip) f.SetValue(copy, e);
                    }
                return copy;
            }
            return all ? v : Skip;
        }
    }
}
