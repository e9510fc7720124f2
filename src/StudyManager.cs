/*
 * Holds the lesson being opened or played, along with the grade, thematic and school level derived
 * from it, which other managers read through the properties. PlayLesson resolves those values,
 * shows the lesson dialog, and wires the dialog's download and start actions to DownloadLesson and
 * StartLesson. StartLesson unpacks the zip, parses config.json and loads LessonScene, and Release
 * deletes the unpacked files. Separately, Start polls a time endpoint until it answers and writes
 * an offline-lock value to ES3 on the first attempt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StudyManager : Singleton<StudyManager>
{
    [NonSerialized]
    bool _isRealTime = false;
    [NonSerialized]
    bool _firstGetTime = true;
    [NonSerialized]
    bool _isLastOnline = false;
    public DateTime startTime;
    public DateTime lastOnline;

    Lesson _lesson;
    LessonPlay _lessonPlay;
    Grade _grade;
    Thematic _thematic;
    SchoolLevel _schoolLevel;
    /// <summary>
    /// File sizes by lesson id, filled on iPhone by OpenLessonDialog so that a size is requested
    /// again only until one answer succeeds.
    /// </summary>
    Dictionary<int, long> _lessonSizes = new Dictionary<int, long>();

    // Start is called before the first frame update
    void Start()
    {
        if (ES3.KeyExists("s3.last_online"))
        {
            _isLastOnline = true;
            lastOnline = ES3.Load<DateTime>("s3.last_online");
        }
        StartCoroutine(GetTimeFromInternet());
    }

    IEnumerator GetTimeFromInternet()
    {
        // Retries every 2 s until a response carrying data arrives; a failed request keeps the
        // loop going.
        while(!_isRealTime) {
            HttpUtil.RequestWaiter<GetCurrentTimeLoad> waiter = new HttpUtil.RequestWaiter<GetCurrentTimeLoad>("/getCurrentTime", new HttpUtil.SendRequestOptions{
                Method = HttpUtil.HttpMethod.GET,
                Timeout = 5
            });
            yield return waiter;
            // Falls back to the device clock when the request fails.
            DateTime now = DateTime.Now;
            if (!waiter.Result.Error && waiter.Result.Data != null) {
                _isRealTime = true;
                startTime = DateTimeUtil.UnixTimeStampToDateTime(waiter.Result.Data.now);
                now = startTime;
            }
            // Only the first pass runs this check. With a stored last-online time, 1 is saved when
            // more than 30 days have passed, for example 40 days since lastOnline. With no stored
            // time, 4 is saved.
            if (_isLastOnline && _firstGetTime) {
                if ((now - lastOnline).TotalDays > 30) {
                    ES3.Save("s3.lock_offline", 1);
                }
            }
            else if (_firstGetTime) {
                ES3.Save("s3.lock_offline", 4);
            }
            _firstGetTime = false;
            yield return new WaitForSeconds(2f);
        }
    }

    public bool GetCurrentTime(out DateTime date)
    {
        // startTime is the server time at the moment of the successful response, and seconds since
        // startup are added to it. The return value tells whether server time was ever obtained.
        date = startTime.AddSeconds(Time.realtimeSinceStartup);
        return _isRealTime;
    }

    IEnumerator DownloadLesson(UILessonDialog dialog) {
        string zipPath = dialog.ZipPath;
        string downloadUrl = dialog.Lesson.DownloadUrl;
        // For users with role_id 0 the zip is deleted first, so they download a fresh copy each
        // time.
        if (AppManager.Instance.GetUser()?.role_id == 0)
        {
            FileUtil.DeleteFile(zipPath);
        }
        // An existing zip ends the coroutine without downloading and without calling SetSuccess or
        // SetFailed.
        if (System.IO.File.Exists(zipPath))
        {
            yield break;
        }
        
        HttpUtil.DownloadWaiter downloader = new HttpUtil.DownloadWaiter(downloadUrl, zipPath, new HttpUtil.SendRequestOptions {
            OnProgress = (float value, long downloaded, long total) => {
                dialog.SetProgress(value);
            }
        });
        yield return downloader;
        if(downloader.Result.Error)
        {
            // The error body is not a lesson: the retry downloads again.
            FileUtil.DeleteFile(zipPath);
            dialog.SetFailed();
            yield break;
        }
        dialog.SetSuccess();
    }

    public void PlayLesson(Lesson lesson) {
        _lesson = lesson;
        Grade grade = GradeRepository.Instance.FindOneById(lesson.grade_id);
        _grade = grade;
        _thematic = null;
        _schoolLevel = null;
        // A missing grade, or grade id 0, takes the school level from the lesson's thematic.
        // Otherwise id_school_levels must parse as an int: "2" looks up level 2, while "2,3" gives
        // null.
        if (_grade == null || _grade.id == 0) {
            _thematic = ThematicRepository.Instance.FindOneById(lesson.thematic_id);
            if (_thematic != null) {
                _schoolLevel = SchoolLevelRepository.Instance.FindOneById(_thematic.school_level);
            }
        }
        else {
            int schoolLevel;
            _schoolLevel = int.TryParse(_grade.id_school_levels, out schoolLevel) ? SchoolLevelRepository.Instance.FindOneById(schoolLevel) : null;
        }
        // The school level is resolved above because ShowLesson reads it to pick the prefab.
        // Outside iPhone the dialog opens at once with size 0, while on iPhone OpenLessonDialog
        // fetches the size first.
        if (Application.platform != RuntimePlatform.IPhonePlayer) {
            DialogManager.Instance.ShowLesson(lesson, grade, new UILessonDialog.Options {
                OnDownload = (UILessonDialog dialog) => {
                    StartCoroutine(DownloadLesson(dialog));
                },
                OnStart = (Lesson selectedLesson) => {
                    _lesson = selectedLesson;
                    StartLesson();
                }, Size = 0
            });
        }
        else {
            StartCoroutine(OpenLessonDialog(lesson, _grade));
        }
    }
    IEnumerator OpenLessonDialog(Lesson lesson, Grade grade) {
        // A cached size above 0 skips the request. On a request error the size stays 0, nothing is
        // cached, and the dialog still opens.
        long size = _lessonSizes.ContainsKey(lesson.id) ? _lessonSizes[lesson.id] : 0;
        if(size <= 0) {
            UILoadingDialog loading = DialogManager.Instance.ShowLoading("Đang tải lấy thông tin bài học...");
            HttpUtil.RequestWaiter<LessonInfoResponse> waiter = new HttpUtil.RequestWaiter<LessonInfoResponse>("/get-lesson-info/" + lesson.id, null);
            yield return waiter;
            loading.Dismiss();
            if(!waiter.Result.Error) {
                size = waiter.ResponseData.lesson.file_size;
                // TryAdd fails only when an entry already exists, which here means a stored size
                // of 0 or less, so that entry is overwritten.
                if(!_lessonSizes.TryAdd(lesson.id, size))
                {
                    _lessonSizes[lesson.id] = size;
                }
            }
        }
        DialogManager.Instance.ShowLesson(lesson, grade, new UILessonDialog.Options {
            OnDownload = (UILessonDialog dialog) => {
                StartCoroutine(DownloadLesson(dialog));
            },
            OnStart = (Lesson selectedLesson) => {
                _lesson = selectedLesson;
                StartLesson();
            }, Size = size
        });
    }

    int GetGradeById(int grade_id, int schoolLevel = 0) {
        // Ids 1 to 27 are mapped by subtracting 17 and ids above 27 by subtracting 18, so 20 gives
        // 3 and 30 gives 12. Zero or negative ids give 0.
        if (grade_id > 0 && grade_id <= 27) {
            return grade_id - 17;
        } else if (grade_id > 27) {
            return grade_id - 18;
        }
        return 0;
    }

    void StartLesson() {
        if (_lesson == null)
        {
            return;
        }
        string extractPath = _lesson.ExtractPath;
        // Clearing the folder first keeps leftovers from an earlier extraction out of this lesson.
        FileUtil.DeleteDirectory(extractPath, true);
        ZipUtil.ExtractZip(_lesson.ZipPath, extractPath);
        string dataPath = _lesson.DataPath;
        // DataPath is joined directly with the file name, so it must end with a path separator.
        string configContents = FileUtil.ReadAllText(dataPath + "config.json");
        _lessonPlay = JsonUtility.FromJson<LessonPlay>(configContents);
        // Set after parsing, so these values replace anything config.json held for the same
        // fields.
        _lessonPlay.path = dataPath;
        _lessonPlay.grade_id = GetGradeById(_lesson.grade_id);
        
        // The scene loads last, so LessonPlay is already filled when the scene reads it.
        SceneManager.LoadScene("LessonScene");
    }

    public LessonPlay LessonPlay { get { return _lessonPlay; } }
    public Lesson Lesson { get { return _lesson; } }
    public Grade Grade { get { return _grade; } }
    public Thematic Thematic { get { return _thematic; } }
    public SchoolLevel SchoolLevel { get { return _schoolLevel; } }

    public void Release()
    {
        if (_lesson != null)
        {
            // Only the extracted folder is deleted; the zip stays in place, so DownloadLesson can
            // skip the download next time.
            FileUtil.DeleteDirectory(_lesson.ExtractPath, true);
        }
        _lesson = null;
        _lessonPlay = null;
        AudioManager.Instance.DestroyAllMusicChannels();
    }

    public void LessonCompleted()
    {
        if (_lesson == null)
        {
            return;
        }

        LessonLearned lessonLearned = AppManager.Instance.GetLearnedLesson();
        // Nothing is recorded when there is no learned-lesson record (a null counts as completed)
        // or when the lesson is already completed.
        if (lessonLearned?.IsCompletedLesson(_lesson.id) ?? true)
        {
            return;
        }

        // Pushed before the user check, so without a user the completion is added to the record
        // but not written through the repository.
        lessonLearned.PushCompletedLesson(_lesson.id);

        WELVARIOUser user = AppManager.Instance.GetUser();
        if (user == null)
        {
            return;
        }

        // The whole record is stored as JSON in the user's lessons field before the update.
        user.lessons = lessonLearned.ToJson();
        WELVARIOUserRepository.Instance.Update(user);
    }
}
