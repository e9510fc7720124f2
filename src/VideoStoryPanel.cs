/*
 * Plays the first .mp4 found in the current lesson part's folder, with a seek slider, timer, play
 * and pause buttons, and keyboard shortcuts. Enabling the panel either prepares the video or, for
 * parts that show a countdown, opens the countdown modal instead. Automatic playback after
 * preparing waits until StartView sets _canPlay. Disabling the panel stops and unloads the video.
 * A DOTween sequence slides the controls away five seconds after playback starts or resumes,
 * unless the user is dragging or the video is no longer playing.
 */
using DG.Tweening;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoStoryPanel : MonoBehaviour
{
    public VideoPlayer videoPlayer;

    [Space(10)] public Slider seeker;
    public Text timer;

    public GameObject videoControl;
    public GameObject centerButton;
    public GameObject pauseButton;
    public GameObject playButton;

    string _videoPath;
    /// <summary>
    /// Gates autoplay after preparing, drag handling and Update. It is cleared on enable and
    /// disable, so each new part waits for StartView.
    /// </summary>
    bool _canPlay = false;
    float _duration;
    bool _isCompleted = false;
    bool _isDragingTimeline;
    int _autoHideCountdown;
    Sequence                _hideSequence;

    void ClearHideSequence()
    {
        // Kills the sequence only while it is still active, then drops the reference.
        if (_hideSequence != null && _hideSequence.IsActive())
        {
            _hideSequence.Kill();
            _hideSequence = null;
        }
    }
    
    void OnEnable()
    {
        
        _isCompleted = false;

        _canPlay = false;

        string path = LessonScene.Instance.GetCurrentPath();

        _videoPath = "";
        // Picks the first .mp4 in the directory listing, so with several videos the one used
        // depends on that order.
        if (FileUtil.DirectoryExists(path))
        {
            var fileInfo = new DirectoryInfo(path)
                .GetFiles("*.mp4")
                .FirstOrDefault();
            _videoPath = fileInfo == null ? "" : fileInfo.FullName;
        }


        // When the folder is missing or holds no video, the part is skipped right away.
        if (_videoPath == "" || _videoPath == string.Empty)
        {
            this.NextPart();
            return;
        }

        videoPlayer.source = VideoSource.Url;
        videoPlayer.url = _videoPath;
        // Countdown parts open the modal and do not prepare here, so PlayVideo must be called
        // later for the video to load.
        if (LessonScene.Instance.GetCurrentPart().display_countdown == 1)
        {
            LessonScene.Instance.ShowSetCountDownModal();
        }
        else
        {
            PlayVideo();
        }
    }

    public void PlayVideo()
    {
        // Prepare is asynchronous. The prepareCompleted handler set in Start plays the video once
        // it has loaded, if _canPlay is set.
        videoPlayer.Prepare();
    }

    public void StopVideo()
    {
        videoPlayer.Stop();
    }

    void OnDestroy()
    {
        ClearHideSequence();
    }

    void OnDisable()
    {
        _canPlay = false;
        videoPlayer.Stop();
        // Clearing the url unloads the clip, so the next OnEnable sets a fresh one.
        videoPlayer.url = null;
        ClearHideSequence();
    }

    void Start()
    {
        // Video
        seeker.
        gameObject.GetComponent<SliderDrag>().
        BeginDrag += delegate
        {
            // A drag pauses playback and restarts the hide timer. The drag flag stops Update from
            // writing the player's time into the slider while the user moves it.
            if (_canPlay)
            {
                _isDragingTimeline = true;
                AutoHideVideoControl();
                if (videoPlayer.isPlaying)
                {
                    videoPlayer.Pause();
                }
            }
        };

        seeker.
        gameObject.
        GetComponent<SliderDrag>().
        EndDrag += delegate (float val)
        {
            if (_canPlay)
            {
                // Seeks to the released value and clears the completed flag so the right arrow
                // skips again. SwitchVideoState then resumes playback, and it also starts a video
                // that was already paused before the drag.
                videoPlayer.time = val;
                _isCompleted = false;

                SetTimer((int)val);

                SwitchVideoState();

                // The drag flag stays on for one more second, so Update leaves the slider alone
                // during that second.
                this.Invoke("DisableDragTimeline", 1f);
            }
        };

        seeker.onValueChanged.AddListener(delegate { if(_isDragingTimeline)
            {
                videoPlayer.time = seeker.value;
                SetTimer((int)seeker.value);
            } });

        videoPlayer.prepareCompleted += delegate
        {
            if (_canPlay)
            {
                videoPlayer.Play();
                // Duration in seconds is frame count over frame rate. For example, 3000 frames at
                // 25 fps gives 120, which becomes the slider maximum.
                _duration = (float)videoPlayer.frameCount / videoPlayer.frameRate;
                seeker.maxValue = _duration;
            }
        };

        videoPlayer.loopPointReached += delegate(VideoPlayer source)
        {
            _isCompleted = true;
        };
    }

    void DisableDragTimeline() =>_isDragingTimeline = false;

    public void StartView()
    {
        _canPlay = true;

        if (videoPlayer.isPrepared)
        {
            videoPlayer.Play();
            _duration = (float)videoPlayer.frameCount / videoPlayer.frameRate;
            seeker.maxValue = _duration;
        }
    }

    void Update()
    {
        if (!_canPlay)
        {
            return;
        }

        if (!_isDragingTimeline)
        {
            if (videoPlayer.isPlaying)
            {
                double cTime = videoPlayer.time;
                // Slider and timer snap to whole seconds.
                seeker.value = (int)cTime;
                SetTimer((int)cTime);
            }
        }

        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.PageDown))
        {
            var cT = (float)videoPlayer.time;
            // Skips 10 seconds, clamped at the end, and reaching the end marks the video
            // completed. Once completed, the next press moves to the next part. At 115 of 120
            // seconds, the first press jumps to 120 and the second advances.
            if (!_isCompleted)   
            {
                if (cT + 10 > _duration)
                {
                    videoPlayer.time = _duration;
                    _isCompleted = true;
                }
                else
                {
                    videoPlayer.time = Mathf.Min(cT + 10, _duration);
                }
            }
            else
            {
                LessonScene.Instance.NextPart();
            }
            
        }
        else if(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.PageUp))
        {
            var cT = (float)videoPlayer.time;
            // Goes back 5 seconds, not below 0, and clears the completed flag so the right arrow
            // skips again.
            videoPlayer.time = Mathf.Max(cT - 5, 0);
            _isCompleted = false;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            SwitchVideoState();
        }
    }

    private void SetTimer(int s)
    {
        int m = s / 60;
        int sec = s % 60;
        // Formats whole seconds as mm:ss, so 125 gives 02:05. Past 99 minutes the minutes field
        // simply widens.
        string timerText = string.Format("{0:D2}:{1:D2}", m, sec);
        timer.text = timerText;
    }

    public void SwitchVideoState()
    {
        Debug.Log("Clicked");
        if (videoPlayer.isPlaying)
        {
            videoPlayer.Pause();
            centerButton.SetActive(true);
            playButton.SetActive(true);
            pauseButton.SetActive(false);

            // Pausing cancels a pending auto-hide and slides the controls back into view at y 55.
            if (_hideSequence != null)
            {
                if (!_hideSequence.IsComplete())
                {
                    _hideSequence.Kill();
                }
                _hideSequence = null;
            }
            videoControl.transform.DOLocalMoveY(55f, 0.25f);
        }
        else
        {
            videoPlayer.Play();
            centerButton.SetActive(false);
            playButton.SetActive(false);
            pauseButton.SetActive(true);
            AutoHideVideoControl();
        }
    }

    private void OnVideoTimeChanged(double time)
    {
        videoPlayer.time = time;
    }

    public void NextPart()
    {
        LessonScene.Instance.NextPart();
    }

    public void PrevPart()
    {
        LessonScene.Instance.PrevPart();
    }   

    public void Pause()
    {
        if (!videoPlayer.isPlaying) return;
        videoPlayer.Pause();
        centerButton.SetActive(true);
        playButton.SetActive(true);
        pauseButton.SetActive(false);
    }

    public void Resume()
    {
        // Matches the play branch of SwitchVideoState but does nothing if already playing. Pause
        // below, unlike SwitchVideoState, does not bring the controls back into view.
        if (videoPlayer.isPlaying) return;

        videoPlayer.Play();
        centerButton.SetActive(false);
        playButton.SetActive(false);
        pauseButton.SetActive(true);
        AutoHideVideoControl();
    }

    private void AutoHideVideoControl()
    {
        // Replaces any unfinished sequence, so the five seconds count from the latest play or
        // drag.
        if (_hideSequence != null)
        {
            if (!_hideSequence.IsComplete()) _hideSequence.Kill();
        }
        _hideSequence = DOTween.Sequence();
    
        _hideSequence.AppendInterval(5);
        _hideSequence.AppendCallback(() =>
            {
                // Checked when the interval ends, so a drag or a pause during the wait keeps the
                // controls shown.
                if (!_isDragingTimeline && videoPlayer.isPlaying)
                {
                    videoControl.transform.DOLocalMoveY(-55f, 0.25f);
                }
            });
        _hideSequence.Play();
    }
}
