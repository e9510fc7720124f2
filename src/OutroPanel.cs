/*
 * Chooses and plays the outro video for the current lesson, then reports the lesson complete
 * shortly before the video ends. OnEnable picks one of two sources: a downloaded outro file played
 * by file URL, or a bundled Addressables clip chosen by grade or by the thematic's school level.
 * LoadVideoClip loads bundled clips through a single handle, which is released before each new
 * load and on disable. Both routes end in VideoPlayer.Prepare, and the prepareCompleted handler
 * attached in Start applies the music setting, starts playback and schedules
 * LessonScene.LessonCompleted.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Video;

public class OutroPanel : MonoBehaviour
{
    public VideoPlayer videoPlayer;

    /// <summary>
    /// Grade clips, indexed by grade id minus one in SetGradeVideoClip.
    /// </summary>
    public AssetReferenceT<VideoClip>[] videoRefs;

    /// <summary>
    /// Clips chosen by school level in SetThematicVideoClip; entries 0, 1 and 2 are read.
    /// </summary>
    public AssetReferenceT<VideoClip>[] thematicClipRefs;

    /// <summary>
    /// Addressables handle of the clip currently loaded; it is released before the next load and in
    /// OnDisable, so only one clip is held at a time.
    /// </summary>
    private AsyncOperationHandle<VideoClip> _assetHandler;

    void Start()
    {
        videoPlayer.prepareCompleted += delegate (VideoPlayer source)
        {
            AudioSource component = videoPlayer.GetComponent<AudioSource>();
            // The music setting defaults to 1 (on) when it was never saved; only an explicit 0
            // mutes the video's audio.
            component.mute = PlayerPrefs.GetInt(AppConstants.KeySettingMusic, 1) == 0;
            videoPlayer.Play();
            // The length is truncated to whole seconds and one second is taken off, e.g. a 30.7 s
            // clip waits 29 s before completing the lesson.
            StartCoroutine(DelayComplete((int)videoPlayer.length - 1));
        };
    }

    public IEnumerator DelayComplete(int sec)
    {
        yield return new WaitForSeconds(sec);
        LessonScene.Instance.LessonCompleted();
    }

    void OnEnable()
    {
        Lesson lesson = Singleton<StudyManager>.Instance.Lesson;
        if (lesson == null)
        {
            return;
        }
        // Grade of the lesson being played, or 0 when there is no play record; it drives the grade
        // clip fallback below.
        int gradePlayId = Singleton<StudyManager>.Instance.LessonPlay?.grade_id ?? 0;
        Grade grade = GradeRepository.Instance.FindOneById(lesson.grade_id);
        if (grade != null)
        {
            // A grade with a nonzero id uses its own outro file when one is named and present on
            // disk; otherwise the bundled clip for the played grade is loaded.
            if (grade.id != 0)
            {
                if (string.IsNullOrEmpty(grade.outro))
                {
                    AssetReferenceT<VideoClip> assetRef = SetGradeVideoClip(gradePlayId);
                    StartCoroutine(LoadVideoClip(assetRef));
                    return;
                }
                string assetPath = AppConstants.GetAssetFileDir(AppConstants.AssetGradeOutro(grade.id), grade.outro);
                if (!FileUtil.FileExists(assetPath))
                {
                    AssetReferenceT<VideoClip> assetRef = SetGradeVideoClip(gradePlayId);
                    StartCoroutine(LoadVideoClip(assetRef));
                    return;
                }
                videoPlayer.source = VideoSource.Url;
                videoPlayer.url = "file://" + assetPath;
                videoPlayer.Prepare();
                return;
            }
            // Grade id 0 falls through to the school-level outro, reached via the lesson's
            // thematic; each missing link falls back to the thematic clip.
            Thematic thematic = ThematicRepository.Instance.FindOneById(lesson.thematic_id);
            if (thematic == null)
            {
                AssetReferenceT<VideoClip> assetRef = SetThematicVideoClip(lesson.thematic_id);
                StartCoroutine(LoadVideoClip(assetRef));
                return;
            }
            SchoolLevel schoolLevel = SchoolLevelRepository.Instance.FindOneById(thematic.school_level);
            if (schoolLevel == null)
            {
                AssetReferenceT<VideoClip> assetRef = SetThematicVideoClip(lesson.thematic_id);
                StartCoroutine(LoadVideoClip(assetRef));
            }
            else if (string.IsNullOrEmpty(schoolLevel.outro))
            {
                AssetReferenceT<VideoClip> assetRef = SetThematicVideoClip(lesson.thematic_id);
                StartCoroutine(LoadVideoClip(assetRef));
            }
            else
            {
                string assetPath = AppConstants.GetAssetFileDir(AppConstants.AssetSchoolLevelOutro(schoolLevel.id), schoolLevel.outro);
                if (!FileUtil.FileExists(assetPath))
                {
                    AssetReferenceT<VideoClip> assetRef = SetThematicVideoClip(lesson.thematic_id);
                    StartCoroutine(LoadVideoClip(assetRef));
                }
                else
                {
                    videoPlayer.source = VideoSource.Url;
                    videoPlayer.url = "file://" + assetPath;
                    videoPlayer.Prepare();
                }
            }
        }
        else
        {
            // Without a grade record, a nonzero played grade selects a grade clip and anything
            // else selects by thematic.
            AssetReferenceT<VideoClip> assetRef = gradePlayId != 0 ? SetGradeVideoClip(gradePlayId) : SetThematicVideoClip(lesson.thematic_id);
            StartCoroutine(LoadVideoClip(assetRef));
        }
    }

    /// <summary>
    /// Maps grade 1 to the first clip and clamps grades past the end to the last clip; grade 0 or
    /// below also takes the first clip.
    /// </summary>
    private AssetReferenceT<VideoClip> SetGradeVideoClip(int grade_id)
    {
        // E.g. grade 5 with three clips gives index 4, which is clamped to 2.
        int index = grade_id - 1;
        if (index >= videoRefs.Length)
        {
            index = videoRefs.Length - 1;
        }
        if (index < 0)
        {
            index = 0;
        }
        return videoRefs[index];
    }

    private AssetReferenceT<VideoClip> SetThematicVideoClip(int thematic_id)
    {
        // Null when the thematic is not found, which lands on the last return.
        int? schoolLevel = ThematicRepository.Instance.FindOneById(thematic_id)?.school_level;
        // Level 2 maps to entry 1 and level 3 to entry 0; any other level, or a missing thematic,
        // maps to entry 2.
        if (schoolLevel == 2)
        {
            return thematicClipRefs[1];
        }
        if (schoolLevel == 3)
        {
            return thematicClipRefs[0];
        }
        return thematicClipRefs[2];
    }

    void OnDisable()
    {
        // Clearing both sources drops the player's reference to the loaded clip before its handle
        // is released.
        videoPlayer.clip = null;
        videoPlayer.url = null;
        if (_assetHandler.IsValid())
        {
            Addressables.Release(_assetHandler);
        }
    }

    private IEnumerator LoadVideoClip(AssetReferenceT<VideoClip> assetRef)
    {
        if (videoPlayer.isPlaying)
        {
            videoPlayer.Stop();
        }
        videoPlayer.clip = null;
        if (_assetHandler.IsValid())
        {
            Addressables.Release(_assetHandler);
        }
        // With no valid key nothing is prepared, so neither playback nor the completion callback
        // follows.
        if (!assetRef.RuntimeKeyIsValid())
        {
            yield break;
        }
        _assetHandler = Addressables.LoadAssetAsync<VideoClip>(assetRef);
        yield return _assetHandler;
        if (_assetHandler.Status != AsyncOperationStatus.Succeeded)
        {
            yield break;
        }
        videoPlayer.source = VideoSource.VideoClip;
        videoPlayer.clip = _assetHandler.Result;
        videoPlayer.Prepare();
    }
}
