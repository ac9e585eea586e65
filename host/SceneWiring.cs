// Does the Unity editor's part for the start: a scene saved in the editor holds objects with their
// serialized fields set. The start builds those objects from the game's own classes and sets the fields here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class SceneWiring
{
    static readonly Assembly Game = Assembly.Load("Game");
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>A new inactive object (so that Awake waits until the scene is complete), under the parent if given.</summary>
    public static GameObject Make(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        if (parent is RectTransform) go.AddComponent<RectTransform>(); // a UI object's children are UI objects
        return go;
    }

    /// <summary>Adds a component of the type to a new inactive object of that name.</summary>
    public static T Make<T>(string name, Transform parent = null) where T : Component => Make(name, parent).AddComponent<T>();

    /// <summary>Adds the game's component of that class name; a class still out of the build is named in the log and skipped.</summary>
    public static Component Add(this GameObject go, string type)
    {
        var t = Game.GetType(type);
        if (t != null) return go.AddComponent(t);
        Debug.LogWarning("Not in the build: " + type);
        return null;
    }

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
        if (target == null) return target;
        var f = Find(target.GetType(), field);
        if (value is string name && f.FieldType.IsEnum) value = Enum.Parse(f.FieldType, name);
        if (value != null && !f.FieldType.IsInstanceOfType(value) && f.FieldType.IsArray && value is IList list)
        {
            var arr = Array.CreateInstance(f.FieldType.GetElementType(), list.Count);
            for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
            value = arr;
        }
        else if (value != null && !f.FieldType.IsInstanceOfType(value) && value is IList items && typeof(IList).IsAssignableFrom(f.FieldType))
        {
            var typed = (IList)Activator.CreateInstance(f.FieldType);
            foreach (var item in items) typed.Add(item);
            value = typed;
        }
        f.SetValue(target, value);
        return target;
    }

    /// <summary>A new object of a serializable class with the given fields set (name, value, name, value ...).</summary>
    public static object New(Type type, params object[] fields)
    {
        var o = Activator.CreateInstance(type, true);
        for (int i = 0; i < fields.Length; i += 2) Set(o, (string)fields[i], fields[i + 1]);
        return o;
    }

    public static object Get(object target, string field) => Find(target.GetType(), field).GetValue(target);

    /// <summary>
    /// Gives every serialized reference of a component or asset that the scene left empty what a scene would hold:
    /// lists empty, never null; an asset a blank one of its class; a component the object's own of that type, else the
    /// owner above it holding one (game classes only), else a blank child of its own (a label, a button, a widget ...),
    /// filled in turn.
    /// </summary>
    public static T Fill<T>(T target, int depth = 3, params string[] leftEmpty) where T : UnityEngine.Object
    {
        if (target != null) Fill(target, (target as Component)?.transform, depth, leftEmpty);
        return target;
    }

    static void Fill(object target, Transform at, int depth, string[] leftEmpty)
    {
        if (depth == 0) return;
        var stubs = typeof(GameObject).Assembly;
        for (var t = target.GetType(); t != null && t.Assembly != stubs && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(Fields))
            {
                if (f.IsStatic || f.IsInitOnly || !(f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)) continue;
                var type = f.FieldType;
                var name = f.Name.Trim('<').Split('>')[0];
                var value = f.GetValue(target);
                if (value is UnityEngine.Object o && o || leftEmpty.Contains(name)) continue;
                if (value == null && (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
                    f.SetValue(target, type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
                else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
                    f.SetValue(target, Fill(ScriptableObject.CreateInstance(type), depth - 1));
                else if (type.IsClass && !type.IsAbstract && type.Assembly == Game && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !typeof(UnityEngine.Object).IsAssignableFrom(type))
                {
                    // a serializable class of the game's is never null in a scene, and its references are filled in turn
                    if (value == null) f.SetValue(target, value = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type));
                    Fill(value, at, depth - 1, leftEmpty);
                }
                else if (at == null) continue;
                else if (type == typeof(GameObject) || type == typeof(Transform))
                {
                    var child = Make(name, at).ChildActive();
                    f.SetValue(target, type == typeof(GameObject) ? child : child.transform);
                }
                else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    var found = (typeof(Transform).IsAssignableFrom(type) ? null : at.GetComponent(type)) ?? (type.Assembly == stubs ? null : Owner(at, type));
                    f.SetValue(target, found ?? Fill(Make(name, at).ChildActive().AddComponent(type), depth - 1));
                }
            }
    }

    /// <summary>What a scene's engine objects hold under the root: scroll views a content, dropdowns a caption,
    /// renderers a (blank) material.</summary>
    public static void Complete(GameObject root)
    {
        foreach (var dropdown in root.GetComponentsInChildren<TMPro.TMP_Dropdown>(true))
            if (dropdown.captionText == null) dropdown.captionText = Make("Caption", dropdown.transform).ChildActive().AddComponent<TMPro.TextMeshProUGUI>();
        foreach (var view in root.GetComponentsInChildren<UnityEngine.UI.ScrollRect>(true))
            if (view.content == null) Set(view, "m_Content", Make("Content", view.transform).ChildActive().AddComponent<RectTransform>());
        foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
            if (renderer.sharedMaterial == null) renderer.sharedMaterial = new Material((Shader)null) { name = renderer.name };
    }

    static Component Owner(Transform t, Type type) => t == null ? null : t.GetComponent(type) ?? Owner(t.parent, type);

    public static GameObject ChildActive(this GameObject go) { go.SetActive(true); return go; }
}
