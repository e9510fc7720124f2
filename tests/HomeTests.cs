/*
 * Drives the home screen through Host: each test signs in against the server, reaches HomeScene,
 * and works its components directly (dropdowns, inputs, dialog buttons). It then steps frames with
 * Run or RunUntil before checking the shown text, the audio player, PlayerPrefs or ES3 keys, or
 * repository rows. Rows and Options read the lesson list and the dropdown labels back from the
 * scene. As rewrites the signed-in role's permission and options and reloads home, so one test can
 * check several roles in turn on the same data. Within a test, SceneManager.LoadScene followed by
 * WaitForHome keeps the saved data, while a new Host from Online or Home starts from a wiped data
 * folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

public class HomeTests
{
    /// <summary>The names of the rows that the open tab lists, top to bottom.</summary>
    static List<string> Rows() =>
        Engine.SceneObjects().Where(g => g.activeInHierarchy && g.name == "LessonName").Select(g => g.GetComponent<TMP_Text>().text).ToList();

    /// <summary>
    /// Reads the labels of the TMP_Dropdown on the same object as the UISelect, in dropdown order,
    /// so tests compare exactly what the user can pick.
    /// </summary>
    static List<string> Options(UISelect select) => select.GetComponent<TMP_Dropdown>().options.Select(o => o.text).ToList();

    [Fact]
    public void HomeShowsTheUserTheBackgroundAndPlaysMusic()
    {
        var host = Host.Home();
        var home = Host.Active<HomeScene>();
        // Right after a fresh sign-in, the header must show the name, the role and a count of zero
        // finished lessons.
        Assert.Equal(("Nguyễn Văn An", "GIÁO VIÊN", "Đã hoàn thành 0 bài học"), (home.username.text, home.roleName.text, home.lessonFinish.text));
        // Takes the first Image under home that has a sprite, so images without sprites earlier in
        // the hierarchy don't hide the background check.
        Assert.Equal("background1", home.GetComponentsInChildren<UnityEngine.UI.Image>().Select(i => i.sprite?.name).First(n => n != null));
        // Music starts some frames after the scene does, so the check polls for it instead of
        // asserting at once.
        Assert.True(host.RunUntil(() => AudioManager.Instance.IsBackgroundPlaying()));

        // Coming home again 5 s into the 20 s track plays it anew, to its end, and frees the old clip.
        var player = AudioManager.Instance.backgroundPlayer;
        // The first visit's clip is kept so it can be compared with the clip playing after the
        // reload.
        var first = player.clip;
        host.Run(5);
        SceneManager.LoadScene("HomeScene");
        Assert.True(host.RunUntil(() => player.isPlaying && player.clip != first));
        // Still above 16 s after 17 s of engine time shows the new clip began near 0; begun at the
        // old 5 s offset it would have passed the 20 s end.
        host.Run(17);
        Assert.True(player.time > 16, player.time.ToString());
        // Unity's overloaded == reports a destroyed Object as null, so this checks that the first
        // clip was destroyed.
        Assert.True(first == null);
    }

    [Fact]
    public void GradeTabListsLessonsInOrderAndSearches()
    {
        var host = Host.Home();
        // 19 is the grade id, the same value the grade_id filter below uses.
        TabManager.Instance.gradeDropdown.SetValue(19);
        // One short run lets the list rebuild before Rows reads it.
        host.Run(0.1);
        Assert.Equal(new[] { "Chào hỏi lễ phép", "Giữ gìn đồ dùng cá nhân", "Qua đường ở nơi có vạch kẻ" }, Rows());
        // States are read from the lesson data sorted by stt, the same order as the rows, so each
        // state lines up with the listed lesson.
        Assert.Equal(new[] { 1, 3, 1 }, TabManager.Instance.Lessons.Where(l => l.grade_id == 19).OrderBy(l => l.stt).Select(l => l.state));

        // The field text is set and the submit event is raised with the same string; the
        // upper-case query matches a lower-case word in one title, so the search ignores case.
        TabManager.Instance.searchInput.text = "ĐƯỜNG";
        TabManager.Instance.searchInput.onSubmit.Invoke("ĐƯỜNG");
        host.Run(0.1);
        Assert.Equal(new[] { "Qua đường ở nơi có vạch kẻ" }, Rows());

        // A new Host deletes the data folder first, and the trial account then lists a different,
        // shorter set of lessons on its default tab.
        host = Host.Online().SignIn("trial@trial-account.example", "TRIAL_PASSWORD_PLACEHOLDER");
        host.WaitForHome();
        Assert.Equal(new[] { "Đi bộ an toàn trên đường", "Rửa tay đúng cách" }, Rows());
    }

    [Fact]
    public void TopicTabListsTheTopicsLessons()
    {
        var host = Host.Home();
        // tabs[1] is the topic tab; invoking its button is what switches the visible list.
        TabManager.Instance.tabs[1].button.onClick.Invoke();
        host.Run(0.1);
        TabManager.Instance.topicDropdown.SetValue(2);
        host.Run(0.1);
        Assert.Equal(new[] { "Chào hỏi lễ phép", "Rửa tay đúng cách", "Giữ gìn đồ dùng cá nhân" }, Rows());

        // A grade whose school level is not one id gives the topics of every level.
        var grade = GradeRepository.Instance.FindOneById(18);
        // A comma list gives the grade more than one school level; saving it and reloading home
        // makes the topic dropdown rebuild from it.
        grade.id_school_levels = "1,3";
        GradeRepository.Instance.Update(grade);
        SceneManager.LoadScene("HomeScene");
        host.WaitForHome();
        Assert.Equal(new[] { "An toàn giao thông", "Kỹ năng sống" }, Options(TabManager.Instance.topicDropdown));
        // Widening the topics must still leave lessons in the list.
        Assert.NotEmpty(Rows());
    }

    [Fact]
    public void VolumeSliderSetsAndSavesTheVolume()
    {
        Host.Home();
        // Setting the slider value alone, with no frame stepped, must reach both AudioManager and
        // PlayerPrefs.
        Host.Active<SettingPanel>().BgSoundSlider.value = 0.3f;
        Assert.Equal(0.3f, AudioManager.Instance.GetBackgroundVolume());
        // With the default 1, a missing key fails this check instead of matching by chance.
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("k.sound.background.volume", 1));
    }

    [Fact]
    public void EffectsCheckBoxSwitchesAndSavesTheEffects()
    {
        Host.Home();
        // One click from the default on state turns effects off, saved as 0.
        Host.Active<SettingPanel>().SoundActionCheckBox.OnButtonClick();
        Assert.False(AudioManager.Instance.IsActionEnabled());
        Assert.Equal(0, PlayerPrefs.GetInt("k.sound.action", 1));
    }

    [Fact]
    public void MusicSwitchedOffStaysOff()
    {
        var host = Host.Home();
        Assert.True(host.RunUntil(() => AudioManager.Instance.IsBackgroundPlaying()));
        AudioManager.Instance.SetBackgroundEnabled(false);
        Assert.Equal(0, PlayerPrefs.GetInt("k.sound.background", 1));
        // Reloading home is where music would start again; half a second of frames gives it the
        // chance before asserting it stayed silent.
        SceneManager.LoadScene("HomeScene");
        host.Run(0.5);
        Assert.False(AudioManager.Instance.IsBackgroundPlaying());
    }

    [Fact]
    public void AspectRatioIsSavedAndAppliedToTheCamera()
    {
        var host = Host.Home();
        // Index 1 is saved through ES3 and narrows the main camera's viewport to three quarters of
        // the width.
        Host.Active<SettingPanel>().ResolutionDropDown.SetValue(1);
        host.Run(0.1);
        Assert.Equal(1, ES3.Load<int>("k.screen.scale.resolution"));
        Assert.Equal(0.75f, Camera.main.rect.width, 3);

        // Index 0 brings the camera back to the full viewport.
        Host.Active<SettingPanel>().ResolutionDropDown.SetValue(0);
        host.Run(0.1);
        Assert.Equal(new Rect(0, 0, 1, 1), Camera.main.rect);
    }

    [Fact]
    public void ContactLinesComeFromTheServer()
    {
        var host = Host.Home();
        // The info text is filled from a server reply, so it is polled and only its start is
        // compared.
        Assert.True(host.RunUntil(() => Host.Active<SettingPanel>().TextInfo.text.StartsWith("Đơn vị phát hành: Trung tâm Example Studio\nWebsite")));
    }

    [Fact]
    public void ClearDataDeletesTheDownloadsAndSaysSo()
    {
        var host = Host.Home();
        // An empty zip in the download folder gives the clear something to delete.
        File.WriteAllText(AppConstants.ZipDir + "1.zip", "");
        Host.Active<SettingPanel>().ClearDataButtonClicked();
        host.Run(0.1);
        Assert.False(Directory.Exists(Path.Combine(Host.DataPath, "zip")));
        Assert.False(Directory.Exists(Path.Combine(Host.DataPath, "extract")));
        Assert.False(ES3.KeyExists("s3.asset.background.version"));
        Assert.Equal("Xóa những bài học đã tải thành công.", Host.Active<UIAlertDialog>().message.text);
    }

    [Fact]
    public void SignOutClearsTheSavedLoginAndOpensSignIn()
    {
        var host = Host.Online();
        // Ticking remember-me before signing in makes the login saved, so sign-out has something
        // to clear.
        Host.Active<SignInScene>().chkRememberMe.OnButtonClick();
        host.SignIn(Host.Teacher, Host.TeacherPassword).WaitForHome();
        Host.Active<SettingPanel>().ShowConfirm();
        // The confirm dialog needs a frame to appear before Active can find it.
        host.Run(0.1);
        Host.Active<UIConfirmDialog>().OnYesClick();
        Assert.True(host.RunUntil(() => Engine.ActiveScene == "SignInScene"));
        Assert.Equal(0, PlayerPrefs.GetInt("k.login.save"));
        // A null default tells a missing key apart from one reset to an empty string.
        Assert.Equal("", PlayerPrefs.GetString("k.login.save.pwd", null));
    }

    [Fact]
    public void ExitAsksThenQuits()
    {
        var host = Host.Home();
        Host.Active<HomeScene>().showConfirm();
        host.Run(0.1);
        Assert.Equal("Bạn có muốn thoát không?", Host.Active<UIConfirmDialog>().message.text);
        Host.Active<UIConfirmDialog>().OnYesClick();
        // QuitRequested records the quit request instead of ending the process.
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void DeleteAccountShowsWhomToContact()
    {
        var host = Host.Home();
        Host.Active<SettingPanel>().OnDeleteAccountClick();
        host.Run(0.1);
        Assert.Equal("Để xóa tài khoản vui lòng liên hệ đến 0900 000 000 hoặc gửi mail đến info@studio.example để được hỗ trợ.",
            Host.Active<UIAlertDialog>().message.text);
    }

    [Fact]
    public void TeacherChangesTheClassOnTheServerAndLocally()
    {
        const string teacher = "teacher2@school.example";
        // This second teacher may edit class details; the trial account at the end must not.
        var host = Host.Home(teacher);
        var settings = Host.Active<SettingPanel>();
        Assert.True(settings.ChangeInformationBtn.interactable);
        settings.ShowChangeInformationPanel();
        host.Run(0.5);
        var panel = settings.ChangeInforPanel;
        Assert.Equal("Lớp 1", panel.oldGrade.text);

        // Each attempt reopens the confirm dialog and accepts it, so every check below goes
        // through the same confirmation path.
        void Confirm()
        {
            settings.ShowChangeInformationPanel();
            host.Run(0.1);
            Host.Active<UIConfirmDialog>().OnYesClick();
        }
        // With the fields empty, the missing student count is what gets reported.
        Confirm();
        Assert.True(host.RunUntil(() => Host.Toast == "Bạn chưa nhập sĩ số lớp"));

        // A non-numeric count is refused even though the class name is filled.
        panel.newNumber.text = "ba mươi";
        panel.newClassName.text = "1B";
        Confirm();
        Assert.True(host.RunUntil(() => Host.Toast == "Sĩ số lớp phải là số nguyên"));

        panel.newNumber.text = "35";
        panel.newClassName.text = "1B";
        // Grade 19 replaces the old grade shown above.
        panel.gradePicker.SetValue(19);
        Confirm();
        // A successful change signs the user out; the saved row then holds the new class name,
        // grade and count.
        Assert.True(host.RunUntil(() => Engine.ActiveScene == "SignInScene"));
        var stored = WELVARIOUserRepository.Instance.FindOneByEmail(teacher);
        Assert.Equal(("1B", 19, 35), (stored.class_name, stored.grade_id, stored.quantity_student));

        // Signing in again must load the changed class into the app's current user.
        host.SignIn(teacher, Host.TeacherPassword).WaitForHome();
        Assert.Equal("1B", AppManager.Instance.GetUser().class_name);

        Host.Home("trial@trial-account.example", "TRIAL_PASSWORD_PLACEHOLDER");
        Assert.False(Host.Active<SettingPanel>().ChangeInformationBtn.interactable);
    }

    /// <summary>Gives the signed-in user's role another permission and options, and opens home again.</summary>
    static void As(Host host, UserPermission permission, string optional)
    {
        var role = AppManager.Instance.GetUserRole();
        role.permission = (int)permission;
        role.optional = optional;
        RoleRepository.Instance.Update(role);
        // Passing the current user back to SetUser comes after the role update, so whatever
        // SetUser reads from the role sees the new values.
        AppManager.Instance.SetUser(AppManager.Instance.GetUser());
        SceneManager.LoadScene("HomeScene");
        host.WaitForHome();
    }

    [Fact]
    public void EachPermissionSeesItsGrades()
    {
        var host = Host.Home();
        // Each row gives a permission, its optional JSON and the grade labels to expect; TEACHER
        // with a grades list sees only that grade, while CUSTOM with the same list sees three, so
        // the JSON is read differently per permission.
        foreach (var (permission, optional, grades) in new[]
        {
            (UserPermission.TEACHER, "{\"grades\":[19]}", new[] { "Lớp 2" }),
            (UserPermission.TEACHER, null, new[] { "Lớp 1" }),
            (UserPermission.CUSTOM, "{\"grades\":[19]}", new[] { "Lớp 1", "Lớp 2", "Mẫu giáo lớn" }),
            (UserPermission.ROOT, null, new[] { "Lớp 1", "Lớp 2", "Lớp 3", "Mẫu giáo lớn" }),
            (UserPermission.STUDENT, null, new[] { "Lớp 1" }),
        })
        {
            // All rows reuse one Host and rewrite the same role, replacing both permission and
            // optional each time.
            As(host, permission, optional);
            Assert.Equal(grades, Options(TabManager.Instance.gradeDropdown));
        }
    }

    [Fact]
    public void LessonStatesFollowThePermissionOnlineAndTheZipsOffline()
    {
        var host = Host.Home();
        // Selects grade 18, submits an empty search to rebuild the list, and returns that grade's
        // lesson states in stt order.
        int[] States()
        {
            TabManager.Instance.gradeDropdown.SetValue(18);
            TabManager.Instance.searchInput.onSubmit.Invoke("");
            host.Run(0.1);
            return TabManager.Instance.Lessons.Where(l => l.grade_id == 18).OrderBy(l => l.stt).Select(l => l.state).ToArray();
        }
        // CUSTOM listing grade 18 gives every lesson state 1; listing another grade plus lesson 2
        // leaves state 1 only on the second lesson.
        foreach (var (permission, optional, states) in new[]
        {
            (UserPermission.STUDENT, null, new[] { 1, 1, 3 }),
            (UserPermission.SCHOOL_MANAGER, null, new[] { 1, 1, 3 }),
            (UserPermission.CUSTOM, "{\"grades\":[18]}", new[] { 1, 1, 1 }),
            (UserPermission.CUSTOM, "{\"grades\":[28],\"lesson\":[2]}", new[] { 0, 1, 0 }),
        })
        {
            As(host, permission, optional);
            Assert.Equal(states, States());
        }

        As(host, UserPermission.TEACHER, null);
        // Marking lesson 1 completed changes only its state, from 1 to 2.
        AppManager.Instance.GetLearnedLesson().PushCompletedLesson(1);
        Assert.Equal(new[] { 2, 1, 3 }, States());

        // Offline the states follow the zips on disk: with only 2.zip written, the second lesson
        // keeps 1 and the others drop to 0.
        AppManager.Instance.connectionInternet = false;
        File.WriteAllText(AppConstants.ZipDir + "2.zip", "");
        Assert.Equal(new[] { 0, 1, 0 }, States());
    }
}
