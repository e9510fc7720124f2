/*
 * Shows one lesson in a dialog whose single button either starts the lesson or downloads its zip.
 * Show reads the user and permission level from AppManager, decides from whether the zip exists
 * that a download is needed, and picks the button label and whether the button is enabled. OnClick
 * then either dismisses the dialog and hands the lesson to OnStart, or locks the button and passes
 * the dialog itself to OnDownload. The OnDownload handler can then report back through
 * SetProgress, SetSuccess or SetFailed and read ZipPath.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UILessonDialog : MonoBehaviour
{
    public class Options
    {
        public Action<Lesson> OnStart;
        public Action<UILessonDialog> OnDownload;
        public long Size;
    }


    public Text lessonOrder;
    public Text lessonName;
    public Image progress;
    public Text buttonText;
    public Button button;



    private Lesson _lesson;
    private string _zipPath;
    private bool _mustDownload;
    private Options _options;

    public WELVARIOUser userData;

    private Color _defaultTextColor;
    private string _downloadText = "TẢI VỀ";

    public bool MustDownload => _mustDownload;
    public string ZipPath => _zipPath;
    public Lesson Lesson => _lesson;



    public void Dismiss()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public UILessonDialog Show(Lesson lesson, Options options)
    {
        if (options != null)
        {
            if (options.Size > 0)
            {
                // Size is in bytes and is shown as whole megabytes, so 10,000,000 bytes is about
                // 9.54 MB and shows as 10MB. Without a positive size the label keeps its field
                // default.
                _downloadText = $"TẢI VỀ\r\n({options.Size / 1024f / 1024f:N0}MB)";
            }
        }

        var appManager = Singleton<AppManager>.Instance;
        userData = appManager.GetUser();
        var permissionLevel = appManager.GetUserPermission();

        _options = options;
        _lesson = lesson;
        _zipPath = lesson.ZipPath;
        _mustDownload = !FileUtil.FileExists(_zipPath);
        _defaultTextColor = buttonText.color;

        lessonOrder.text = $"Bài {lesson.stt}";
        lessonName.text = lesson.name;

        // The dialog counts as offline when AppManager is in offline mode or the user is not a
        // student. Only an online student reaches the block below, which deletes any existing zip,
        // so that user always fetches the lesson again.
        var offline = Singleton<AppManager>.Instance.isOfflineMode || permissionLevel != UserPermission.Student;

        // Khong phai offline
        if (!offline)
        {
            // Nếu file tồn tại => xoá đi => tải lại
            if (FileUtil.FileExists(_zipPath))
            {
                FileUtil.DeleteFile(_zipPath);
                _mustDownload = true;
            }
        }

        // Hiển thị trạng thái button
        if (permissionLevel == UserPermission.Student && appManager.connectionInternet)        // HS
        {
            buttonText.text = _mustDownload ? _downloadText : $"BẮT ĐẦU";
            button.enabled = true;
        }
        else
        {
            if (lesson.state == 0)
            {
                buttonText.text = "ĐANG KHÓA";
                button.enabled = false;
            }
            else
            if (lesson.state == 3)
            {
                buttonText.text = "CHƯA MỞ";
                button.enabled = false;
            }
            else
            {
                buttonText.text = _mustDownload ? _downloadText : $"BẮT ĐẦU";
                button.enabled = true;
            }
        }

        progress.fillAmount = 0f;
        gameObject.SetActive(true);
        return this;
    }

    public void SetProgress(float value)
    {
        progress.fillAmount = value;
        // The percentage is truncated, so 0.456 shows 45%.
        buttonText.text = $"ĐANG TẢI {(int)(value * 100)}%";

        // The outline is added on first use and reused after that; SetSuccess removes it.
        var outline = buttonText.GetComponent<Outline>();
        if (outline == null)
        {
            outline = buttonText.gameObject.AddComponent<Outline>();
        }
        outline.effectColor = Color.white;
        outline.effectDistance = new Vector2(3f, -3f);
    }

    public void SetSuccess()
    {
        buttonText.text = $"BẮT ĐẦU";
        progress.fillAmount = 0f;
        _mustDownload = false;
        button.enabled = true;

        var outline = buttonText.GetComponent<Outline>();
        if (outline != null)
        {
            Destroy(outline);
        }
    }

    /// <summary>
    /// This leaves _mustDownload set, so the next click starts a new download.
    /// </summary>
    public void SetFailed()
    {
        progress.fillAmount = 0f;
        buttonText.text = $"THỬ LẠI";
        button.enabled = true;
    }

    public void OnClick()
    {
        if (button.enabled != true)
            return;

        if (!_mustDownload)
        {
            // Destroy only takes effect at the end of the frame, so _lesson and _options are still
            // readable for the callback after Dismiss.
            Dismiss();
            _options.OnStart(_lesson);
        }
        else
        {
            // The button stays disabled until SetSuccess or SetFailed enables it again, which
            // blocks repeat clicks while the download runs.
            progress.fillAmount = 0f;
            buttonText.text = "ĐANG TẢI...";
            button.enabled = false;
            _options.OnDownload(this);
        }
    }
}
