/*
 * Shows a one-button alert: a caller fills the message and optional labels and callback through
 * Show, and the button's click hides the dialog, runs the callback, then destroys it. Each
 * instance is therefore used once.
 */
using System;
using TMPro;
using UnityEngine;

public class UIAlertDialog : MonoBehaviour
{
    public TMP_Text subTitle;
    public TMP_Text title;
    public TMP_Text message;
    public TMP_Text buttonLabel;

    private Action _action;

    public class ShowOptions
    {
        public string SubTitle { set; get;}
        public string Title { set; get;}
        public string Message { set; get;}
        public string CloseText { set; get;}
        public Action OnClick { set; get;}
    }

    /// <summary>
    /// Empty or null option strings keep whatever text the labels already hold. Null options show
    /// only the message and leave the callback unset.
    /// </summary>
    public void Show(string message, ShowOptions options )
    {
        this.message.text = message ;
        if(options == null) {
        gameObject.SetActive(true);
            return;
        }
        if(!string.IsNullOrEmpty(options.SubTitle)) {
            subTitle.text = options.SubTitle;
        }
       if(!string.IsNullOrEmpty(options.Title)) {
            title.text = options.Title;
        }
        if(!string.IsNullOrEmpty(options.CloseText)) {
            buttonLabel.text = options.CloseText;
        }
        _action = options.OnClick;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Hiding before the callback means the callback already sees the dialog closed. The destroy
    /// after it makes the dialog single-use.
    /// </summary>
    public void OnButtonClick()
    {
        gameObject.SetActive(false);
        _action?.Invoke();
        Destroy(gameObject);
    }

}
