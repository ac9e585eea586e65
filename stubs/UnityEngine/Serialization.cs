// Stand-in for the Unity engine's serialization of a new component or asset: every serialized field the object's
// class left empty gets what Unity's serializer would give it (an empty string, array or list, and a new instance
// of each [Serializable] class, such as a UnityEvent), so scripts never find such a field null.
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
    }
}
