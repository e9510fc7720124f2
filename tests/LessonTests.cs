using System.Linq;
using System.Net;
using System.Net.Http;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class LessonTests
{
    /// <summary>Opens the first lesson of the list in its dialog.</summary>
    static UILessonDialog OpenDialog(Host host)
    {
        Host.Active<LessonPanel>().transform.Find("contentParent").GetChild(0).Find("LessonButton")
            .GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        host.Run(0.1);
        return Host.Active<UILessonDialog>();
    }

    /// <summary>Downloads and starts the sample lesson, and waits until its intro is over.</summary>
    static Host StartLesson()
    {
        var host = Host.Home();
        var dialog = OpenDialog(host);
        dialog.OnClick();
        Assert.True(host.RunUntil(() => dialog.buttonText.text == "BẮT ĐẦU"));
        dialog.OnClick();
        Assert.True(host.RunUntil(() => Host.Active<LessonScene>()?.GetCurrentPart() != null));
        return host;
    }

    static bool At(string type) => LessonScene.Instance.GetCurrentPart()?.type == type;

    /// <summary>Walks on to the first part of that type.</summary>
    static void GoTo(Host host, string type)
    {
        Assert.True(host.RunUntil(() =>
        {
            if (!At(type)) LessonScene.Instance.NextPart();
            return At(type);
        }));
    }

    static void Press(Host host, KeyCode key, double seconds = 1.2)
    {
        Input.PressKey(key);
        host.Run(seconds);
    }

    [Fact]
    public void LessonDownloadsAndOpensFromItsDialog()
    {
        var host = Host.Home();
        var dialog = OpenDialog(host);
        Assert.Equal(("Bài 1", "TẢI VỀ"), (dialog.lessonOrder.text, dialog.buttonText.text));
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
        dialog.OnClick();
        Assert.True(host.RunUntil(() => dialog.buttonText.text == "THỬ LẠI"));

        HttpClient.DefaultProxy = new WebProxy(ServerStandIn.Proxy);
        var progress = 0f;
        dialog.OnClick();
        Assert.True(host.RunUntil(() => { progress = Mathf.Max(progress, dialog.progress.fillAmount); return dialog.buttonText.text == "BẮT ĐẦU"; }));
        dialog.OnClick();
        Assert.True(host.RunUntil(() => Engine.ActiveScene == "LessonScene"));

        host = Host.Home();
        AppManager.Instance.connectionInternet = false;
        TabManager.Instance.searchInput.onSubmit.Invoke("");
        host.Run(0.1);
        Assert.Equal("ĐANG KHÓA", OpenDialog(host).buttonText.text);
    }

    [Fact]
    public void TheIntroPlaysThenTheFirstPartBegins()
    {
        var host = Host.Home();
        var dialog = OpenDialog(host);
        dialog.OnClick();
        Assert.True(host.RunUntil(() => dialog.buttonText.text == "BẮT ĐẦU"));
        dialog.OnClick();
        Assert.True(host.RunUntil(() => Host.Active<IntroPanel>()?.videoPlayer.isPlaying == true));
        Assert.EndsWith("asset_grade_intro18.mp4", Host.Active<IntroPanel>().videoPlayer.url);
        Assert.True(host.RunUntil(() => At("BEGIN") && Host.Active<IntroPanel>() == null));
        Assert.EndsWith("asset_grade_begin18.mp4", Host.Active<PartTitleVideoPanel>().videoPlayer.url);
    }

    [Fact]
    public void EachPartShowsItsTitleCardThenItsContent()
    {
        var host = StartLesson();
        Assert.True(host.RunUntil(() => At("PHOTO_SLIDE")));
        host.Run(0.2);
        Assert.Equal("Quan sát tranh", Host.Active<PartTitleComponent>().title.text);
        Assert.Null(Host.Active<PhotoSlidePanel>());
        host.Run(4);
        Assert.Null(Host.Active<PartTitleComponent>());
        Assert.NotNull(Host.Active<PhotoSlidePanel>());
    }

    [Fact]
    public void RightArrowPagesTheSlidesThenGoesOn()
    {
        var host = StartLesson();
        Assert.True(host.RunUntil(() => Host.Active<PhotoSlidePanel>() != null));
        var slides = Host.Active<PhotoSlidePanel>().uiPhotoSlide;
        Assert.Equal(3, slides.CountItems());
        Press(host, KeyCode.RightArrow);
        Press(host, KeyCode.RightArrow);
        Assert.False(slides.HasNextPage());
        Assert.True(At("PHOTO_SLIDE"));
        Press(host, KeyCode.RightArrow);
        Assert.True(At("PHOTO_SLIDE_VIDEO"));
    }

    [Fact]
    public void PhotosAndTheVideoPageThroughTheSameWay()
    {
        var host = StartLesson();
        GoTo(host, "PHOTO_SLIDE_VIDEO");
        Assert.True(host.RunUntil(() => Host.Active<PhotoSlideVideoPanel>() != null));
        for (var i = 0; i < 4 && At("PHOTO_SLIDE_VIDEO"); i++) Press(host, KeyCode.RightArrow);
        Assert.True(At("VIDEO_STORY"));
    }

    [Fact]
    public void TheVideoStoryPlaysThenTheLessonGoesOn()
    {
        var host = StartLesson();
        GoTo(host, "VIDEO_STORY");
        Assert.True(host.RunUntil(() => Host.Active<VideoStoryPanel>() != null));
        Assert.EndsWith("cau-chuyen.mp4", Host.Active<VideoStoryPanel>().videoPlayer.url);
        host.Run(0.2);
        Press(host, KeyCode.RightArrow, 0.2);
        Assert.True(At("OUTTRO"));
    }

    [Fact]
    public void TheOutroCompletesTheLesson()
    {
        var host = StartLesson();
        GoTo(host, "OUTTRO");
        Assert.True(host.RunUntil(() => Engine.ActiveScene == "HomeScene" && Host.Active<HomeScene>()?.lessonFinish.text.Length > 0));
        Assert.Equal("Đã hoàn thành 1 bài học", Host.Active<HomeScene>().lessonFinish.text);
        Assert.Equal("{\"lessons\":[1],\"last_lesson\":1}", WELVARIOUserRepository.Instance.FindOneByEmail(Host.Teacher).lessons);
    }

    [Fact]
    public void TheWalkStaysAtTheFirstPartLeavesAfterTheLastAndTypesEachPart()
    {
        var host = StartLesson();
        var scene = LessonScene.Instance;
        var parts = StudyManager.Instance.LessonPlay.parts;
        parts.Clear();
        parts.AddRange(new[] { new LessonPart { type = "VIDEO_STORY", path = "cau-chuyen", guide = new LessonGuide() }, new LessonPart { type = "VIDEO_STORY", path = "cau-chuyen", guide = new LessonGuide() } });
        for (var i = 0; i < 6; i++)
        {
            scene.PrevPart();
            host.Run(0.1);
        }
        Assert.Same(parts[0], scene.GetCurrentPart());
        Assert.Equal(Host.DataPath + "/extract/1/cau-chuyen/", scene.GetCurrentPath());

        foreach (var (type, kind) in new[] { ("BEGIN", LessonPartType.BEGIN), ("PHOTO_SLIDE_VIDEO", LessonPartType.PHOTO_SLIDE_VIDEO),
            ("CREDIT", LessonPartType.CREDIT), ("4", LessonPartType.QUIZ_GAME), ("TouchTheCar", LessonPartType.QUIZ_GAME) })
        {
            parts[0].type = type;
            Assert.Equal(kind, scene.PartType);
        }

        scene.NextPart();
        host.Run(0.1);
        Assert.Same(parts[1], scene.GetCurrentPart());
        scene.NextPart();
        Assert.True(host.RunUntil(() => Engine.ActiveScene == "HomeScene"));
        Assert.Null(StudyManager.Instance.LessonPlay);
    }
}
