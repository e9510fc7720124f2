/*
 * Runs the sign-in screen. Start restores a remembered email and schedules a server notice. The
 * login and trial buttons check the input and start SendLogin, which posts the credentials, saves
 * the preferences, resets the stored time counters and stores the user. OnCompeleted, whose
 * signature matches RegisterDialog's event, saves a school level, replaces the local lesson table
 * from the server and then loads HomeScene. One flag covers the whole sequence, so it is never run
 * twice at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SignInScene : MonoBehaviour
{
    public TMP_InputField inputEmail;
    public TMP_InputField inputPassword;
    public UICheckBox chkRememberMe;

    public GameObject signUpPanel;
    public RegisterDialog signUpDialog;
    public EventSystem eventSystem;

    /// <summary>
    /// Set when an attempt begins. Every failure branch clears it, and so does LoadAssets just
    /// before the scene change. While it is set, login and trial clicks do nothing.
    /// </summary>
    private bool _isSignIn = false;

    void Start()
    {
        // The remember-me choice is stored as an int, and any nonzero value means it was saved.
        var isSaved = PlayerPrefs.GetInt(AppConstants.KeySaveLogin, 0) != 0;
        chkRememberMe.SetChecked(isSaved);
        if (isSaved)
        {
            inputEmail.text = PlayerPrefs.GetString(AppConstants.KeySaveLoginEmail, "");
            inputPassword.text = PlayerPrefs.GetString(AppConstants.KeySaveLoginPwd, "");
        }

        // Fetches the notice half a second after Start instead of blocking Start.
        Invoke(nameof(ShowWelcomeAlert), .5f);
        
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    private void ShowWelcomeAlert()
    {
        StartCoroutine(LoadNotify());
    }

    IEnumerator LoadNotify()
    {
        var waiter = new HttpUtil.RequestWaiter<HttpResponse<NotifyLoad>>("/notify");
        yield return waiter;
        var responseData = waiter.ResponseData;
        // Any failure in fetching the notice is silent, so no alert appears.
        if (waiter.Result.Error || responseData == null || responseData.code != 0 || responseData.data == null)
        {
            yield break;
        }

        // A notice without repeat is shown once per id. With 5 stored, id 5 is skipped and id 6 is
        // shown, then 6 is stored. A missing key reads as 0, so the first positive id is always
        // shown.
        if (!responseData.data.repeat && PlayerPrefs.GetInt(AppConstants.KeyLastNotify) >= responseData.data.id)
        {
            yield break;
        }

        PlayerPrefs.SetInt(AppConstants.KeyLastNotify, responseData.data.id);
        DialogManager.Instance.ShowAlert(responseData.data.content);
        AudioManager.Instance.PlayTapSound();
    }

    public void OnRegisterClick()
    {
        signUpPanel.SetActive(true);
    }

    public void OnTrialClick()
    {
        if (_isSignIn)
        {
            Debug.Log("Skip sign in");
            return;
        }

        _isSignIn = true;
        StartCoroutine(SendLogin("trial@trial-account.example", "TRIAL_PASSWORD_PLACEHOLDER", true));
    }

    public void OnLoginClick()
    {
        if (_isSignIn)
        {
            Debug.Log("Skip sign in");
            return;
        }

        _isSignIn = true;
        var email = inputEmail.text;
        // A blank or whitespace-only email stops here. The field gets focus and the flag is
        // released so the user can try again.
        if (string.IsNullOrEmpty(email) || string.IsNullOrWhiteSpace(email))
        {
            ToastManager.Instance.Show("Chưa nhập email.");
            inputEmail.Select();
            _isSignIn = false;
            return;
        }

        var password = inputPassword.text;
        if (string.IsNullOrEmpty(password) || string.IsNullOrWhiteSpace(password))
        {
            ToastManager.Instance.Show("Chưa nhập mật khẩu.");
            inputPassword.Select();
            _isSignIn = false;
            return;
        }

        StartCoroutine(SendLogin(email, password, false));
    }

    public void OnShowPassword(bool isShow)
    {
        if (inputPassword == null)
        {
            return;
        }
        // ForceLabelUpdate redraws the text with the new content type right away.
        inputPassword.contentType = isShow ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
        inputPassword.ForceLabelUpdate();
    }

    void SaveLogin(string email, string password, bool isTrial)
    {
        // Trial logins are never remembered. The email is kept only when the box is checked, and
        // the password key is always written empty, so Start can restore only the email.
        var isSave = chkRememberMe.IsChecked && !isTrial;
        PlayerPrefs.SetInt(AppConstants.KeySaveLogin, isSave ? 1 : 0);
        PlayerPrefs.SetString(AppConstants.KeySaveLoginEmail, isSave ? email : "");
        PlayerPrefs.SetString(AppConstants.KeySaveLoginPwd, "");
    }
    
    IEnumerator SendLogin(string email, string password, bool isTrial)
    {
        // Format checks run inside the coroutine, so the trial path goes through them too.
        if (!email.IsEmail())
        {
            ToastManager.Instance.Show("Email không đúng định dạng hoặc có ký tự latin mời bạn kiểm tra lại bộ gõ.");
            _isSignIn = false;
            yield break;
        }

        if (!password.IsPassword())
        {
            ToastManager.Instance.Show("Mật khẩu không đúng định dạng có ký tự latin mời bạn kiểm tra lại bộ gõ.");
            _isSignIn = false;
            yield break;
        }
        LoginData loginData = new LoginData
        {
            email = email,
            password = password,
            ignore = !isTrial && AppManager.Instance.IsCheckDevice() ? 0 : 1,
            device_id = SystemInfo.deviceUniqueIdentifier
        };

        var waiter = new HttpUtil.RequestWaiter<HttpResponse<UserLoad>>("/login", new HttpUtil.SendRequestOptions()
        {
            Data = loginData,
            Method = HttpUtil.HttpMethod.POST,
            Timeout = 10
        });
        yield return waiter;
        var userLoad = waiter.ResponseData;
        // A network error or an unparsed body gives a generic toast. A nonzero code shows the
        // server message.
        if (waiter.Result.Error || userLoad == null)
        {
            ToastManager.Instance.Show("Xảy ra lỗi khi đăng nhập, vui lòng kiểm tra kết nối.");
            _isSignIn = false;
            yield break;
        }

        if (userLoad.code != 0)
        {
            ToastManager.Instance.Show(userLoad.message);
            _isSignIn = false;
            yield break;
        }

        // Preferences are written only after the server accepts the login.
        SaveLogin(email, password, isTrial);

        // ----- Update time
        if (StudyManager.Instance.GetCurrentTime(out var currentTime))
        {
            // last_online is updated only when StudyManager supplies a current time. Work time and
            // the offline lock are reset to 0 on every successful login.
            ES3.Save("s3.last_online", currentTime);
        }

        // ----- Reset work time
        ES3.Save("s3.work_time", 0);
        ES3.Save("s3.lock_offline", 0);

        // ------ Prepare local
        var welvarioUser = WELVARIOUserRepository.Instance.AddUser(userLoad.data.ToWELVARIOUser());
        AppManager.Instance.SetUser(welvarioUser);
        AppManager.Instance.connectionInternet = true;
        OnCompeleted(welvarioUser, userLoad.data);
    }

    public void OnCompeleted(WELVARIOUser welvarioUser, UserLoad userLoad)
    {
        // The school level is saved before any lessons load, so it is set even when the lesson
        // download fails.
        ES3.Save(AppConstants.S3LastSchoolLevel, FindSchoolLevel(welvarioUser));
        StartCoroutine(LoadAssets(userLoad));
    }

    private string FindSchoolLevel(WELVARIOUser user)
    {
        // A few role ids map straight to fixed strings, for example 19 gives "2". Any other role
        // uses the grade's id_school_levels, for example grade_id 3 with "2" gives "2". A grade
        // that is missing or has no value gives "-1", and the trial email gives "-2".
        switch (user.role_id)
        {
            case 18: return "1";
            case 19: return "2";
            case 21: return "3";
            case 20: return "5";
            case 22: return "-1";
            default:
                if ("trial@trial-account.example".Equals(user.email, StringComparison.OrdinalIgnoreCase))
                {
                    return "-2";
                }
                return GradeRepository.Instance.FindOneById(user.grade_id)?.id_school_levels ?? "-1";
        }
    }

    Lesson ConvertToLesson(UserLoad userData, LessonItem item, int index)
    {
        var lesson = new Lesson
        {
            id = item.id,
            name = item.name,
            grade_id = item.grade_id,
            is_public = item.is_public,
            order = item.order,
            thematic_id = item.thematic_id,
            state = 0,
            stt = item.stt,
            isLock = item.@checked == 0 && userData.role_id == 16,
            @checked = item.@checked,
        };

        return lesson;
    }

    IEnumerator LoadLessons(UserLoad userData)
    {
        // school_id 1 is sent as the request data of this GET.
        var formData = new
        {
            school_id = 1
        };
        
        HttpUtil.RequestWaiter<HttpResponse<List<LessonItem>>> waiter = new HttpUtil.RequestWaiter<HttpResponse<List<LessonItem>>>(
            "/lessons",
            new HttpUtil.SendRequestOptions
            {
                Method = HttpUtil.HttpMethod.GET,
                Data = formData
            });
        yield return waiter;

        var responseData = waiter.ResponseData;

        // Failures are only logged. Deletion comes after these checks, so the existing lesson
        // table stays, and LoadAssets still goes on to HomeScene.
        if (waiter.Result.Error || responseData == null)
        {
            Debug.LogError("❌ Lỗi khi tải lesson hoặc không có dữ liệu trả về" + waiter.Result.Message + waiter.Result.Code);
            yield break;
        }

        if (responseData.code != 0)
        {
            Debug.LogWarning("⚠ API trả về lỗi: " + responseData.message);
            yield break;
        }

        var lesssonRepository = LessonRepository.Instance;

        // The table is emptied and filled from the response, so lessons no longer on the server
        // are removed.
        lesssonRepository.Delete();
        var welvarioLessons = responseData.data.Select((lesson, index) => ConvertToLesson(userData, lesson, index)).ToList();
        lesssonRepository.Insert(welvarioLessons);

        Debug.Log("Đã thêm bài học vào CSDL.");
    }

    private IEnumerator LoadAssets(UserLoad userData)
    {
        // Waits for the nested lesson coroutine to finish before changing scene.
        yield return LoadLessons(userData);

        _isSignIn = false;
        SceneManager.LoadScene("HomeScene");
    }

    
    public void OnRegisterSubmit(PreSignUpEvent data)
    {
        signUpDialog.Show(data);
    }

    public void OnCloseClick()
    {
        Application.Quit();
    }

    public void OnCloseSignUpClick()
    {
        signUpPanel.SetActive(false);
    }

    void Update()
    {
        // Enter triggers login only while an active object named "InputPassword" is selected and
        // eventSystem is assigned.
        if (Input.GetKeyDown(KeyCode.Return)
            && eventSystem && eventSystem.currentSelectedGameObject
            && eventSystem.currentSelectedGameObject.activeInHierarchy
            && eventSystem.currentSelectedGameObject.name == "InputPassword")
        {
            OnLoginClick();
        }
    }
}
