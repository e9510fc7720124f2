/*
 * Drives the home screen. Awake caches the grade list and publishes this component through the
 * static Instance. Start begins loading a random background, forces the background music on, fills
 * the name, role and completed-lesson labels from the user held by AppManager, and clears the
 * extracted-lesson cache directory. The loaded sprite is kept in _bgSprite so OnDestroy can free
 * it. The exit button goes through a confirm dialog before the app quits.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using System;
using System.Collections;

public class HomeScene : MonoBehaviour
{
    public TextMeshProUGUI username;
    public TextMeshProUGUI roleName;
    public TextMeshProUGUI lessonFinish;

    public Button exitButton;

    public UISelect gradeDropdown;
    public TMP_InputField searchInput;

    [SerializeField]
    private Image backgroundImage;

    private Grade[] gradeList;

    private Sprite _bgSprite;

    public static HomeScene Instance; // Singleton instance
   
    void Awake()
    {
        // Lấy danh sách khối từ repository
        gradeList = GradeRepository.Instance.FindAll().ToArray();
        Instance = this;

    }
    void Start()
    {
        // Tải background từ server.
        StartCoroutine(LoadBackgroundSprite());

        AppManager app = Singleton<AppManager>.Instance;
        AudioManager audio = Singleton<AudioManager>.Instance;

        audio.ForcePlayBackgroundSound();

        WELVARIOUser user = app.GetUser();
        Role role = app.GetUserRole();
        LessonLearned lessonLearned = app.GetLearnedLesson();

        // Kiểm tra nếu userData không null thì hiển thị thông tin người dùng
        if (user != null) {
            username.text = user.name;

            // A Trial-role user shows "-" as role unless their email matches one fixed trial
            // address, compared case-insensitively. Every other user sees the role's display name
            // upper-cased, or empty text when there is no role.
            if ("Trial".Equals(role?.name, StringComparison.OrdinalIgnoreCase) && 
                !"trial@trial-account.example".Equals(user.email, StringComparison.OrdinalIgnoreCase)) {
                roleName.text = "-";
            } else {
                roleName.text = role?.display_name.ToUpper();
            }

            // Stays 0 when there is no learned record or its list is null, so the label then reads
            // 0 completed lessons.
            int finish = 0;
            if (lessonLearned != null && lessonLearned.lessons != null) {
                finish = lessonLearned.lessons.Count;
            }

            lessonFinish.text = string.Format("Đã hoàn thành {0} bài học", finish);
        }

        // Delete cache unzip file
        FileUtil.DeleteDirectory(AppConstants.ExtractDir, true);
    }

    private void OnDestroy() {
        // Sprites built at runtime by the loader are not freed with the scene, so the one kept in
        // _bgSprite is destroyed here. Nothing happens if loading failed or never finished.
        if (_bgSprite) {
            Destroy(_bgSprite);
            Debug.Log("Destroyed background sprite");
        }
    }

    IEnumerator LoadBackgroundSprite() {
        // Random một background
        string bgZipPath = Singleton<AppManager>.Instance.GetRandomBackgroundSprite();
        // With no background path, or a failed load below, the image keeps the sprite it already
        // had in the scene.
        if (string.IsNullOrEmpty(bgZipPath)) {
            yield break;
        }

        AssetUtil.SpriteLoader spriteLoader = new AssetUtil.SpriteLoader(bgZipPath);

        yield return spriteLoader;

        if (spriteLoader.Result.Error) {
            yield break;
        }

        _bgSprite = spriteLoader.Sprite;
        backgroundImage.sprite = _bgSprite;
    }
    public void showConfirm()
    {
        Singleton<DialogManager>.Instance.ShowConfirm("Bạn có muốn thoát không?", new UIConfirmDialog.ShowOptions {
            OnClick = OnExitButtonClicked
        });
    }

    private void OnExitButtonClicked(bool ok) {
        // Cancel leaves the app running; only confirming quits.
        if (!ok) { return; }
        Debug.Log("Thoát ứng dụng...");
        Application.Quit();
    }
}
