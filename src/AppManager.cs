/*
 * Holds session state that lasts across scene loads: the signed-in user with its role, permission
 * and learned lessons, a list of background music paths played in shuffled order, and a list of
 * background image paths. SetUser derives the role, permission and lesson record from the user,
 * and the getters only read what it stored, so it must run before they are used. On Windows it
 * keeps the display awake from Start and can minimize the active window through user32.
 * StartOfflineMode refuses when a stored offline lock is set; otherwise it loads a stored user and
 * opens the home scene behind a loading dialog.
 */
using Gpm.WebView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AppManager : Singleton<AppManager>
{
    public bool isOfflineMode = false;
    private WELVARIOUser _user;
    private LessonLearned _lessonLearned;
    private Role _userRole;
    private RoleOption _roleOption;
    private UserPermission _userPermission;
    public Boolean connectionInternet;
    int _bgAudioClipIndex = -1;
    List<string> _bgAudioClipPaths = new List<string>();
    List<string> _bgSpritePaths = new List<string>();

    /// <summary>
    /// Flags for SetThreadExecutionState; ES_CONTINUOUS makes the requested state last until the
    /// next call instead of only resetting the idle timer once.
    /// </summary>
    [FlagsAttribute]
    public enum EXECUTION_STATE : uint
    {
        ES_AWAYMODE_REQUIRED = 0x00000040,
        ES_CONTINUOUS = 0x80000000,
        ES_DISPLAY_REQUIRED = 0x00000002,
        ES_SYSTEM_REQUIRED = 0x00000001
    }

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(System.IntPtr hwnd, int nCmdShow);

    [DllImport("user32.dll")]
    static extern IntPtr GetActiveWindow();

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

    void Start()
    {
        // Keeps this manager alive across scene loads, so the user and playlist state survive the
        // move to HomeScene.
        DontDestroyOnLoad(gameObject);
        PreventSleep();
    }

    public bool IsCheckDevice()
    {
        return false;
    }

    /// <summary>
    /// Save active user
    /// </summary>
    public void SetUser(WELVARIOUser user)
    {
        // Everything the getters return is derived here from the user. A null user clears the role
        // and lessons and falls back to TRIAL.
        _user = user;

        if (_user == null)
        {
            _lessonLearned = null;
            _userRole = null;
            _roleOption = null;
            _userPermission = UserPermission.TRIAL;
        }
        else
        {
            // Blank or whitespace-only lessons JSON gives an empty record instead of being parsed.
            _lessonLearned = string.IsNullOrEmpty(_user.lessons) || string.IsNullOrWhiteSpace(_user.lessons) ?
                new LessonLearned() : JsonUtility.FromJson<LessonLearned>(_user.lessons);
            _userRole = RoleRepository.Instance.FindOneById(_user.role_id);
            // The role's numeric permission is cast straight to the enum. A role named exactly
            // "Admin" then overrides it, and that comparison is case-sensitive.
            _userPermission = (UserPermission)_userRole.permission;
            if ("Admin".Equals(_userRole.name) == true)
            {
                _userPermission = UserPermission.ADMIN;
            }
        }
    }

    public WELVARIOUser GetUser()
    {
        return _user;
    }

    public UserPermission GetUserPermission()
    {
        return _userPermission;
    }

    public bool IsTrialUser()
    {
        WELVARIOUser user = GetUser();
        // Trial here means no user, or a user whose role id is 16. This check does not look at
        // _userPermission.
        return user == null || user.role_id == 16;
    }

    public Role GetUserRole()
    {
        return _userRole;
    }

    public int GetUserGradeId()
    {
        // Only teachers report a grade. Every other permission, ADMIN included, gets 0.
        if (_userPermission == UserPermission.TEACHER)
        {
            return _user.grade_id;
        }
        return 0;
    }

    public LessonLearned GetLearnedLesson()
    {
        return _lessonLearned;
    }

    public void AddBackgroundAudioClip(string audioClip)
    {
        _bgAudioClipPaths?.Add(audioClip);
    }

    public void ShuffleBackgroundAudioClip()
    {
        // Resetting to -1 makes the next GetRandomBackgroundAudioClip call return the first clip
        // of the new order.
        _bgAudioClipIndex = -1;
        _bgAudioClipPaths.ShuffleInPlace();
    }

    public string GetRandomBackgroundAudioClip()
    {
        // Steps through the list rather than picking at random. With three clips, calls return
        // indexes 0, 1, 2, then wrap to 0. An empty list yields null.
        _bgAudioClipIndex++;
        if(_bgAudioClipIndex>= _bgAudioClipPaths.Count)
        {
            if (_bgAudioClipPaths.Count == 0)
                return null;
            _bgAudioClipIndex = 0;
        }
        Debug.Log("Music index: " + _bgAudioClipIndex);
        return _bgAudioClipPaths[_bgAudioClipIndex];
    }

    public void ClearBackgroundAudioClip(AudioClip audioClip)
    {
        // Empties the path list but leaves the play index as it is. Clips added later continue
        // counting from the old position until ShuffleBackgroundAudioClip resets it.
        _bgAudioClipPaths?.Clear();
    }

    public void AddBackgroundSprite(string sprite)
    {
        _bgSpritePaths?.Add(sprite);
    }

    public string GetRandomBackgroundSprite()
    {
        // Chooses through the GetRandom extension on each call instead of cycling like the music
        // list.
        return _bgSpritePaths?.GetRandom();
    }

    public void ClearBackgroundSprite(Sprite sprite)
    {
        _bgSpritePaths?.Clear();
    }

    /// <summary>
    /// Close app
    /// </summary>
    public void CloseApp()
    {
        Application.Quit();
    }

    /// <summary>
    /// Minimize app
    /// </summary>
    public void MinimizeApp()
    {
        // Show command 2 minimizes the window that is currently active. Because it calls user32,
        // this only works on Windows.
        ShowWindow(GetActiveWindow(), 2);
    }

    public void SetConnectionInternet(bool connected)
    {
        connectionInternet = connected;
    }

    public IEnumerator QueueLoadAssets(Action action)
    {
        // The loading dialog stays up for at least one second before the background sound starts
        // and the action runs. It is dismissed only after the action returns, so a scene load
        // started by the action happens behind it.
        var loading = Singleton<DialogManager>.Instance.ShowLoading("Đang tải dữ liệu", new UILoadingDialog.ShowOptions
        {
            Description = "Vui lòng đợi trong giây lát..."
        });

        yield return new WaitForSeconds(1f);
        Singleton<AudioManager>.Instance.PlayBackgroundSound();
        
        action?.Invoke();

        loading.Dismiss();
    }

    /// <summary>
    /// Run app in offline mode
    /// </summary>
    public void StartOfflineMode()
    {
        // A stored lock value above zero blocks offline mode with an alert. The key defaults to 0
        // when absent, so a store without the key can start offline.
        if (ES3.Load("s3.lock_offline", 0) > 0)
        {
            Singleton<DialogManager>.Instance.ShowAlert("Thời gian sử dụng ứng dụng offline đã quá hạn, mời bạn đăng nhập online để tiếp tục gia hạn.", null);
            return;
        }

        // The flag is set before the user lookup, so offline mode starts even when no user is
        // stored, and in that case the previous user state is kept.
        isOfflineMode = true;
        // The predicate accepts any record, so this takes the first stored user the repository
        // returns.
        WELVARIOUser user = WELVARIOUserRepository.Instance.FindOne(x => true);

        if (user != null)
        {
            SetUser(user);
        }

        StartCoroutine(QueueLoadAssets(() =>
        {
            SceneManager.LoadScene("HomeScene");
        }));
    }

    private void PreventSleep()
    {
        // Continuous plus display-required keeps the system and the screen from sleeping while the
        // app runs.
        SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS | EXECUTION_STATE.ES_DISPLAY_REQUIRED);
    }
}
