/*
 * Runs the settings screen: background volume and action-sound toggle, screen-ratio choice,
 * contact text, sign-out, clearing downloaded lesson data, and the pop-out panel for changing
 * class information. Start pushes the current values from AudioManager and DisplayManager into the
 * controls before wiring the listeners, then fetches contact text from the server.
 * ShowChangeInformationPanel opens the panel with a scale and fade tween, and Update closes it on
 * a left click outside both the panel and its button. _isAutoCloseDlg lets one such click through
 * after the confirm dialog is raised.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class SettingPanel : MonoBehaviour
{
    public Slider BgSoundSlider;
    public UICheckBox SoundActionCheckBox;
    public UISelect ResolutionDropDown;
    public TMP_Text TextInfo;

    public ChangeInformationPanel ChangeInforPanel;
    public Button ChangeInformationBtn;

    /// <summary>
    /// When true, the first resolution-change callback after Start is ignored.
    /// </summary>
    public bool inPopup;

    // Contact's information.
    public string author = "Trung tâm Example Studio";
    /// <summary>
    /// These values form the default contact text until LoadContactInfo replaces it; the hotline
    /// and email are also shown by OnDeleteAccountClick.
    /// </summary>
    public string website = "https://studio.example";
    public string hotline = "0900 000 000";
    public string email = "info@studio.example";

    /// <summary>
    /// Stays null for a Screen Space Overlay canvas, which is what
    /// ScreenPointToLocalPointInRectangle expects there; other render modes need the canvas world
    /// camera.
    /// </summary>
    private Camera _camera;
    private Canvas _canvas;

    private bool _isAutoCloseDlg = true;
    private bool _preventResChangeWhenShow;

    private string _userRole = "";

    private void Awake() {
        _canvas = ChangeInforPanel.GetComponentInParent<Canvas>();

        if (_canvas.renderMode != RenderMode.ScreenSpaceOverlay) {
            _camera = _canvas.worldCamera;
        }

        // Lower-cased once here, so the permission check compares against "teacher" regardless of
        // how the role name is cased.
        _userRole = Singleton<AppManager>.Instance.GetUserRole().name.ToLower();
    }

    void Start() {
        ChangeInformationBtn.interactable = IsHasPermissionChangeInformation;

        // Contact.
        TextInfo.text = string.Format("Đơn vị phát hành: {0}\nWebsite: {1}\nMọi ý kiến đóng góp xin gửi email: {2}\nHotline: {3}\n",
            author, website, email, hotline);

        // Slider's value
        BgSoundSlider.value = Singleton<AudioManager>.Instance.GetBackgroundVolume();
        // The initial values are set before the listeners are added, so assigning them does not
        // call back into AudioManager.
        SoundActionCheckBox.SetChecked(Singleton<AudioManager>.Instance.IsActionEnabled());

        // Slider listener.
        BgSoundSlider.onValueChanged.AddListener(delegate (float value) {
            Singleton<AudioManager>.Instance.SetBackgroundVolume(value, true);
        });

        SoundActionCheckBox.OnChange.AddListener(delegate (bool value) {
            Singleton<AudioManager>.Instance.SetActionEnabled(value);
        });

        // Drop dele set
        ResolutionDropDown.SetOptions(new List<UISelect.Option> {
            new UISelect.Option{Value=(int)DisplayManager.ResolutionScale.Default_1920x1080, Label="Mặc định"},
            new UISelect.Option{Value=(int)DisplayManager.ResolutionScale.Ratio_4_3, Label="4:3"},
            new UISelect.Option{Value=(int)DisplayManager.ResolutionScale.Ratio_3_2, Label="3:2"},
            new UISelect.Option{Value=(int)DisplayManager.ResolutionScale.Ratio_16_9, Label="16:9"},
            new UISelect.Option{Value=(int)DisplayManager.ResolutionScale.Ratio_16_10, Label="16:10"},
        });

        if (inPopup) {
            // If the SetValue below raises the change callback, this flag makes that first call
            // return without saving or rescaling; the callback then clears the flag.
            _preventResChangeWhenShow = true;
        }

        ResolutionDropDown.SetValue(Singleton<DisplayManager>.Instance.GetResolutionScale());

        StartCoroutine(LoadContactInfo());
    }

    public void ShowConfirm() {
        Singleton<DialogManager>.Instance.ShowConfirm("Bạn chắc chắn muốn đăng xuất khỏi ứng dụng?", new UIConfirmDialog.ShowOptions {
            OnClick = OnSignOutButtonClicked
        });
    }

    public void OnSignOutButtonClicked(bool ok) {
        if (!ok) { return; }
        // xóa phiên đăng nhập
        PlayerPrefs.SetInt(AppConstants.KeySaveLogin, 0);
        // The saved-login flag is zeroed and the stored email and password are blanked before the
        // sign-in scene loads.
        PlayerPrefs.SetString(AppConstants.KeySaveLoginEmail, "");
        PlayerPrefs.SetString(AppConstants.KeySaveLoginPwd, "");
        SceneManager.LoadScene("SignInScene");
    }

    public void ClearDataButtonClicked()
    {
        // Delete zip and extract folder
        FileUtil.DeleteDirectory(AppConstants.ZipDir, true);
        FileUtil.DeleteDirectory(AppConstants.ExtractDir, true);

        // delete version of all lesson zip downloaded
        ES3.DeleteKey(AppConstants.S3AssetAudioVersion);
        // Both the downloaded zips and their extracted folders are removed first, then the stored
        // audio and background version keys.
        ES3.DeleteKey(AppConstants.S3AssetBackgroundVersion);

        Singleton<DialogManager>.Instance.ShowAlert("Xóa những bài học đã tải thành công.", null);
    }

    // Callback when screen res scale has changed.
    public void OnResolutionDropDownChanged() {
        // Ignore event change when show popup
        if (_preventResChangeWhenShow) {
            _preventResChangeWhenShow = false;
            return;
        }


        // Saved with ES3 before the camera is touched, so the choice persists even when a fallback
        // below reloads the scene.
        int option = ResolutionDropDown.GetValue<int>();
        // Save the screen scale option:
        ES3.Save<int>(AppConstants.KeySceenScaleResolution, option);

        // Update resolution scale.
        Camera camera = Camera.main;

        // Without a main camera carrying FixCameraRatioUtil, the scale cannot be updated in place,
        // so the home scene is reloaded instead.
        if (!camera) {
            SceneManager.LoadScene("HomeScene");
            return;
        }

        FixCameraRatioUtil fixRatio = camera.GetComponent<FixCameraRatioUtil>();

        if (!fixRatio) {
            SceneManager.LoadScene("HomeScene");
            return;
        }

        fixRatio.UpdateScale();
        Debug.Log("Updated screen scale resolution");
    }

    private IEnumerator LoadContactInfo()
    {
        // Kiểm tra internet
        if (!Singleton<AppManager>.Instance.connectionInternet) {
            yield break;
        }

        // Sent with no options. Any request error or non-zero response code leaves the default
        // contact text in place.
        var contactLoader = new HttpUtil.RequestWaiter<HttpResponse<ContactInfo>>("/contact", null);

        yield return contactLoader;

        if (contactLoader.Result.Error) {
            yield break;
        }

        HttpResponse<ContactInfo> response = contactLoader.ResponseData;

        if (response.code != 0) {
            yield break;
        }
            
        // The parsed pieces are joined with no separator and replace the text only when at least
        // one piece was found.
        var linkList = StringUtil.ParserHTML(response.data?.contact_info);
        if (linkList.Count > 0)
            TextInfo.text = string.Join("", linkList ?? new List<string>());
    }

    public void ShowChangeInformationPanel()
    {
        // Non-teachers are stopped here as well as by the button that Start disables.
        if (!IsHasPermissionChangeInformation) {
            return;
        }
        
        // A second press while the panel is open means submit. It asks for confirmation and sets
        // _isAutoCloseDlg false, so Update does not close the panel on the next click outside it,
        // such as one on the dialog.
        if (ChangeInforPanel.gameObject.activeInHierarchy) {
            _isAutoCloseDlg = false;
            Singleton<DialogManager>.Instance.ShowConfirm("Bạn có chắc chắn muốn thay đổi thông tin không?", new UIConfirmDialog.ShowOptions {
                OnClick = ChangeInformationSubmit
            });
            return;
        }

        ChangeInforPanel.gameObject.SetActive(true);

        // Dùng tween scale khi bật dialog thay đổi thông tin lên.
        DOTween.Kill(ChangeInforPanel, false);

        // Any running tween tagged with the panel is killed first, and the new sequence carries
        // the same id, so repeated opens do not stack tweens. Scale and fade run together over
        // 0.25 seconds.
        Sequence seq = DOTween.Sequence();
        seq
            .SetId(ChangeInforPanel)
            .Append(ChangeInforPanel.transform.DOScale(1f, 0.25f))
            .Join(ChangeInforPanel.GetComponent<CanvasGroup>().DOFade(1f, 0.25f));
    }

    /// <summary>
    /// True when the current mouse position, converted into rect's local space using _camera, falls
    /// inside the rect.
    /// </summary>
    private bool IsControl(RectTransform rect) {
        Vector2 localMousePosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect,
            Input.mousePosition, _camera, out localMousePosition);

        return rect.rect.Contains(localMousePosition);
    }

    private void Update() {
        // While the panel is open, frames without a left click return here.
        if (!Input.GetMouseButtonDown(0) && ChangeInforPanel.gameObject.activeInHierarchy) {
            return;
        }

        // Clicks on the button or on the panel itself never close it.
        if (IsControl(ChangeInformationBtn.GetComponent<RectTransform>()) ||
            IsControl(ChangeInforPanel.GetComponent<RectTransform>())) {
            return;
        }

        // Skips exactly one outside click after the confirm dialog is raised, then turns
        // auto-close back on.
        if (!_isAutoCloseDlg) {
            _isAutoCloseDlg = true;
            return;
        }

        // Nếu click ra ngoài, tiến hành đóng hộp thoại lại.
        ChangeInforPanel.QuickClose();
    }

    /// <summary>
    /// Only a confirmed dialog reaches ChangeInformationPanel.Submit, which validates the fields
    /// and posts them.
    /// </summary>
    private void ChangeInformationSubmit(bool ok) {
        if (!ok) { return; }
        ChangeInforPanel.Submit();
    }

    private bool IsHasPermissionChangeInformation { 
        get {
            // Chỉ có giáo viên mới được đổi lớp.
            return _userRole == "teacher";
        }
    }

    /// <summary>
    /// Account deletion is not done in the app; the alert only shows the hotline and email fields.
    /// </summary>
    public void OnDeleteAccountClick() {
        Singleton<DialogManager>.Instance.ShowAlert(
            string.Format("Để xóa tài khoản vui lòng liên hệ đến {0} hoặc gửi mail đến {1} để được hỗ trợ.", hotline, email), null);
    }
}
