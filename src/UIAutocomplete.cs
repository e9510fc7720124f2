/*
 * Turns a child TMP input field into an autocomplete box. Typing is debounced and reported through
 * onTextChanged, and the listener answers by passing suggestions to SetOptions, which builds rows
 * in a dropdown cloned from the child "Template". Clicking a row writes its text back into the
 * input, raises onSelected and empties the dropdown. Awake must find "Input", "Template" and
 * "Template/Viewport/Content/Item", since later methods use what it caches without checking.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class UIAutocomplete : MonoBehaviour
{
    public float debounceTime = 0.3f;

    public UnityEvent<UIAutocomplete, string> onTextChanged;

    public UnityEvent onInputSelected;

    public UnityEvent<string> onSelected;

    private Canvas _canvas;
    private Camera _camera;
    private TMP_InputField _inputField;
    private GameObject _itemPrefrab;
    private Transform _contentTransform;
    private GameObject _dropdown;
    private Coroutine _decounceCoroutine;
    private List<GameObject> _items = new ();

    /// <summary>
    /// Vertical padding, the Content height minus one Item height in the template; half of it goes
    /// above the first row and half below the last.
    /// </summary>
    private float _spacing;
    /// <summary>
    /// The template's own height, used as the cap on the dropdown's visible height.
    /// </summary>
    private float _maxHeight;
    /// <summary>
    /// Set only by OnItemClicked, so that the text it writes into the input is not reported back as
    /// typing.
    /// </summary>
    private bool _disableTextChanged;

    void Awake()
    {
        var input = transform.Find("Input");
        if (input)
        {
            _inputField = input.GetComponent<TMP_InputField>();
        }

        var template = transform.Find("Template");
        if (!template)
        {
            Debug.Log("Không tìm thấy GameObject Template.");
            return;
        }

        var templateGO = template.gameObject;
        _maxHeight = templateGO.GetComponent<RectTransform>().rect.height;
        // The visible dropdown is a clone, while rows are later copied from the Item inside the
        // original template.
        _dropdown = Object.Instantiate(templateGO, transform);
        var contentCT = _dropdown.transform.Find("Viewport/Content");
        if (!contentCT)
        {
            Debug.Log("Không tìm thấy GameObject Template/Viewport/Content.");
            return;
        }
        _contentTransform = contentCT;

        var item = template.Find("Viewport/Content/Item");
        if (!item)
        {
            Debug.Log("Không tìm thấy GameObject Template/Viewport/Content/Item.");
            return;
        }
        _itemPrefrab = item.gameObject;
        _spacing = _contentTransform.GetComponent<RectTransform>().rect.height - _itemPrefrab.GetComponent<RectTransform>().rect.height;

        if (_inputField)
        {
            _inputField.onValueChanged.AddListener(OnTextChanged);
            _inputField.onSelect.AddListener(OnInputSelected);
        }

        // Only non-overlay canvases need a camera for pointer-to-rect conversion. Overlay canvases
        // leave _camera null, which is what RectTransformUtility expects for them.
        _canvas = _dropdown.GetComponentInParent<Canvas>();
        if(_canvas.renderMode != RenderMode.ScreenSpaceOverlay) {
            _camera = _canvas.worldCamera;
        }
    }

    void OnDestroy()
    {
        if (!_inputField)
        {
            return;
        }
        // This removes every listener on the input field, including any attached elsewhere, not
        // just the two added in Awake.
        _inputField.onValueChanged.RemoveAllListeners();
        _inputField.onSelect.RemoveAllListeners();
    }

    void OnTextChanged(string text)
    {
        if (_disableTextChanged)
        {
            _disableTextChanged = false;
            return;
        }
        // Each keystroke cancels the pending report. With debounceTime 0.3, typing "a" and then
        // "ab" 0.1 s apart reports only "ab", 0.3 s after the last key.
        if (_decounceCoroutine != null) StopCoroutine(_decounceCoroutine);
        _decounceCoroutine = StartCoroutine(InvokeTextChanged(text));
    }

    IEnumerator InvokeTextChanged(string text)
    {
        yield return new WaitForSeconds(debounceTime);
        onTextChanged?.Invoke(this, text);
    }


    void ClearOptions(bool hideDropdown = true)
    {
        if (hideDropdown && _dropdown.activeInHierarchy)
        {
            _dropdown.SetActive(false);
        }
        // Walks backwards over the children and drops each toggle's listeners before destroying
        // its row, so a dying row cannot fire OnItemClicked.
        for (int i = _contentTransform.childCount - 1; i >= 0; i--)
        {
            var child = _contentTransform.GetChild(i).gameObject;
            var toggle = child.GetComponent<Toggle>();
            if (toggle)
            {
                toggle.onValueChanged.RemoveAllListeners();
            }
            Destroy(child);
        }
        _items.Clear();
    }

    public void SetOptions(List<string> options)
    {
        // Keeps the dropdown's visibility here; the last line decides it from the new row count.
        ClearOptions(false);
        float newContentHeight = _spacing;
        // Example: Content 60 and Item 40 give a spacing of 20. The first row then sits at y =
        // -10, and three rows make the content 20 + 120 = 140 high, with the dropdown sized
        // min(_maxHeight, 140).
        float yPos = -(_spacing / 2);
        for (int i = 0; i < options.Count; i++)
        {
            string option = options[i];
            GameObject newItem = Object.Instantiate(_itemPrefrab, _contentTransform, false);
            // The dropdown may be hidden while the rows are made, so inactive labels count too.
            TMP_Text itemLabel = newItem.GetComponentInChildren<TMP_Text>(true);
            if (itemLabel != null)
            {
                itemLabel.text = option;
            }
            Toggle toggle = newItem.GetComponent<Toggle>();
            if (!toggle) toggle = newItem.AddComponent<Toggle>();
            // A lambda capturing i directly would share the one loop variable and see its final
            // value, so a per-iteration copy is taken. The listener ignores the toggle state, so
            // any change selects the row.
            int capturedIndex = i;
            toggle.onValueChanged.AddListener((@checked) =>
            {
                OnItemClicked(capturedIndex, option);
            });
            RectTransform itemRect = newItem.GetComponent<RectTransform>();
            newContentHeight += itemRect.rect.height;
            // Top-stretch anchors with a top-left pivot make the negative yPos stack rows downward
            // from the top of Content.
            itemRect.anchorMin = new Vector2(0f, 1f);
            itemRect.anchorMax = new Vector2(1f, 1f);
            itemRect.pivot = new Vector2(0f, 1f);
            Vector2 position = itemRect.anchoredPosition;
            position.y = yPos;
            itemRect.anchoredPosition = position;
            yPos -= itemRect.rect.height;
            _items.Add(newItem);
        }
        // content size
        RectTransform contentRect = _contentTransform.GetComponent<RectTransform>();
        Vector2 contentSizeDelta = contentRect.sizeDelta;
        contentSizeDelta.y = newContentHeight;
        contentRect.sizeDelta = contentSizeDelta;
        // Dropdown size
        RectTransform dropdownRect = _dropdown.GetComponent<RectTransform>();
        Vector2 dropdownSizeDelta = dropdownRect.sizeDelta;
        dropdownSizeDelta.y = _maxHeight < newContentHeight ? _maxHeight : newContentHeight;
        dropdownRect.sizeDelta = dropdownSizeDelta;
        _dropdown.SetActive(_items.Count > 0);
    }

    void OnItemClicked(int index, string text)
    {
        // Clearing first also hides the dropdown before the input text changes.
        ClearOptions();
        // Set before the assignment, since setting the text raises onValueChanged; the same text
        // raises nothing, so nothing is swallowed then.
        _disableTextChanged = _inputField.text != text;
        _inputField.text = text;
        onSelected?.Invoke(text);
    }

    void OnInputSelected(string text) {
        onInputSelected?.Invoke();
    }

    public string SelectedText
    {

        get { return _inputField.text;  }
        set { _inputField.text = value; }
    }

    public void SelectInput() {
        _inputField.Select();
        _inputField.ActivateInputField();
    }

    bool IsControl(RectTransform rect)
    {
        Vector2 localPosition;
        // Converts the mouse position into the rect's local space and tests it against the rect's
        // bounds.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, Input.mousePosition, _camera, out localPosition);
        return rect.rect.Contains(localPosition);
    }

    void Update()
    {
        // While the dropdown is open, frames without a left-button press stop here. Otherwise, a
        // pointer over the input or the dropdown keeps the current state, and anything else hides
        // the dropdown.
        if (!Input.GetMouseButtonDown(0) && _dropdown.activeInHierarchy)
        {
            return;
        }
        if (IsControl(_inputField.GetComponent<RectTransform>()) || IsControl(_dropdown.GetComponent<RectTransform>()))
        {
            return;
        }
        //Close UI
        _dropdown.SetActive(false);
    }
}
