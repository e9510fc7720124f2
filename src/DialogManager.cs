/*
 * Creates dialogs as children of container from assigned prefabs and returns their components. The
 * alert, confirm, loading and progress prefabs are set directly. The three lesson prefabs are
 * loaded asynchronously by LoadAssets, whose handles are kept and released in OnDestroy.
 * ShowLesson chooses among those by the school level held by StudyManager, so
 * StudyManager.PlayLesson must set it first and the loads must have finished. Each Show method
 * logs and returns early when a prefab, the container or the expected component is missing, and it
 * destroys the new instance in the last case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class DialogManager : Singleton<DialogManager>
{
    public Transform container;
    public GameObject alertRefab;
    public GameObject confirmRefab;
    public GameObject loadingRefab;
    public GameObject progressRefab;
    public AssetReferenceT<GameObject> juniorLessonAssetRef;
    public AssetReferenceT<GameObject> majorLessonAssetRef;
    public AssetReferenceT<GameObject> preschoolLessonAssetRef;
    GameObject _juniorLessonRefab;
    GameObject _majorLessonRefab;
    GameObject _preschoolLessonRefab;
    /// <summary>
    /// Every started load is added, including ones that later fail, so OnDestroy releases them all.
    /// </summary>
    List<AsyncOperationHandle<GameObject>> _gameAssetHandles = new List<AsyncOperationHandle<GameObject>>();

    void OnDestroy()
    {
        foreach (AsyncOperationHandle<GameObject> handle in _gameAssetHandles)
        {
            if(handle.IsValid())
            {
                Addressables.Release(handle);
            }
        }
    }

    public void LoadAssets()
    {
        // The catch only sees exceptions thrown while starting the loads; a failed asynchronous
        // load just leaves its prefab field null.
        try
        {
            LoadDialogPrefab(juniorLessonAssetRef, (prefab) => {
                 _juniorLessonRefab = prefab;
             });
            LoadDialogPrefab(majorLessonAssetRef, (prefab) => {
                 _majorLessonRefab = prefab;
             });
            LoadDialogPrefab(preschoolLessonAssetRef, (prefab) => {
                 _preschoolLessonRefab = prefab;
             });
        }
        catch (Exception exception)
        {
            Debug.Log("Load dialog asset thất bại: " + exception);
        }
    }

    void LoadDialogPrefab(AssetReferenceT<GameObject> assetRef, Action<GameObject> callback)
    {
        // A null or invalid reference starts no load and leaves its field null.
        if (assetRef == null || !assetRef.RuntimeKeyIsValid()) return;
        AsyncOperationHandle<GameObject> handle = Addressables.LoadAssetAsync<GameObject>(assetRef);
        handle.Completed += (h) => {
            // The callback runs only on success, so a failed load never overwrites a field.
            if (h.Status == AsyncOperationStatus.Succeeded)
                callback(h.Result);
        };
        _gameAssetHandles.Add(handle);
    }

    public void ShowAlert(string message, UIAlertDialog.ShowOptions options = null)
    {
        if (alertRefab == null || container == null)
        {
            Debug.LogWarning("DialogManager: AlertPrefab hoặc Container chưa được gán!");
            return;
        }

        // Each call instantiates a new copy, so several dialogs can be open at once.
        GameObject alertObject = Instantiate(alertRefab, container);
        UIAlertDialog alertDialog = alertObject.GetComponent<UIAlertDialog>();
        if (alertDialog == null)
        {
            Debug.LogWarning("DialogManager: Không tìm thấy UIAlertDialog component từ prefab!");
            Destroy(alertObject);
            return;
        }
        alertDialog.Show(message, options);
    }

    public void ShowConfirm(string message, UIConfirmDialog.ShowOptions options = null)
    {
        if (confirmRefab == null || container == null)
        {
            Debug.LogWarning("DialogManager: ConfirmPrefab hoặc Container chưa được gán!");
            return;
        }

        GameObject confirmObject = Instantiate(confirmRefab, container);
        UIConfirmDialog confirmDialog = confirmObject.GetComponent<UIConfirmDialog>();
        if (confirmDialog == null)
        {
            Debug.LogWarning("DialogManager: Không tìm thấy UIConfirmDialog component từ prefab!");
            Destroy(confirmObject);
            return;
        }
        confirmDialog.Show(message, options);
    }

    public UILoadingDialog ShowLoading(string message, UILoadingDialog.ShowOptions options = null)
    {
        if (loadingRefab == null || container == null)
        {
            Debug.LogWarning("DialogManager: LoadingPrefab hoặc Container chưa được gán!");
            return null;
        }

        GameObject loadingObject = Instantiate(loadingRefab, container);
        UILoadingDialog loadingDialog = loadingObject.GetComponent<UILoadingDialog>();
        if (loadingDialog == null)
        {
            Debug.LogWarning("DialogManager: Không tìm thấy UILoadingDialog component từ prefab!");
            Destroy(loadingObject);
            return null;
        }
        // Returns whatever Show returns, which callers use to control and dismiss the dialog.
        return loadingDialog.Show(message, options);
    }

    public UIProgressDialog ShowProgress(UIProgressDialog.ShowOptions options = null)
    {
        if (progressRefab == null || container == null)
        {
            Debug.LogWarning("DialogManager: ProgressPrefab hoặc Container chưa được gán!");
            return null;
        }

        GameObject progressObject = Instantiate(progressRefab, container);
        UIProgressDialog progressDialog = progressObject.GetComponent<UIProgressDialog>();
        if (progressDialog == null)
        {
            Debug.LogWarning("DialogManager: Không tìm thấy UIProgressDialog component từ prefab!");
            Destroy(progressObject);
            return null;
        }
        return progressDialog.Show(options);
    }

    public UILessonDialog ShowLesson(Lesson lesson, Grade grade, UILessonDialog.Options options)
    {
        if (container == null)
        {
            Debug.LogWarning("DialogManager: Container chưa được gán!");
            return null;
        }

        SchoolLevel schoolLevel = StudyManager.Instance.SchoolLevel;
        GameObject lessonRefab = null;
        // A null school level gives a null id and falls through to default.
        switch (schoolLevel?.id)
        {
            case 1:
                lessonRefab = _juniorLessonRefab;
                break;
            case 3:
                lessonRefab = _preschoolLessonRefab;
                break;
            default:
                // For ids other than 1 and 3, a name containing "mầm non" in any letter case
                // selects the preschool prefab. Anything else, including no school level at all,
                // selects the major prefab.
                if (schoolLevel?.name.Contains("mầm non", StringComparison.OrdinalIgnoreCase) == true) {
                    lessonRefab = _preschoolLessonRefab;
                }
                else {
                    lessonRefab = _majorLessonRefab;
                }
                break;
        }

        // Null when the chosen prefab's Addressables load has not finished yet or has failed.
        if (lessonRefab == null)
        {
            Debug.LogWarning("DialogManager: LessonPrefab chưa được gán!");
            return null;
        }

        GameObject lessonObject = Instantiate(lessonRefab, container);
        UILessonDialog lessonDialog = lessonObject.GetComponent<UILessonDialog>();
        if (lessonDialog == null)
        {
            Debug.LogWarning("DialogManager: Không tìm thấy UITieuHocDialog component từ prefab!");
            Destroy(lessonObject);
            return null;
        }
        lessonDialog.Show(lesson, options);

        return lessonDialog;
    }
}
