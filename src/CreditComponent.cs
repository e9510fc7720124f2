/*
 * Fills a lesson feedback form on enable with the user's name, school, district, province, grade,
 * class and learned-lesson count. It also picks a background: a local image file named by the
 * grade or school level when it exists on disk, otherwise an Addressable sprite. Star clicks set a
 * rating, and the send button posts that rating with the trimmed comment. The button's enabled
 * flag also guards against sending twice. On disable the file sprite is destroyed and the
 * Addressable sprite is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class CreditComponent : MonoBehaviour
{
    public Text departmentEducation;
    public Text divisionEducation;
    public TMP_Text centerName1;
    public Text teacherName;
    public Text grade;
    public Text className;
    public Text completesLessons;
    public TMP_InputField commnentInput;
    public List<RatingStar> stars;
    public Button sendButton;
    public Image backgroundImage;
    public AssetReferenceSprite bgImageAssetRef;

    /// <summary>
    /// Sprite built from a local file by LoadBackgroundImage; it is destroyed in OnDisable rather
    /// than released.
    /// </summary>
    private Sprite _bgSprite;
    /// <summary>
    /// Set only when the Addressable fallback is loaded; its validity decides whether
    /// ReleaseSpriteAsset releases anything.
    /// </summary>
    private AsyncOperationHandle<Sprite> _bgHandle;
    /// <summary>
    /// 0 means no star chosen; otherwise it is the clicked index plus one, so it equals the number
    /// of lit stars.
    /// </summary>
    private int _rating;

    private void ClearRating()
    {
        _rating = 0;
        foreach (var star in stars) star.SetActive(false);
    }

    /// <summary>
    /// Clicking the highest lit star clears all stars; any other click lights every star at or
    /// below it. For example, with rating 3, clicking index 2 clears the rating, and clicking index
    /// 4 gives rating 5.
    /// </summary>
    public void OnStarClick(int index)
    {
        if ((_rating != 0) && (_rating - 1 == index))
        {
            ClearRating();
        }
        else
        {
            _rating = index + 1;
            foreach (var star in stars)
	            star.SetActive(star.index <= index);
        }
    }

    /// <summary>
    /// The local-file path never sets _bgHandle, so only the Addressable fallback is released here.
    /// </summary>
    private void ReleaseSpriteAsset()
    {
	    if (_bgHandle.IsValid())
	    {
		    bgImageAssetRef.ReleaseAsset();
	    }
    }

    private void OnDisable()
    {
	    // A send cut off by the disable frees the button for the next time.
	    sendButton.enabled = true;
	    if (backgroundImage) backgroundImage.sprite = null;
	    // This sprite was made at runtime, not by Addressables, so it is destroyed outright; the
	    // image's reference is cleared first so nothing keeps showing it.
	    if (_bgSprite && !_bgSprite.IsDestroyed()) Destroy(_bgSprite);
	    ReleaseSpriteAsset();
    }

    private void OnDestroy()
    {
	    ReleaseSpriteAsset();
    }

    public void OnSendClick()
    {
	    StartCoroutine(SendRating());
    }

    /// <summary>
    /// Checks run in order: a request in flight, then a missing rating, then an empty trimmed
    /// comment; each stop shows a toast except the first.
    /// </summary>
    public IEnumerator SendRating()
    {
        if (!sendButton.enabled) yield break;
        if (_rating == 0)
        {
            ToastManager.Instance.Show("Hãy số sao đánh giá chất lượng bài học.");
            yield break;
        }

        var comment = StringUtil.SmartTrim(commnentInput.text);
        if (StringUtil.IsNullOrEmpty(comment))
        {
	        ToastManager.Instance.Show("Hãy nhập nội dung phản hồi bài học.");
            yield break;
        }

        sendButton.enabled = false;
        const string url = "/rating";
        // A missing lesson or user sends id 0 or an empty email instead of cancelling the send.
        var waiter = new HttpUtil.RequestWaiter<LessonRatingResponse>(url, new HttpUtil.SendRequestOptions()
        {
            Method = HttpUtil.HttpMethod.POST,
            Data = new LessonRatingData()
            {
	            id = StudyManager.Instance.Lesson?.id??0,
	            email = AppManager.Instance.GetUser()?.email??"",
	            comment = comment,
	            rate_point = _rating
            }
        });
        yield return waiter;
        // The button is re-enabled before the result is checked, so every outcome, errors
        // included, allows another send.
        sendButton.enabled = true;
        var responseData = waiter.ResponseData;
        if (waiter.Result.Error || responseData == null)
        {
	        ToastManager.Instance.Show("Xảy ra lỗi khi gửi phản hồi, vui lòng kiểm tra kết nối.");
            yield break;
        }

        // The server's message is shown for any status, but only status 200 clears the comment and
        // stars, so a rejected send keeps the user's input.
        if (!StringUtil.IsNullOrEmpty(responseData.message))
	        ToastManager.Instance.Show(responseData.message);

        if (responseData.status != 200) yield break;
        commnentInput.text = "";
        ClearRating();
    }

    /// <summary>
    /// Grade id 0 takes the school level's credit file; any other grade uses its own. The method
    /// returns null when the grade or school level is missing, no file is named, or the file is not
    /// on disk.
    /// </summary>
    private string GetBackgroundPath()
    {
	    string assetPath = null;
	    var studyGrade = StudyManager.Instance.Grade;
	    if (studyGrade == null) return assetPath;
	    if (studyGrade.id == 0)
	    {
		    var schoolLevel = StudyManager.Instance.SchoolLevel;
		    if (schoolLevel == null) return assetPath;
		    if (!string.IsNullOrEmpty(schoolLevel.credit))
		    {
			    assetPath = AppConstants.GetAssetFileDir(AppConstants.AssetSchoolLevelCredit(schoolLevel.id),
				    schoolLevel.credit);
		    }
	    }
	    else
	    {
		    if (!string.IsNullOrEmpty(studyGrade.credit))
		    {
			    assetPath = AppConstants.GetAssetFileDir(AppConstants.AssetGradeCredit(studyGrade.id), studyGrade.credit);
		    }
	    }

	    if (!string.IsNullOrEmpty(assetPath) && FileUtil.FileExists(assetPath))
	    {
		    return assetPath;
	    }

	    return null;
    }

    /// <summary>
    /// If the load fails, the image keeps its current sprite; on success the sprite is kept in
    /// _bgSprite so OnDisable can destroy it.
    /// </summary>
    private IEnumerator LoadBackgroundImage(string url)
    {
	    Debug.Log("Start load background image");
	    var loader = new AssetUtil.SpriteLoader(url);
	    yield return loader;
	    if (loader.Result.Error) yield break;
	    _bgSprite = loader.Sprite;
	    backgroundImage.sprite = _bgSprite;
    }

    /// <summary>
    /// Only the grade lookup is null-checked, so the user must have a school, district and province
    /// on record.
    /// </summary>
    private void OnEnable ()
    {
        var user = AppManager.Instance.GetUser();
        teacherName.text = user.name;
        var school = SchoolRepository.Instance.FindOneById(user.school_id);
        var district = DistrictRepository.Instance.FindOneById(school.district_id);
        var province = ProvinceRepository.Instance.FindOneById(district.province_id);
        var gradePlay = GradeRepository.Instance.FindOneById(user.grade_id);
        departmentEducation.text = province.name;
        divisionEducation.text = district.name;
        centerName1.text = school.name;
        className.text = user.class_name;
        grade.text = gradePlay?.name??"-";
        completesLessons.text = AppManager.Instance.GetLearnedLesson().lessons.Count + " bài học";
        var bgPath = GetBackgroundPath();
        if (!string.IsNullOrEmpty(bgPath))
        {
	        // A named local file with any other extension loads no background, and the Addressable
	        // fallback is not used either.
	        var supportExtensions = new List<string> { ".jpg", ".jpeg", ".png" };
	        var ext = Path.GetExtension(bgPath)?.ToLower();
	        if (supportExtensions.Contains(ext))
	        {
		        StartCoroutine(LoadBackgroundImage(bgPath));
	        }
        }
        else
        {
	        // This sprite stays owned by Addressables and is released, not destroyed, through
	        // ReleaseSpriteAsset.
	        _bgHandle = bgImageAssetRef.LoadAssetAsync<Sprite>();
	        _bgHandle.Completed += handle =>
	        {
		        if (handle.Status == AsyncOperationStatus.Succeeded)
		        {
			        backgroundImage.sprite = handle.Result;
		        }
	        };
        }
    }
}
