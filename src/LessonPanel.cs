/*
 * Builds the list of lessons for one grade from the lessons cached on TabManager, with no network
 * call of its own. LoadLessons filters the cache by grade, by public flag for guests and by a
 * case-insensitive name search, then sorts by stt and clears the old rows. For each lesson it
 * works out a state number from the connection, the permission and completion, then fills a fresh
 * prefab row whose labels, alternating background, icons and click handler read that state. A
 * click turns the row into a Lesson via ConvertToLesson and hands it to StudyManager.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LessonPanel : MonoBehaviour
{
    [SerializeField] private GameObject lessonItemPrefab; 
    [SerializeField] private Transform contentParent;
    [SerializeField] private Sprite whiteBackground;
    [SerializeField] private Sprite grayBackground;

    /// <summary>
    /// Indexed by position: 0 is the lock icon, 1 the check icon, 2 the pen icon, and each row
    /// picks activeImg or inactiveImg from the entry.
    /// </summary>
    [SerializeField] private Icon[] icons;

    public WELVARIOUser userData;
    public LessonLearned lessonLearned;

    void Awake() {
        // Lấy thông tin user.
        userData = Singleton<AppManager>.Instance.GetUser();
        // Lấy thông tin bài học đã hoàn thành.
        lessonLearned = Singleton<AppManager>.Instance.GetLearnedLesson();
    }

    private bool IsLessonCompleted(int lessonID)
    {
        // True only with a signed-in user whose learned list contains the id; state 2 (completed)
        // depends on this.
        return userData != null && lessonLearned.lessons.Contains(lessonID);
    }

    public void LoadLessons(int gradeId, string searchText = "")
    {
        var cacheLessonsData = TabManager.Instance.Lessons;
        if (cacheLessonsData == null || !cacheLessonsData.Any()) {
            Debug.Log("⚠ Chưa có dữ liệu cache, cần gọi API trước.");
            return;
        }

        // Guest means no user or a role_id of 16. Guests see only lessons with is_public 1, and
        // ConvertToLesson uses the same test for isLock.
        bool roleGuest = userData == null || userData.role_id == 16;
        bool roleAdmin = Singleton<AppManager>.Instance.GetUserPermission() == UserPermission.ADMIN;

        // Lọc theo grade
        List<LessonItem> lessons = gradeId <= 0 ? new List<LessonItem>() : 
            cacheLessonsData.Where(item => item.grade_id == gradeId).ToList();

        // Lọc theo quyền truy cập
        if (roleGuest) {
            lessons = lessons.Where(l => l.is_public == 1).ToList();
        }

        // Lọc theo từ khóa tìm kiếm
        if (!string.IsNullOrWhiteSpace(searchText)) {
            // Both sides are lower-cased, so the search "ab" matches a name like "XAbY". While
            // searching, lessons with a null name are dropped.
            string lowerSearch = searchText.ToLower();
            lessons = lessons.Where(l =>
                    l.name != null && l.name.ToLower().Contains(lowerSearch)
                    ).ToList();
        }

        // Ensure list is sort asc.
        lessons = lessons.OrderBy(l => l.stt).ToList();

        // Xóa các item cũ trước khi tạo mới
        foreach (Transform child in contentParent) {
            // Destroy takes effect at frame end, so the old rows still count as children until
            // then; the new rows are added after them.
            Destroy(child.gameObject);
        }

        UserPermission permission = Singleton<AppManager>.Instance.GetUserPermission();
        RoleOption option = Singleton<AppManager>.Instance.GetUserRole().GetOptional();

        // Duyệt qua danh sách bài học và tạo Prefab mới
        for (int i = 0; i < lessons.Count; i++) {
            LessonItem lesson = lessons[i];
            // A fresh copy per iteration for the click lambda; capturing i itself would give every
            // handler the final loop value.
            var indexCopy = i;
            GameObject lessonItem = Instantiate(lessonItemPrefab, contentParent);

            // Offline, the state depends only on whether the lesson zip is already on disk: 1 if
            // the file exists, 0 otherwise, with no permission check.
            if (!Singleton<AppManager>.Instance.connectionInternet) {
                lesson.state = File.Exists(lesson.ZipPath) ? 1 : 0;
            } else {
                // Online, students, teachers and school managers follow the same rule: a
                // non-public lesson gets 3, and a public one gets 2 if completed, else 1. ADMIN
                // and any other permission fall through and keep whatever state the item already
                // carries.
                if (permission == UserPermission.STUDENT) {
                    if (lesson.is_public == 0) {
                        // => Lock
                        lesson.state = 3;
                    } else {
                        lesson.state = IsLessonCompleted(lesson.id) ? 2 : 1;
                        //don't lock
                    }
                } else if (permission == UserPermission.TEACHER || permission == UserPermission.SCHOOL_MANAGER) {
                    if (lesson.is_public == 0) {
                        // => Lock
                        lesson.state = 3;
                    } else {
                        lesson.state = IsLessonCompleted(lesson.id) ? 2 : 1;
                    }
                } else if (permission == UserPermission.CUSTOM) {
                    // CUSTOM users get every lesson of an allowed grade. Otherwise only
                    // individually allowed lessons open, and the rest get 0. For example, if the
                    // grade is not allowed but the lesson is and it is not completed, the state is
                    // 1.
                    if (option.IsGradeAvailble(gradeId)) {
                        lesson.state = IsLessonCompleted(lesson.id) ? 2 : 1;
                    }
                    else {
                        if (option.IsLessonAvailble(lesson.id)) {
                            lesson.state = IsLessonCompleted(lesson.id) ? 2 : 1;
                        }
                        else { // LOCKED
                            lesson.state = 0;
                        }
                    }
                }
            }

            // Set giá trị title
            TextMeshProUGUI txtLessonName = lessonItem.transform.Find("TitleBackground/Content/Box/LessonName").GetComponent<TextMeshProUGUI>();
            if (txtLessonName != null) {
                txtLessonName.text = lesson.name;
            }

            // Set giá trị background
            Image imgBackground = lessonItem.transform.Find("Background").GetComponent<Image>();
            if (imgBackground != null) {
                // Even positions in the filtered, sorted list get the white background and odd
                // ones get gray, so the rows alternate.
                imgBackground.sprite = (i % 2 == 0) ? whiteBackground : grayBackground;
            }

            // Set số thứ tự bài học
            TextMeshProUGUI txtLessonNumber = lessonItem.transform.Find("TitleBackground/Content/Box/LessonNumber/LessonNumberText").GetComponent<TextMeshProUGUI>();
            if (txtLessonNumber != null) {
                txtLessonNumber.text = "Bài " + lesson.stt;
            }

            // Set icon lock
            Image imgLock = lessonItem.transform.Find("IconsGroup/Lock").GetComponent<Image>();
            if (imgLock != null) {
                // Admins see the pen instead of the lock. For everyone else, the lock uses its
                // active sprite for states 0 and 3.
                imgLock.gameObject.SetActive(!roleAdmin);
                imgLock.sprite = (lesson.state == 0 || lesson.state == 3) ? icons[0].activeImg : icons[0].inactiveImg;
            }

            // Set icon selected
            Image imgseleted = lessonItem.transform.Find("IconsGroup/Check").GetComponent<Image>();
            if (imgseleted != null) {
                imgseleted.sprite = (lesson.state == 2) ? icons[1].activeImg : icons[1].inactiveImg;
            }

            // Set icon pen
            Image imgPen = lessonItem.transform.Find("IconsGroup/Pen").GetComponent<Image>();
            if (imgPen != null) {
                imgPen.gameObject.SetActive(roleAdmin);
                imgPen.sprite = lesson.state == 3 ? icons[2].activeImg : icons[2].inactiveImg;
            }

            // Event click
            Button btnLesson = lessonItem.transform.Find("LessonButton").GetComponent<Button>();
            if (btnLesson != null) {
                // ConvertToLesson runs at click time, so the Lesson carries the item's state and
                // fields as they are at that moment, not as they were when the row was built.
                btnLesson.onClick.AddListener(() => OnLessonClick(ConvertToLesson(lesson, indexCopy)));
            }
        }
    }

    public void OnLessonClick(Lesson lesson)
    {
        Singleton<StudyManager>.Instance.PlayLesson(lesson);
    }

    private Lesson ConvertToLesson(LessonItem item, int index)
    {
        // isLock is true only for a non-public lesson seen by a guest (no user or role_id 16). The
        // & evaluates both sides but gives the same result as && would.
        bool oldIsLock = userData == null || userData.role_id == 16;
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
            isLock = item.is_public == 0 & oldIsLock,
            @checked = item.@checked,
        };
    }

    /// <summary>
    /// Serializable so each sprite pair in the icons array can be set in the inspector.
    /// </summary>
    [System.Serializable]
    public class Icon
    {
        public Sprite activeImg;
        public Sprite inactiveImg;
    }
}
