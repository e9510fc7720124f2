/*
 * Shows a loading dialog with a message and an optional title and description, and destroys the
 * dialog on Dismiss.
 */
using TMPro;
using UnityEngine;

public class UILoadingDialog : MonoBehaviour
{
    public class ShowOptions
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }


    public TMP_Text title;
    public TMP_Text message;
    public TMP_Text description;

    public UILoadingDialog Show(string message,
                                ShowOptions options)
    {
        this.message.text = message;

        if (options == null)
        {
            gameObject.SetActive(true);
            return this;
        }

        // An empty title or description leaves the text already on the component. The description
        // object is then hidden when its text is blank, but only when options are given.
        if (!string.IsNullOrEmpty(options.Title))
        {
            title.text = options.Title;
        }

        if(!string.IsNullOrEmpty(options.Description))
        {
            description.text = options.Description;
        }

        description.gameObject.SetActive(!string.IsNullOrWhiteSpace(description.text));

        gameObject.SetActive(true);
        return this;
    }

    public void Dismiss()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
