/*
 * Wraps the TMP_Dropdown on the same object, mapping each dropdown index to an Option and
 * remembering the selected Option's value. SetOptions rebuilds the list and keeps the earlier
 * selection when its value is still present, otherwise picking the first option. Changes made in
 * the dropdown reach OnChange once Start has hooked the listener. SetValue picks an option by
 * value, and GetValue casts the stored value back.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class UISelect : MonoBehaviour
{
    public class Option
    {
        public object Value { get; set; }
        public string Label { get; set; }
    }

    public UnityEvent<Option> OnChange;

    private TMP_Dropdown _dropdown;
    private List<Option> _options;
    private object _selectedValue;

    private void Start()
    {
        _dropdown = gameObject.GetComponent<TMP_Dropdown>();

        if (_dropdown == null)
        {
            Debug.Log("Cannot find TMP_Dropdown.");
            return;
        }

        _dropdown.onValueChanged.AddListener(OnValueChanged);
    }

    private void OnDestroy()
    {
        TryGetDropdown()?.onValueChanged.RemoveAllListeners();
    }

    private void OnValueChanged(int index)
    {
        // An index with no matching option clears the selection and reports null.
        if (_options == null || _options.Count == 0 || index < 0 || index >= _options.Count)
        {
            _selectedValue = null;

            OnChange?.Invoke(null);
            return;
        }

        var value = _options[index];

        _selectedValue = value.Value;
        OnChange?.Invoke(value);
    }

    /// <summary>
    /// The dropdown is fetched lazily so that SetOptions can run before Start.
    /// </summary>
    private TMP_Dropdown TryGetDropdown()
    {
        if (_dropdown is null)
        {
            _dropdown = gameObject.GetComponent<TMP_Dropdown>();
        }

        return _dropdown;
    }

    public void SetOptions(List<Option> options)
    {
        if (TryGetDropdown() == null)
        {
            Debug.Log("No dropdown");
            return;
        }

        _options = options;

        _dropdown.ClearOptions();

        if (options == null || options.Count == 0)
        {
            _selectedValue = null;
            return;
        }

        _dropdown.AddOptions(options.Select(x => x.Label).ToList());

        if (_selectedValue != null)
        {
            // For example, a previous value of 5 with new option values 3, 5 and 7 selects index
            // 1.
            var valueOption = _options.FirstOrDefault(x => Equals(x.Value, _selectedValue));

            if (valueOption != null)
            {
                _dropdown.value = _options.IndexOf(valueOption);
                _dropdown.RefreshShownValue();

                return;
            }
        }

        _selectedValue = _options[0].Value;
        _dropdown.value = 0;
        _dropdown.RefreshShownValue();
    }

    private void SetDefaultValue()
    {
        if (_options == null || _options.Count == 0)
        {
            _selectedValue = null;
            return;
        }

        _selectedValue = _options[0].Value;
        _dropdown.value = 0;
    }

    public void SetValue(object value)
    {
        // This checks the field directly, so the method does nothing until Start or SetOptions has
        // fetched the dropdown.
        if (_dropdown == null)
        {
            return;
        }

        if (value == null)
        {
            SetDefaultValue();
            return;
        }

        var valueType = value.GetType();
        // Each option value is converted to the argument's type before comparing, so options
        // holding int 2 match SetValue("2"). Values that cannot be converted count as no match.
        // With no match or a null argument, the first option is chosen.
        var matchedOption = _options.FirstOrDefault(x =>
        {
            try
            {
                return System.Convert.ChangeType(x.Value, valueType).Equals(value);
            }
            catch
            {
                return false;
            }
        });

        if (matchedOption == null)
        {
            SetDefaultValue();
            return;
        }

        _selectedValue = matchedOption.Value;

        _dropdown.value = _options.IndexOf(matchedOption);
    }

    public T GetValue<T>()
    {
        if (_selectedValue == null)
        {
            return default;
        }

        // This unboxes value types, so T must match the stored type exactly; an int read as
        // GetValue<long> throws InvalidCastException.
        return (T)_selectedValue;
    }
}
