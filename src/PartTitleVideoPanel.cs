/*
 * Plays a title video from a local file with the part title overlaid, and starts the lesson
 * content when the video reaches its end.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class PartTitleVideoPanel : MonoBehaviour
{
    public VideoPlayer videoPlayer;

    public Text title;

    void Awake()
    {
        videoPlayer.prepareCompleted += delegate (VideoPlayer source)
        {
            AudioSource component = videoPlayer.GetComponent<AudioSource>();
            if (component != null)
            {
                // Follows the background music volume; a volume of exactly 0 also mutes the
                // source.
                component.volume = Singleton<AudioManager>.Instance.GetBackgroundVolume();
                component.mute = component.volume == 0f;
            }
            videoPlayer.Play();
        };
        videoPlayer.loopPointReached += delegate
        {
            LessonScene.Instance.StartContentCoroutine(0f);
        };
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void Show(LessonPart lessonPart, string url = null)
    {
        SetActive(true);
        string partTitle = StringUtil.SmartTrim(lessonPart.title);
        // A part without a title skips the video and starts the content at once.
        if (StringUtil.IsNullOrEmpty(partTitle))
        {
            LessonScene.Instance.StartContentCoroutine(0f);
            return;
        }
        title.text = partTitle;
        videoPlayer.source = VideoSource.Url;
        // url is expected to be a local file path, which is turned into a file URL here.
        videoPlayer.url = "file://" + url;
        videoPlayer.Prepare();
    }

    void OnDestroy()
    {
        if (videoPlayer.isPlaying)
        {
            videoPlayer.Stop();
        }
        videoPlayer.url = null;
    }
}
