// Stand-in for Unity's serialized-field reading (internal): fills an asset's fields from JSON as JsonUtility would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    internal static class JsonFields
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // A ScriptableObject from a JSON object; Awake and OnEnable run once its fields are filled.
        internal static ScriptableObject LoadAsset(Type type, string json, string name)
        {
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                return NewAsset(type, doc.RootElement, name);
        }

        // "m_Script" names the asset's class, as a Unity asset file does, when it is a subclass of the field's type.
        static ScriptableObject NewAsset(Type type, JsonElement e, string name)
        {
            JsonElement script;
            if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("m_Script", out script) && script.ValueKind == JsonValueKind.String)
                type = ScriptType(script.GetString(), type);
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = name;
            Fill(so, e);
            Engine.RegisterAsset(so);
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }

        static Type ScriptType(string name, Type declared)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(name, false);
                if (t != null && declared.IsAssignableFrom(t)) return t;
            }
            return declared;
        }

        // Unity makes a serialized class without a parameterless constructor without running one.
        static object New(Type t)
        {
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);
        }

        static bool IsEngine(Type t) { return t.Assembly == typeof(Object).Assembly; }

        // Serialized fields (public or [SerializeField]) missing from the JSON keep their initial values;
        // a game field left null gets an empty value, as Unity's serializer gives.
        internal static void Fill(object target, JsonElement e)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            Type type = target.GetType();
            bool engine = IsEngine(type);
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (!(engine ? !f.IsStatic && !f.IsLiteral : Cloner.IsSerialized(f))) continue;
                    JsonElement v;
                    string key = engine && f.Name.StartsWith("m_") ? f.Name.Substring(2) : f.Name;
                    // Unity matches a JSON key only to the exact field name. Here an engine type's
                    // field also matches its name without "m_", and any field also matches its
                    // name with the first letter in lower case.
                    if (!e.TryGetProperty(f.Name, out v) && !e.TryGetProperty(key, out v) && !e.TryGetProperty(Lower(key), out v))
                    {
                        if (!engine && f.GetValue(target) == null) f.SetValue(target, Empty(f.FieldType));
                        continue;
                    }
                    f.SetValue(target, Read(v, f.FieldType, f.GetValue(target), f.Name));
                }
            // Unity's serializer reads only fields, but here public writable properties of engine
            // types are also filled from matching keys.
            if (engine)
                foreach (PropertyInfo p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    JsonElement v;
                    if (p.CanWrite && p.GetIndexParameters().Length == 0 && e.TryGetProperty(p.Name, out v))
                        p.SetValue(target, Read(v, p.PropertyType, null, p.Name));
                }
            if (target is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
        }

        static object Empty(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            return Cloner.IsSerializable(t) ? New(t) : null;
        }

        static string Lower(string s) { return s.Length == 0 ? s : char.ToLowerInvariant(s[0]) + s.Substring(1); }

        static object Read(JsonElement v, Type type, object current, string name)
        {
            if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? current : null;
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
            // Unity's JsonUtility writes enums as numbers. This stub also accepts an enum member's
            // name as a string, ignoring case.
            if (type.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal))
            {
                double d = v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), CultureInfo.InvariantCulture) : v.GetDouble();
                return Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
            }
            // Unity's JsonUtility writes references to engine objects as instance IDs, not as
            // paths or inline objects as read here.
            if (typeof(Object).IsAssignableFrom(type))
            {
                // A path string names a Resources asset; an object holds a data asset written inline.
                if (v.ValueKind == JsonValueKind.String) return Resources.Load(v.GetString(), type);
                if (v.ValueKind == JsonValueKind.Object && typeof(ScriptableObject).IsAssignableFrom(type)) return NewAsset(type, v, name);
                return null;
            }
            if (type.IsArray)
            {
                List<object> items = ReadList(v, type.GetElementType(), name);
                Array arr = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object o in ReadList(v, type.GetGenericArguments()[0], name)) list.Add(o);
                return list;
            }
            if (v.ValueKind != JsonValueKind.Object || !(Cloner.IsSerializable(type) || IsEngine(type))) return current;
            object target = current ?? New(type);
            Fill(target, v);
            return target;
        }

        static List<object> ReadList(JsonElement v, Type element, string name)
        {
            List<object> items = new List<object>();
            if (v.ValueKind != JsonValueKind.Array) return items;
            int i = 0;
            foreach (JsonElement item in v.EnumerateArray())
                items.Add(Read(item, element, element.IsValueType ? Activator.CreateInstance(element) : null, name + "_" + i++));
            return items;
        }
    }
}
