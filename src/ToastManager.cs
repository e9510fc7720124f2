/*
 * Shows one toast message at a time: Show spawns the prefab under the container, sizes it to the
 * text, and starts a coroutine that destroys it after the given or default duration. A newer Show
 * destroys any toast still on screen first.
 */
using System.Collections;

using TMPro;

using UnityEngine;

public class ToastManager : Singleton<ToastManager>
{
    public Transform container;
    public GameObject toastPrefab;
    public float duration;

    private GameObject _currentToast;

    void Start()
    {
        // Falls back to 3 seconds when the inspector value is zero or negative.
        if (duration <= 0) duration = 3f;
    }

    public void Show(string message, float? duration = null)
    {
        if (!toastPrefab || !container)
        {
            Debug.LogWarning("ToastManager: Prefab hoặc Container chưa được gán!");
            return;
        }

        if (_currentToast)
        {
            Destroy(_currentToast);
            _currentToast = null;
        }

        var go = Instantiate(toastPrefab, container);
        var text = go.GetComponentInChildren<TextMeshProUGUI>();
        if (!text)
        {
            Destroy(go);
            return;
        }

        text.text = message;

        var rect = go.GetComponent<RectTransform>();
        // Width is the text's preferred width plus 40 units of padding; height stays 100.
        rect.sizeDelta = new Vector2(text.preferredWidth + 40, 100);

        go.SetActive(true);
        _currentToast = go;
        StartCoroutine(DestroyToast(go, duration ?? this.duration));
    }

    IEnumerator DestroyToast(GameObject toast, float duration)
    {
        yield return new WaitForSeconds(duration);
        if (!toast)
        {
            yield break;
        }

        // Keeps an older toast's timer from clearing the reference to a newer toast.
        if (toast == _currentToast)
        {
            _currentToast = null;
        }

        Destroy(toast);
    }
}
