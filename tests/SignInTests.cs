/*
 * Covers the sign-in scene against the server: the first sync, the notice dialog, input checks,
 * remember-me, trial sign-in, offline start and the offline lock. ServerData reads the server's
 * data.json, so expected counts and names follow that file rather than values written here. Tests
 * that check what persisted start a second host with keep: true and assert on stored files,
 * PlayerPrefs and ES3 keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class SignInTests
{
    /// <summary>
    /// Taken from Host so these tests and its SignIn helper use one account.
    /// </summary>
    const string Teacher = Host.Teacher, TeacherPassword = Host.TeacherPassword;

    static JObject ServerData => JObject.Parse(File.ReadAllText(Path.Combine(
        AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "Server", "data.json")));

    static void WaitForHome(Host host) => host.WaitForHome();

    [Fact]
    public void OnlineStartSyncsTheEightTablesStoresTheRowsAndDownloadsAssetsOnce()
    {
        var host = new Host(ServerStandIn.Proxy).Load("SplashScene");
        var labels = new HashSet<string>();
        // Records every splash message seen while stepping, since progress texts change before the
        // sign-in scene loads.
        Assert.True(host.RunUntil(() =>
        {
            if (Host.Active<SplashScene>() is SplashScene splash) labels.Add(splash.messageLabel.text);
            return Engine.ActiveScene == "SignInScene";
        }));
        // Passing the joined labels as the message shows every text seen if the first sync step is
        // missing.
        Assert.True(labels.Contains("Đang đồng bộ dữ liệu (1/8)..."), string.Join(" / ", labels));
        Assert.Contains("Đang đồng bộ dữ liệu (8/8)...", labels);
        // No message starting with this text may appear during a start with no update to download.
        Assert.DoesNotContain(labels, l => l.StartsWith("Đang tải phiên bản cập nhật"));

        var data = ServerData;
        // Role names must match data.json in the same order, not just as a set.
        Assert.Equal(data["roles"].Select(r => (string)r["name"]), RoleRepository.Instance.FindAll().Select(r => r.name));
        Assert.Equal(data["schools"].Count(), SchoolRepository.Instance.FindAll().Count);
        Assert.Equal("xa dong anh", DistrictRepository.Instance.FindOneById(2).s_name);
        Assert.True(File.Exists(Path.Combine(Host.DataPath, "extracts", "Assets", "asset_grade_intro18.mp4")));
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(Host.DataPath, "extracts", "Audio"), "*.wav"));
        var backgrounds = Path.Combine(Host.DataPath, "extracts", "BG");
        Assert.NotEmpty(Directory.GetFiles(backgrounds, "*.png"));

        // With the backgrounds folder deleted, a second start with kept state must not extract the
        // PNGs again, so assets come down only once.
        Directory.Delete(backgrounds, true);
        Host.Online(keep: true);
        Assert.Empty(Directory.GetFiles(backgrounds, "*.png"));
    }

    [Fact]
    public void TheNoticeShowsOnceWhenItDoesNotRepeat()
    {
        var host = Host.Online();
        Assert.True(host.RunUntil(() => Host.Active<UIAlertDialog>() != null));
        Assert.Equal((string)ServerData["notify"]["content"], Host.Active<UIAlertDialog>().message.text);

        // With kept state, the 2 s wait shows no dialog on a second start.
        host = Host.Online(keep: true);
        host.Run(2);
        Assert.Null(Host.Active<UIAlertDialog>());
    }

    [Fact]
    public void SignInChecksComeInOrderAndKeepTheSignInScreen()
    {
        var host = Host.Online();
        // Rows are ordered so each input gets past every earlier check and fails at the next one,
        // ending with credentials that pass every check but are refused.
        foreach (var (email, password, toast) in new[]
        {
            (" ", "x", "Chưa nhập email."),
            (Teacher, "", "Chưa nhập mật khẩu."),
            ("Teacher@School.example", "x", "Email không đúng định dạng hoặc có ký tự latin mời bạn kiểm tra lại bộ gõ."),
            (Teacher, "mật khẩu", "Mật khẩu không đúng định dạng có ký tự latin mời bạn kiểm tra lại bộ gõ."),
            (Teacher, "wrong-password", "Email hoặc mật khẩu không đúng."),
        })
        {
            host.SignIn(email, password);
            Assert.True(host.RunUntil(() => Host.Toast == toast), toast);
        }
        // After every rejection the app must still be on the sign-in scene.
        host.Run(1);
        Assert.Equal("SignInScene", Engine.ActiveScene);
    }

    [Fact]
    public void SignInWithPasswordOpensHomeAndIsRemembered()
    {
        var host = Host.Online();
        // Remember-me is switched on before signing in, so the next start can prefill the form.
        Host.Active<SignInScene>().chkRememberMe.OnButtonClick();
        host.SignIn(Teacher, TeacherPassword);
        WaitForHome(host);
        Assert.Equal(ServerData["lessons"].Count(), LessonRepository.Instance.FindAll().Count);

        // The stored password is an empty string, not the null default, and the next start fills
        // only the email.
        Assert.Equal("", PlayerPrefs.GetString("k.login.save.pwd", null));
        Host.Online(keep: true);
        Assert.Equal(Teacher, Host.Active<SignInScene>().inputEmail.text);
        Assert.Equal("", Host.Active<SignInScene>().inputPassword.text);
    }

    [Fact]
    public void ShowPasswordSwitchesTheContentType()
    {
        Host.Online();
        var scene = Host.Active<SignInScene>();
        scene.OnShowPassword(true);
        Assert.Equal(TMPro.TMP_InputField.ContentType.Standard, scene.inputPassword.contentType);
        scene.OnShowPassword(false);
        Assert.Equal(TMPro.TMP_InputField.ContentType.Password, scene.inputPassword.contentType);
    }

    [Fact]
    public void TrialSignInOpensHomeAndIsNotRemembered()
    {
        var host = Host.Online();
        // Remember-me is on, yet a trial sign-in leaves the saved flag at 0.
        Host.Active<SignInScene>().chkRememberMe.OnButtonClick();
        Host.Active<SignInScene>().OnTrialClick();
        WaitForHome(host);
        Assert.Equal(16, AppManager.Instance.GetUser().role_id);
        Assert.Equal(0, PlayerPrefs.GetInt("k.login.save"));
    }

    [Fact]
    public void OfflineStartSignsInTheStoredUserAfterAnOnlineSignIn()
    {
        var host = Host.Online().SignIn(Teacher, TeacherPassword);
        WaitForHome(host);

        // A host created with no server address reaches the offline confirm; answering yes signs
        // in the user stored by the earlier online sign-in.
        host = new Host(keep: true).Load("SplashScene");
        Assert.True(host.RunUntil(() => Host.Active<UIConfirmDialog>() != null));
        Host.Active<UIConfirmDialog>().OnYesClick();
        WaitForHome(host);
        Assert.Equal(Teacher, AppManager.Instance.GetUser().email);

        host = Host.Online(keep: true);
        // Offline mode can also be chosen by hand after an online start.
        AppManager.Instance.StartOfflineMode();
        WaitForHome(host);
        Assert.True(AppManager.Instance.isOfflineMode);
    }

    [Fact]
    public void OfflineLockIsClearedBySignInAndSetAfterThirtyDaysAway()
    {
        var host = Host.Online();
        // An online start before any sign-in stores lock 4, and a sign-in resets it to 0.
        Assert.True(host.RunUntil(() => ES3.KeyExists("s3.lock_offline")));
        Assert.Equal(4, ES3.Load<int>("s3.lock_offline"));

        host.SignIn(Teacher, TeacherPassword);
        WaitForHome(host);
        Assert.Equal(0, ES3.Load<int>("s3.lock_offline"));

        // A last-online time 31 days back makes the next start set the lock to 1.
        ES3.Save("s3.last_online", DateTime.Now.AddDays(-31));
        host = Host.Online(keep: true);
        Assert.True(host.RunUntil(() => ES3.Load("s3.lock_offline", 0) == 1));
    }
}
