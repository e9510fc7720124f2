/*
 * Shows a part title and optionally a downloaded background sprite, destroying that sprite when
 * the component is disabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PartTitleComponent : MonoBehaviour
{
    public Text title;

    public Image image;

    private string _defaultText;

    private Sprite _bgSprite;

    void Awake()
    {
        // The text set on the prefab is kept as the default title.
        _defaultText = title.text;
    }

    void OnDisable()
    {
        if (image)
        {
            image.sprite = null;
        }
        if (_bgSprite)
        {
            // The sprite was created by the loader for this component, so it is destroyed here
            // after the image lets go of it.
            Object.Destroy(_bgSprite);
        }
    }

    public void SetTitle(string title)
    {
        this.title.text = title;
    }

    public void SetDefaultTitle(string title)
    {
        // A non-empty prefab text always wins; the passed title is used only when the prefab had
        // none.
        if (StringUtil.IsNullOrEmpty(_defaultText))
        {
            SetTitle(title);
        }
        else
        {
            this.title.text = _defaultText;
        }
    }

    public void SetBackgroundImage(string url)
    {
        if (image)
        {
            StartCoroutine(LoadImageAsync(url));
        }
    }

    public IEnumerator LoadImageAsync(string url)
    {
        AssetUtil.SpriteLoader spriteLoader = new AssetUtil.SpriteLoader(url);
        yield return spriteLoader;
        // On error the image keeps its current sprite.
        if (!spriteLoader.Result.Error)
        {
            _bgSprite = spriteLoader.Sprite;
            image.sprite = _bgSprite;
        }
    }
}
