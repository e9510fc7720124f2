/*
 * One pooled text row of the teacher guide. Create sizes the row to its text at a clamped font
 * size and marks it in use, and Clear returns it to the pool by detaching and hiding it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeacherGuideItem : MonoBehaviour
{
    public TMP_Text content;

    public bool IsUsed = false;

    public float Create(string value, float fontSize)
    {
        IsUsed = true;
        content.fontSize = Mathf.Min(Mathf.Max(fontSize, TeacherGuidePanel.FONT_SIZE_MIN), TeacherGuidePanel.FONT_SIZE_MAX);
        content.text = StringUtil.SmartTrim(value);
        // 20 units of padding are added to the text's preferred height. The row keeps a fixed
        // width of 480, with 450 for the text.
        float height = content.preferredHeight + 20;
        this.content.GetComponent<RectTransform>().sizeDelta = new Vector2(450f, height);
        this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(480f, height);
        return height;
    }

    public string Text()
    {
        return content.text;
    }

    public void Clear()
    {
        IsUsed = false;
        content.text = "";
        gameObject.transform.parent = null;
        gameObject.SetActive(false);
    }
}
