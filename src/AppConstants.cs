/*
 * Holds fixed app settings: the window size, server endpoints, string keys for stored settings and
 * saved state, builders for asset names, and helpers for on-disk folders. Every folder path builds
 * on AppData. AppData is worked out once, from the ES3 value saved under S3AppData if there is
 * one, otherwise from Unity's persistent data path, and is then cached. Each folder getter creates
 * its directory on every call, so callers can write into the returned path at once.
 */
using UnityEngine;

public static class AppConstants
{
    public static readonly Vector2Int Resolution = new(1500, 1000);
    public const string CheckVersionUrl = "https://updates.example/download/app_update/version.aspx";
    public const string ApiUrl = "http://api.example:8080/api";
    public const string BaseUrl = "http://api.example:8080";
    public const string KeyLastNotify = "k.notify.last";
    public const string KeySaveLogin = "k.login.save";
    public const string KeySaveLoginEmail = "k.login.save.email";
    public const string KeySaveLoginPwd = "k.login.save.pwd";
    public const string KeySoundBackground = "k.sound.background";
    public const string KeySoundBackgroundVolume = "k.sound.background.volume";
    public const string KeySoundAction = "k.sound.action";
    public const string TrialEmail = "trial@mail.example";
    public const string TrialPassword = "TRIAL_PASSWORD_PLACEHOLDER";
    public const string S3KeyLastOnline = "s3.last_online";
    public const string S3KeyLockOffline = "s3.lock_offline";
    public const string S3KeyWorkTime = "s3.work_time";
    public const string S3LastSchoolLevel = "s3.last_school_level";
    public const string S3AssetAudioVersion = "s3.asset.audio.version";
    public const string S3AssetBackgroundVersion = "s3.asset.background.version";
    public const string S3AppData = "s3.app_data";
    public const string KeySceenScaleResolution = "k.screen.scale.resolution";
    public const string AppVersion = "3.0";
    private static string _appData;

    /// <summary>
    /// The asset name builders append the id with no separator, so AssetGradeIntro(3) gives
    /// "asset_grade_intro3".
    /// </summary>
    public static string AssetGradeIntro(int id) => $"asset_grade_intro{id}";

    public static string AssetGradeBegin(int id) => $"asset_grade_begin{id}";

    public static string AssetGradeChapter(int id) => $"asset_grade_chapter{id}";

    public static string AssetGradeOutro(int id) => $"asset_grade_outro{id}";

    public static string AssetGradeCredit(int id) => $"asset_grade_credit{id}";

    public static string AssetSchoolLevelIntro(int id) => $"asset_school_level_intro{id}";

    public static string AssetSchoolLevelBegin(int id) => $"asset_school_level_begin{id}";

    public static string AssetSchoolLevelChapter(int id) => $"asset_school_level_chapter{id}";

    public static string AssetSchoolLevelOutro(int id) => $"asset_school_level_outro{id}";

    public static string AssetSchoolLevelCredit(int id) => $"asset_school_level_credit{id}";

    public static string AppData
    {
        get
        {
            // A null or empty cache means AppData is not resolved yet. Once it is set, the value
            // is kept for the rest of the run, so a later change to the S3AppData entry is not
            // seen.
            if (!string.IsNullOrEmpty(_appData))
                return _appData;
            _appData = ES3.KeyExists(S3AppData) ? ES3.Load<string>(S3AppData) : Application.persistentDataPath;
            return _appData;
        }
    }

    public const string KeySettingMusic = "k.setting.music";

    public static string ZipDir
    {
        get
        {
            // Every directory path ends in a slash, so callers can append a file name directly.
            string path = AppData + "/zip/";
            FileUtil.EnsureDirectoryExists(path);
            return path;
        }
    }

    public static string ExtractDir
    {
        get
        {
            string path = AppData + "/extract/";
            FileUtil.EnsureDirectoryExists(path);
            return path;
        }
    }

    public static string ExtracAudioDir
    {
        get
        {
            string path = AppData + "/extracts/Audio/";
            FileUtil.EnsureDirectoryExists(path);
            return path;
        }
    }

    public static string ExtracBackgroundDir
    {
        get
        {
            string path = AppData + "/extracts/BG/";
            FileUtil.EnsureDirectoryExists(path);
            return path;
        }
    }

    public static string GetAssetZipPath(string version, params string[] folders)
    {
        string assetZipPath = ZipDir;
        // Sub-folders are joined with slashes and created first. For example, version "2" with
        // folders "audio" and "bg" gives ZipDir + "audio/bg/2.zip". With no folders the result is
        // ZipDir + "2.zip".
        if (folders != null && folders.Length != 0)
        {
            assetZipPath = assetZipPath + string.Join("/", folders) + "/";
            FileUtil.EnsureDirectoryExists(assetZipPath);
        }
        return assetZipPath + version + ".zip";
    }

    public static string ExtracAssetsdDir
    {
        get
        {
            string path = AppData + "/extracts/Assets/";
            FileUtil.EnsureDirectoryExists(path);
            return path;
        }
    }

    /// <summary>
    /// Returns a file path, not a directory: the key plus the extension taken from the URL. For
    /// example, key "a1" with a URL ending in "clip.mp3" gives ExtracAssetsdDir + "a1.mp3".
    /// </summary>
    public static string GetAssetFileDir(string fileKey, string fileUrl) =>
        $"{ExtracAssetsdDir}{fileKey}{System.IO.Path.GetExtension(fileUrl)}";
}
