using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A popup that scales in when shown and out when closed; onStartClose is raised as the close
/// begins, before the popup is hidden.
/// </summary>
public class UIElement : MonoBehaviour
{
    public float duration = 0.25f;
    public UnityEvent onStartClose;

    public void Show()
    {
        DOTween.Kill(this);
        gameObject.SetActive(true);
        transform.localScale = Vector3.zero;
        transform.DOScale(1f, duration).SetId(this);
    }

    public void Close()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        onStartClose?.Invoke();
        DOTween.Kill(this);
        transform.DOScale(0f, duration).SetId(this).OnComplete(() => gameObject.SetActive(false));
    }
}
