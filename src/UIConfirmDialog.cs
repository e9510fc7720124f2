/*
 * Shows a yes/no dialog: Show fills the message, optional labels and callback, and either button
 * hides the dialog, passes true or false to the callback, then destroys it. Each instance is
 * therefore used once.
 */
using System;
using TMPro;
using UnityEngine;

public class UIConfirmDialog : MonoBehaviour
{
    public TMP_Text title;
    public TMP_Text message;
    public TMP_Text buttonYesLabel;
    public TMP_Text buttonNoLabel;

    private Action<bool> _action;

    public class ShowOptions
    {
        public string Title { set; get;}
        public string Message { set; get;}
        public string YesText { set; get;}
        public string NoText { set; get;}
        public Action<bool> OnClick { set; get;}
    }

    /// <summary>
    /// Empty or null option strings keep the labels' existing text. Null options show only the
    /// message and set no callback.
    /// </summary>
    public void Show(string message, ShowOptions options )
    {
        this.message.text = message ;
        if(options == null) {
        gameObject.SetActive(true);
            return;
        }
       if(!string.IsNullOrEmpty(options.Title)) {
            title.text = options.Title;
        }
        if(!string.IsNullOrEmpty(options.YesText)) {
            buttonYesLabel.text = options.YesText;
        }
       if(!string.IsNullOrEmpty(options.NoText)) {
            buttonNoLabel.text = options.NoText;
        }
        _action = options.OnClick;
        gameObject.SetActive(true);
    }

    public void OnYesClick()
    {
        HandleClick(true);
    }

    public void OnNoClick()
    {
        HandleClick(false);
    }

    /// <summary>
    /// Both buttons end here, so the callback runs once with the chosen answer before the dialog is
    /// destroyed.
    /// </summary>
    private void HandleClick(bool yes)
    {
         gameObject.SetActive(false);
        _action?.Invoke(yes);
        Destroy(gameObject);

    }
}
