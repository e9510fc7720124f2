/*
 * Pages horizontally through a row of items. Each item is placed at x = itemSize.x times its index
 * inside contentView, and moving to page n slides contentView to -itemSize.x times n, either at
 * once or with a half-second DOTween move. An optional dot per item marks the current page.
 * currentPage is -1 until the first jump, and a jump in progress blocks further jumps until its
 * callback runs. Moving past either end calls the static didMovePage, shared by every instance,
 * with 1 for the end and 0 for the start.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPageView : MonoBehaviour
{
    private List<GameObject> _items = new();
    private List<GameObject> _dots = new();
    private Vector2 itemSize = Vector2.zero;
    private int currentPage = -1;

    public delegate void DidMovePage(int tag);
    public static DidMovePage didMovePage;

    public Transform contentView;
    public Transform dotView;
    public Sprite dotActive;
    public Sprite dotInactive;
    public bool showDot;

    private Vector3 targetPoint;
    private int targetIndex;
    private bool scrolling;

    void Start()
    {
        // This runs only when no size was set before Start. The size is the safe area's aspect at
        // a height of 1000, so a 1920x1080 area gives 1777.8 by 1000.
        if (itemSize == Vector2.zero)
        {
            Rect safeArea = Screen.safeArea;
            Vector2 defaultSetting = new Vector2(safeArea.size.x / safeArea.size.y, 1f) * 1000f;
            SetItemSize(defaultSetting);
        }
    }

    public void Clear()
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

        // A slide still running is dropped, so its callback cannot set a page of the old items.
        DOTween.Kill(this);
        scrolling = false;
        currentPage = -1;
    }

    public int GetNumberItems()
    {
        return _dots.Count;
    }

    public void SetItemSize(Vector2 size)
    {
        itemSize = size;
    }

    public void AddItem(string imagePath)
    {
        Sprite sprite = AssetUtil.LoadSpriteFromFile(imagePath);
        AddItem(sprite);
    }

    public void AddItem(Sprite sprite)
    {
        // The wrapper's Mask clips the child image to the wrapper's rect. The fitter keeps the
        // sprite's own proportions inside it, so an 800x600 sprite gets a ratio of 1.333.
        GameObject itemWrapper = new GameObject();
        itemWrapper.AddComponent<Image>();
        itemWrapper.AddComponent<Mask>();

        GameObject item = new GameObject();
        Image itemImage = item.AddComponent<Image>();
        itemImage.sprite = sprite;

        var aspect = item.AddComponent<AspectRatioFitter>();
        aspect.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        aspect.aspectRatio = item.GetComponent<Image>().preferredWidth / item.GetComponent<Image>().preferredHeight;

        item.GetComponent<RectTransform>().sizeDelta = itemSize;
        item.transform.SetParent(itemWrapper.transform);
        item.GetComponent<RectTransform>().localScale = Vector3.one;

        AddItem(itemWrapper);
    }

    public void AddItem(GameObject item)
    {
        if (showDot)
        {
            AddDot();
        }

        // The item needs a RectTransform, which any UI component such as Image adds. With a width
        // of 1000, the third item (with two already added) sits at x 2000 and the content widens
        // to 3000.
        RectTransform rect = item.GetComponent<RectTransform>();
        item.transform.SetParent(contentView.transform);
        rect.localScale = Vector3.one;
        rect.sizeDelta = itemSize;
        rect.localPosition = new Vector3(itemSize.x * _items.Count, 0f, 0f);

        _items.Add(item);

        contentView.GetComponent<RectTransform>().sizeDelta = new Vector2(_items.Count * itemSize.x, 0f);
    }

    public void ShowDots(bool show)
    {
        dotView.gameObject.SetActive(show);
    }

    private void AddDot()
    {
        GameObject dot = new GameObject();
        Image dotImage = dot.AddComponent<Image>();
        dotImage.sprite = dotInactive;
        dot.GetComponent<RectTransform>().sizeDelta = new Vector2(30f, 30f);
        dot.transform.SetParent(dotView);
        dot.GetComponent<RectTransform>().localScale = Vector3.one;
        _dots.Add(dot);
    }

    public void SetDotActiveSprite(Sprite sprite)
    {
        dotActive = sprite;
    }

    public void SetDotActiveSprite(string imagePath)
    {
        Sprite sprite = AssetUtil.LoadSpriteFromFile(imagePath);
        dotActive = sprite;
    }

    public void SetDotInactiveSprite(Sprite sprite)
    {
        dotInactive = sprite;
    }

    public void SetDotInactiveSprite(string imagePath)
    {
        Sprite sprite = AssetUtil.LoadSpriteFromFile(imagePath);
        dotInactive = sprite;
    }

    private void UpdatePageDot()
    {
        if (!showDot)
            return;

        foreach (GameObject dot in _dots)
        {
            dot.GetComponent<Image>().sprite = dotInactive;
        }

        // currentPage must index an existing dot; callers first set it to an in-range item.
        _dots[currentPage].GetComponent<Image>().sprite = dotActive;
    }

    public void JumpToPage(int index, bool animated)
    {
        // The call is ignored while a slide runs, for an index outside the items, or for the
        // current page.
        if (scrolling)
            return;

        if (index >= 0 && index < _items.Count && index != currentPage)
        {
            targetPoint = new Vector3(-itemSize.x * index, 0, 0);
            targetIndex = index;
            if (animated)
            {
                scrolling = true;

                // The id ties the sequence to this component so that Clear can kill it.
                // targetIndex is a field that the callback reads when the move ends, and
                // currentPage only changes at that point.
                Sequence s = DOTween.Sequence().SetId(this);
                s.Append(contentView.transform.DOLocalMoveX(targetPoint.x, 0.5f));
                s.AppendCallback(delegate ()
                {
                    currentPage = targetIndex;
                    this.UpdatePageDot();
                    scrolling = false;
                });
                s.Play();
            }
            else
            {
                currentPage = targetIndex;
                contentView.GetComponent<RectTransform>().localPosition = targetPoint;
                this.UpdatePageDot();
            }
        }
    }

    public void NextPage(bool animated)
    {
        // From the initial -1, this jumps to page 0.
        if (currentPage < _items.Count - 1)
        {
            this.JumpToPage(currentPage + 1, animated);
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
        if (currentPage > 0)
        {
            this.JumpToPage(currentPage - 1, animated);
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
        return currentPage < _items.Count - 1;
    }

    public bool HasPrevPage()
    {
        return currentPage > 0;
    }
}
