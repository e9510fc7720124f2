using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EffectGradientTween : MonoBehaviour
{
    public Gradient colorTween;

    public float time;

    public int loop;
    public UnityEvent onFinish;

    protected Color cacheColor;

    protected float currentColor;
    protected Graphic skin;
    protected Tween _tween;

    [ContextMenu("Execute")]
    public void startTween()
    {
        // A tween still running is dropped and its colour restored before the colour is read again.
        if (_tween != null)
        {
            _tween.Kill();
            skin.color = cacheColor;
        }
        skin = GetComponent<Graphic>();
        cacheColor = GetComponent<Graphic>().color;
        currentColor = 0f;
        // Total time is split across loops, e.g. time 2 and loop 4 give 0.5 s per pass. With loop
        // -1 (endless) or 0 (one pass) each pass takes the full time.
        _tween = DOTween.To(() => currentColor, x => currentColor = x, 1, loop > 0 ? time / loop : time).OnUpdate(() =>
          {
              skin.color = colorTween.Evaluate(currentColor);
          }).SetLoops(loop).OnComplete(() =>
          {
              // Restores the colour read at start.
              skin.color = cacheColor;
              onFinish.Invoke();
              _tween = null;
          });
    }


    /// <summary>
    /// Acts only while a tween runs; it restores the colour and still raises onFinish.
    /// </summary>
    public void stopTween()
    {
        if (_tween != null)
        {
            _tween.Kill();
            _tween = null;
            skin.color = cacheColor;
            onFinish.Invoke();
        }
    }
}
