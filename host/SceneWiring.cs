// Does the Unity editor's part for the start: a scene saved in the editor holds objects with their
// serialized fields set. The start builds those objects from the game's own classes and sets the fields here.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class SceneWiring
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>A new inactive object (so that Awake waits until the scene is complete), under the parent if given.</summary>
    public static GameObject Make(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>Adds a component of the type to a new inactive object of that name.</summary>
    public static T Make<T>(string name, Transform parent = null) where T : Component => Make(name, parent).AddComponent<T>();

    static FieldInfo Find(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, Fields) ?? t.GetField("<" + name + ">k__BackingField", Fields);
            if (f != null) return f;
        }
        throw new MissingFieldException(type.Name, name);
    }

    /// <summary>Sets a serialized field (or a [field: SerializeField] property) as the scene would.</summary>
    public static T Set<T>(T target, string field, object value)
    {
        var f = Find(target.GetType(), field);
        if (value != null && !f.FieldType.IsInstanceOfType(value) && f.FieldType.IsArray && value is IList list)
        {
            var arr = Array.CreateInstance(f.FieldType.GetElementType(), list.Count);
            for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
            value = arr;
        }
        f.SetValue(target, value);
        return target;
    }

    public static object Get(object target, string field) => Find(target.GetType(), field).GetValue(target);

    /// <summary>
    /// Gives every serialized engine or UI reference of the component that the scene left empty a blank object of
    /// its own (a label, an image, a button, a transform ...), as a scene's art and widgets would be.
    /// </summary>
    public static T Fill<T>(T component) where T : Component
    {
        var stubs = typeof(GameObject).Assembly;
        for (var t = component.GetType(); t != null && t.Assembly != stubs; t = t.BaseType)
            foreach (var f in t.GetFields(Fields))
            {
                if (f.IsStatic || f.IsInitOnly || !(f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)) continue;
                if (f.FieldType.Assembly != stubs || f.GetValue(component) is UnityEngine.Object o && o) continue;
                if (f.FieldType == typeof(GameObject))
                    f.SetValue(component, Make(f.Name, component.transform).ChildActive());
                else if (f.FieldType == typeof(Transform))
                    f.SetValue(component, Make(f.Name, component.transform).ChildActive().transform);
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                    f.SetValue(component, Make(f.Name, component.transform).ChildActive().AddComponent(f.FieldType));
                else if (typeof(ScriptableObject).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                    f.SetValue(component, ScriptableObject.CreateInstance(f.FieldType));
            }
        return component;
    }

    static GameObject ChildActive(this GameObject go) { go.SetActive(true); return go; }
}
