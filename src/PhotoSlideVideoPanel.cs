/*
 * Shows one lesson part as a sequence of the .png, .jpg and .mp4 files in the current lesson
 * folder, with one page dot per file. On enable it lists the folder, feeds images to the
 * UIPhotoSlide view, builds the dots and shows the first file as a slide or through the
 * VideoPlayer; a folder with no such files skips to the next part. Swipes, arrow and page keys,
 * and an optional countdown coroutine that advances image slides move between files. lessonFiles
 * and dots share index positions, and currentFile marks the position. The dot sprites come from
 * Addressables loaded by LoadGameAssets, and OnDestroy releases their handles.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Video;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Image slides and videos share one screen: UpdatePhotoVideoUI switches between the slide view and
/// the video controls each time currentFile changes.
/// </summary>
public class PhotoSlideVideoPanel : MonoBehaviour
{
    public VideoPlayer videoPlayer;
    [Space(10)]
    public Slider videoTimeline;
    public Text videoTimer;
    public GameObject videoControl;
    public GameObject videoControl2;
    public GameObject pauseImage;
    public GameObject buttonPause;
    public GameObject buttonPlay;

    public GameObject slideView;
    public Transform dotView;
    /// <summary>
    /// One dot per entry of lessonFiles, in the same order, so dots[i] marks lessonFiles[i].
    /// </summary>
    List<GameObject> dots = new List<GameObject>();
    /// <summary>
    /// Filled by LoadAssetsAsync; the V pair is used for mp4 entries and the other pair for images.
    /// </summary>
    private Sprite _dotActive;
    private Sprite _dotInactive;
    private Sprite _dotVActive;
    private Sprite _dotVInactive;
    public AssetReferenceT<Sprite> dotActiveRef;
    public AssetReferenceT<Sprite> dotInactiveRef;
    public AssetReferenceT<Sprite> dotVActiveRef;
    public AssetReferenceT<Sprite> dotVInactiveRef;
    /// <summary>
    /// Every finished load handle is kept here so OnDestroy can release each one.
    /// </summary>
    private List<AsyncOperationHandle<Sprite>> _handleSprites = new List<AsyncOperationHandle<Sprite>>();
    /// <summary>
    /// Gates keyboard and touch input in Update and the slider drag handlers; only StartView sets
    /// it true.
    /// </summary>
    private bool canControl;
    private bool isShowCountdown;
    /// <summary>
    /// Keeps InitialVideoUI to one run; a second run would subscribe every slider and player
    /// handler again.
    /// </summary>
    private bool isVideoUIInitial;
    /// <summary>
    /// Total countdown seconds for the whole part; 0 means not read yet, and OnDisable resets it to
    /// 0.
    /// </summary>
    private int slideSleepDuration;

    Vector2 _viewSize = Vector2.zero;
    /// <summary>
    /// The slide item size is computed on the first enable only and kept for later enables.
    /// </summary>
    bool _firstLoad = true;

    /// <summary>
    /// The pending auto-advance started by DelayNextPage, kept so ClearCoroutine can stop it.
    /// </summary>
    IEnumerator coroutine;

    /// <summary>
    /// Video length in seconds, frameCount / frameRate; 0 means it has not been computed yet.
    /// </summary>
    private float duration;
    /// <summary>
    /// True once the video reached its end or was skipped to it; the next forward input then leaves
    /// the video.
    /// </summary>
    private bool isCompleted;
    /// <summary>
    /// While true, Update stops writing the playback time into the slider, so a drag is not
    /// overwritten.
    /// </summary>
    private bool dragingTimeline;

    private UIPhotoSlide uiSlideView;

    List<FileInfo> lessonFiles = new List<FileInfo>();
    private FileInfo currentFile;

    // Auto Hide VideoControl
    private Sequence hideSequence;

    void Awake()
    {
        // The static callback has room for one handler, so the most recently awakened panel
        // receives page-edge events until OnDestroy clears it.
        UIPhotoSlide.didMovePage = DidMovePage;
        uiSlideView = slideView.GetComponent<UIPhotoSlide>();
    }

    private void ClearCoroutine()
    {
        if (coroutine == null) return;

        StopCoroutine(coroutine);
        coroutine = null;
    }
    private void ClearHideSequence()
    {
        if (hideSequence != null && hideSequence.IsActive())
        {
            hideSequence.Kill();
            hideSequence = null;
        }
    }

    private void OnDestroy()
    {
        foreach (AsyncOperationHandle<Sprite> handle in _handleSprites)
            Addressables.Release(handle);

        if (videoPlayer.isPlaying)
            videoPlayer.Stop();

        videoPlayer.targetCamera = null;
        videoPlayer.url = null;

        UIPhotoSlide.didMovePage = null;

        ClearCoroutine();
        ClearHideSequence();
    }

    /// <summary>
    /// Rebuilds the file list, dots and first page each time the panel is shown, using the part
    /// returned by LessonScene.
    /// </summary>
    void OnEnable()
    {
        var part = LessonScene.Instance.GetCurrentPart();

        // With no current part, nothing is rebuilt and the state left by OnDisable stays.
        if (part == null)
        {
            return;
        }

        isShowCountdown = part.display_countdown == 1;

        if (_firstLoad)
        {
            // Fixed ratios map to a 1080-high size. For any other ratio the safe area's aspect is
            // scaled to 1080 high, so a 2400x1080 safe area gives 2400x1080.
            switch ((DisplayManager.ResolutionScale)Singleton<DisplayManager>.Instance.GetResolutionScale())
            {
                case DisplayManager.ResolutionScale.Ratio_16_10:
                    _viewSize = new Vector2(1728f, 1080f);
                    break;
                case DisplayManager.ResolutionScale.Ratio_16_9:
                    _viewSize = new Vector2(1920f, 1080f);
                    break;
                case DisplayManager.ResolutionScale.Ratio_3_2:
                    _viewSize = new Vector2(1620f, 1080f);
                    break;
                case DisplayManager.ResolutionScale.Ratio_4_3:
                    _viewSize = new Vector2(1440f, 1080f);
                    break;
                default:
                    var safeArea = Screen.safeArea;
                    _viewSize = new Vector2(safeArea.size.x / safeArea.size.y, 1f) * 1080f;
                    break;
            }
            uiSlideView.SetItemSize(_viewSize);
            _firstLoad = false;
        }

        isCompleted = false;
        canControl = false;
        dots.Clear();
        foreach (Transform t in dotView)
            Destroy(t.gameObject);

        var lessonPath = LessonScene.Instance.GetCurrentPath();

        if (Directory.Exists(lessonPath))
        {
            lessonFiles.Clear();
            DirectoryInfo dir = new DirectoryInfo(lessonPath);
            FileInfo[] fileInfo = dir.GetFiles();

            // index counts only images, so slide pages skip videos while lessonFiles and dots hold
            // both. For a.png, b.mp4, c.jpg the slide pages are 0 and 1 but the list positions are
            // 0, 1 and 2.
            int index = 0;
            foreach (FileInfo file in fileInfo)
            {
                if (file.Extension == ".png" || file.Extension == ".jpg")
                {
                    uiSlideView.AddItem(file.FullName, index++);
                    lessonFiles.Add(file);
                    AddDot(false);
                }

                if (file.Extension == ".mp4")
                {
                    lessonFiles.Add(file);
                    AddDot(true);
                }
            }
        }

        // Without any image or video there is nothing to show, so the lesson moves on at once.
        if (lessonFiles.Count == 0)
        {
            LessonScene.Instance.NextPart();
            return;
        }

        currentFile = lessonFiles[0];
        if (currentFile.FullName.Trim() == String.Empty)
        {
            LessonScene.Instance.NextPart();
            return;
        }

        bool videoFirst = IsVideoView();
        dots[0].GetComponent<Image>().sprite = videoFirst ? _dotVActive : _dotActive;

        UpdatePhotoVideoUI(videoFirst);

        // Read only while still 0, so a value already set by UpdateSleepDuration is kept; a
        // negative display_timer becomes 0.
        if (slideSleepDuration == 0)
        {
            slideSleepDuration = Math.Max((LessonScene.Instance.GetCurrentPart().display_timer), 0);
        }

        if (videoFirst)
        {
            videoPlayer.source = VideoSource.Url;
            videoPlayer.url = currentFile.FullName.Trim();

            // When the countdown is on, the video is only assigned here; the prepare and resume
            // steps below are skipped, and UpdateSleepDuration runs the same steps.
            if (isShowCountdown)
            {
                LessonScene.Instance.ShowSetCountDownModal();
                return;
            }

            // Playback itself begins in the prepareCompleted handler, and only once canControl is
            // true.
            videoPlayer.Prepare();
            if (!isVideoUIInitial)
            {
                InitialVideoUI();
            }
            ResumeVideo();
        }
        else
        {
            if (isShowCountdown)
            {
                // type_countdown 0 asks for the countdown through the modal; any other value
                // starts it by itself after a fixed 4.1 s delay.
                if (LessonScene.Instance.GetCurrentPart().type_countdown == 0)
                {
                    LessonScene.Instance.ShowSetCountDownModal();
                    return;
                }

                // This delay is started directly, not stored in the coroutine field, so
                // ClearCoroutine does not stop it.
                StartCoroutine(DelayAction(4.1f, () =>
                {
                    Singleton<AudioManager>.Instance.PlayBackgroundSound();

                    // Move to first slide
                    uiSlideView.JumpToPage(0, false);

                    LessonScene.Instance.slideCountDownPanel.SetActive(true);
                    var panelSlideCountDown = GetSlideCountDownPanel();
                    if (panelSlideCountDown)
                    {
                        panelSlideCountDown.SetCountdownTime(slideSleepDuration);
                        panelSlideCountDown.Resume();
                    }

                    DelayNextPage();
                }));
            }
            else
            {
                Singleton<AudioManager>.Instance.PlayBackgroundSound();

                // Move to first slide
                uiSlideView.JumpToPage(0, false);
            }
        }
    }

    /// <summary>
    /// Only prepares; the prepareCompleted handler added by InitialVideoUI calls Play.
    /// </summary>
    public void PlayVideo()
    {
        videoPlayer.Prepare();
    }

    public void StopVideo()
    {
        videoPlayer.Stop();
    }

    /// <summary>
    /// Clears every per-visit value so the next OnEnable starts from the folder again, including
    /// slideSleepDuration, which OnEnable then rereads.
    /// </summary>
    private void OnDisable()
    {
        ClearCoroutine();
        ClearHideSequence();
        canControl = false;
        uiSlideView.RemoveAll();
        videoPlayer.Stop();
        lessonFiles.Clear();
        currentFile = null;
        slideSleepDuration = 0;

        var panelSlideCountDown = GetSlideCountDownPanel();
        if (panelSlideCountDown)
        {
            panelSlideCountDown.Reset();
        }
    }

    void DisableDragTimeline()
    {
        dragingTimeline = false;
    }

    /// <summary>
    /// Turns on input, and hooks up the video handlers if the first file is a video that OnEnable
    /// had not yet set up.
    /// </summary>
    public void StartView()
    {
        canControl = true;

        if (IsVideoView() && !isVideoUIInitial)
        {
            InitialVideoUI();
        }
    }

    float _minSwipeDistance = 100f;
    Vector2 _startTouchPosition, _endTouchPosition;
    bool _isSwiping = false;
    /// <summary>
    /// A swipe counts only when the horizontal move is larger than the vertical one and beyond 100
    /// px. A delta of (-150, 40) goes to the next page, while (80, 10) and (120, 130) are ignored.
    /// </summary>
    void DetectSwipe()
    {
        Vector2 swipeDelta = _endTouchPosition - _startTouchPosition;
        if (Mathf.Abs(swipeDelta.x) > Mathf.Abs(swipeDelta.y) && Mathf.Abs(swipeDelta.x) > _minSwipeDistance)
        {
            // Horizontal Swiping
            if (swipeDelta.x > 0)
            {
                OnPrevPage();
            }
            else
            {
                OnNextPage();
            }
        }
    }

    /// <summary>
    /// On a video, forward input skips 10 s; within the last 10 s it jumps to the end and marks it
    /// complete, and only the next forward input leaves the video. With duration 60, time 30
    /// becomes 40, and time 55 becomes 60 and complete.
    /// </summary>
    private void OnNextPage()
    {
        if (IsVideoView())
        {
            // The duration may not be known yet if prepareCompleted has not run, so it is computed
            // here from the player.
            if (duration == 0)
            {
                duration = (float)videoPlayer.frameCount / videoPlayer.frameRate;
            }

            float currentTime = (float)videoPlayer.time;
            if (!isCompleted)
            {
                if (currentTime + 10 > duration)
                {
                    videoPlayer.time = duration;
                    isCompleted = true;
                }
                else
                {
                    videoPlayer.time = Mathf.Min(currentTime + 10, duration);
                }
            }
            else
            {
                NextPage();
            }
        }
        else
        {
            NextPage();
        }
    }

    /// <summary>
    /// On a video, back input rewinds 5 s, clamped at 0, and never leaves the video; time 3 becomes
    /// 0.
    /// </summary>
    private void OnPrevPage()
    {
        if (IsVideoView())
        {
            float currentTime = (float)videoPlayer.time;
            videoPlayer.time = Mathf.Max(currentTime - 5, 0);
            isCompleted = false;
        }
        else
        {
            PrevPage();
        }
    }

    /// <summary>
    /// Only the first touch is followed; a swipe is judged from its Began and Ended positions.
    /// </summary>
    void Update()
    {
        if (!canControl) return;

        // Detect Touch Swipe
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);

            switch (touch.phase)
            {
                case TouchPhase.Began:
                    _startTouchPosition = touch.position;
                    _isSwiping = true;
                    break;
                case TouchPhase.Ended:
                    if (_isSwiping)
                    {
                        _endTouchPosition = touch.position;
                        DetectSwipe();
                        _isSwiping = false;
                    }
                    break;
            }
        }

        // The early return skips the left-key check, the slider refresh and the down-arrow toggle
        // for that frame.
        if (Input.GetKeyUp(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.PageDown))
        {
            OnNextPage();
            return;
        }

        if (Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.PageUp))
        {
            OnPrevPage();
        }

        // The slider follows playback in whole seconds because the time is cast to int.
        if (IsVideoView() && !dragingTimeline)
        {
            if (videoPlayer.isPlaying)
            {
                double time = videoPlayer.time;
                videoTimeline.value = (int)time;
                SetTimer((int)time);
            }
        }

        if (Input.GetKeyUp(KeyCode.DownArrow))
        {
            SwitchVideoState();
        }
    }

    /// <summary>
    /// Formats seconds as mm:ss, so 125 gives "02:05".
    /// </summary>
    void SetTimer(int s)
    {
        int minutes = s / 60;
        int secs = s % 60;
        string timer = string.Format("{0:D2}:{1:D2}", minutes, secs);

        videoTimer.text = timer;
    }

    /// <summary>
    /// Pausing pins the control bar in view at y 55, and playing starts the auto-hide timer that
    /// moves it to -55.
    /// </summary>
    public void SwitchVideoState()
    {
        if (videoPlayer.isPlaying)
        {
            videoPlayer.Pause();
            pauseImage.SetActive(true);
            buttonPlay.SetActive(true);
            buttonPause.SetActive(false);

            // Always show video control when video is paused
            if (hideSequence != null)
            {
                if (!hideSequence.IsComplete())
                    hideSequence.Kill();
                hideSequence = null;
            }
            videoControl.transform.DOLocalMoveY(55, 0.25f);
        }
        else
        {
            videoPlayer.Play();
            pauseImage.SetActive(false);
            buttonPlay.SetActive(false);
            buttonPause.SetActive(true);

            AutoHideVideoControl();
        }
    }

    // Auto Hide VideoControl
    private void AutoHideVideoControl()
    {
        // Each call restarts the 5 s timer. When the timer fires, the bar hides only if the video
        // is still playing and no drag is active.
        if (hideSequence != null && !hideSequence.IsComplete())
            hideSequence.Kill();

        hideSequence = DOTween.Sequence();
        hideSequence
            .AppendInterval(5)
            .AppendCallback(() =>
            {
                if (!dragingTimeline && videoPlayer.isPlaying)
                {
                    videoControl.transform.DOLocalMoveY(-55, 0.25f);
                }
            })
            .Play();
    }

    void OnChangedTimeVideo(double time)
    {
        videoPlayer.time = time;
    }

    /// <summary>
    /// Subscribes the slider drag events, the slider value listener and the player events;
    /// isVideoUIInitial keeps this to one run.
    /// </summary>
    public void InitialVideoUI()
    {
        // Slider add event
        videoTimeline.gameObject.GetComponent<SliderDrag>().BeginDrag += () =>
        {
            // Drags before StartView are ignored, as keyboard and touch input are.
            if (!canControl) return;

            dragingTimeline = true;
            AutoHideVideoControl();
            if (videoPlayer.isPlaying)
                videoPlayer.Pause();
        };

        // Seeks to the dropped value, then toggles play state, so a video paused by BeginDrag
        // plays again. dragingTimeline stays true for 1 s after release.
        videoTimeline.gameObject.GetComponent<SliderDrag>().EndDrag += val =>
        {
            if (!canControl) return;

            videoPlayer.time = val;
            SetTimer((int)val);
            SwitchVideoState();
            Invoke("DisableDragTimeline", 1f);
        };

        // While dragging, each slider change seeks the player live and updates the timer text.
        videoTimeline.onValueChanged.AddListener(delegate (float a)
        {
            if (dragingTimeline)
            {
                videoPlayer.time = videoTimeline.value;
                SetTimer((int)videoTimeline.value);
            }
        });

        // Event
        videoPlayer.prepareCompleted += source =>
        {
            // Plays only when input is enabled, then sets the slider range from the frame-based
            // duration.
            if (canControl)
            {
                videoPlayer.Play();

                duration = (float)videoPlayer.frameCount / videoPlayer.frameRate;
                videoTimeline.maxValue = duration;
            }
        };
        videoPlayer.loopPointReached += source =>
        {
            isCompleted = true;
        };

        // A player that is already prepared will not raise prepareCompleted for these new
        // handlers, so it is started here.
        if (videoPlayer.isPrepared)
        {
            videoPlayer.Play();
            duration = (float)videoPlayer.frameCount / videoPlayer.frameRate;
            videoTimeline.maxValue = duration;
        }

        isVideoUIInitial = true;
    }

    public void PauseVideo()
    {
        if (videoPlayer.isPlaying)
        {
            videoPlayer.Pause();
            pauseImage.SetActive(true);
            buttonPlay.SetActive(true);
            buttonPause.SetActive(false);
        }
    }

    public void ResumeVideo()
    {
        if (videoPlayer.isPlaying == false)
        {
            videoPlayer.Play();
            pauseImage.SetActive(false);
            buttonPlay.SetActive(false);
            buttonPause.SetActive(true);

            AutoHideVideoControl();
        }
    }

    /// <summary>
    /// Moves to the next file, or to the next part when the current file is the last one.
    /// </summary>
    public void NextPage()
    {
        // The position comes from IndexOf(currentFile), so lessonFiles and dots must keep their
        // matching order.
        var curIndex = lessonFiles.IndexOf(currentFile);
        if (curIndex == lessonFiles.Count - 1)
        {
            LessonScene.Instance.NextPart();
            return;
        }

        curIndex += 1;

        var isVideoView = IsVideoView();
        if (isVideoView)
        {
            PauseVideo();

            // curIndex is already incremented, so 1 means the video being left was the first file.
            if (curIndex == 1)
                Singleton<AudioManager>.Instance.ResumeBackgroundMusic();
        }
        else
        {
            Singleton<AudioManager>.Instance.PauseBackgroundSound();
        }

        LessonScene.Instance.slideCountDownPanel.SetActive(false);

        currentFile = lessonFiles[curIndex];
        isCompleted = false;
        var newIsVideoView = IsVideoView();
        // Read before the slide view moves, so it reports whether a page existed after the slide
        // shown before this step.
        var nextPage = uiSlideView.HasNextPage();

        UpdatePhotoVideoUI(newIsVideoView);
        // A dot keeps its kind by comparing its current sprite with the video sprites; every dot
        // is reset to inactive, and one is set active below.
        foreach (var dot in dots)
        {
            if (dot.GetComponent<Image>().sprite == _dotVActive || dot.GetComponent<Image>().sprite == _dotVInactive)
                dot.GetComponent<Image>().sprite = _dotVInactive;
            else
                dot.GetComponent<Image>().sprite = _dotInactive;
        }

        var panelSlideCountDown = GetSlideCountDownPanel();
        if (newIsVideoView)
        {
            videoPlayer.source = VideoSource.Url;
            videoPlayer.url = currentFile.FullName.Trim();

            if (!isVideoUIInitial)
            {
                InitialVideoUI();
            }

            // Toggles play state, so a stopped or paused player starts playing and the pause
            // button is shown.
            SwitchVideoState();
            if (panelSlideCountDown)
            {
                panelSlideCountDown.Pause();
            }

            dots[curIndex].GetComponent<Image>().sprite = _dotVActive;
        }
        else
        {
            // NEXT PAGE
            uiSlideView.NextPage(true);

            Singleton<AudioManager>.Instance.ResumeBackgroundMusic();
            // With & on two bools the result equals &&; the countdown continues only when the
            // slide view had a further page.
            if (isShowCountdown & nextPage)
            {
                LessonScene.Instance.slideCountDownPanel.SetActive(true);
                DelayNextPage();

                if (panelSlideCountDown)
                {
                    panelSlideCountDown.Resume();
                }
            }

            dots[curIndex].GetComponent<Image>().sprite = _dotActive;
        }
    }

    /// <summary>
    /// Mirrors NextPage backwards; from the first file it asks LessonScene for the previous part.
    /// </summary>
    public void PrevPage()
    {
        var curIndex = lessonFiles.IndexOf(currentFile);

        if (curIndex == 0)
        {
            LessonScene.Instance.PrevPart();
            return;
        }

        curIndex -= 1;

        var isVideoView = IsVideoView();

        if (isVideoView) PauseVideo();
        else
            Singleton<AudioManager>.Instance.PauseBackgroundSound();

        LessonScene.Instance.slideCountDownPanel.SetActive(false);

        currentFile = lessonFiles[curIndex];
        isCompleted = false;
        var newIsVideoView = IsVideoView();
        var prevPage = uiSlideView.HasPrevPage();

        UpdatePhotoVideoUI(newIsVideoView);
        foreach (var dot in dots)
        {
            if (dot.GetComponent<Image>().sprite == _dotVActive || dot.GetComponent<Image>().sprite == _dotVInactive)
                dot.GetComponent<Image>().sprite = _dotVInactive;
            else
                dot.GetComponent<Image>().sprite = _dotInactive;
        }

        var panelSlideCountDown = GetSlideCountDownPanel();
        if (newIsVideoView)
        {
            videoPlayer.source = VideoSource.Url;
            videoPlayer.url = currentFile.FullName.Trim();

            SwitchVideoState();
            if (panelSlideCountDown)
            {
                panelSlideCountDown.Pause();
            }

            dots[curIndex].GetComponent<Image>().sprite = _dotVActive;
        }
        else
        {
            // The slide view steps back only when leaving an image, so coming back from a video it
            // stays on its current page.
            if (!isVideoView)
            {
                // PREVIOUS PAGE
                uiSlideView.PrevPage(true);
            }

            Singleton<AudioManager>.Instance.ResumeBackgroundMusic();
            if (isShowCountdown & prevPage)
            {
                if (panelSlideCountDown)
                {
                    panelSlideCountDown.Resume();
                }

                LessonScene.Instance.slideCountDownPanel.SetActive(true);
                DelayNextPage();
            }

            dots[curIndex].GetComponent<Image>().sprite = _dotActive;
        }
    }

    /// <summary>
    /// Called by UIPhotoSlide through the static didMovePage; tag 0 goes to the previous part, and
    /// any other tag goes to the next part.
    /// </summary>
    private void DidMovePage(int _tag)
    {
        if (_tag == 0)
        {
            LessonScene.Instance.PrevPart();
        }
        else
        {
            LessonScene.Instance.NextPart();
        }
    }

    /// <summary>
    /// False when currentFile is null, as after OnDisable.
    /// </summary>
    bool IsVideoView()
    {
        return currentFile?.Extension == ".mp4";
    }

    void UpdatePhotoVideoUI(bool isVideoUI)
    {
        slideView.SetActive(!isVideoUI);
        videoPlayer.enabled = isVideoUI;
        videoControl.SetActive(isVideoUI);
        videoControl2.SetActive(isVideoUI);
        videoTimeline.enabled = isVideoUI;
        videoTimer.enabled = isVideoUI;
    }

    /// <summary>
    /// Splits the total timer across the slide items and floors the result to one decimal. For 30 s
    /// and 7 images, 300 / 7 = 42.86, which floors to 42 and gives 4.2 s; with no items it divides
    /// by 1.
    /// </summary>
    float GetSlideSleepDurationPerImage()
    {
        return (float)Math.Floor((10f * slideSleepDuration / Math.Max(uiSlideView.CountItems(), 1))) / 10;
    }

    /// <summary>
    /// Creates a 30x30 Image under dotView. Its sprite is whatever the sprite field holds at that
    /// moment, so a dot made before loading finishes gets none.
    /// </summary>
    void AddDot(bool isVideo)
    {
        GameObject dot = new GameObject();
        Image image = dot.AddComponent<Image>();
        if (isVideo)
            image.sprite = _dotVInactive;
        else
            image.sprite = _dotInactive;

        dot.GetComponent<RectTransform>().sizeDelta = new Vector2(30, 30);
        dot.transform.SetParent(dotView);
        dot.GetComponent<RectTransform>().localScale = Vector3.one;

        dots.Add(dot);
    }

    /// <summary>
    /// Sets the part's timer, and turns the countdown on only for a positive value. It then
    /// restarts from the first slide, or prepares and resumes the current video.
    /// </summary>
    public void UpdateSleepDuration(int duration)
    {
        slideSleepDuration = duration;
        isShowCountdown = duration > 0;
        if (!IsVideoView())
        {
            uiSlideView.JumpToPage(0, false);
        }
        else
        {
            videoPlayer.Prepare();
            if (!isVideoUIInitial)
            {
                InitialVideoUI();
            }
            ResumeVideo();
        }

        if (isShowCountdown)
        {
            var panelSlideCountDown = GetSlideCountDownPanel();
            if (panelSlideCountDown)
            {
                panelSlideCountDown.SetCountdownTime(slideSleepDuration);
            }

            // The countdown panel is shown and auto-advance scheduled only for image slides; a
            // video keeps playing without it.
            if (!IsVideoView())
            {
                LessonScene.Instance.slideCountDownPanel.SetActive(true);
                DelayNextPage();
            }
        }
    }

    /// <summary>
    /// Schedules one NextPage after the per-image delay. NextPage's image branch calls this again,
    /// chaining slides while further pages remain.
    /// </summary>
    void DelayNextPage()
    {
        ClearCoroutine();

        var delay = GetSlideSleepDurationPerImage();

        // A zero delay, from a 0 timer or less than 0.1 s per image, turns auto-advance off.
        if (delay == 0f) return;

        coroutine = DelayAction(delay, () =>
        {
            // enabled is checked again when the delay ends, so a panel disabled meanwhile does not
            // advance.
            if (enabled)
            {
                NextPage();
            }
        });

        if (enabled)
        {
            StartCoroutine(coroutine);
        }
    }

    IEnumerator DelayAction(float sec, Action action)
    {
        yield return new WaitForSeconds(sec);
        action?.Invoke();
    }

    SlideCountDownPanel GetSlideCountDownPanel()
    {
        return LessonScene.Instance.slideCountDownPanel.GetComponent<SlideCountDownPanel>();
    }

    /// <summary>
    /// An unset or invalid reference returns without calling onComplete, so no handle is stored. A
    /// failed load still calls onComplete with a default result.
    /// </summary>
    public async Task LoadAssetAsync<T>(AssetReferenceT<T> assetRef, Action<AsyncOperationHandle<T>, T> onComplete) where T : UnityEngine.Object
    {
        if (assetRef == null || !assetRef.RuntimeKeyIsValid()) return;

        var handle = assetRef.LoadAssetAsync<T>();
        await handle.Task;

        onComplete?.Invoke(handle, handle.Status == AsyncOperationStatus.Succeeded ? handle.Result : default);
    }

    /// <summary>
    /// The four loads run one after another. Each handle is recorded even when its load fails, so
    /// OnDestroy can release it.
    /// </summary>
    private async void LoadAssetsAsync()
    {
        await LoadAssetAsync(dotActiveRef, (handle, item) =>
        {
            _handleSprites.Add(handle);
            if (item != null && item)
            {
                _dotActive = item;
            }
        });

        await LoadAssetAsync(dotInactiveRef, (handle, item) =>
        {
            _handleSprites.Add(handle);
            if (item != null && item)
            {
                _dotInactive = item;
            }
        });

        await LoadAssetAsync(dotVActiveRef, (handle, item) =>
        {
            _handleSprites.Add(handle);
            if (item != null && item)
            {
                _dotVActive = item;
            }
        });

        await LoadAssetAsync(dotVInactiveRef, (handle, item) =>
        {
            _handleSprites.Add(handle);
            if (item != null && item)
            {
                _dotVInactive = item;
            }
        });
    }

    /// <summary>
    /// Starts the sprite loads without awaiting them, so this returns before the dot sprites are
    /// set.
    /// </summary>
    public void LoadGameAssets(Camera mainCamera)
    {
        Debug.Log("Start load PHOTO_SLIDER_VIDEO_PANEL game assets...");
        videoPlayer.targetCamera = mainCamera;
        
        // Load Game Assets
        LoadAssetsAsync();
    }
}
