using TMPro;
using UnityEngine;

/// <summary>
/// Only holds a label and its input field; it has no behaviour.
/// </summary>
public class UIFormGroup : MonoBehaviour
{
    public TMP_Text Label;
    public TMP_InputField Input;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
