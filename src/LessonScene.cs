using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Drives the lesson: the intro first (in its place when the lesson lists it), then each part of
/// StudyManager's LessonPlay in turn, its title card and then its panel, chosen by the part's type;
/// after the last part it goes back home. A part's type is a LessonPartType name, and any other
/// value is a quiz game's name.
/// </summary>
public class LessonScene : Singleton<LessonScene>
{
    public IntroPanel introPanel;
    public PartTitlePanel partTitlePanel;
    public PartTitleVideoPanel partTitleVideoPanel;
    public PhotoSlidePanel photoSlidePanel;
    public PhotoSlideVideoPanel photoSlideVideoPanel;
    public VideoStoryPanel videoStoryPanel;
    public OutroPanel outroPanel;
    public QuizPanel quizPanel;
    public CreditPanel creditPanel;
    public TeacherGuidePanel teacherGuidePanel;
    public SetCountDownModal setCountDownModal;
    public GameObject slideCountDownPanel;
    /// <summary>
    /// Covers the screen while touch is turned off.
    /// </summary>
    public GameObject touchBlocker;

    private int _index = -1;
    private int? _nextIndex;
    private Coroutine _contentRoutine;
    private Coroutine _touchRoutine;
    private Coroutine _gameRoutine;
    private readonly HashSet<string> _ignorePaths = new HashSet<string>();

