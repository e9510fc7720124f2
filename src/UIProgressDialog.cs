/*
 * Shows a dialog with a title, a slider progress bar and a message, which the caller updates
 * through SetValue and SetMessage and removes with Dismiss.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIProgressDialog : MonoBehaviour
{
    public class ShowOptions
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    public TMP_Text title;
    public Slider progressBar;
    public TMP_Text message;

    public UIProgressDialog Show(ShowOptions options)
    {
        if (options == null)
        {
            gameObject.SetActive(true);
            return this;
        }

        // Null options or empty fields leave the texts already on the components.
        if (!string.IsNullOrEmpty(options.Title))
        {
            title.text = options.Title;
        }

        if (!string.IsNullOrEmpty(options.Message))
        {
            message.text = options.Message;
        }

        gameObject.SetActive(true);
        return this;
    }

    public void Dismiss()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public void SetMessage(string message)
    {
        this.message.text = message;
    }

    public void SetValue(float value)
    {
        // The slider clamps the value to its own minimum and maximum.
        progressBar.value = value;
    }

    public float GetValue()
    {
        return progressBar.value;
    }
}
