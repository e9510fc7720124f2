/*
 * Shows the title card for a lesson part and then hands control back to
 * LessonScene.StartContentCoroutine. Show chooses a PartTitleSetting by id and loads its prefab
 * through Addressables. When loading completes, the prefab is instantiated under this panel and
 * given its title and optional background, and the content starts 4 seconds later. When there is
 * no title, no matching setting or no prefab, the content starts immediately. The loaded handle
 * and the instance are released whenever the panel is disabled or destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class PartTitlePanel : MonoBehaviour
{
    [SerializeField]
    public List<PartTitleSetting> settings = new List<PartTitleSetting>();

    /// <summary>
    /// Handle for the title prefab; the IsValid check means that OnDisable followed by OnDestroy
    /// releases it only once.
    /// </summary>
    private AsyncOperationHandle<GameObject> _handle;

    private GameObject _prefab;

    private GameObject _component;

    /// <summary>
    /// Background image URL kept for the custom_sprite setting; it is cleared when the file has an
    /// extension other than .jpg or .png.
    /// </summary>
    private string _url;

    void OnDestroy()
    {
        ReleaseAssets();
    }

    private void ReleaseAssets()
    {
        if (_handle.IsValid())
        {
            Addressables.Release(_handle);
        }
        if (_component && !Unity.VisualScripting.UnityObjectUtility.IsDestroyed(_component))
        {
            Object.Destroy(_component);
        }
    }

    void OnDisable()
    {
        ReleaseAssets();
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    private void SetComponentData(PartTitleSetting setting, string title)
    {
        PartTitleComponent component = _component.GetComponent<PartTitleComponent>();
        if (!component)
        {
            return;
        }
        // overrideText forces the part title; otherwise the prefab's own text is kept if it has
        // any.
        if (setting.overrideText)
        {
            component.SetTitle(title);
        }
        else
        {
            component.SetDefaultTitle(title);
        }
        _component.SetActive(true);
        if (setting.id == "custom_sprite")
        {
            component.SetBackgroundImage(_url);
        }
        LessonScene.Instance.StartContentCoroutine(4f);
    }

    private void CreateComponent(PartTitleSetting setting, string title)
    {
        _component = Object.Instantiate(_prefab, transform);
        if (!_component)
        {
            LessonScene.Instance.StartContentCoroutine(0f);
        }
        else
        {
            SetComponentData(setting, title);
        }
    }

    private IEnumerator PlayIntroSound(LessonPart lessonPart)
    {
        // Quiz types 7, 6, 8 and 4 get the intro game sound; the coroutine finishes in the same
        // frame it starts.
        List<string> introSoundGameTypes = new List<string>();
        introSoundGameTypes.Add("7");
        introSoundGameTypes.Add("6");
        introSoundGameTypes.Add("8");
        introSoundGameTypes.Add("4");
        if (introSoundGameTypes.Contains(lessonPart.type))
        {
            Singleton<AudioManager>.Instance.PlayIntroGameSound();
        }
        yield break;
    }

    public void Show(LessonPart lessonPart, string url = null)
    {
        SetActive(true);
        string partTitle = StringUtil.SmartTrim(lessonPart.title);
        if (!StringUtil.IsNullOrEmpty(partTitle))
        {
            // E.g. a quiz game part of type 7 looks up "game_7"; other parts look up "part_" plus
            // the part type name.
            LessonPartType partType = LessonScene.Instance.PartType;
            string id;
            if (partType == LessonPartType.QUIZ_GAME)
            {
                id = "game_" + lessonPart.type;
            }
            else
            {
                id = "part_" + partType.ToString();
            }
            PartTitleSetting partTitleSetting = null;
            _url = url;
            if (!string.IsNullOrEmpty(_url))
            {
                // The extension test ignores case, so .JPG also selects custom_sprite; a URL with
                // no extension keeps _url but does not pick that setting.
                string extension = Path.GetExtension(_url);
                if (!string.IsNullOrEmpty(extension))
                {
                    string lowerExtension = extension.ToLower();
                    if (lowerExtension == ".jpg" || lowerExtension == ".png")
                    {
                        partTitleSetting = settings.FirstOrDefault(x => x.id == "custom_sprite");
                    }
                    else
                    {
                        _url = null;
                    }
                }
            }
            if (partTitleSetting == null)
            {
                // Fallback order: the type id, then the trimmed title, then the outline, then
                // "default"; the first match found wins.
                partTitleSetting = settings.FirstOrDefault(x => x.id == id) ?? settings.FirstOrDefault(x => x.id == partTitle) ?? settings.FirstOrDefault(x => x.id == lessonPart.outline) ?? settings.FirstOrDefault(x => x.id == "default");
            }
            if (partTitleSetting == null)
            {
                LessonScene.Instance.StartContentCoroutine(0f);
            }
            else
            {
                StartCoroutine(PlayIntroSound(lessonPart));
                _handle = Addressables.LoadAssetAsync<GameObject>(partTitleSetting.assetRef);
                // The callback captures the chosen setting and the trimmed title; a failed load
                // skips straight to the content.
                _handle.Completed += delegate (AsyncOperationHandle<GameObject> h)
                {
                    if (h.Status != AsyncOperationStatus.Succeeded)
                    {
                        LessonScene.Instance.StartContentCoroutine(0f);
                    }
                    else
                    {
                        _prefab = h.Result;
                        CreateComponent(partTitleSetting, partTitle);
                    }
                };
            }
        }
        else
        {
            LessonScene.Instance.StartContentCoroutine(0f);
        }
    }

    public void LoadText(string text)
    {
    }
}
