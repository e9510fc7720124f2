/*
 * Shows one image at a time from a stack of prefab instances under contentView, switching between
 * them by fading CanvasGroup alphas instead of moving anything. Item 0 starts visible and sets the
 * current page to 0; the other items start transparent. Dot sprites can come from files or from
 * two Addressables references loaded by LoadAssetsAsync, whose handles are kept and released in
 * OnDestroy. Jumps are blocked while a fade runs, and moving past either end calls the static
 * didMovePage, shared by every instance, with 1 or 0.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class UIPhotoSlide : MonoBehaviour
{
    public float fadeDuration = 1f;
    public delegate void DidMovePage(int tag);

    public static DidMovePage didMovePage;
    public Transform contentView;
    public Transform dotView;
    public AssetReferenceT<Sprite> dotActiveRef;
    public AssetReferenceT<Sprite> dotInactiveRef;
    public GameObject itemPrefab;
    public bool showDot;

    /// <summary>
    /// Holds the Addressables handles for the loaded dot sprites, which are released when the
    /// component is destroyed.
    /// </summary>
    private List<AsyncOperationHandle<Sprite>> _handleSprites = new();
    private List<GameObject> _items = new();
    private List<GameObject> _dots = new();
    private Vector2 _itemSize = Vector2.zero;
    private int _currentPage = -1;

    private Sprite _dotActive;
    private Sprite _dotInactive;

    private Vector3 _targetPoint;
    private int _targetIndex;
    private bool _scrolling;

    void Start()
    {
        if (_itemSize == Vector2.zero)
        {
            Rect safeArea = Screen.safeArea;
            // This is used only if no size was set before Start; a 1920x1080 safe area gives
            // 1777.8 by 1000.
            Vector2 defaultSize = new Vector2(safeArea.size.x / safeArea.size.y, 1f) * 1000f;
            SetItemSize(defaultSize);
        }
    }

    private void OnDestroy()
    {
        foreach (var h in _handleSprites)
        {
            Addressables.Release(h);
        }
    }

    public void RemoveAll()
    {
        if (_items.Count > 0)
        {
            foreach (GameObject item in _items)
            {
                Destroy(item);
            }
            _items.Clear();
        }
        if (_dots.Count > 0)
        {
            foreach (GameObject dot in _dots)
            {
                Destroy(dot);
            }
            _dots.Clear();
        }

        _scrolling = false;
        _currentPage = -1;
    }

    public int CountItems()
    {
        return _dots.Count;
    }

    public void SetItemSize(Vector2 size)
    {
        _itemSize = size;
    }

    /// <summary>
    /// The index only decides the starting state: 0 makes the item current and opaque, and any
    /// other index leaves it transparent. The item is appended to the end of the list whatever the
    /// index.
    /// </summary>
    public void AddItem(string imagePath, int index)
    {
        if (index == 0)
            _currentPage = 0;

        Sprite sprite = AssetUtil.LoadSpriteFromFile(imagePath);
        AddItem(sprite, index);
    }

    private void AddItem(Sprite sprite, int index)
    {
        // The prefab must carry a CanvasGroup and an Image.
        var instance = Instantiate(itemPrefab, contentView);

        var canvasGroup = instance.GetComponent<CanvasGroup>();
        canvasGroup.alpha = index == 0 ? 1 : 0;

        var itemImage = instance.GetComponent<Image>();
        itemImage.sprite = sprite;

        var aspect = instance.AddComponent<AspectRatioFitter>();
        aspect.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        // The fitter keeps the sprite's proportions, so a 1600x900 sprite gives a ratio of 1.778.
        aspect.aspectRatio = itemImage.preferredWidth / itemImage.preferredHeight;

        _items.Add(instance);

        if (showDot)
        {
            AddDot();
        }
    }

    private void AddDot()
    {
        GameObject dot = new GameObject();
        Image dotImage = dot.AddComponent<Image>();
        // The dot takes whatever inactive sprite is set at that moment; UpdatePageDot reassigns
        // the sprites on every page change.
        dotImage.sprite = _dotInactive;
        dot.GetComponent<RectTransform>().sizeDelta = new Vector2(30f, 30f);
        dot.transform.SetParent(dotView);
        dot.GetComponent<RectTransform>().localScale = Vector3.one;
        _dots.Add(dot);
    }

    public void ShowDots(bool show)
    {
        dotView.gameObject.SetActive(show);
    }

    public void SetDotActiveSprite(Sprite sprite)
    {
        _dotActive = sprite;
    }

    public void SetDotActiveSprite(string imagePath)
    {
        Sprite sprite = AssetUtil.LoadSpriteFromFile(imagePath);
        _dotActive = sprite;
    }

    public void SetDotInactiveSprite(Sprite sprite)
    {
        _dotInactive = sprite;
    }

    public void SetDotInactiveSprite(string imagePath)
    {
        Sprite sprite = AssetUtil.LoadSpriteFromFile(imagePath);
        _dotInactive = sprite;
    }

    public void UpdatePageDot()
    {
        if (!showDot)
            return;

        foreach (GameObject dot in _dots)
        {
            dot.GetComponent<Image>().sprite = _dotInactive;
        }

        // _currentPage must index an existing dot.
        _dots[_currentPage].GetComponent<Image>().sprite = _dotActive;
    }

    public void JumpToPage(int index, bool animated)
    {
        if (_scrolling)
            return;

        if (index < 0 || index >= _items.Count)
            return;

        if (index == _currentPage)
            return;

        if (!animated)
        {
            // This reads the current item, so _currentPage must already be valid, as AddItem with
            // index 0 makes it.
            _items[_currentPage].GetComponent<CanvasGroup>().alpha = 0;
            _items[index].GetComponent<CanvasGroup>().alpha = 1;
            _currentPage = index;
            this.UpdatePageDot();
        }
        else
        {
            _targetIndex = index;
            _scrolling = true;

            Sequence s = DOTween.Sequence();

            // Join runs the fade-in alongside the fade-out. With fadeDuration 1, moving from page
            // 0 to 2 fades item 0 out and item 2 in over the same second, and only then does the
            // callback set the page and allow further jumps.
            s.Append(_items[_currentPage].GetComponent<CanvasGroup>().DOFade(0, fadeDuration));

            s.Join(_items[_targetIndex].GetComponent<CanvasGroup>().DOFade(1, fadeDuration));

            s.AppendCallback(delegate ()
            {
                _currentPage = _targetIndex;
                this.UpdatePageDot();
                _scrolling = false;
            });
            s.Play();
        }
    }

    public void NextPage(bool animated)
    {
        if (_currentPage < _items.Count - 1)
        {
            this.JumpToPage(_currentPage + 1, animated);
        }
        else
        {
            if (didMovePage != null)
            {
                didMovePage(1);
            }
        }
    }

    public void PrevPage(bool animated)
    {
        if (_currentPage > 0)
        {
            this.JumpToPage(_currentPage - 1, animated);
        }
        else
        {
            if (didMovePage != null)
            {
                didMovePage(0);
            }
        }
    }

    public bool HasNextPage()
    {
        return _currentPage < _items.Count - 1;
    }

    public bool HasPrevPage()
    {
        return _currentPage > 0;
    }

    private async Task LoadAssetAsync<T>(AssetReferenceT<T> assetRef, System.Action<AsyncOperationHandle<T>, T> onComplete) where T : UnityEngine.Object
    {
        // A missing or invalid reference returns without calling onComplete, so no handle is
        // stored.
        if (assetRef == null || !assetRef.RuntimeKeyIsValid())
            return;

        var handler = assetRef.LoadAssetAsync<T>();

        await handler.Task;

        // A failed load still hands over its handle, together with a null asset.
        onComplete?.Invoke(handler, (handler.Status == AsyncOperationStatus.Succeeded) ? handler.Result : null);
    }

    public async void LoadAssetsAsync()
    {
        // The two loads run one after the other, and each stores its handle and sprite.
        await LoadAssetAsync(dotActiveRef, (handle, sprite) =>
        {
            _handleSprites.Add(handle);
            _dotActive = sprite;
        });

        await LoadAssetAsync(dotInactiveRef, (handle, sprite) =>
        {
            _handleSprites.Add(handle);
            _dotInactive = sprite;
        });

        Debug.Log("Start load PhotoSlide assets...");
    }
}
