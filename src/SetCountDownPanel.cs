/*
 * Turns the minute and second fields into a single duration in seconds for
 * LessonScene.Instance.SetCountDown, resetting both fields to "0" whenever the object is enabled.
 * Each value is validated first; a parse failure or an out-of-range value shows a toast message
 * and leaves the countdown unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetCountDownPanel : MonoBehaviour
{
    public InputField fieldMinute;
    public InputField fieldSecond;

    private void OnEnable()
    {
        fieldMinute.text = "0";
        fieldSecond.text = "0";
    }

    public void SetCountDown()
    {
        string minuteStr = fieldMinute.text;
        int minutes = 0;

        // A blank minutes field is treated as 0.
        if (string.IsNullOrEmpty(minuteStr))
        {
            minutes = 0;
        }
        else if (!int.TryParse(minuteStr, out minutes))
        {
            ToastManager.Instance.Show("Định dạnh số phút làm bài không hợp lệ.");
            return;
        }
        else if (minutes < 0)
        {
            ToastManager.Instance.Show("Số phút làm bài phải lớn hơn hoặc bằng 0.");
            return;
        }

        string secondStr = fieldSecond.text;
        int seconds = 0;

        if (string.IsNullOrEmpty(secondStr))
        {
            seconds = 0;
        }
        else if (!int.TryParse(secondStr, out seconds))
        {
            ToastManager.Instance.Show("Định dạnh số giây làm bài không hợp lệ.");
            return;
        }
        else if (seconds < 0 || seconds > 60)
        {
            ToastManager.Instance.Show("Số giây làm bài phải trong khoảng từ 0 đến 60.");
            return;
        }

        // At this point both values are non-negative, so this check catches only a zero total.
        if (minutes <= 0 && seconds <= 0)
        {
            ToastManager.Instance.Show("Thời gian làm bài phải lớn hơn 0.");
            return;
        }

        // For example, 0 minutes and 45 seconds passes 45, and 3 minutes and 5 seconds passes 185.
        LessonScene.Instance.SetCountDown(minutes*60 + seconds);
    }
}
