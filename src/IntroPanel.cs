/*
 * Plays an intro video on enable and tells the lesson scene to begin when the video ends. A lesson
 * whose grade id is nonzero uses that grade's local intro file; grade 0 uses the intro file of its
 * thematic's school level. When the file is unnamed or missing, or a lookup fails, a bundled
 * Addressable clip is chosen by play grade or by school level. Both paths end in Prepare, and the
 * Awake handler applies the background volume and starts playback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Video;

public class IntroPanel : MonoBehaviour
{
    public VideoPlayer videoPlayer;
    public AssetReferenceT<VideoClip>[] videoAssetRefs;
    public AssetReferenceT<VideoClip>[] thematicClipAssetRefs;

    private AsyncOperationHandle<VideoClip> _assetHandler;

    private void Awake()
    {
        // Handlers are attached once in Awake, so they serve every enable without being added
        // again.
        videoPlayer.prepareCompleted += (source) =>
        {
            var comp = videoPlayer.GetComponent<AudioSource>();
            if (comp != null)
            {
                comp.volume = AudioManager.Instance.GetBackgroundVolume();
                comp.mute = comp.volume == 0;
            }

            videoPlayer.Play();
        };
        videoPlayer.loopPointReached += (source) => LessonScene.Instance?.PlayBegin();
    }

    private void OnEnable()
    {
        var thisLesson = StudyManager.Instance.Lesson;
        if (thisLesson == null) return;
        // The fallback grade clip follows the play's grade, not the lesson's; it is 0 when there
        // is no play.
        var gradePlayId = StudyManager.Instance.LessonPlay?.grade_id??0;
        var lessonGrade = GradeRepository.Instance.FindOneById(thisLesson.grade_id);
        if (lessonGrade != null)
        {
	        if (lessonGrade.id != 0)
	        {
		        if (string.IsNullOrEmpty(lessonGrade.intro))
		        {
			        var assetClip = SetGradeVideoClip(gradePlayId);
			        StartCoroutine(LoadVideoClip(assetClip));
		        }
		        else
		        {
			        var assetPath = AppConstants.GetAssetFileDir(AppConstants.AssetGradeIntro(lessonGrade.id), lessonGrade.intro);
			        if (!FileUtil.FileExists(assetPath))
			        {
				        var assetClip = SetGradeVideoClip(gradePlayId);
				        StartCoroutine(LoadVideoClip(assetClip));
				        return;
			        }
			        videoPlayer.source = VideoSource.Url;
			        // The local path gets the file scheme because the player reads it as a URL.
			        videoPlayer.url = "file://" + assetPath;
			        videoPlayer.Prepare();
		        }
	        }
	        else
	        {
		        var thematic = ThematicRepository.Instance.FindOneById(thisLesson.thematic_id);
		        if (thematic == null)
		        {
			        var assetClip = SetThematicVideoClip(thisLesson.thematic_id);
			        StartCoroutine(LoadVideoClip(assetClip));
			        return;
		        }

		        var schoolLevel = SchoolLevelRepository.Instance.FindOneById(thematic.school_level);
		        if (schoolLevel == null)
		        {
			        var assetClip = SetThematicVideoClip(thisLesson.thematic_id);
			        StartCoroutine(LoadVideoClip(assetClip));
			        return;
		        }
		        
		        if (string.IsNullOrEmpty(schoolLevel.intro))
		        {
			        var assetClip = SetThematicVideoClip(thisLesson.thematic_id);
			        StartCoroutine(LoadVideoClip(assetClip));
		        }
		        else
		        {
			        var assetPath = AppConstants.GetAssetFileDir(AppConstants.AssetSchoolLevelIntro(schoolLevel.id), schoolLevel.intro);
			        if (!FileUtil.FileExists(assetPath))
			        {
				        var assetClip = SetThematicVideoClip(thisLesson.thematic_id);
				        StartCoroutine(LoadVideoClip(assetClip));
				        return;
			        }
			        videoPlayer.source = VideoSource.Url;
			        videoPlayer.url = "file://" + assetPath;
			        videoPlayer.Prepare();
		        }
	        }
        }
        else
        {
	        // When the lesson's grade has no record, a play grade of 0 falls back to the
	        // school-level clips.
	        var assetClip = gradePlayId == 0 ? SetThematicVideoClip(thisLesson.thematic_id) : SetGradeVideoClip(gradePlayId);
	        StartCoroutine(LoadVideoClip(assetClip));
        }
    }

    private void OnDisable()
    {
        videoPlayer.clip = null;
        videoPlayer.url = null;
        if (_assetHandler.IsValid())
        {
            Addressables.Release(_assetHandler);
            Debug.Log("Destroy intro video asset ref");
        }
    }

    private AssetReferenceT<VideoClip> SetGradeVideoClip(int grade_id)
    {
	    // Grade ids are 1-based; ids past the array end clamp to the last clip, e.g. grade 15 with
	    // 12 clips gives index 11, and grade 0 or below takes the first clip.
	    var index = grade_id - 1;
	    if (index >= videoAssetRefs.Length) index = videoAssetRefs.Length - 1;
	    if (index < 0) index = 0;
	    return videoAssetRefs[index];
    }
    
    /// <summary>
    /// School level 3 takes the first clip and 2 the second; any other level, or a missing
    /// thematic, takes the third, so the array needs at least three entries.
    /// </summary>
    private AssetReferenceT<VideoClip> SetThematicVideoClip(int thematic_id)
    {
	    var thematic = ThematicRepository.Instance.FindOneById(thematic_id);
	    var schoolLevelId = thematic?.school_level;
	    switch (schoolLevelId)
	    {
		    case 2:
			    return thematicClipAssetRefs[1];
		    case 3:
			    return thematicClipAssetRefs[0];
	    }
	    return thematicClipAssetRefs[2];
    }
    
    private IEnumerator LoadVideoClip(AssetReferenceT<VideoClip> assetRef)
    {
	    // The previous clip handle is released before a new load, so at most one clip is held; an
	    // invalid key leaves the player empty.
	    if (videoPlayer.isPlaying) videoPlayer.Stop();
	    videoPlayer.clip = null;
	    if (_assetHandler.IsValid())
	    {
		    Addressables.Release(_assetHandler);
	    }
	    if (!assetRef.RuntimeKeyIsValid()) yield break;
	    _assetHandler = Addressables.LoadAssetAsync<VideoClip>(assetRef);
	    yield return _assetHandler;
	    // On a failed load nothing is prepared, so playback never starts and loopPointReached
	    // never calls PlayBegin.
	    if (_assetHandler.Status != AsyncOperationStatus.Succeeded) yield break;
	    videoPlayer.source = VideoSource.VideoClip;
	    videoPlayer.clip = _assetHandler.Result;
	    videoPlayer.Prepare();
    }
}
