// The start: does the host's part of Unity for this project. It builds the scenes (Scenes.cs), runs
// the frames on the real clock and reads one command a line from standard input:
//   call Type.Method [args] | call Type.field.Method [args]   what a button wired to it does
//   type Type.field text                                     types into an input field
//   set Type.field.member value                              moves a slider, ticks a toggle…
//   key KeyCode | key KeyCode+KeyCode (held together) | wait seconds | show | quit
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        // The path is taken from the arguments only when they start with exactly "--data path";
        // otherwise PLAYER_DATA is used, and if it is unset Engine.Reset gets null.
        var data = args.Length > 1 && args[0] == "--data" ? args[1] : Environment.GetEnvironmentVariable("PLAYER_DATA");
        Engine.Reset(data);
        // Logging goes to standard error unless PLAYER_LOG is exactly "0".
        Engine.LogWriter = Environment.GetEnvironmentVariable("PLAYER_LOG") == "0" ? null : Console.Error;
        // Scene builders must be registered before LoadScene asks for SplashScene by name.
        Scenes.RegisterAll();
        Engine.LoadScene("SplashScene");

        var lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so input is read on its own thread and handed over through the
        // collection; as a background thread it does not keep the process alive after Main
        // returns.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        var last = 0.0;
        var waitUntil = 0.0;
        while (!Engine.QuitRequested)
        {
            var now = clock.Elapsed.TotalSeconds;
            // Each frame steps the engine by the real time since the previous frame, so the first
            // step covers the time since the clock started.
            Engine.Step((float)(now - last));
            last = now;
            // One command a frame, as input comes to a game frame by frame.
            if (!Engine.QuitRequested && now >= waitUntil && lines.TryTake(out var line))
            {
                var wait = Run(line.Trim());
                if (wait < 0) return 0;
                // A wait holds back commands but not frames; e.g. "wait 1.5" run at now = 3.0 sets
                // waitUntil to 4.5.
                waitUntil = now + wait;
            }
            // IsCompleted is true only once input has ended and every queued line was taken, so
            // the loop ends after the last command and any wait it asked for.
            if (lines.IsCompleted && now >= waitUntil) break;
            Thread.Sleep(15);
        }
        return 0;
    }

    /// <summary>Runs one command; returns the seconds to wait before the next, or -1 to quit.</summary>
    public static double Run(string line)
    {
        // Blank lines and lines starting with # are not echoed and add no wait.
        if (line.Length == 0 || line.StartsWith("#")) return 0;
        Console.WriteLine("> " + line);
        // At most three parts keep a type command's text whole: "type SignInScene.inputEmail a b"
        // gives "a b". The call case re-splits the whole line, so each word after the path is one
        // argument.
        var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (parts[0])
            {
                case "call": Call(parts[1], line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(2).ToArray()); break;
                case "type": TypeText(parts[1], parts.Length > 2 ? parts[2] : ""); break;
                case "set": Set(parts[1], parts[2]); break;
                // All key names are parsed before any key is pressed, so one unknown name presses
                // none.
                case "key": foreach (var key in parts[1].Split('+').Select(k => Enum.Parse<KeyCode>(k)).ToList()) Input.PressKey(key); break;
                case "wait": return double.Parse(parts[1], CultureInfo.InvariantCulture);
                case "show": Console.Write(Show()); break;
                case "quit": return -1;
                default: Console.WriteLine("unknown command: " + parts[0]); break;
            }
        }
        catch (Exception e)
        {
            // Any failure, a missing part included, prints one error line and costs no wait; a
            // called method's own exception arrives wrapped by reflection, so its inner message is
            // shown.
            Console.WriteLine("error: " + (e is TargetInvocationException t ? t.InnerException : e).Message);
        }
        return 0;
    }

    /// <summary>The active component of that type (the newest when there are several), then its fields.</summary>
    static object Find(string path, int trailing, out string[] rest)
    {
        var names = path.Split('.');
        var target = (object)Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Component>())
            .LastOrDefault(c => c.GetType().Name == names[0]) ?? throw new Exception("no active " + names[0]);
        // Every name between the first and the trailing ones is walked. E.g.
        // "QuizKSGame.boxAnswer.items.2.ExecuteFirst" with trailing 1 walks boxAnswer, items, then
        // index 2 of that list, leaving rest = ["ExecuteFirst"].
        foreach (var name in names.Skip(1).Take(names.Length - 1 - trailing))
            target = (target is IList list && int.TryParse(name, out var index) ? list[index] : Value(target, name))
                ?? throw new Exception(name + " is not set, or not a member a scene wires");
        rest = names.Skip(names.Length - trailing).ToArray();
        return target;
    }

    /// <summary>A field or property; on a scene object also a child (by name or number) or a member of one of its components.</summary>
    static object Value(object target, string name)
    {
        var value = Own(target, name);
        if (value != null || !(target is Component || target is GameObject)) return value;
        var transform = (target as Component)?.transform ?? ((GameObject)target).transform;
        // A number picks a child by position; out of range gives null, which Find turns into an
        // error.
        if (int.TryParse(name, out var index)) return index < transform.childCount ? transform.GetChild(index) : null;
        // A name is tried as a child first, then as a member of each component on the object; the
        // first non-null value wins.
        return (object)transform.Find(name) ?? transform.gameObject.GetComponents<Component>().Select(c => Own(c, name)).FirstOrDefault(v => v != null);
    }

    /// <summary>
    /// The wireable field comes before a public property of the same name; a null field also falls
    /// through to the property.
    /// </summary>
    static object Own(object target, string name) =>
        Member(target.GetType(), name)?.GetValue(target) ?? target.GetType().GetProperty(name)?.GetValue(target);

    /// <summary>A field that a scene can wire: public or [SerializeField], as Scenes.FillObject takes them.</summary>
    static FieldInfo Member(System.Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            // DeclaredOnly at each level is needed because GetField never returns private fields
            // declared in a base class.
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null && (f.IsPublic || f.IsDefined(typeof(SerializeField)))) return f;
        }
        return null;
    }

    static object Convert(string value, System.Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (value == "null") return null;
        // A GameObject argument is given by name, and the first scene object with that name is
        // used.
        if (type == typeof(GameObject)) return Engine.SceneObjects().FirstOrDefault(g => g.name == value) ?? throw new Exception("no object " + value);
        if (type.IsEnum) return Enum.Parse(type, value);
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    static void Call(string path, string[] args)
    {
        var target = Find(path, 1, out var rest);
        // The first public instance method with that name and that many parameters is taken, so
        // overloads are told apart only by count.
        var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == rest[0] && m.GetParameters().Length == args.Length)
            ?? throw new Exception("no method " + rest[0] + " taking " + args.Length + " argument(s)");
        var parameters = method.GetParameters();
        method.Invoke(target, args.Select((a, i) => Convert(a, parameters[i].ParameterType)).ToArray());
    }

    static void TypeText(string path, string text)
    {
        switch (Holder(Find(path, 0, out _), c => c is TMP_InputField || c is InputField))
        {
            case TMP_InputField tmp:
                // Selecting, setting the text and firing submit and end-edit is what typing and
                // confirming does, so listeners wired on onEndEdit run; the legacy InputField
                // fires only end-edit.
                tmp.Select();
                tmp.text = text;
                tmp.onSubmit.Invoke(text);
                tmp.onEndEdit.Invoke(text);
                break;
            case InputField input:
                input.Select();
                input.text = text;
                input.onEndEdit.Invoke(text);
                break;
            default: throw new Exception(path + " is not an input field");
        }
    }

    /// <summary>A scene object stands for its first component that has what the command needs.</summary>
    static object Holder(object target, Func<Component, bool> has) =>
        (target is GameObject g ? g.transform : target) is Transform t ? t.GetComponents<Component>().FirstOrDefault(has) ?? target : target;

    static void Set(string path, string value)
    {
        var target = Find(path, 1, out var rest);
        // A path ending on a child reaches a Transform, which Holder swaps for the first component
        // that has the member.
        target = Holder(target, c => c.GetType().GetProperty(rest[0]) != null || Member(c.GetType(), rest[0]) != null);
        var property = target.GetType().GetProperty(rest[0], BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
        if (property != null) property.SetValue(target, Convert(value, property.PropertyType));
        else
        {
            var field = Member(target.GetType(), rest[0]) ?? throw new Exception("no member " + rest[0]);
            field.SetValue(target, Convert(value, field.FieldType));
        }
    }

    /// <summary>The screen: the scene's name, then every active text, input, toggle, slider and select,
    /// with the path of its object; dialogs and toasts are marked.</summary>
    public static string Show()
    {
        var screen = new StringWriter();
        screen.WriteLine("== " + Engine.ActiveScene + " ==");
        foreach (var go in Engine.SceneObjects().Where(g => g.activeInHierarchy))
        {
            var path = PathOf(go.transform);
            foreach (var c in go.GetComponents<Component>())
            {
                // The first matching case wins. A password shows one star per character ("abc" as
                // "***"), a dropdown stars its selection ("A | *B" when value is 1), and text is
                // listed only when non-empty.
                var line = c switch
                {
                    UIAlertDialog _ or UIConfirmDialog _ or UILoadingDialog _ or UIProgressDialog _ or UILessonDialog _ => "[dialog " + c.GetType().Name + "]",
                    TMP_InputField i when i.contentType == TMP_InputField.ContentType.Password => "[input, password] " + new string('*', i.text.Length),
                    TMP_InputField i => "[input] " + i.text,
                    InputField i => "[input] " + i.text,
                    TMP_Dropdown d => "[select] " + string.Join(" | ", d.options.Select((o, n) => (n == d.value ? "*" : "") + o.text)),
                    TMP_Text t when !string.IsNullOrEmpty(t.text) => t.text + (t.fontSize != 36 ? "   (font " + t.fontSize + ")" : ""),
                    Text t when !string.IsNullOrEmpty(t.text) => t.text,
                    Toggle t => "[toggle] " + (t.isOn ? "on" : "off"),
                    UICheckBox b => "[check] " + (b.IsChecked ? "on" : "off"),
                    Slider s => "[slider] " + s.value.ToString("0.##", CultureInfo.InvariantCulture),
                    Image i when i.sprite != null => "[image] " + i.sprite.name + (go.GetComponent<CanvasGroup>()?.alpha < 1 ? " (alpha " + go.GetComponent<CanvasGroup>().alpha.ToString("0.##", CultureInfo.InvariantCulture) + ")" : ""),
                    UnityEngine.Video.VideoPlayer v when v.isPlaying => "[video] " + System.IO.Path.GetFileName(v.url ?? v.clip?.name) + " playing",
                    AudioSource a when a.isPlaying => "[audio] " + a.clip.name + " playing, volume " + a.volume.ToString("0.##", CultureInfo.InvariantCulture),
                    Camera cam => "[camera] " + cam.rect,
                    _ => null,
                };
                if (line != null && go == UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject) line += "   (focused)";
                // Lines of multi-line text after the first are indented four spaces; any object
                // whose path contains /toast is marked.
                if (line != null) screen.WriteLine((path.Contains("/toast") ? "[toast] " : "") + path + ": " + line.Replace("\n", "\n    "));
            }
        }
        return screen.ToString();
    }

    /// <summary>
    /// Builds the path from the root down, e.g. SignInScene/SignInForm/inputEmail.
    /// </summary>
    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
}
