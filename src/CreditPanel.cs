/*
 * Shows a credits prefab chosen by Addressable reference, loading it once, caching both the prefab
 * and its instance by runtime key, and reusing the instance on later enables. After a component is
 * shown, a three-second delay arms keyboard input that moves the lesson to its next part. A failed
 * load or instantiate skips straight to the next part. Load handles are released and instances
 * destroyed only in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

public class CreditPanel : MonoBehaviour
{
    /// <summary>
    /// Every load handle started here is kept so ReleaseAssets can release it.
    /// </summary>
    private readonly List<AsyncOperationHandle<GameObject>> _handles = new List<AsyncOperationHandle<GameObject>>();
    public AssetReferenceGameObject preSchoolAssetRef;
    public AssetReferenceGameObject juniorSchoolAssetRef;
    public AssetReferenceGameObject majorSchoolAssetRef;

    /// <summary>
    /// Loaded prefabs by runtime key, so a later enable can instantiate without loading again.
    /// </summary>
    private Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
    /// <summary>
    /// One spawned instance per runtime key; re-enabling shows it again instead of creating a new
    /// one.
    /// </summary>
    private readonly Dictionary<string, GameObject> _components = new Dictionary<string, GameObject>();
    private bool _onCompleted;

    private void OnDestroy()
    {
	    ReleaseAssets();
    }

    private void ReleaseAssets()
    {
	    foreach (var handle in _handles)
	    {
		    if (handle.IsValid()) Addressables.Release(handle);
	    }

	    foreach (var component in _components.Values)
	    {
		    if (!component.IsDestroyed()) Destroy(component);
	    }
    }

    public void SetActive(bool active)
    {
	    gameObject.SetActive(active);
    }

    private void OnEnable()
    {
        foreach (var value in _components.Values)
        {
            value.SetActive(false);
        }
        // Input is disarmed on each enable and rearmed only by DelayNext after a component is
        // shown.
        _onCompleted = false;
        var lesson = StudyManager.Instance.Lesson;
        var lessonGrade = GradeRepository.Instance.FindOneById(lesson.grade_id);

        // The junior-school reference is the one used here; its runtime key names both cache
        // entries.
        var assetRef = juniorSchoolAssetRef;
        var key = assetRef.RuntimeKey.ToString();
        Debug.Log("Grade ID: " + key);
        
        if (_components.TryGetValue(key, out var component))
        {
	        component.SetActive(true);
	        // Stopping older coroutines keeps an earlier DelayNext from arming input too soon.
	        StopAllCoroutines();
	        StartCoroutine(DelayNext());
        }
        else
        {
	        if (_prefabs.TryGetValue(key, out var prefab))
	        {
		        CreateComponent(key, prefab);
	        }
	        else
	        {
		        var handle = Addressables.LoadAssetAsync<GameObject>(assetRef);
		        handle.Completed += handle =>
		        {
			        if (handle.Status != AsyncOperationStatus.Succeeded)
			        {
				        LessonScene.Instance.NextPart();
				        return;
			        }
			        // A second load of the same key ends here: the first one has made the component.
			        if (_prefabs.ContainsKey(key)) return;
			        _prefabs.Add(key, handle.Result);
			        CreateComponent(key, handle.Result);
		        };
		        _handles.Add(handle);
	        }
        }
    }

    private void CreateComponent(string key, GameObject prefab)
    {
	    var go = Instantiate(prefab, transform);
	    if (!go)
	    {
		    LessonScene.Instance.NextPart();
		    return;
	    }
	    if (!_components.ContainsKey(key)) _components.Add(key, go);
	    go.SetActive(true);
	    StopAllCoroutines();
	    StartCoroutine(DelayNext());
    }

    public IEnumerator DelayNext()
    {
        yield return new WaitForSeconds(3);
        _onCompleted = true;
    }

    void Update()
    {
	    if (_onCompleted)
	    {
            // Page Down acts on key release, while Right Arrow and Return act on press.
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyUp(KeyCode.PageDown))
                LessonScene.Instance.NextPart();
	    }
    }
}
