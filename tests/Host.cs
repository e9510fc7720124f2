using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using UnityEngine;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the player's scenes as ./start does, on a fresh temporary persistentDataPath, with the
/// frames stepped faster than the real clock. Without a server, the proxy points at a closed port,
/// so every request fails at once as with no network.
/// </summary>
public sealed class Host
{
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "player-tests");

    /// <summary>A fresh install, or with keep a restart on the data of the last run.</summary>
    public Host(string proxy = "http://127.0.0.1:9", bool keep = false)
    {
        HttpClient.DefaultProxy = new WebProxy(proxy);
        if (!keep && Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        Engine.Reset(DataPath);
        Engine.LogWriter = null;
        Scenes.RegisterAll();
    }

    public Host Load(string scene)
    {
        Engine.LoadScene(scene);
        return this;
    }

    /// <summary>Steps frames until the condition holds; false after the real-time limit.</summary>
    public bool RunUntil(Func<bool> condition, double seconds = 20)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            Engine.Step(0.05f);
            Thread.Sleep(2);
        }
        return true;
    }

    /// <summary>Steps frames for that much engine time.</summary>
    public void Run(double engineSeconds)
    {
        for (var t = 0.0; t < engineSeconds; t += 0.05)
        {
            Engine.Step(0.05f);
            Thread.Sleep(2);
        }
    }

    /// <summary>The newest active component of that type, as the player's "call" finds it.</summary>
    public static T Active<T>() where T : Component =>
        Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).LastOrDefault();

    public static string Screen => Program.Show();

    /// <summary>The toast on screen, or null.</summary>
    public static string Toast => ToastManager.Instance.container.GetComponentInChildren<TMPro.TMP_Text>()?.text;

    /// <summary>Starts the app against the server stand-in and waits for the sign-in screen.</summary>
    public static Host Online(bool keep = false)
    {
        var host = new Host(ServerStandIn.Proxy, keep).Load("SplashScene");
        Assert.True(host.RunUntil(() => Engine.ActiveScene == "SignInScene" && Active<SignInScene>() != null));
        host.Run(0.1);
        return host;
    }

    public const string Teacher = "teacher@school.example", TeacherPassword = "matkhau123";

    /// <summary>Signs in online (the teacher by default) and waits until the home screen has started.</summary>
    public static Host Home(string email = Teacher, string password = TeacherPassword)
    {
        var host = Online().SignIn(email, password);
        host.WaitForHome();
        return host;
    }

    public void WaitForHome()
    {
        Assert.True(RunUntil(() => Engine.ActiveScene == "HomeScene" && Active<HomeScene>()?.username.text.Length > 0));
        Run(0.1);
    }

    /// <summary>Types the pair into the sign-in form and presses the sign-in button.</summary>
    public Host SignIn(string email, string password)
    {
        var scene = Active<SignInScene>();
        scene.inputEmail.text = email;
        scene.inputPassword.text = password;
        scene.OnLoginClick();
        return this;
    }

    /// <summary>Opens a lesson of the list, the first by default, in its dialog.</summary>
    public static UILessonDialog OpenDialog(Host host, int row = 0)
    {
        Active<LessonPanel>().transform.Find("contentParent").GetChild(row).Find("LessonButton")
            .GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        host.Run(0.1);
        return Active<UILessonDialog>();
    }

    /// <summary>Downloads and starts the sample lesson, and waits until its intro is over.</summary>
    public static Host StartLesson()
    {
        var host = Home();
        var dialog = OpenDialog(host);
        dialog.OnClick();
        Assert.True(host.RunUntil(() => dialog.buttonText.text == "BẮT ĐẦU"));
        dialog.OnClick();
        Assert.True(host.RunUntil(() => Active<LessonScene>()?.GetCurrentPart() != null));
        return host;
    }

    public static bool At(string type) => LessonScene.Instance.GetCurrentPart()?.type == type;

    /// <summary>Walks on to the first part of that type.</summary>
    public static void GoTo(Host host, string type)
    {
        Assert.True(host.RunUntil(() =>
        {
            if (!At(type)) LessonScene.Instance.NextPart();
            return At(type);
        }));
    }

    public static void Press(Host host, KeyCode key, double seconds = 1.2)
    {
        Input.PressKey(key);
        host.Run(seconds);
    }

}
