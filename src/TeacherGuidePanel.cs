/*
 * Builds and shows the teacher guide for the current lesson part. Load first returns every pooled
 * row, then enables the guide only when the part has a non-blank title. It fills one
 * TeacherGuideItem per content entry, reusing unused rows before creating new ones, and sizes the
 * scroll content to the summed row heights. The font buttons re-lay every row in use at a shared
 * size. Show and HideGuide slide the LessonGuided panel in and out with a tween, and _guideShowing
 * makes repeated calls do nothing.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeacherGuidePanel : MonoBehaviour
{
    bool _guideShowing = false;

    /// <summary>
    /// Bounds shared with TeacherGuideItem, which clamps any size it is given to this range.
    /// </summary>
    public static int FONT_SIZE_MIN = 18;
    public static int FONT_SIZE_MAX = 64;

    public ScrollRect GuidedScrollRect;
    public GameObject GuidedDetector;
    public GameObject GuidedButton;
    public GameObject GuidedPanel;
    public GameObject GuidedItem;
    public Transform GuidedParent;

    public TMP_Text GuideTitle;

    public GameObject LessonGuided;
    


    /// <summary>
    /// Kept across Load calls, so a size the teacher picked carries into the next part.
    /// </summary>
    private float currentGuideFontSize = 24f;

    private List<GameObject> guideItems = new List<GameObject>();

    private bool guideEnabled = false;

    public void Load()
    {
        // Cleared rows are detached and inactive but stay in guideItems for reuse.
        if (guideItems.Count > 0)
        {
            foreach (GameObject item in guideItems)
            {
                item.GetComponent<TeacherGuideItem>().Clear();
            }
        }

        var part = LessonScene.Instance.GetCurrentPart();
        string title = StringUtil.SmartTrim(part.guide.title);

        // A blank or whitespace-only title hides the button, turns off hover detection in
        // TeacherGuide, and skips building rows.
        guideEnabled = !string.IsNullOrEmpty(title) && !string.IsNullOrWhiteSpace(title);

        GuidedButton.SetActive(guideEnabled);
        GuidedPanel.SetActive(false);
        GuidedDetector.GetComponent<TeacherGuide>().SetGuideable(guideEnabled);
        
        if (guideEnabled)
        {
            GuideTitle.text = title;

            float height = 0f;

            if (part.guide.contents.Count > 0)
            {
                foreach (var content in part.guide.contents)
                {
                    GameObject guideItem = null;

                    // Takes the first row not in use. Load cleared all rows, so with three
                    // contents and a pool of five, rows 0 to 2 are reused and rows 3 and 4 stay
                    // hidden.
                    if (guideItems.Count > 0)
                    {
                        foreach (GameObject item in guideItems)
                        {
                            if (!item.GetComponent<TeacherGuideItem>().IsUsed)
                            {
                                guideItem = item;
                                break;
                            }
                        }

                    }

                    if (guideItem == null)
                    {
                        guideItem = GameObject.Instantiate(GuidedItem);
                        guideItems.Add(guideItem);
                    }

                    guideItem.SetActive(true);

                    {
                        // The parsed pieces are joined with <br> so each piece shows on its own
                        // line in the TMP text.
                        string lines = string.Join("<br>", StringUtil.ParserHTML(content));

                        {
                            float lineHeight = guideItem.GetComponent<TeacherGuideItem>().Create(lines, currentGuideFontSize);
                            guideItem.transform.SetParent(GuidedParent);
                            // Scale is reset after reparenting because SetParent keeps world scale
                            // by default, which can leave the row scaled by its new parent.
                            guideItem.transform.localScale = Vector3.one;
                            height += lineHeight;
                        }
                    }
                }
            }

            // The content height is at least 520. Rows of 200 and 150 still give 520, while rows
            // of 400 and 300 give 700.
            GuidedParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, System.Math.Max(520, height));
        }
    }

    public void IncreaseGuideFontsize()
    {
        if (guideItems.Count > 0)
        {
            float height = 0f;
            // The shared size grows by one a click, up to the maximum, and every item in use takes it.
            if (currentGuideFontSize < FONT_SIZE_MAX) currentGuideFontSize++;

            foreach (GameObject item in guideItems)
            {
                TeacherGuideItem guideDetail = item.GetComponent<TeacherGuideItem>();
                if (guideDetail.content != null && guideDetail.IsUsed)
                {
                    // Create re-measures each row from its own text, so the height sum follows the
                    // new font size.
                    height += guideDetail.Create(guideDetail.Text(), currentGuideFontSize);
                }
            }

            GuidedParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, System.Math.Max(520, height));
        }
    }

    public void DecreaseGuideFontsize()
    {
        if (guideItems.Count > 0)
        {
            float height = 0f;
            // At the minimum the size stays the same, but every row in use is still laid out
            // again.
            if (currentGuideFontSize > FONT_SIZE_MIN) currentGuideFontSize--;

            foreach (GameObject item in guideItems)
            {
                TeacherGuideItem guideDetail = item.GetComponent<TeacherGuideItem>();
                if (guideDetail.content != null && guideDetail.IsUsed)
                {
                    height += guideDetail.Create(guideDetail.Text(), currentGuideFontSize);
                }
            }

            GuidedParent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, System.Math.Max(520, height));
        }
    }

    public void HideNoAnimation()
    {
        if (_guideShowing == true)
        {
            _guideShowing = false;
            // A zero-length tween moves the panel to x -280 at once.
            LessonGuided.transform.DOLocalMoveX(-280f, 0f);
        }
    }

    public void HideGuide()
    {
        if (_guideShowing == true)
        {
            _guideShowing = false;
            LessonGuided.transform.DOLocalMoveX(-280f, 0.25f);
        }
    }

    public void Show()
    {

        if (_guideShowing == false)
        {
            _guideShowing = true;
            // Scrolls the guide back to the top before it slides in to x 280.
            GuidedScrollRect.content.anchoredPosition = new Vector2(0, 0);
            LessonGuided.transform.DOLocalMoveX(280f, 0.25f);
        }


    }



}
