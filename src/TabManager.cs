/*
 * Drives a tabbed lesson browser whose tabs each pair a button with active and inactive images and
 * a content prefab. Start fills the grade dropdown from grades the user may see and the topic
 * dropdown from thematics for the user's school level, caches stored lessons as LessonItems, wires
 * listeners, then opens the first tab. Search, dropdown and tab changes all end in LoadLessonPanel
 * or LoadTopicPanel, which pass the chosen id and search text to the first LessonPanel or
 * TopicPanel found in the scene.
 */
using System.Collections.Generic;
using System.Linq;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class TabManager : MonoBehaviour
{
    [System.Serializable]
    public class Tab
    {
        public string name;
        public Button button;
        public GameObject activeImg;
        public GameObject inactiveImg;
        public GameObject contentPrefab;
        [HideInInspector]
        public GameObject spawnedContent;
    }

    /// <summary>
    /// Tab names "lesson" and "topic" pick the panel to load; on click, any other name is handled
    /// like topic, but LoadPanelData ignores it.
    /// </summary>
    public Tab[] tabs;
    public Transform contentParent;
    public UISelect gradeDropdown;
    public UISelect topicDropdown;
    public TMP_InputField searchInput;

    private List<LessonItem> _cachedLessons;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null once this manager is gone.
    /// </summary>
    public static TabManager Instance;
    public List<LessonItem> Lessons => _cachedLessons;

    /// <summary>
    /// -1 until the first OnTabClick, so GetCurrentTabName returns null until then.
    /// </summary>
    private int currentIndex = -1;
    private List<Grade> availableGrades = new List<Grade>();
    private List<Thematic> availableThematics = new List<Thematic>();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    void Start()
    {
        gradeDropdown.gameObject.SetActive(true);
        searchInput.gameObject.SetActive(true);
        FilterAvailableGrades();
        gradeDropdown.SetOptions(availableGrades.Select(x => new UISelect.Option
        {
            Value = x.id,
            Label = x.name
        }).ToList());

        FilterAvailableThematics();
        topicDropdown.SetOptions(availableThematics.Select(x => new UISelect.Option
        {
            Value = x.id,
            Label = x.name
        }).ToList());

        LoadCachedLessons();

        searchInput.onSubmit.AddListener(OnInputSubmit);
        searchInput.onValueChanged.AddListener(OnInputChanged);
        gradeDropdown.OnChange.AddListener(OnSelectChange);
        topicDropdown.OnChange.AddListener(OnTopicSelectChange);
        for (int i = 0; i < tabs.Length; i++)
        {
            // Copies i so each listener keeps its own index instead of the loop's final value.
            int index = i;
            tabs[i].button.onClick.AddListener(() => OnTabClick(index));
        }

        OnTabClick(0);
    }

    /// <summary>
    /// Copies each stored lesson into a LessonItem; the audio, image and timestamp fields are set
    /// empty, and state keeps its default 0.
    /// </summary>
    private void LoadCachedLessons()
    {
        _cachedLessons = LessonRepository.Instance.FindAll().Select(x => new LessonItem
        {
            background_audio = string.Empty,
            background_image = string.Empty,
            @checked = x.@checked, updated_at = string.Empty, created_at = string.Empty, deleted_at = string.Empty,
            grade_id = x.grade_id, id = x.id, is_public = x.is_public, name = x.name, order = x.order,
            stt = x.stt,
            thematic_id = x.thematic_id
        }).ToList();
    }

    /// <summary>
    /// Non-ROOT users see only visible grades. Allowed ids come from the role's options, or from
    /// the user's own grade when the role lists none; ROOT and CUSTOM skip the id check. E.g.
    /// visible grades 1 to 5 and role grades [3, 4] give grades 3 and 4.
    /// </summary>
    private void FilterAvailableGrades()
    {
        var grades = GradeRepository.Instance.FindAll();
        if (Singleton<AppManager>.Instance.GetUserPermission() != UserPermission.ROOT)
        {
            grades = grades.FindAll(x => x.visible);
        }

        // GetOptional yields grades only for TEACHER and CUSTOM roles, so every other role uses
        // the user's own grade.
        var permisionGrades = Singleton<AppManager>.Instance.GetUserRole()?.GetOptional()?.grades;
        if (permisionGrades == null || permisionGrades.Count == 0)
        {
            permisionGrades = new List<int> { Singleton<AppManager>.Instance.GetUserGradeId() };
        }

        availableGrades = grades.FindAll(x => permisionGrades.Exists(y => y == x.id) ||
                                              Singleton<AppManager>.Instance.GetUserPermission() ==
                                              UserPermission.ROOT ||
                                              Singleton<AppManager>.Instance.GetUserPermission() ==
                                              UserPermission.CUSTOM);

        // Keeps the dropdown from being empty while any grade passed the visibility filter.
        if (availableGrades.Count == 0 && grades.Count > 0)
        {
            availableGrades.Add(grades[0]);
        }
    }   

    /// <summary>
    /// The school level is picked in steps, each overriding the last: the level text of the user's
    /// grade (or "-1" with no user or grade), then a fixed level for role ids in mapper, then, in
    /// offline mode, a level saved with ES3. E.g. role id 19 gives "2" unless an offline value
    /// exists.
    /// </summary>
    private void FilterAvailableThematics()
    {
        var user = Singleton<AppManager>.Instance.GetUser();
        var grade = user != null ? GradeRepository.Instance.FindOneById(user.grade_id) : null;
        var present_school_level_id = grade != null ? grade.id_school_levels : "-1";
        var mapper = new Dictionary<int, int>
        {
            { 18, 1 },
            { 19, 2 },
            { 21, 3 },
            { 20, 5 },
            { 22, -1 }
        };
        if (user != null && mapper.ContainsKey(user.role_id))
        {
            present_school_level_id = mapper[user.role_id].ToString();
        }
        
        // "-2" is the default returned when nothing is saved, so only a stored value replaces the
        // level.
        if (Singleton<AppManager>.Instance.isOfflineMode &&  ES3.Load(AppConstants.S3LastSchoolLevel, "-2") != "-2")
        {
            present_school_level_id = ES3.Load(AppConstants.S3LastSchoolLevel, "-2");
        }

        // A level that is not a plain integer, such as a null or a list of ids, counts as -1 (all
        // levels), as for a user with no grade.
        availableThematics = ThematicRepository.Instance.FindBySchoolLevel(
            int.TryParse(present_school_level_id, out var schoolLevelId) ? schoolLevelId : -1);
    }

    void OnInputSubmit(string value)
    {
        LoadPanelData();
    }

    /// <summary>
    /// Typing alone does not reload; clearing the box reloads the open panel with empty search
    /// text.
    /// </summary>
    void OnInputChanged(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            LoadPanelData();
        }
    }

    /// <summary>
    /// Does nothing while no tab is open or when its name is neither lesson nor topic.
    /// </summary>
    private void LoadPanelData()
    {
        switch (GetCurrentTabName())
        {
            case "lesson":
                LoadLessonPanel();
                break;
            case "topic":
                LoadTopicPanel();
                break;
        }
    }

    /// <summary>
    /// Setting the text to empty fires onValueChanged, and OnInputChanged then reloads the open
    /// panel, so returning here avoids a second load.
    /// </summary>
    public void OnSelectChange(UISelect.Option o)
    {
        if (!string.IsNullOrEmpty(searchInput.text))
        {
            searchInput.text = "";
            return;
        }

        LoadLessonPanel();
    }

    private void LoadLessonPanel()
    {
        var gradeId = gradeDropdown.GetValue<int>();
        FindFirstObjectByType<LessonPanel>()?.LoadLessons(gradeId, searchInput.text);
    }

    public void OnTopicSelectChange(UISelect.Option o)
    {
        if (!string.IsNullOrEmpty(searchInput.text))
        {
            searchInput.text = "";
            return;
        }

        LoadTopicPanel();
    }

    private void LoadTopicPanel()
    {
        var topicId = topicDropdown.GetValue<int>();
        FindFirstObjectByType<TopicPanel>()?.LoadLessons(topicId, searchInput.text);
    }

    /// <summary>
    /// Shows the clicked tab's content and hides the rest, spawning the prefab only on its first
    /// visit and reusing it after. Clearing the search fires a reload through OnInputChanged, so
    /// the panel is loaded here only when the box was already blank.
    /// </summary>
    private void OnTabClick(int index)
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            bool isActive = (i == index);
            tabs[i].activeImg.SetActive(isActive);
            tabs[i].inactiveImg.SetActive(!isActive);
            if (tabs[i].spawnedContent != null)
            {
                tabs[i].spawnedContent.SetActive(isActive);
            }
            else if (isActive)
            {
                tabs[i].spawnedContent = Instantiate(tabs[i].contentPrefab, contentParent);
            }
        }

        // Set before the search is cleared, so the reload that clearing fires targets the new tab.
        currentIndex = index;
        var tabName = GetCurrentTabName();
        bool searchWasBlank = string.IsNullOrEmpty(searchInput.text);
        if (!searchWasBlank)
        {
            searchInput.text = "";
        }
        switch (tabName)
        {
            case "lesson":
                gradeDropdown.gameObject.SetActive(true);
                searchInput.gameObject.SetActive(true);
                topicDropdown.gameObject.SetActive(false);
                if (searchWasBlank)
                {
                    LoadLessonPanel();
                }
                break;
            default:
                gradeDropdown.gameObject.SetActive(false);
                searchInput.gameObject.SetActive(true);
                topicDropdown.gameObject.SetActive(true);
                if (searchWasBlank)
                {
                    LoadTopicPanel();
                }
                break;
        }
        Singleton<AudioManager>.Instance.PlayTapSound();
    }

    /// <summary>
    /// Returns null while currentIndex is outside the tabs array, including the starting -1.
    /// </summary>
    public string GetCurrentTabName()
    {
        if (currentIndex >= 0 && currentIndex < tabs.Length)
            return tabs[currentIndex].name;
        return null;
    }

    public void LoadLessons()
    {
        Debug.Log("Load lessons");
    }
}