    void Start()
    {
        Singleton<AudioManager>.Instance.StopBackgroundSound();
        photoSlidePanel.LoadGameAssets();
        photoSlideVideoPanel.LoadGameAssets(Camera.main);
        if (Parts.Any(x => x.type == nameof(LessonPartType.INTRO)))
        {
            NextPart();
        }
        else
        {
            introPanel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Part changes wait for the next frame, so the panel that asked finishes its own work first.
    /// </summary>
    void Update()
    {
        if (_nextIndex == null)
        {
            return;
        }
        int index = _nextIndex.Value;
        _nextIndex = null;
        ShowPart(index);
    }

    private List<LessonPart> Parts => StudyManager.Instance.LessonPlay?.parts ?? new List<LessonPart>();

    public LessonPart GetCurrentPart()
    {
        return _index >= 0 && _index < Parts.Count ? Parts[_index] : null;
    }

    /// <summary>
    /// The current part's folder, ending in "/".
    /// </summary>
    public string GetCurrentPath()
    {
        string path = StudyManager.Instance.LessonPlay.path;
        string partPath = GetCurrentPart()?.path;
        return StringUtil.IsNullOrEmpty(partPath) ? path : path + partPath.Trim('/') + "/";
    }

    public LessonPartType PartType
    {
        get
        {
            string type = GetCurrentPart()?.type;
            return Enum.GetNames(typeof(LessonPartType)).Contains(type)
                ? (LessonPartType)Enum.Parse(typeof(LessonPartType), type)
                : LessonPartType.QUIZ_GAME;
        }
    }

    public void NextPart()
    {
        _nextIndex = _index + 1;
    }

    /// <summary>
    /// The first part has nothing before it and stays.
    /// </summary>
    public void PrevPart()
    {
        _nextIndex = Math.Max(_index - 1, 0);
    }

    /// <summary>
    /// Called when the intro video ends.
    /// </summary>
    public void PlayBegin()
    {
        NextPart();
    }

    public void LessonCompleted()
    {
        StudyManager.Instance.LessonCompleted();
        NextPart();
    }

    private void HidePanels()
    {
        if (_contentRoutine != null)
        {
            StopCoroutine(_contentRoutine);
            _contentRoutine = null;
        }
        if (_gameRoutine != null)
        {
            StopCoroutine(_gameRoutine);
            _gameRoutine = null;
        }
        EnableTouched(true);
        quizPanel.DestroyGame();
        quizPanel.gameObject.SetActive(false);
        introPanel.gameObject.SetActive(false);
        partTitlePanel.SetActive(false);
        partTitleVideoPanel.SetActive(false);
        photoSlidePanel.gameObject.SetActive(false);
        photoSlideVideoPanel.gameObject.SetActive(false);
        videoStoryPanel.gameObject.SetActive(false);
        outroPanel.gameObject.SetActive(false);
        creditPanel.SetActive(false);
        setCountDownModal.gameObject.SetActive(false);
        slideCountDownPanel.SetActive(false);
        Singleton<AudioManager>.Instance.StopAllMusicChannels();
    }

    private void ShowPart(int index)
    {
        HidePanels();
        if (index >= Parts.Count)
        {
            StudyManager.Instance.Release();
            SceneManager.LoadScene("HomeScene");
            return;
        }
        _index = index;
        teacherGuidePanel.Load();
        switch (PartType)
        {
            case LessonPartType.INTRO:
            case LessonPartType.OUTTRO:
            case LessonPartType.CREDIT:
                StartContentCoroutine(0f);
                return;
            case LessonPartType.QUIZ_GAME:
                // The game loads while its title card shows.
                _gameRoutine = StartCoroutine(LoadGame(GetCurrentPart().type));
                break;
        }
        // The begin part shows the slogan asset, every other part the chapter asset, as a title
        // video when it is one, else behind the title card.
        string url = GetTitleAsset(PartType == LessonPartType.BEGIN);
        if (url != null && Path.GetExtension(url).ToLower() == ".mp4")
        {
            partTitleVideoPanel.Show(GetCurrentPart(), url);
        }
        else
        {
            partTitlePanel.Show(GetCurrentPart(), url);
        }
    }

    /// <summary>
    /// The downloaded begin or chapter file of the lesson's grade, or of its school level when the
    /// lesson has no grade; null when it was not downloaded.
    /// </summary>
    private string GetTitleAsset(bool begin)
    {
        Grade grade = StudyManager.Instance.Grade;
        SchoolLevel schoolLevel = StudyManager.Instance.SchoolLevel;
        string url;
        if (grade != null && grade.id != 0)
        {
            url = begin
                ? AppConstants.GetAssetFileDir(AppConstants.AssetGradeBegin(grade.id), grade.begin)
                : AppConstants.GetAssetFileDir(AppConstants.AssetGradeChapter(grade.id), grade.chapter);
        }
        else if (schoolLevel != null)
        {
            url = begin
                ? AppConstants.GetAssetFileDir(AppConstants.AssetSchoolLevelBegin(schoolLevel.id), schoolLevel.begin)
                : AppConstants.GetAssetFileDir(AppConstants.AssetSchoolLevelChapter(schoolLevel.id), schoolLevel.chapter);
        }
        else
        {
            return null;
        }
        return FileUtil.FileExists(url) ? url : null;
    }

    private IEnumerator LoadGame(string game)
    {
        yield return quizPanel.LoadGame(game);
        quizPanel.PreloadGame(game);
        _gameRoutine = null;
    }

    /// <summary>
    /// Shows the current part's own panel after the title card, seconds later.
    /// </summary>
    public void StartContentCoroutine(float seconds)
    {
        if (_contentRoutine != null)
        {
            StopCoroutine(_contentRoutine);
        }
        _contentRoutine = StartCoroutine(ShowContent(seconds));
    }

    private IEnumerator ShowContent(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // A game starts, and its folder's audio plays, once the game has loaded.
        while (_gameRoutine != null)
        {
            yield return null;
        }
        partTitlePanel.SetActive(false);
        partTitleVideoPanel.SetActive(false);
        PlayPartAudio();
        int index = _index;
        switch (PartType)
        {
            case LessonPartType.INTRO:
                introPanel.gameObject.SetActive(true);
                break;
            case LessonPartType.BEGIN:
                NextPart();
                break;
            case LessonPartType.PHOTO_SLIDE:
                photoSlidePanel.gameObject.SetActive(true);
                // A panel with nothing to show has already asked for the next part.
                if (index == _index && _nextIndex == null) photoSlidePanel.StartView();
                break;
            case LessonPartType.PHOTO_SLIDE_VIDEO:
                photoSlideVideoPanel.gameObject.SetActive(true);
                if (index == _index && _nextIndex == null) photoSlideVideoPanel.StartView();
                break;
            case LessonPartType.VIDEO_STORY:
                videoStoryPanel.gameObject.SetActive(true);
                if (index == _index && _nextIndex == null && !setCountDownModal.gameObject.activeSelf) videoStoryPanel.StartView();
                break;
            case LessonPartType.OUTTRO:
                outroPanel.gameObject.SetActive(true);
                break;
            case LessonPartType.CREDIT:
                creditPanel.SetActive(true);
                break;
            default:
                quizPanel.gameObject.SetActive(true);
                string game = GetCurrentPart().type;
                quizPanel.OnStartGame(game);
                // The game's own Start runs first.
                yield return null;
                quizPanel.StartView();
                break;
        }
        _contentRoutine = null;
    }

    /// <summary>
    /// Plays the first audio file of the part's folder on music channel 0, leaving out the files
    /// that a game plays itself.
    /// </summary>
    private void PlayPartAudio()
    {
        string path = GetCurrentPath();
        if (!FileUtil.DirectoryExists(path))
        {
            return;
        }
        FileInfo file = new DirectoryInfo(path).GetFiles()
            .Where(x => new[] { ".mp3", ".wav", ".ogg" }.Contains(x.Extension.ToLower()))
            .FirstOrDefault(x => !_ignorePaths.Contains(Path.GetFullPath(x.FullName)));
        if (file != null)
        {
            StartCoroutine(PlayAudio(file.FullName));
        }
    }

    private IEnumerator PlayAudio(string path)
    {
        int index = _index;
        AssetUtil.AudioClipLoader loader = new AssetUtil.AudioClipLoader(path);
        yield return loader;
        if (!loader.Result.Error && index == _index)
        {
            Singleton<AudioManager>.Instance.PlayMusicChannel(loader.AudioClip, 0);
        }
    }

    public void AddIgnorePath(string path)
    {
        _ignorePaths.Add(Path.GetFullPath(path));
    }

    public void EnableTouched(bool enable)
    {
        if (_touchRoutine != null)
        {
            StopCoroutine(_touchRoutine);
            _touchRoutine = null;
        }
        touchBlocker.SetActive(!enable);
    }

    public void DisableTouched(float seconds)
    {
        EnableTouched(false);
        _touchRoutine = StartCoroutine(EnableTouchedLater(seconds));
    }

    private IEnumerator EnableTouchedLater(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        _touchRoutine = null;
        touchBlocker.SetActive(false);
    }

    public void ShowSetCountDownModal()
    {
        setCountDownModal.gameObject.SetActive(true);
    }

    /// <summary>
    /// The time that the teacher set goes to the panel on screen: slides spread it over their
    /// pages, and a video story starts with it counting down.
    /// </summary>
    public void SetCountDown(int seconds)
    {
        setCountDownModal.gameObject.SetActive(false);
        if (photoSlidePanel.gameObject.activeSelf)
        {
            photoSlidePanel.UpdateSleepDuration(seconds);
        }
        else if (photoSlideVideoPanel.gameObject.activeSelf)
        {
            photoSlideVideoPanel.UpdateSleepDuration(seconds);
        }
        else if (videoStoryPanel.gameObject.activeSelf)
        {
            slideCountDownPanel.SetActive(true);
            SlideCountDownPanel countDown = slideCountDownPanel.GetComponent<SlideCountDownPanel>();
            countDown.SetCountdownTime(seconds);
            countDown.Resume();
            videoStoryPanel.PlayVideo();
            videoStoryPanel.StartView();
        }
    }
}
