/*
 * Fills a photo slide view with the .png and .jpg files from the current part's directory. Once
 * StartView has been called, the user can page through them with the arrow keys, Page Up/Down or a
 * horizontal swipe. When the part asks for a countdown, a single delayed coroutine advances the
 * slides; the part's timer is split evenly over the images and restarted on every page move.
 * Moving past either end is reported through the static UIPhotoSlide.didMovePage callback and
 * becomes LessonScene.PrevPart or NextPart. OnDisable empties the slides and hides the countdown
 * panel, so the next OnEnable starts fresh.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class PhotoSlidePanel : MonoBehaviour
{
    private Vector2 _viewSize = Vector2.zero;

    private bool _firstLoad = true;

    /// <summary>
    /// Input is ignored until StartView sets this; OnEnable and OnDisable clear it.
    /// </summary>
    private bool _canControl;

    private bool _isShowCountdown;

    public UIPhotoSlide uiPhotoSlide;

    /// <summary>
    /// Total countdown in seconds for all slides, not per image.
    /// </summary>
    private int _slideSleepDuration;

    /// <summary>
    /// The one pending auto-advance; ClearCoroutine stops it before a new one is scheduled.
    /// </summary>
    private IEnumerator _coroutine;

    private Vector2 _startTouchPosition;

    private Vector2 _endTouchPosition;

    private bool _isSwiping;

    /// <summary>
    /// Minimum horizontal travel, in screen pixels, for a touch to count as a swipe.
    /// </summary>
    private float _minSwipeDistance = 100f;

    void Awake()
    {
        // didMovePage is static, so the panel registers itself here and clears the callback in
        // OnDestroy.
        UIPhotoSlide.didMovePage = DidMovePage;
    }

    void OnDestroy()
    {
        UIPhotoSlide.didMovePage = null;
        ClearCoroutine();
    }

    private void ClearCoroutine()
    {
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }
    }

    void OnEnable()
    {
        LessonPart currentPart = LessonScene.Instance.GetCurrentPart();
        if (currentPart == null)
        {
            return;
        }
        _slideSleepDuration = 0;
        _isShowCountdown = currentPart.display_countdown == 1;
        if (_firstLoad)
        {
            // The item size is computed only once and is always 1080 high, with the width taken
            // from the aspect ratio; e.g. an unlisted 2340x1080 safe area gives 2340x1080.
            switch (Singleton<DisplayManager>.Instance.GetResolutionScale())
            {
                case (int)DisplayManager.ResolutionScale.Ratio_16_10:
                    _viewSize = new Vector2(1728f, 1080f);
                    break;
                case (int)DisplayManager.ResolutionScale.Ratio_16_9:
                    _viewSize = new Vector2(1920f, 1080f);
                    break;
                case (int)DisplayManager.ResolutionScale.Ratio_3_2:
                    _viewSize = new Vector2(1620f, 1080f);
                    break;
                case (int)DisplayManager.ResolutionScale.Ratio_4_3:
                    _viewSize = new Vector2(1440f, 1080f);
                    break;
                default:
                    {
                        Rect safeArea = Screen.safeArea;
                        _viewSize = new Vector2(safeArea.size.x / safeArea.size.y, 1f) * 1080f;
                        break;
                    }
            }
            uiPhotoSlide.SetItemSize(_viewSize);
            _firstLoad = false;
        }
        _canControl = false;
        string currentPath = LessonScene.Instance.GetCurrentPath();
        if (FileUtil.DirectoryExists(currentPath))
        {
            FileInfo[] files = new DirectoryInfo(currentPath).GetFiles();
            int index = 0;
            foreach (FileInfo fileInfo in files)
            {
                // The comparison is case-sensitive, so .PNG or .jpeg files are skipped; index
                // counts only the accepted files.
                if (fileInfo.Extension == ".png" || fileInfo.Extension == ".jpg")
                {
                    uiPhotoSlide.AddItem(fileInfo.FullName, index);
                    index++;
                }
            }
            uiPhotoSlide.UpdatePageDot();
        }
        if (_slideSleepDuration == 0)
        {
            // A timer of 0 or less is raised to 1 second.
            _slideSleepDuration = Math.Max(LessonScene.Instance.GetCurrentPart().display_timer, 1);
        }
        // A part with no images is skipped entirely.
        if (uiPhotoSlide.CountItems() == 0)
        {
            LessonScene.Instance.NextPart();
        }
        else if (!_isShowCountdown)
        {
            // Without a countdown the slides simply show from the first page.
            uiPhotoSlide.JumpToPage(0, animated: false);
        }
        else if (LessonScene.Instance.GetCurrentPart().type_countdown == 0)
        {
            // With type_countdown 0 the countdown waits on LessonScene's countdown modal; any
            // other value starts it automatically after 4.1 seconds below.
            LessonScene.Instance.ShowSetCountDownModal();
        }
        else
        {
            StartCoroutine(DelayAction(4.1f, delegate
            {
                uiPhotoSlide.JumpToPage(0, animated: false);
                LessonScene.Instance.slideCountDownPanel.SetActive(true);
                SlideCountDownPanel slideCountDownPanel = GetSlideCountDownPanel();
                if (slideCountDownPanel)
                {
                    slideCountDownPanel.SetCountdownTime(_slideSleepDuration);
                    slideCountDownPanel.Resume();
                }
                DelayNextPage();
            }));
        }
    }

    private SlideCountDownPanel GetSlideCountDownPanel()
    {
        return LessonScene.Instance.slideCountDownPanel.GetComponent<SlideCountDownPanel>();
    }

    void OnDisable()
    {
        _canControl = false;
        uiPhotoSlide.RemoveAll();
        _slideSleepDuration = 0;
        LessonScene.Instance.slideCountDownPanel.SetActive(false);
        SlideCountDownPanel slideCountDownPanel = GetSlideCountDownPanel();
        if (slideCountDownPanel)
        {
            slideCountDownPanel.Reset();
        }
    }

    void Update()
    {
        if (!_canControl)
        {
            return;
        }
        if (Input.GetKeyUp(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.PageDown))
        {
            Singleton<AudioManager>.Instance.PlayTapSound();
            NextPage();
        }
        if (Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.PageUp))
        {
            Singleton<AudioManager>.Instance.PlayTapSound();
            PrevPage();
        }
        if (Input.touchCount <= 0)
        {
            return;
        }
        // Only the first touch is tracked, and a swipe is judged from its Began position to its
        // Ended position.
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

    private void DetectSwipe()
    {
        Vector2 swipeDelta = _endTouchPosition - _startTouchPosition;
        if (Mathf.Abs(swipeDelta.x) > Mathf.Abs(swipeDelta.y) && Mathf.Abs(swipeDelta.x) > _minSwipeDistance)
        {
            if (swipeDelta.x > 0f)
            {
                // A rightward swipe moves back and a leftward one moves forward.
                PrevPage();
            }
            else
            {
                NextPage();
            }
        }
    }

    public void StartView()
    {
        _canControl = true;
    }

    public void NextPage()
    {
        // Whether a next page exists is read before moving, so reaching the end does not schedule
        // another advance.
        bool hasNextPage = uiPhotoSlide.HasNextPage();
        uiPhotoSlide.NextPage(true);
        if (_isShowCountdown && hasNextPage)
        {
            DelayNextPage();
        }
    }

    public void PrevPage()
    {
        bool hasPrevPage = uiPhotoSlide.HasPrevPage();
        uiPhotoSlide.PrevPage(true);
        if (_isShowCountdown && hasPrevPage)
        {
            DelayNextPage();
        }
    }

    private void DidMovePage(int tag)
    {
        // Tag 0 goes to the previous lesson part; any other tag goes to the next.
        if (tag == 0)
        {
            LessonScene.Instance.PrevPart();
        }
        else
        {
            LessonScene.Instance.NextPart();
        }
    }

    private float GetSlideSleepDurationPerImage()
    {
        // Rounds down to tenths: 10 s over 3 images gives 3.3 s, while 1 s over 20 images gives 0,
        // and DelayNextPage then schedules nothing.
        return (float)(Math.Floor(10f * _slideSleepDuration / Math.Max(uiPhotoSlide.CountItems(), 1)) / 10.0);
    }

    public void UpdateSleepDuration(int duration)
    {
        _slideSleepDuration = duration;
        uiPhotoSlide.JumpToPage(0, animated: false);
        // A duration of 0 or less turns the countdown off; only a positive one shows the panel and
        // starts the timer.
        _isShowCountdown = duration > 0;
        if (_isShowCountdown)
        {
            LessonScene.Instance.slideCountDownPanel.SetActive(true);
            SlideCountDownPanel slideCountDownPanel = GetSlideCountDownPanel();
            if (slideCountDownPanel)
            {
                slideCountDownPanel.SetCountdownTime(_slideSleepDuration);
                slideCountDownPanel.Resume();
            }
            DelayNextPage();
        }
    }

    private void DelayNextPage()
    {
        ClearCoroutine();
        float slideSleepDurationPerImage = GetSlideSleepDurationPerImage();
        if (slideSleepDurationPerImage != 0f)
        {
            _coroutine = DelayAction(slideSleepDurationPerImage, delegate
            {
                // Checked again when the timer fires because the panel may have been disabled
                // while waiting.
                if (enabled)
                {
                    NextPage();
                }
            });
            if (enabled)
            {
                StartCoroutine(_coroutine);
            }
        }
    }

    private IEnumerator DelayAction(float sec, Action action)
    {
        yield return new WaitForSeconds(sec);
        action?.Invoke();
    }

    public void LoadGameAssets()
    {
        if (uiPhotoSlide)
        {
            uiPhotoSlide.LoadAssetsAsync();
        }
    }
}
