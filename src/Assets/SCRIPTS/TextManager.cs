using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts by tag. Each language is one file under Resources/Texts named after its SystemLanguage
/// (English.txt), one "TAG=Text" a line. Texts may hold {0}, {1}... for their contexts and key tags such as
/// &lt;JetwayBack&gt;, which are replaced by the keys bound to them.
/// </summary>
public static class TextManager
{
    private const string TextsFolder = "Texts";
    private const SystemLanguage DefaultLanguage = SystemLanguage.English;

    private static Dictionary<SystemLanguage, Dictionary<string, string>> texts;
    private static readonly Dictionary<string, string> bindedKeys = new Dictionary<string, string>();

    private static Dictionary<SystemLanguage, Dictionary<string, string>> Texts
    {
        get
        {
            if (texts == null)
                Load();
            return texts;
        }
    }

    private static void Load()
    {
        texts = new Dictionary<SystemLanguage, Dictionary<string, string>>();
        foreach (TextAsset asset in Resources.LoadAll<TextAsset>(TextsFolder))
        {
            if (!Enum.TryParse(asset.name, out SystemLanguage language))
                continue;

            Dictionary<string, string> table = new Dictionary<string, string>();
            foreach (string line in asset.text.Split('\n'))
            {
                int separator = line.IndexOf('=');
                if (separator <= 0)
                    continue;
                table[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).TrimEnd('\r').Replace("\\n", "\n");
            }
            texts[language] = table;
        }
    }

    public static SystemLanguage GetCurrentLanguage()
    {
        return Texts.ContainsKey(Application.systemLanguage) ? Application.systemLanguage : DefaultLanguage;
    }

    public static List<SystemLanguage> GetAvailableLanguages()
    {
        return new List<SystemLanguage>(Texts.Keys);
    }

    public static bool HasStaticTag(string tag)
    {
        return tag != null && Texts.TryGetValue(GetCurrentLanguage(), out Dictionary<string, string> table) && table.ContainsKey(tag);
    }

    /// <summary>The text of a tag in the current language (English when missing there); a tag that no language holds is given back as it is.</summary>
    public static string GetStaticText(string tag, params string[] contexts)
    {
        if (tag == null)
            return string.Empty;

        string text = tag;
        if (Texts.TryGetValue(GetCurrentLanguage(), out Dictionary<string, string> table) && table.TryGetValue(tag, out string found))
            text = found;
        else if (Texts.TryGetValue(DefaultLanguage, out table) && table.TryGetValue(tag, out found))
            text = found;
        else
            return tag;

        foreach (KeyValuePair<string, string> key in bindedKeys)
            text = text.Replace(key.Key, key.Value);

        if (contexts != null && contexts.Length > 0)
        {
            try { text = string.Format(text, contexts); }
            catch (FormatException) { }
        }
        return text;
    }

    /// <summary>Keeps the keys bound to each key tag ("&lt;JetwayBack&gt;"), shown as "W" or "W / Up".</summary>
    public static void SetBindedKeyboardKeys(List<(string tag, string mainKeyboardKey, string secondaryKeyboardKey)> bindings)
    {
        bindedKeys.Clear();
        foreach (var binding in bindings)
        {
            string main = KeyName(binding.mainKeyboardKey);
            string secondary = KeyName(binding.secondaryKeyboardKey);
            bindedKeys[binding.tag] = string.IsNullOrEmpty(secondary) ? main : (string.IsNullOrEmpty(main) ? secondary : main + " / " + secondary);
        }
    }

    /// <summary>"&lt;Keyboard&gt;/leftShift" -> "LeftShift"; a binding of another device (a gamepad's) is no keyboard key.</summary>
    private static string KeyName(string path)
    {
        if (string.IsNullOrEmpty(path) || !path.StartsWith("<Keyboard>"))
            return string.Empty;
        string key = path.Substring(path.LastIndexOf('/') + 1);
        return key.Length == 0 ? string.Empty : char.ToUpper(key[0]) + key.Substring(1);
    }
}
