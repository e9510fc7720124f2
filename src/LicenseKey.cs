/*
 * Treats a row of input boxes as one license key. Focus moves forward when a box gets text and
 * back when a box is cleared, and the texts of all boxes are joined when the key is read.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LicenseKey : MonoBehaviour
{
    public List<TMP_InputField> inputFields;

    public void OnTextChange(TMP_InputField inputField)
    {
        var index = inputFields.IndexOf(inputField);
        // Whitespace-only text counts as empty, so the focus moves back.
        int nextIndex = !StringUtil.IsNullOrEmpty(inputField.text.SmartTrim()) ? index + 1 : index - 1;
        // The range check keeps focus still at either end. For example, typing in the last box
        // gives an index one past the end, so focus stays there.
        if (nextIndex >= 0 && nextIndex < inputFields.Count)
        {
            inputFields[nextIndex].Select();
            inputFields[nextIndex].ActivateInputField();
        }
    }

    public string GetText()
    {
        return string.Join("", inputFields.Select(x => x.text).ToList()).SmartTrim();
    }

    public void Reset()
    {
        foreach (var inputField in inputFields)
        {
            inputField.text = "";
        }

        inputFields[0].Select();
        inputFields[0].ActivateInputField();
    }
}
