/*
 * Plays the shared tap sound whenever the sibling Button is clicked. The listener is registered at
 * start and removed on destroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIButton : MonoBehaviour
{
    private Button _button;
    void Start()
    {
        _button = GetComponent<Button>();
        if (_button)
        {
            _button.onClick.AddListener(OnClick);
        }
    }

    void OnDestroy()
    {
        if (_button)
        {
            _button.onClick.RemoveListener(OnClick);
        }
    }
    void OnClick()
    {
        Singleton<AudioManager>.Instance.PlayTapSound();
    }
}
