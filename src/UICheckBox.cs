/*
 * Draws a checkbox as two sprites on a button's Image, toggled by that button or by a Button on
 * the label. Awake caches the Image and the label Button before Start wires the clicks and draws
 * the initial state. A click flips IsChecked, notifies OnChange, then redraws. IsDisabled blocks
 * clicks but not SetChecked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UICheckBox : MonoBehaviour
{
    public bool IsChecked = false;
    public bool IsDisabled = false;
    public Button CheckButton;
    public TMP_Text Label;
    public Sprite CheckedIcon;
    public Sprite UnCheckIcon;
    public UnityEvent<bool> OnChange;
    private Button _labelButton;
    private Image _checkButtonImage;
    private void Awake()
    {
        if (CheckButton != null)
        {
            _checkButtonImage = CheckButton.GetComponent<Image>();
        }
        if (Label != null)
        {
            _labelButton = Label.GetComponent<Button>();
        }
    }
    void Start()
    {
        if (CheckButton != null)
        {
            CheckButton.onClick.AddListener(OnButtonClick);
        }
        if (_labelButton != null)
        {
            _labelButton.onClick.AddListener(OnButtonClick);
        }
        UpdateUI();
    }
    void OnDestroy()
    {
        if (CheckButton != null)
        {
            CheckButton.onClick.RemoveAllListeners();
        }
        if (_labelButton != null)
        {
            _labelButton.onClick.RemoveAllListeners();
        }
    }
    /// <summary>
    /// OnChange listeners see the new value before the icon redraws.
    /// </summary>
    public void OnButtonClick()
    {
        if (IsDisabled)
        {
            return;
        }
        IsChecked = !IsChecked;
        OnChange?.Invoke(IsChecked);
        UpdateUI();
    }
    /// <summary>
    /// Without a checkbox Image nothing is drawn. Disabled boxes render at 40 % opacity.
    /// </summary>
    private void UpdateUI()
    {
        if (_checkButtonImage == null)
        {
            return;
        }
        _checkButtonImage.sprite = IsChecked ? CheckedIcon : UnCheckIcon;
        // opacity
        Color color = _checkButtonImage.color;
        color.a = IsDisabled ? 0.4f : 1f;
        _checkButtonImage.color = color;
    }
    /// <summary>
    /// Changes state programmatically without raising OnChange, and ignores IsDisabled.
    /// </summary>
    public void SetChecked(bool isChecked)
    {
        IsChecked = isChecked;
        UpdateUI();
    }
}
