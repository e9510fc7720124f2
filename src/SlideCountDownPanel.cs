/*
 * Shows a minutes:seconds countdown that ticks once a second in a coroutine. SetCountdownTime
 * loads the seconds and Resume starts ticking. Enabling or disabling the object resumes or pauses
 * it, so the count survives the panel being hidden.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SlideCountDownPanel: MonoBehaviour
{
    public Text text;

    private int _totalSeconds = 0;
    private bool _isRunning = false;
    private Color _cachedColor;
    private Coroutine _tickRoutine;

    private void Awake()
    {
        _cachedColor = text.color;
    }

    private void OnDestroy()
    {
        if (_isRunning)
        {
            StopCoroutine(OnTick());
        }
        _isRunning = false;
    }

    private void OnEnable()
    {
        if (_totalSeconds > 0)
        {
            Resume();
        }
    }

    private void OnDisable()
    {
        if (_isRunning)
        {
            Pause();
        }
    }

    public void  SetCountdownTime(int time)
    {
        // Negative times clamp to 0. The text is not refreshed here, only after the first tick.
        _totalSeconds = Mathf.Max(0,time);
    }

    public void Pause()
    {
        _isRunning = false;
        if(_tickRoutine != null)
        {
            StopCoroutine(_tickRoutine);
            _tickRoutine = null;
        }
    }

    public void Resume()
    {
        // Prevents a second coroutine from decrementing the same counter.
        if(_isRunning)return;

        _isRunning = true;
        _tickRoutine = StartCoroutine(OnTick());
    }

    public void Reset()
    {
        _totalSeconds = 0;
        Pause();
    }

    IEnumerator OnTick()
    {
        // The first tick waits a full second, so a 90-second count shows 01:29 after one second.
        // At zero the loop ends and the display reads 00:00.
        while(_isRunning)
        {
            yield return new WaitForSeconds(1f);
            _totalSeconds--;
            UpdateUI();
            
            if(_totalSeconds <= 0)
            {
                _isRunning = false;
                _totalSeconds = 0;
            }
        }
        StopCoroutine(OnTick());
    }
    
    void UpdateUI()
    {
        int m = _totalSeconds / 60;
        int s = _totalSeconds % 60;

        text.text = string.Format("{0:D2}:{1:D2}", m, s);
    }
}
