// The typed commands, each standing in for what a player does or sees:
//   wait <seconds>                                  run frames for that much game time
//   call <object path> <Component>.<Method> [args]  what a button's wired listener does
//   type <input field path> [text]                  the player types the rest of the line into the field and leaves it
//   background / foreground                         the player leaves the app and comes back (OnApplicationPause)
//   screen                                          the active objects with their texts and downloaded pictures (the renderer's stand-in)
//   quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Commands
{
    /// <summary>Runs one command line; returns what it prints, or null for quit.</summary>
    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        try
        {
            switch (words[0])
            {
                case "wait":
                    EngineLoop.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return "";
                case "call":
                    return Call(words[1], words[2], words.Skip(3).ToArray());
                case "type":
                    int end = line.IndexOf(words[1], line.IndexOf(words[0]) + words[0].Length) + words[1].Length;
                    return Type(words[1], end < line.Length ? line.Substring(end + 1) : "");
                case "background":
                case "foreground":
                    EngineLoop.Broadcast("OnApplicationPause", words[0] == "background");
                    EngineLoop.Step();
                    return "";
                case "screen":
                    return Screen();
                case "quit":
                    return null;
            }
            return "unknown command: " + words[0];
        }
        catch (Exception e)
        {
            return "error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
        }
    }

    static string Call(string path, string member, string[] args)
    {
        GameObject go = Find(path);
        if (go == null)
        {
            return "no object " + path;
        }
        int dot = member.LastIndexOf('.');
        string typeName = member.Substring(0, dot), methodName = member.Substring(dot + 1);
        Component component = go.GetComponents<Component>().FirstOrDefault(c => c != null && c.GetType().Name == typeName);
        if (component == null)
        {
            return "no component " + typeName + " on " + path;
        }
        MethodInfo method = component.GetType()
            .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length);
        if (method == null)
        {
            return "no method " + member + " taking " + args.Length + " argument(s)";
        }
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            values[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
        }
        object result = method.Invoke(component, values);
        if (result is System.Collections.IEnumerator routine && component is MonoBehaviour behaviour)
        {
            behaviour.StartCoroutine(routine);
        }
        EngineLoop.Step();
        return "";
    }

    /// <summary>A player taps the input field, types text (instead of what it held) and leaves it.</summary>
    static string Type(string path, string text)
    {
        GameObject go = Find(path);
        if (go == null)
        {
            return "no object " + path;
        }
        EventSystem.current.SetSelectedGameObject(go);
        if (go.GetComponent<TMP_InputField>() is TMP_InputField field)
        {
            field.text = text;
        }
        else
        {
            go.GetComponent<UnityEngine.UI.InputField>().text = text;
        }
        EventSystem.current.SetSelectedGameObject(null);
        EngineLoop.Step();
        return "";
    }

    static object Convert(string text, Type type)
    {
        if (type.IsEnum)
        {
            return Enum.Parse(type, text, true);
        }
        // A pointer (or other UI event) handler's event data: any word, e.g. `call SpinButton SpinButton.OnPointerDown pointer`.
        if (typeof(UnityEngine.EventSystems.BaseEventData).IsAssignableFrom(type))
        {
            return Activator.CreateInstance(type, new object[] { UnityEngine.EventSystems.EventSystem.current });
        }
        // A type made from its name, e.g. a Machine: `call LoadingCanvas/Root/Navigation NavigationManager.StartMachineWithNavModel classic01`.
        if (!(typeof(IConvertible).IsAssignableFrom(type)) && type.GetConstructor(new[] { typeof(string) }) != null)
        {
            return Activator.CreateInstance(type, text);
        }
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>An active object by path ("a/b/c") or name, as a player can only touch what is shown.</summary>
    public static GameObject Find(string path)
    {
        return GameObject.Find(path);
    }

    public static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    /// <summary>The renderer's stand-in: each active object that shows a text or a downloaded picture, by path.</summary>
    public static string Screen()
    {
        var lines = new List<string>();
        foreach (TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
        {
            if (text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text))
            {
                lines.Add(PathOf(text.transform) + ": " + text.text);
            }
        }
        foreach (UnityEngine.UI.Text text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
        {
            if (text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text))
            {
                lines.Add(PathOf(text.transform) + ": " + text.text);
            }
        }
        // Downloaded art (machine tiles, marquee cards, photos): a picture, shown by its size.
        foreach (UnityEngine.UI.RawImage image in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.RawImage>())
        {
            if (image.isActiveAndEnabled && image.texture != null)
            {
                lines.Add(PathOf(image.transform) + ": [image " + image.texture.width + "x" + image.texture.height + (string.IsNullOrEmpty(image.texture.name) ? "" : " " + image.texture.name) + "]");
            }
        }
        lines.Sort(StringComparer.Ordinal);
        return string.Join("\n", lines);
    }
}
