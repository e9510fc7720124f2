/*
 * Builds a list of lesson rows for one thematic group from the lessons cached in TabManager,
 * filtered by visibility and search text and sorted by stt. Awake reads the current user and
 * learned-lesson record from AppManager. LoadLessons later uses them to set each lesson's state: 0
 * or 3 for locked, 2 for completed, 1 otherwise. That state drives each row's lock, check and pen
 * icons. Each row's button turns the item into a Lesson and hands it to StudyManager to play, so
 * LoadLessons must run after Awake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TopicPanel : MonoBehaviour
{
    [Header("Prefab & UI")]
    [SerializeField] private GameObject lessonItemPrefab;
    [SerializeField] private Transform contentParent;
    [SerializeField] private Sprite whiteBackground;
    [SerializeField] private Sprite grayBackground;

    [Header("State Icons")]
    [SerializeField] private Icon[] icons;
    [Serializable]
    public class Icon
    {
        public Sprite activeImg;
        public Sprite inactiveImg;
    }

    // === Dữ liệu cục bộ ===
    public WELVARIOUser userData;
    public LessonLearned lessonLearned;

    private void Awake()
    {
        userData = AppManager.Instance.GetUser();
        lessonLearned = AppManager.Instance.GetLearnedLesson();
    }

    /// <summary>
    /// With no user this always returns false, so nothing shows as completed. With a user,
    /// lessonLearned must be set, because its lesson list is read directly.
    /// </summary>
    private bool IsLessonCompleted(int lessonID)
    {
        return userData != null && lessonLearned.lessons.Contains(lessonID);
    }

    public void LoadLessons(int thematicId, string searchText = "")
    {
        var allLessons = TabManager.Instance.Lessons;
        if (allLessons == null || !allLessons.Any())
        {
            Debug.LogWarning("⚠ Chưa có dữ liệu cache, cần gọi API trước.");
            return;
        }

        // A missing user counts as a regular user, the same as a user whose role_id is 16. Either
        // way, only public lessons are shown.
        bool isUser = userData != null ? userData.role_id == 16 : true;
        bool isAdmin = AppManager.Instance.GetUserPermission() == UserPermission.ADMIN;

        // A thematicId of 0 or below gives an empty list, so the call only clears the existing
        // rows.
        var lessons = thematicId > 0
            ? allLessons.Where(item => item.thematic_id == thematicId).ToList()
            : new List<LessonItem>();

        // 👇 Nếu là người dùng thường → chỉ hiển thị bài học công khai (is_public = 1)
        if (isUser)
        {
            lessons = lessons.Where(l => l.is_public == 1).ToList();
        }

        // 🔍 Lọc theo search
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            // Both sides are lowercased, so a search for "ab" matches "AB". While a search is
            // active, lessons with a null name are dropped.
            string lowerSearch = searchText.ToLower();
            lessons = lessons.Where(l => l.name != null && l.name.ToLower().Contains(lowerSearch)).ToList();
        }

        lessons = lessons.OrderBy(l => l.stt).ToList();

        // 🔹 Xóa dữ liệu cũ
        foreach (Transform child in contentParent)
        {
            // Unity's Destroy is deferred to the end of the frame, so the old rows still exist
            // while the new ones are added below.
            Destroy(child.gameObject);
        }

        var permission = AppManager.Instance.GetUserPermission();
        var currentRole = AppManager.Instance.GetUserRole().GetOptional();

        // 🔹 Tạo item mới
        for (int i = 0; i < lessons.Count; i++)
        {
            LessonItem lesson = lessons[i];
            // The loop variable i is shared by every iteration. Without this copy, each button's
            // lambda would see the final value of i rather than its own row index.
            int indexCopy = i;

            var lessonObj = Instantiate(lessonItemPrefab, contentParent);

            // 🚦 Xác định trạng thái từng bài học dựa vào quyền
            if (!AppManager.Instance.connectionInternet)
            {
                // When offline, permission is ignored: a lesson is 1 if its zip file exists on
                // disk and 0 if it does not.
                lesson.state = File.Exists(lesson.ZipPath) ? 1 : 0;
            }
            else
            {          
                // A permission not listed in this switch leaves the lesson's state as it was
                // cached.
                switch (permission)
                {
                    // Người dùng thường
                    case UserPermission.USER:
                        if (lesson.is_public == 0)
                        {
                            lesson.state = 3; // lock + viết bút
                        }
                        else
                        {
                            lesson.state = IsLessonCompleted(lesson.id) ? 2 : 1;
                        }
                        break;

                    // Admin hoặc toàn quyền
                    case UserPermission.ADMIN:
                    case UserPermission.FULLCONTROL:
                        if (lesson.is_public == 0)
                        {
                            lesson.state = 0; // lock
                        }
                        else
                        {
                            lesson.state = IsLessonCompleted(lesson.id) ? 2 : 1;
                        }
                        break;

                    // Quyền tùy chỉnh theo vai trò
                    case UserPermission.CUSTOM:
                        // Access to the whole thematic group opens every lesson in it. Otherwise a
                        // lesson opens only if the role lists it individually, and it is locked
                        // (0) if not.
                        if (currentRole.IsThematicAvailble(thematicId))
                        {
                            lesson.state = IsLessonCompleted(lesson.id) ? 2 : 1;
                        }
                        else if (currentRole.IsLessonAvailble(lesson.id))
                        {
                            lesson.state = IsLessonCompleted(lesson.id) ? 2 : 1;
                        }
                        else
                        {
                            lesson.state = 0;
                        }
                        break;
                }
            }

            // 🏷 Hiển thị tên bài học
            var nameText = lessonObj.transform.Find("TitleBackground/Content/Box/LessonName")
                .GetComponent<TextMeshProUGUI>();
            if (nameText != null)
                nameText.text = lesson.name;

            // 🖼 Background luân phiên hiển thị
            var image = lessonObj.transform.Find("Background").GetComponent<Image>();
            if (image != null)
                image.sprite = (i % 2 == 0) ? whiteBackground : grayBackground;

            // 🔢 Số thứ tự hiển thị dựa trên STT
            var stt = lessonObj.transform
                .Find("TitleBackground/Content/Box/LessonNumber/LessonNumberText")
                .GetComponent<TextMeshProUGUI>();
            if (stt != null)
                stt.text = "Bài " + lesson.stt;


            var lockObj = lessonObj.transform.Find("IconsGroup/Lock").GetComponent<Image>();
            if (lockObj != null)
            {
                // Admins get the pen icon in place of the lock icon. The lock uses its active
                // sprite for both locked states, 0 and 3.
                lockObj.gameObject.SetActive(!isAdmin);
                lockObj.sprite = (lesson.state == 0 || lesson.state == 3) ? icons[0].activeImg : icons[0].inactiveImg;
            }

            var checkObj = lessonObj.transform.Find("IconsGroup/Check").GetComponent<Image>();
            if (checkObj != null)
            {
                checkObj.sprite = (lesson.state == 2) ? icons[1].activeImg : icons[1].inactiveImg;
            }

            var penObj = lessonObj.transform.Find("IconsGroup/Pen").GetComponent<Image>();
            if (penObj != null)
            {
                penObj.gameObject.SetActive(isAdmin);
                penObj.sprite = (lesson.state == 3) ? icons[2].activeImg : icons[2].inactiveImg;
            }

            var button = lessonObj.transform.Find("LessonButton").GetComponent<Button>();
            if (button != null)
            {
                // The conversion runs when the button is clicked, so it uses the userData held at
                // that moment.
                button.onClick.AddListener(() => OnLessonClick(ConvertToLesson(lesson, indexCopy)));
            }
        }
    }

    public void OnLessonClick(Lesson lesson)
    {
        StudyManager.Instance.PlayLesson(lesson);
    }

    private Lesson ConvertToLesson(LessonItem item, int index)
    {
        // isLock depends only on is_public and the user, not on state. For example, a non-public
        // lesson viewed with no user gives isLock true.
        bool isUser = userData == null || userData.role_id == 16;
        return new Lesson
        {
            id = item.id,
            name = item.name,
            grade_id = item.grade_id,
            is_public = item.is_public,
            order = item.order,
            thematic_id = item.thematic_id,
            state = item.state,
            stt = item.stt,
            isLock = item.is_public == 0 && isUser,
            @checked = item.@checked,
        };
    }

    void Update()
    {
    }

 
}
