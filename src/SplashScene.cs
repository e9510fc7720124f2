/*
 * Runs the app's startup screen. It probes the API host, picks online or offline mode, checks for
 * a newer app build, refreshes the local reference tables, downloads pending content and then
 * opens the next scene. Control passes through a chain of coroutines and callbacks:
 * CheckInternetConnection, CheckVersion, then DownloadUpdate or SyncAppData, CheckUpdateAssets,
 * CheckForUpdateAssets, DownloadUpdateGameObject, DownloadAppResources, OnUpdateAssetsCompleted
 * and finally LoadSignInScene. The sync steps queue outdated files into _updateAssets and
 * _assetControls and add their sizes to _totalBytes. The download steps then divide the per-key
 * counts in _downloadedBytes by that total to drive one shared progress bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Attached to the splash object; every step runs as a coroutine or callback on this MonoBehaviour,
/// so destroying it stops the chain.
/// </summary>
public class SplashScene : MonoBehaviour
{
    /// <summary>
    /// Status text under the splash; most phases overwrite it before they start, and download
    /// callbacks rewrite it with a percentage.
    /// </summary>
    public TextMeshProUGUI messageLabel;
    /// <summary>
    /// Parent of the progress slider; it is shown when a download reports progress and hidden again
    /// after all resource downloads finish.
    /// </summary>
    public GameObject sliderContainer;
    public Slider slider;

    /// <summary>
    /// Addressable prefab whose download size decides whether Addressables content is pending;
    /// loading it pulls its bundles into the cache.
    /// </summary>
    public AssetReferenceT<GameObject> updateAssetRef;
    /// <summary>
    /// Handle of the load started in DownloadAppResources; OnDestroy releases it if it is still
    /// valid.
    /// </summary>
    AsyncOperationHandle<GameObject> _updateHandle;
    /// <summary>
    /// Handle of the catalog update check, kept in a field so OnDestroy can release it if it is
    /// still valid.
    /// </summary>
    AsyncOperationHandle<List<string>> _checkUpdateHandle;

    /// <summary>
    /// Expected bytes of every queued download: lesson files, asset-control archives and the
    /// Addressables size. A value of zero after all checks means there is nothing to download.
    /// </summary>
    long _totalBytes = 0;
    /// <summary>
    /// Highest byte count reported so far for each download key, with the Addressables load stored
    /// under "Addressables". It is created fresh in DownloadAppResources, so SetDownloadedBytes
    /// must not run before that.
    /// </summary>
    Dictionary<string, long> _downloadedBytes;

    /// <summary>
    /// Grade and school-level lesson files whose saved version differs from the server's, filled
    /// during sync.
    /// </summary>
    List<UpdateAsset> _updateAssets = new List<UpdateAsset>();
    /// <summary>
    /// Background-image and music archives to download and unzip, filled by SyncAssetControls.
    /// </summary>
    List<UpdateAsset> _assetControls = new List<UpdateAsset>();
    /// <summary>
    /// Switches to a fullscreen window at 60 fps, then starts the connection probe, which waits
    /// half a second before its request.
    /// </summary>
    void Start()
    {
        UnityEngine.Debug.developerConsoleVisible = false;
        Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
        Screen.fullScreen = true;
        Application.targetFrameRate = 60;
        
        StartCoroutine(CheckInternetConnection());

    }

    /// <summary>
    /// Releases any Addressables handle still valid when the splash object goes away; IsValid skips
    /// default handles that were never assigned.
    /// </summary>
    void OnDestroy() {
        if (_updateHandle.IsValid()) Addressables.Release(_updateHandle);
        if (_checkUpdateHandle.IsValid()) Addressables.Release(_checkUpdateHandle);
    }

    /// <summary>
    /// Probes the API host. On success it continues into online mode; otherwise it marks the app
    /// offline and asks whether to continue offline. Declining retries the whole probe, so the user
    /// can stay here until a connection appears.
    /// </summary>
    public IEnumerator CheckInternetConnection()
    {
        // This half-second delay also runs on every retry.
        yield return new WaitForSeconds(0.5f);
        var waiter = new HttpUtil.RequestWaiter("http://apiv2.vendor.example:8080");
        yield return waiter;
        if (!waiter.Result.Error)
        {
            yield return IsOnlineMode();
        }
        else
        {
            // NO INTERNET - LOAD OFFLINE MODE
            Singleton<AppManager>.Instance.SetConnectionInternet(false);
            // In the dialog, yes continues offline unless the offline lock is set, and no starts a
            // new probe.
            Singleton<DialogManager>.Instance.ShowConfirm("Bạn có muốn tiếp tục với chế độ ngoại tuyến không?",
                new UIConfirmDialog.ShowOptions
                {
                    OnClick = (ok) =>
                    {
                        if (ok)
                        {
                            // A stored offline lock above zero blocks offline use; an absent key
                            // reads as 0, so a fresh install can run offline.
                            var checkOfflineLock = ES3.Load<int>("s3.lock_offline", 0);
                            if (checkOfflineLock > 0)
                            {
                                Singleton<DialogManager>.Instance.ShowAlert("Thời gian sử dụng ứng dụng offline đã quá hạn, mời bạn đăng nhập online để tiếp tục gia hạn.",
                                    new UIAlertDialog.ShowOptions
                                    {
                                        OnClick = () =>
                                        {
                                            // Quitting is the only outcome of the expired-offline
                                            // alert.
                                            Application.Quit();
                                        }
                                    });
                            }
                            else
                            {
                                StartSyncAppData();
                            }
                        }
                        else
                        {
                            // Declining starts a new probe coroutine instead of looping inside
                            // this one.
                            StartCoroutine(CheckInternetConnection());
                        }
                    }
                });
        }
    }

    /// <summary>
    /// Sets the online flag before the version check, because SyncAppData and LoadSignInScene
    /// branch on it later.
    /// </summary>
    IEnumerator IsOnlineMode()
    {
        Singleton<AppManager>.Instance.SetConnectionInternet(true);
        yield return CheckVersion();
    }

    /// <summary>
    /// Completion callback of Addressables.InitializeAsync; it moves on to the catalog and download
    /// check only when initialization succeeded.
    /// </summary>
    void OnAddressableInitialized(AsyncOperationHandle<UnityEngine.AddressableAssets.ResourceLocators.IResourceLocator> locator)
    {
        if (locator.Status == AsyncOperationStatus.Succeeded)
        {
            UnityEngine.Debug.Log("Checking assets update...");
            StartCoroutine(CheckForUpdateAssets());
        }
    }

    /// <summary>
    /// Final step, reached through Invoke. Online mode goes to the sign-in scene. Offline mode
    /// restores the first stored user, if any, into the app manager and goes straight to the home
    /// scene.
    /// </summary>
    void LoadSignInScene()
    {
        if (!Singleton<AppManager>.Instance.connectionInternet)
        {
            // The always-true predicate takes whichever user the local repository returns first.
            var user = WELVARIOUserRepository.Instance.FindOne(x => true);
            if (user != null)
            {
                Singleton<AppManager>.Instance.SetUser(user);
            }
        }
        SceneManager.LoadScene(Singleton<AppManager>.Instance.connectionInternet ? "SignInScene" : "HomeScene");
    }

    /// <summary>
    /// Fetches the version manifest and takes the entry for the running platform. A request
    /// failure, a missing entry, an equal version or incomplete download info all fall through to
    /// data sync. An update holds up startup only when the manifest gives an open URL or a usable
    /// download.
    /// </summary>
    IEnumerator CheckVersion()
    {
        var waiter = new HttpUtil.RequestWaiter<UpdateLoad>("https://updates.vendor.example/download/welvario_update/version.aspx");
        yield return waiter;
        var updateLoad = waiter.ResponseData;
        if (waiter.Result.Error || updateLoad == null)
        {
            StartSyncAppData();
            yield break;
        }

        PlatformUpdateLoad platform = null;
        // Platforms not listed here leave platform null, so the update check is skipped.
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                platform = updateLoad.win;
                break;

            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXEditor:
                platform = updateLoad.mac;
                break;

            case RuntimePlatform.Android:
                platform = updateLoad.android;
                break;

            case RuntimePlatform.IPhonePlayer:
                platform = updateLoad.ios;
                break;
        }
        // Versions are compared for exact equality with AppConstants.AppVersion; any difference,
        // older or newer, counts as an update.
        if (platform == null || platform.version == AppConstants.AppVersion)
        {
            StartSyncAppData();
            yield break;
        }
        // An open URL takes priority over a direct download: the user is sent to that page and the
        // app quits.
        if (!StringUtil.IsNullOrEmpty(platform.open_url))
        {
            Singleton<DialogManager>.Instance.ShowAlert("Bạn cần nâng cấp phiên bản mới để tiếp tục sử dụng dịch vụ.", new UIAlertDialog.ShowOptions
            {
                CloseText = "Cập nhật ngay",
                OnClick = () =>
                {
                    Application.OpenURL(platform.open_url);
                    Application.Quit();
                }
            });
            yield break;
        }
        if (StringUtil.IsNullOrEmpty(platform.download_url) || StringUtil.IsNullOrEmpty(platform.filename))
        {
            StartSyncAppData();
            yield break;
        }
        var updateDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // Ignores a filename that resolves outside Documents. For example, "../x.exe" combined
        // with Documents resolves to its parent folder, which fails the prefix test, so startup
        // continues without updating.
        if (!IsInsideFolder(updateDir, Path.Combine(updateDir, platform.filename)))
        {
            StartSyncAppData();
            yield break;
        }
        // Puts the splash into download mode with an empty progress bar before handing off to the
        // download.
        messageLabel.text = "Đang tải phiên bản cập nhật...";
        sliderContainer.SetActive(true);
        slider.value = 0;
        yield return DownloadUpdate(platform);
    }

    /// <summary>
    /// Returns true when path, once fully resolved, lies under baseDir; an empty baseDir means the
    /// current directory. The root gets exactly one trailing separator, so C:\Docs2\a is not taken
    /// as inside C:\Docs. The match is ordinal and case-sensitive.
    /// </summary>
    static bool IsInsideFolder(string baseDir, string path)
    {
        var root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var full = Path.GetFullPath(path);
        return full.StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// Downloads the installer into Documents with live progress, then starts it directly on
    /// Windows or through "open" on macOS. A failed download continues startup only when the update
    /// is not required; otherwise the user is sent to the website and the app quits.
    /// </summary>
    IEnumerator DownloadUpdate(PlatformUpdateLoad platform)
    {
        var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), platform.filename);
        var downloader = new HttpUtil.DownloadWaiter(platform.download_url, filePath, new HttpUtil.SendRequestOptions
        {
            OnProgress = (value, downloaded, total) =>
            {
                // value is a fraction from 0 to 1 and is shown as a percentage; 0.4567 becomes
                // 45.67%.
                slider.value = value;
                messageLabel.text = string.Format("Đang tải phiên bản cập nhật ({0:N2}%)...", value * 100f);
            }
        });
        yield return downloader;
        if (!downloader.Result.Error)
        {
            messageLabel.text = "Đang mở phiên bản cập nhật...";
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                Process.Start(filePath);
            }
            else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
            {
                Process.Start("open", filePath);
            }
        }
        else
        {
            messageLabel.text = "Cập nhật thất bại...";

            if (!platform.required)
            {
                StartSyncAppData();
            }
            else
            {
                Singleton<DialogManager>.Instance.ShowAlert("Cập nhất thất bại. Vui lòng tải và cài đặt phiên bản mới nhất từ website.", new UIAlertDialog.ShowOptions
                {
                    CloseText = "Đồng ý",
                    OnClick = () =>
                    {
                        Application.OpenURL("https://vendor.example/");
                        Application.Quit();

                    }
                });
            }
        }
    }

    /// <summary>
    /// Opens the local database, then, when online, refreshes eight tables from the API in a fixed
    /// order before the asset check. Asset controls, grades and school levels fill the download
    /// queues and _totalBytes, and all of this finishes before CheckUpdateAssets reads them.
    /// Offline mode skips every request.
    /// </summary>
    IEnumerator SyncAppData()
    {
        // The database must exist before any repository Delete or Insert below runs.
        yield return DatabaseConnector.Instance.Create();

        if (!Singleton<AppManager>.Instance.connectionInternet)
        {
            CheckUpdateAssets();
            yield break;
        }

        messageLabel.text = "Đang đồng bộ dữ liệu (1/8)...";
        yield return SyncAssetControls();

        messageLabel.text = "Đang đồng bộ dữ liệu (2/8)...";
        yield return SyncRoles();

        messageLabel.text = "Đang đồng bộ dữ liệu (3/8)...";
        yield return SyncGrades();

        messageLabel.text = "Đang đồng bộ dữ liệu (4/8)...";
        yield return SyncThematics();

        messageLabel.text = "Đang đồng bộ dữ liệu (5/8)...";
        yield return SyncProvinces();

        messageLabel.text = "Đang đồng bộ dữ liệu (6/8)...";
        yield return SyncDistricts();

        messageLabel.text = "Đang đồng bộ dữ liệu (7/8)...";
        yield return SyncSchoolLevels();

        messageLabel.text = "Đang đồng bộ dữ liệu (8/8)...";
        yield return SyncSchools();

        CheckUpdateAssets();
    }

    /// <summary>
    /// Starts SyncAppData from callbacks and other non-coroutine code that cannot yield into it.
    /// </summary>
    void StartSyncAppData()
    {
        StartCoroutine(SyncAppData());
    }

    /// <summary>
    /// Starts Addressables initialization without waiting; the flow continues in
    /// OnAddressableInitialized.
    /// </summary>
    void CheckUpdateAssets()
    {
        var handle = Addressables.InitializeAsync();
        handle.Completed += OnAddressableInitialized;
    }

    /// <summary>
    /// Pattern shared by the table syncs: a transport error or a non-zero code leaves the local
    /// table untouched. On success the table is cleared and, if data is present, refilled sorted by
    /// id, so a null data list leaves it empty.
    /// </summary>
    IEnumerator SyncRoles()
    {
        var waiter = new HttpUtil.RequestWaiter<HttpResponse<List<RoleLoad>>>("/roles");
        yield return waiter;
        if (waiter.Result.Error) yield break;
        var response = waiter.ResponseData;
        if (response.code != 0) yield break;
        RoleRepository.Instance.Delete();
        if (response.data != null) RoleRepository.Instance.Insert(response.data.Select(x => x.ToRole()).OrderBy(x => x.id).ToList());
    }

    IEnumerator SyncGrades()
    {
        var waiter = new HttpUtil.RequestWaiter<HttpResponse<List<GradeLoad>>>("/grades3");
        yield return waiter;
        if (waiter.Result.Error) yield break;
        var response = waiter.ResponseData;
        if (response.code != 0) yield break;
        GradeRepository.Instance.Delete();
        if (response.data != null)
        {
            GradeRepository.Instance.Insert(response.data.Select(x => x.ToGrade()).OrderBy(x => x.id).ToList());
            AddGradeUpdateAssets(response.data);
        }
    }

    /// <summary>
    /// For each grade, checks five lesson files (intro, begin, chapter, outro, credit). Each one
    /// with a non-empty server version that differs from the version saved under its key is queued,
    /// and its size is added to _totalBytes. A key never saved reads as "0", so a server version of
    /// "0" counts as already present.
    /// </summary>
    void AddGradeUpdateAssets(List<GradeLoad> data)
    {
        foreach (var item in data)
        {
            var introKey = AppConstants.AssetGradeIntro(item.id);
            if (!string.IsNullOrEmpty(item.intro_version) && ES3.Load(introKey, "0") != item.intro_version)
            {
                _updateAssets.Add(new UpdateAsset
                {
                    AssetKey = introKey,
                    Url = item.intro,
                    Version = item.intro_version,
                    Size = item.intro_size
                });
                _totalBytes += item.intro_size;
            }

            var beginKey = AppConstants.AssetGradeBegin(item.id);
            if (!string.IsNullOrEmpty(item.begin_version) && ES3.Load(beginKey, "0") != item.begin_version)
            {
                _updateAssets.Add(new UpdateAsset
                {
                    AssetKey = beginKey,
                    Url = item.begin,
                    Version = item.begin_version,
                    Size = item.begin_size
                });
                _totalBytes += item.begin_size;
            }

            var chapterKey = AppConstants.AssetGradeChapter(item.id);
            if (!string.IsNullOrEmpty(item.chapter_version) && ES3.Load(chapterKey, "0") != item.chapter_version)
            {
                _updateAssets.Add(new UpdateAsset
                {
                    AssetKey = chapterKey,
                    Url = item.chapter,
                    Version = item.chapter_version,
                    Size = item.chapter_size
                });
                _totalBytes += item.chapter_size;
            }

            var outroKey = AppConstants.AssetGradeOutro(item.id);
            if (!string.IsNullOrEmpty(item.outro_version) && ES3.Load(outroKey, "0") != item.outro_version)
            {
                _updateAssets.Add(new UpdateAsset
                {
                    AssetKey = outroKey,
                    Url = item.outro,
                    Version = item.outro_version,
                    Size = item.outro_size
                });
                _totalBytes += item.outro_size;
            }

            var creditKey = AppConstants.AssetGradeCredit(item.id);
            if (!string.IsNullOrEmpty(item.credit_version) && ES3.Load(creditKey, "0") != item.credit_version)
            {
                _updateAssets.Add(new UpdateAsset
                {
                    AssetKey = creditKey,
                    Url = item.credit,
                    Version = item.credit_version,
                    Size = item.credit_size
                });
                _totalBytes += item.credit_size;
            }
        }
    }

    /// <summary>
    /// Same replace-on-success pattern as SyncRoles.
    /// </summary>
    IEnumerator SyncThematics()
    {
        var waiter = new HttpUtil.RequestWaiter<HttpResponse<List<ThematicLoad>>>("/thematic");
        yield return waiter;
        if (waiter.Result.Error) yield break;
        var response = waiter.ResponseData;
        if (response.code != 0) yield break;
        ThematicRepository.Instance.Delete();
        if (response.data != null) ThematicRepository.Instance.Insert(response.data.Select(x => x.ToThematic()).OrderBy(x => x.id).ToList());
    }

    IEnumerator SyncProvinces()
    {
        var waiter = new HttpUtil.RequestWaiter<HttpResponse<List<ProvinceLoad>>>("/provinces");
        yield return waiter;
        if (waiter.Result.Error) yield break;
        var response = waiter.ResponseData;
        if (response.code != 0) yield break;
        ProvinceRepository.Instance.Delete();
        if (response.data != null) ProvinceRepository.Instance.Insert(response.data.Select(x => x.ToProvince()).OrderBy(x => x.id).ToList());
    }

    IEnumerator SyncDistricts()
    {
        var waiter = new HttpUtil.RequestWaiter<HttpResponse<List<DistrictLoad>>>("/districts");
        yield return waiter;
        if (waiter.Result.Error) yield break;
        var response = waiter.ResponseData;
        if (response.code != 0) yield break;
        DistrictRepository.Instance.Delete();
        if (response.data != null) DistrictRepository.Instance.Insert(response.data.Select(x => x.ToDistrict()).OrderBy(x => x.id).ToList());
    }

    IEnumerator SyncSchoolLevels()
    {
        var waiter = new HttpUtil.RequestWaiter<HttpResponse<List<SchoolLevelLoad>>>("/schoolLevel");
        yield return waiter;
        if (waiter.Result.Error) yield break;
        var response = waiter.ResponseData;
        if (response.code != 0) yield break;
        SchoolLevelRepository.Instance.Delete();
        if (response.data != null)
        {
            SchoolLevelRepository.Instance.Insert(response.data.Select(x => x.ToSchoolLevel()).OrderBy(x => x.id).ToList());
            AddSchoolLevelUpdateAssets(response.data);
        }
    }

    /// <summary>
    /// Same five-file check as AddGradeUpdateAssets but with the school-level key builders, so both
    /// sources share _updateAssets and one byte total.
    /// </summary>
    void AddSchoolLevelUpdateAssets(List<SchoolLevelLoad> data)
    {
        foreach (var item in data)
        {
            var introKey = AppConstants.AssetSchoolLevelIntro(item.id);
            if (!string.IsNullOrEmpty(item.intro_version) && ES3.Load(introKey, "0") != item.intro_version)
            {
                _updateAssets.Add(new UpdateAsset
                {
                    AssetKey = introKey,
                    Url = item.intro,
                    Version = item.intro_version,
                    Size = item.intro_size
                });
                _totalBytes += item.intro_size;
            }

            var beginKey = AppConstants.AssetSchoolLevelBegin(item.id);
            if (!string.IsNullOrEmpty(item.begin_version) && ES3.Load(beginKey, "0") != item.begin_version)
            {
                _updateAssets.Add(new UpdateAsset
                {
                    AssetKey = beginKey,
                    Url = item.begin,
                    Version = item.begin_version,
                    Size = item.begin_size
                });
                _totalBytes += item.begin_size;
            }

            var chapterKey = AppConstants.AssetSchoolLevelChapter(item.id);
            if (!string.IsNullOrEmpty(item.chapter_version) && ES3.Load(chapterKey, "0") != item.chapter_version)
            {
                _updateAssets.Add(new UpdateAsset
                {
                    AssetKey = chapterKey,
                    Url = item.chapter,
                    Version = item.chapter_version,
                    Size = item.chapter_size
                });
                _totalBytes += item.chapter_size;
            }

            var outroKey = AppConstants.AssetSchoolLevelOutro(item.id);
            if (!string.IsNullOrEmpty(item.outro_version) && ES3.Load(outroKey, "0") != item.outro_version)
            {
                _updateAssets.Add(new UpdateAsset
                {
                    AssetKey = outroKey,
                    Url = item.outro,
                    Version = item.outro_version,
                    Size = item.outro_size
                });
                _totalBytes += item.outro_size;
            }

            var creditKey = AppConstants.AssetSchoolLevelCredit(item.id);
            if (!string.IsNullOrEmpty(item.credit_version) && ES3.Load(creditKey, "0") != item.credit_version)
            {
                _updateAssets.Add(new UpdateAsset
                {
                    AssetKey = creditKey,
                    Url = item.credit,
                    Version = item.credit_version,
                    Size = item.credit_size
                });
                _totalBytes += item.credit_size;
            }
        }
    }

    /// <summary>
    /// Queues the background and music archives when the server gives a URL and a version different
    /// from the one saved under the fixed asset-control key. Unlike the table syncs, it checks only
    /// for a null setting, not a response code.
    /// </summary>
    IEnumerator SyncAssetControls()
    {
        var waiter = new HttpUtil.RequestWaiter<AssetControlResponse>("/get-asset-control");
        yield return waiter;
        if (waiter.Result.Error) yield break;
        var response = waiter.ResponseData;
        if (response.setting == null) yield break;
        if (!StringUtil.IsNullOrEmpty(response.setting.background_app) && ES3.Load(AppConstants.S3AssetBackgroundVersion, "0") != response.setting.background_version)
        {
            _assetControls.Add(new UpdateAsset
            {
                Url = response.setting.background_app,
                Version = response.setting.background_version,
                AssetKey = AppConstants.S3AssetBackgroundVersion,
                Size = response.setting.background_app_size
            });
            _totalBytes += response.setting.background_app_size;
        }

        if (!StringUtil.IsNullOrEmpty(response.setting.music_app) && ES3.Load(AppConstants.S3AssetAudioVersion, "0") != response.setting.music_version)
        {
            _assetControls.Add(new UpdateAsset
            {
                Url = response.setting.music_app,
                Version = response.setting.music_version,
                AssetKey = AppConstants.S3AssetAudioVersion,
                Size = response.setting.music_app_size
            });
            _totalBytes += response.setting.music_app_size;
        }
    }

    /// <summary>
    /// Last table sync; it runs after provinces, districts and school levels.
    /// </summary>
    IEnumerator SyncSchools()
    {
        var waiter = new HttpUtil.RequestWaiter<HttpResponse<List<SchoolLoad>>>("/schools");
        yield return waiter;
        if (waiter.Result.Error) yield break;
        var response = waiter.ResponseData;
        if (response.code != 0) yield break;
        SchoolRepository.Instance.Delete();
        if (response.data != null) SchoolRepository.Instance.Insert(response.data.Select(x => x.ToSchool()).OrderBy(x => x.id).ToList());
    }

    /// <summary>
    /// Waits until Unity's cache is ready, then asks Addressables for changed catalogs. Passing
    /// true releases the check handle automatically on completion. A failed check is passed on as
    /// null, so the flow continues with the current catalog.
    /// </summary>
    IEnumerator CheckForUpdateAssets()
    {
        while (!Caching.ready) yield return null;
        _checkUpdateHandle = Addressables.CheckForCatalogUpdates(true);
        _checkUpdateHandle.Completed += (result) =>
        {
            StartCoroutine(DownloadUpdateGameObject(result.Status == AsyncOperationStatus.Succeeded ? result.Result : null));
        };
    }

    /// <summary>
    /// Applies any new catalogs and adds the Addressables download size of updateAssetRef to
    /// _totalBytes. With nothing to fetch it goes straight to completion. Other platforms start
    /// downloading at once, while iOS first asks the user, showing the total in megabytes.
    /// </summary>
    IEnumerator DownloadUpdateGameObject(List<string> catalogs)
    {
        // Có catalog mới → tải
        if (catalogs != null && catalogs.Count > 0)
        {
            UnityEngine.Debug.Log("Có catalog mới → tải catalog");
            // false keeps the handle alive so it can be released explicitly once the update
            // completes.
            var updateHandle = Addressables.UpdateCatalogs(catalogs, false);
            yield return updateHandle;
            Addressables.Release(updateHandle);
        }
        else
        {
            UnityEngine.Debug.Log("Catalog không thay đổi");
        }

        var getSizeHandle = Addressables.GetDownloadSizeAsync(updateAssetRef);
        yield return getSizeHandle;
        var assetSize = getSizeHandle.Result;
        // assetSize is also kept on its own; a positive value means Addressables content is
        // pending.
        _totalBytes += assetSize;
        Addressables.Release(getSizeHandle);

        if (_totalBytes <= 0)
        {
            UnityEngine.Debug.Log("Không cần tải tài nguyên!!!");
            OnUpdateAssetsCompleted();
            yield break;
        }
        if (Application.platform != RuntimePlatform.IPhonePlayer)
        {
            yield return DownloadAppResources(assetSize > 0);
            yield break;
        }
        // Megabytes use 1024 × 1024; for example, 52,428,800 bytes shows as 50.0 MB.
        Singleton<DialogManager>.Instance.ShowConfirm(string.Format("Ứng dụng cần tải thêm khoảng {0:F1} MB dữ liệu để tiếp tục trải nghiệm. Bạn có muốn tải ngay không?", _totalBytes / (1024f * 1024f)),
        new UIConfirmDialog.ShowOptions
        {
            OnClick = (ok) =>
            {
                if (ok)
                {
                    StartCoroutine(DownloadAppResources(assetSize > 0));
                }
                else
                {
                    // Refusing quits when Addressables content is pending. If only lesson or
                    // asset-control files are pending, startup continues without them.
                    if (assetSize > 0) Application.Quit();
                    else OnUpdateAssetsCompleted();
                }
            }
        });
    }

    /// <summary>
    /// Divides the byte sum across all keys by _totalBytes. The bar never moves backwards and is
    /// capped at 1, so 3 MB done against a 2 MB estimate shows 100%. It is only reached after
    /// _totalBytes was found to be positive.
    /// </summary>
    void UpdateDownloadPercent()
    {
        var percent = (float)_downloadedBytes.Values.Sum(x => x) / _totalBytes;
        if (percent < slider.value) return;
        if (percent > 1) percent = 1;
        slider.value = percent;
        sliderContainer.SetActive(true);
        messageLabel.text = string.Format("Đang tải tài nguyên ứng dụng ({0:N2}%)...", percent * 100f);
    }

    /// <summary>
    /// Keeps the largest count seen per key, so a lower later report cannot shrink progress.
    /// Skipped or failed downloads pass their full expected size so the bar can still reach the
    /// end.
    /// </summary>
    void SetDownloadedBytes(string key, long bytes)
    {
        if (!_downloadedBytes.TryAdd(key, bytes))
        {
            if (_downloadedBytes[key] < bytes)
            {
                _downloadedBytes[key] = bytes;
            }
        }
        UpdateDownloadPercent();
    }

    /// <summary>
    /// Downloads one lesson file to its derived path and saves the new version only on success, so
    /// a failed file keeps its old version and is queued again next launch. An empty URL counts as
    /// done without a request.
    /// </summary>
    IEnumerator DownloadLessonResources(UpdateAsset updateAsset)
    {
        if (string.IsNullOrEmpty(updateAsset.Url))
        {
            SetDownloadedBytes(updateAsset.AssetKey, updateAsset.Size);
            yield break;
        }
        var waiter = new HttpUtil.DownloadWaiter(updateAsset.Url, AppConstants.GetAssetFileDir(updateAsset.AssetKey, updateAsset.Url), new HttpUtil.SendRequestOptions
        {
            OnProgress = (percent, downloaded, total) =>
            {
                SetDownloadedBytes(updateAsset.AssetKey, downloaded);
            }
        });
        yield return waiter;
        if (waiter.Result.Error)
        {
            SetDownloadedBytes(updateAsset.AssetKey, updateAsset.Size);
            UnityEngine.Debug.Log(string.Format("Download '${0}' failed. Error code: {1}, Message: {2}, Key: {3}", updateAsset.Url, waiter.Result.Code, waiter.Result.Message, updateAsset.AssetKey));
            yield break;
        }
        ES3.Save(updateAsset.AssetKey, updateAsset.Version);
    }

    /// <summary>
    /// Downloads the lesson files one after another; each one finishes before the next starts.
    /// </summary>
    IEnumerator DownloadLessonsResources()
    {
        if (_updateAssets.Count == 0) yield break;
        foreach (var item in _updateAssets)
        {
            yield return DownloadLessonResources(item);
        }
    }

    /// <summary>
    /// Downloads an archive named from version and prefix and saves the version. It then replaces
    /// the extraction folder: "Audio" goes to the audio folder and any other prefix to the
    /// background folder. The folder is deleted before unzipping so files from an older archive do
    /// not remain.
    /// </summary>
    IEnumerator DownloadAndUnpackAssetControl(UpdateAsset updateAsset, string prefix)
    {
        if (string.IsNullOrEmpty(updateAsset.Url))
        {
            SetDownloadedBytes(updateAsset.AssetKey, updateAsset.Size);
            yield break;
        }

        var zipPath = AppConstants.GetAssetZipPath(updateAsset.Version, prefix);
        var waiter = new HttpUtil.DownloadWaiter(updateAsset.Url, zipPath, new HttpUtil.SendRequestOptions
        {
            OnProgress = (percent, downloaded, total) =>
            {
                SetDownloadedBytes(updateAsset.AssetKey, downloaded);
            }
        });
        yield return waiter;
        if (waiter.Result.Error)
        {
            SetDownloadedBytes(updateAsset.AssetKey, updateAsset.Size);
            UnityEngine.Debug.Log(string.Format("Download '${0}' failed. Error code: {1}, Message: {2}, Key: {3}", updateAsset.Url, waiter.Result.Code, waiter.Result.Message, updateAsset.AssetKey));
            yield break;
        }
        ES3.Save(updateAsset.AssetKey, updateAsset.Version);
        string extractAssetFolderDir = null;
        if (prefix == "Audio")
        {
            extractAssetFolderDir = AppConstants.ExtracAudioDir;
        }
        else
        {
            extractAssetFolderDir = AppConstants.ExtracBackgroundDir;
        }
        if (extractAssetFolderDir != null)
        {
            FileUtil.DeleteDirectory(extractAssetFolderDir, true);
            ZipUtil.ExtractZip(zipPath, extractAssetFolderDir);
            UnityEngine.Debug.Log("Đã tải và unzip asset control: " + prefix);
        }
    }

    /// <summary>
    /// Picks the prefix by key: the audio version key maps to "Audio" and every other key to "BG".
    /// </summary>
    IEnumerator DownloadAssetControls()
    {
        if (_assetControls.Count == 0) yield break;
        foreach (var item in _assetControls)
        {
            yield return DownloadAndUnpackAssetControl(item, item.AssetKey == AppConstants.S3AssetAudioVersion ? "Audio" : "BG");
        }
    }

    /// <summary>
    /// Resets per-key progress. When Addressables content is pending, it loads updateAssetRef to
    /// pull its bundles and polls the download status each frame. Only an Addressables failure
    /// stops startup, with an alert and a quit; failed lesson and asset-control downloads count as
    /// complete and startup goes on.
    /// </summary>
    IEnumerator DownloadAppResources(bool hasAddressable)
    {
        bool isSuccess = true;
        _downloadedBytes = new Dictionary<string, long>();
        if (hasAddressable)
        {
            _updateHandle = Addressables.LoadAssetAsync<GameObject>(updateAssetRef);
            // Progress is shown only when the load has bytes to fetch; bundles already cached
            // report zero.
            bool isShowProgress = _updateHandle.GetDownloadStatus().TotalBytes > 0;
            if (isShowProgress)
            {
                messageLabel.text = "Đang tải tài nguyên ứng dụng...";
                sliderContainer.SetActive(true);
                slider.value = 0;
            }
            while (!_updateHandle.IsDone)
            {
                if (isShowProgress)
                {
                    var status = _updateHandle.GetDownloadStatus();
                    // The Addressables load reports under its own key, so its bytes add to those
                    // of the lesson and asset-control downloads that follow.
                    SetDownloadedBytes("Addressables", status.DownloadedBytes);
                }
                yield return null;
            }
            isSuccess = _updateHandle.Status == AsyncOperationStatus.Succeeded;
            Addressables.Release(_updateHandle);
        }
        if (!isSuccess)
        {
            Singleton<DialogManager>.Instance.ShowAlert("Không thể tải tài nguyên từ máy chủ. Vui lòng kiểm tra lại internet trên thiết bị của bạn.",
            new UIAlertDialog.ShowOptions
            {
                CloseText = "Đồng ý",
                OnClick = () =>
                {
                    Application.Quit();
                }
            });

            yield break;
        }

        yield return DownloadLessonsResources();
        yield return DownloadAssetControls();
        // Hides the bar once every queued download has been attempted.
        sliderContainer.SetActive(false);
        OnUpdateAssetsCompleted();
    }

    /// <summary>
    /// Registers every .ogg, .wav or .mod file in the extracted audio folder with the app manager,
    /// then shuffles the list; a missing folder skips both steps.
    /// </summary>
    void LoadAudioAssetControls()
    {
        UnityEngine.Debug.Log("Nạp tài nguyên asset control Audio");
        var folderInfo = new DirectoryInfo(AppConstants.ExtracAudioDir);
        if (!folderInfo.Exists) return;
        var files = folderInfo.GetFiles()
                           .Where(x => !string.IsNullOrEmpty(x.Extension) && Regex.IsMatch(x.Extension, @"\.(ogg|wav|mod)$", RegexOptions.IgnoreCase))
                           .ToList();
        foreach (var file in files)
        {
            Singleton<AppManager>.Instance.AddBackgroundAudioClip(file.FullName);
        }
        Singleton<AppManager>.Instance.ShuffleBackgroundAudioClip();
        UnityEngine.Debug.Log("Đã nạp tài nguyên asset control Audio");
    }

    /// <summary>
    /// Registers every .png file in the extracted background folder as a background sprite; a
    /// missing folder is skipped.
    /// </summary>
    void LoadBgAssetControls()
    {
        UnityEngine.Debug.Log("Nạp tài nguyên asset control BG");
        var folderInfo = new DirectoryInfo(AppConstants.ExtracBackgroundDir);
        if (!folderInfo.Exists) return;

        var files = folderInfo.GetFiles()
                           .Where(x => !string.IsNullOrEmpty(x.Extension) && Regex.IsMatch(x.Extension, @"\.(png)$", RegexOptions.IgnoreCase))
                           .ToList();
        foreach (var file in files)
        {
            Singleton<AppManager>.Instance.AddBackgroundSprite(file.FullName);
        }
        UnityEngine.Debug.Log("Đã nạp tài nguyên asset control BG");
    }

    /// <summary>
    /// Shared end of every asset path. It loads whatever asset controls are on disk, including ones
    /// extracted on earlier runs, loads the dialog assets, then switches scene after a half-second
    /// Invoke.
    /// </summary>
    void OnUpdateAssetsCompleted()
    {
        messageLabel.text = "Đang nạp tài nguyên...";
        LoadAudioAssetControls();
        LoadBgAssetControls();
        Singleton<DialogManager>.Instance.LoadAssets();
        
        messageLabel.text = "Đang khởi tạo ứng dụng...";
        Invoke(nameof(LoadSignInScene), 0.5f);
    }

    /// <summary>
    /// One queued download. AssetKey serves both as the saved-version key and the progress key, and
    /// Size is the server's expected byte count that feeds the progress total.
    /// </summary>
    class UpdateAsset
    {
        public string AssetKey { get; set; }
        public string Url { get; set; }
        public string Version { get; set; }
        public long Size { get; set; }
    }
}
