// Stand-in for the Unity engine's serialization of a new component or asset: every serialized field the object's
// class left empty gets what Unity's serializer would give it (an empty string, array or list, and a new instance
// of each [Serializable] class, such as a UnityEvent), so scripts never find such a field null. Instantiate copies a
// game component as Unity does: a new instance whose serialized fields are copied (lists, arrays and [Serializable]
// values deeply), while the fields Unity doesn't serialize keep the values a new instance starts with.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void FillSerializedFields(object target) => FillSerializedFields(target, 0);

        static void FillSerializedFields(object target, int depth)
        {
            if (depth > 7) return;
            for (var t = target.GetType(); t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    if (f.GetValue(target) != null) continue;
                    var value = NewSerialized(f.FieldType, depth);
                    if (value != null) f.SetValue(target, value);
                }
        }

        static object NewSerialized(Type type, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return type.GetArrayRank() == 1 ? Array.CreateInstance(type.GetElementType(), 0) : null;
            if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) return null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) return Activator.CreateInstance(type);
            if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false) || type.GetConstructor(Type.EmptyTypes) == null) return null;
            var value = Activator.CreateInstance(type);
            FillSerializedFields(value, depth + 1);
            return value;
        }

        static bool IsSerialized(FieldInfo f) => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        internal static Component CloneComponent(Component original)
        {
            var type = original.GetType();
            if (type.Assembly == typeof(Engine).Assembly) return (Component)MemberwiseCloneOf(original);
            var copy = (Component)Activator.CreateInstance(type, true);
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                {
                    if (t.Assembly == typeof(Engine).Assembly) { if (!f.IsInitOnly) f.SetValue(copy, f.GetValue(original)); }
                    else if (IsSerialized(f) && CopySerialized(f.GetValue(original), 0, out var value)) f.SetValue(copy, value);
                }
            return copy;
        }

        static bool CopySerialized(object value, int depth, out object copy)
        {
            copy = value;
            if (value == null || value is Object || value is string || value.GetType().IsValueType || value is Events.UnityEventBase) return true; // an event: its copy is made with the clone's map
            if (depth > 7) return false;
            var type = value.GetType();
            if (value is Array array)
            {
                if (array.Rank > 1) return false;
                var a = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) if (CopySerialized(array.GetValue(i), depth + 1, out var e)) a.SetValue(e, i);
                copy = a;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
            {
                var l = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) l.Add(CopySerialized(item, depth + 1, out var e) ? e : null);
                copy = l;
                return true;
            }
            if (!type.IsDefined(typeof(SerializableAttribute), false) || typeof(Delegate).IsAssignableFrom(type)) return false;
            if (type.Assembly == typeof(Engine).Assembly || type.GetConstructor(Type.EmptyTypes) == null)
            {
                copy = type.GetConstructor(Type.EmptyTypes) != null && !(value is AnimationCurve) ? Activator.CreateInstance(type) : MemberwiseCloneOf(value); // a curve keeps its keys
                return true;
            }
            copy = Activator.CreateInstance(type);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (IsSerialized(f) && CopySerialized(f.GetValue(value), depth + 1, out var v)) f.SetValue(copy, v);
            return true;
        }
    }
}
