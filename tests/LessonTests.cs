/*
 * Runs the sample lesson from download to credits: tests reach home through Host, open a lesson's
 * dialog to download and start it, then walk its parts with NextPart, PrevPart, GoTo and simulated
 * key presses. Each check reads the active panel, a video URL, a countdown text or saved user
 * data. The part returned by GetCurrentPart is the shared state every step reads, and Host.At
 * compares its type as text. Run steps engine time in 0.05 s frames, so the durations passed to it
 * are engine seconds, not wall-clock time. Some tests delete or copy files in the lesson's
 * extracted folder to change how a part behaves when revisited.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class LessonTests
{
    [Fact]
    public void LessonDownloadsAndOpensFromItsDialog()
    {
        var host = Host.Home();
        // Lesson 2 has no folder on the server: its error leaves no zip, so the retry asks again.
        var failed = Host.OpenDialog(host, 1);
        failed.OnClick();
        Assert.True(host.RunUntil(() => failed.buttonText.text == "THỬ LẠI"));
        // No file is left at ZipPath after the failure, which is why the second click downloads
        // again and fails the same way.
        Assert.False(System.IO.File.Exists(failed.ZipPath));
        failed.OnClick();
        Assert.True(host.RunUntil(() => failed.buttonText.text == "THỬ LẠI"));
        failed.Dismiss();

        var dialog = Host.OpenDialog(host);
        Assert.Equal(("Bài 1", "TẢI VỀ"), (dialog.lessonOrder.text, dialog.buttonText.text));
        // Pointing the shared proxy at a closed port makes this download fail as with no network,
        // while the home scene stays open.
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
        dialog.OnClick();
        Assert.True(host.RunUntil(() => dialog.buttonText.text == "THỬ LẠI"));

        // Restoring the server proxy lets the same dialog retry and succeed.
        HttpClient.DefaultProxy = new WebProxy(ServerStandIn.Proxy);
        var progress = 0f;
        dialog.OnClick();
        // Polls until the button offers to start, keeping the largest progress fill seen along the
        // way.
        Assert.True(host.RunUntil(() => { progress = Mathf.Max(progress, dialog.progress.fillAmount); return dialog.buttonText.text == "BẮT ĐẦU"; }));
        dialog.OnClick();
        Assert.True(host.RunUntil(() => Engine.ActiveScene == "LessonScene"));

        // A new Host wipes the data folder, so the downloaded zip is gone, and offline that lesson
        // shows as locked.
        host = Host.Home();
        AppManager.Instance.connectionInternet = false;
        // An empty search submit rebuilds the list, so the offline flag is taken into account.
        TabManager.Instance.searchInput.onSubmit.Invoke("");
        host.Run(0.1);
        Assert.Equal("ĐANG KHÓA", Host.OpenDialog(host).buttonText.text);
    }

    [Fact]
    public void TheIntroPlaysThenTheFirstPartBegins()
    {
        var host = Host.Home();
        var dialog = Host.OpenDialog(host);
        dialog.OnClick();
        Assert.True(host.RunUntil(() => dialog.buttonText.text == "BẮT ĐẦU"));
        dialog.OnClick();
        // The intro video is the grade's own asset, here grade 18.
        Assert.True(host.RunUntil(() => Host.Active<IntroPanel>()?.videoPlayer.isPlaying == true));
        Assert.EndsWith("asset_grade_intro18.mp4", Host.Active<IntroPanel>().videoPlayer.url);
        // Once the intro panel is gone, the first part, BEGIN, plays its own title video.
        Assert.True(host.RunUntil(() => Host.At("BEGIN") && Host.Active<IntroPanel>() == null));
        Assert.EndsWith("asset_grade_begin18.mp4", Host.Active<PartTitleVideoPanel>().videoPlayer.url);
        // Nothing comes before the first part: going back stays there.
        LessonScene.Instance.PrevPart();
        host.Run(0.1);
        Assert.True(Host.At("BEGIN"));
    }

    [Fact]
    public void EachPartShowsItsTitleCardThenItsContent()
    {
        var host = Host.StartLesson();
        Assert.True(host.RunUntil(() => Host.At("PHOTO_SLIDE")));
        // After a short run the title card is up and the content panel is not yet created.
        host.Run(0.2);
        Assert.Equal("Quan sát tranh", Host.Active<PartTitleComponent>().title.text);
        Assert.Null(Host.Active<PhotoSlidePanel>());
        // Four seconds covers the title card, which is then replaced by the slide panel.
        host.Run(4);
        Assert.Null(Host.Active<PartTitleComponent>());
        Assert.NotNull(Host.Active<PhotoSlidePanel>());
    }

    [Fact]
    public void RightArrowPagesTheSlidesThenGoesOn()
    {
        var host = Host.StartLesson();
        Assert.True(host.RunUntil(() => Host.Active<PhotoSlidePanel>() != null));
        var slides = Host.Active<PhotoSlidePanel>().uiPhotoSlide;
        // With three slides, two presses reach the last page without leaving the part, and the
        // third press moves on to the next part.
        Assert.Equal(3, slides.CountItems());
        Host.Press(host, KeyCode.RightArrow);
        Host.Press(host, KeyCode.RightArrow);
        Assert.False(slides.HasNextPage());
        Assert.True(Host.At("PHOTO_SLIDE"));
        Host.Press(host, KeyCode.RightArrow);
        Assert.Equal("Thảo luận theo nhóm", LessonScene.Instance.GetCurrentPart().title);
    }

    [Fact]
    public void PhotosAndTheVideoPageThroughTheSameWay()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "PHOTO_SLIDE_VIDEO");
        Assert.True(host.RunUntil(() => Host.Active<PhotoSlideVideoPanel>() != null));
        // Presses are capped at 8, so a part that never advances fails the assertion instead of
        // looping forever.
        for (var i = 0; i < 8 && Host.At("PHOTO_SLIDE_VIDEO"); i++) Host.Press(host, KeyCode.RightArrow);
        Assert.True(Host.At("VIDEO_STORY"));

        // Two videos in a row: the first forward press on the second one skips 10 s within it.
        var folder = StudyManager.Instance.LessonPlay.path + "anh-va-video/";
        // Removing the photos and copying video1.mp4 makes the folder play two videos in a row.
        foreach (var photo in Directory.GetFiles(folder, "*.png")) File.Delete(photo);
        File.Copy(folder + "video1.mp4", folder + "video2.mp4");
        // Going back re-enters the photo-and-video part, which picks up the changed folder.
        LessonScene.Instance.PrevPart();
        Assert.True(host.RunUntil(() => Host.Active<PhotoSlideVideoPanel>()?.videoPlayer.isPlaying == true));
        var player = Host.Active<PhotoSlideVideoPanel>().videoPlayer;
        var first = player.url;
        // Presses until the player switches to the second URL; the next press then stays inside
        // the second video, so the part is kept and the time is at least 10 s.
        for (var i = 0; i < 8 && player.url == first; i++) Host.Press(host, KeyCode.RightArrow);
        Host.Press(host, KeyCode.RightArrow);
        Assert.True(Host.At("PHOTO_SLIDE_VIDEO"));
        Assert.True(player.time >= 10);
    }

    [Fact]
    public void TheVideoStoryPlaysThenTheLessonGoesOn()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "VIDEO_STORY");
        Assert.True(host.RunUntil(() => Host.Active<VideoStoryPanel>() != null));
        // The story plays from the cau-chuyen folder that is deleted further down.
        Assert.EndsWith("cau-chuyen.mp4", Host.Active<VideoStoryPanel>().videoPlayer.url);
        host.Run(0.2);
        // Up to five short presses walk past the story to the vote part.
        for (var i = 0; i < 5 && Host.At("VIDEO_STORY"); i++) Host.Press(host, KeyCode.RightArrow, 0.2);
        Assert.True(Host.At("TouchAndVote"));

        // Back to the story once its folder is gone: it is skipped, not played from the last path.
        Directory.Delete(StudyManager.Instance.LessonPlay.path + "cau-chuyen", true);
        // Going back from the vote part returns to the story, which must then move on by itself
        // within 10 s because its folder is gone.
        LessonScene.Instance.PrevPart();
        Assert.True(host.RunUntil(() => Host.At("VIDEO_STORY")));
        Assert.True(host.RunUntil(() => Host.At("TouchAndVote"), 10));
    }

    [Fact]
    public void TheOutroCompletesTheLesson()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "OUTTRO");
        // By the time CREDIT is reached after the outro, the user row holds the completed lesson
        // as JSON with the lesson list and the last lesson.
        Assert.True(host.RunUntil(() => Host.At("CREDIT")));
        Assert.Equal("{\"lessons\":[1],\"last_lesson\":1}", WELVARIOUserRepository.Instance.FindOneByEmail(Host.Teacher).lessons);
        // NextPart from the credits returns home, whose counter then shows one finished lesson.
        LessonScene.Instance.NextPart();
        Assert.True(host.RunUntil(() => Engine.ActiveScene == "HomeScene" && Host.Active<HomeScene>()?.lessonFinish.text.Length > 0));
        Assert.Equal("Đã hoàn thành 1 bài học", Host.Active<HomeScene>().lessonFinish.text);
    }

    [Fact]
    public void TheTeachersTimePagesTheSlidesAndThePartsOwnTimerToo()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "PHOTO_SLIDE");
        // NextPart on this slide part opens the countdown modal instead of moving on.
        LessonScene.Instance.NextPart();
        Assert.True(host.RunUntil(() => Host.Active<SetCountDownModal>() != null));
        var modal = Host.Active<SetCountDownModal>();
        // 6 s less the 0.1 s and 2.5 s runs leaves 3.4 s, which the panel shows as 00:04.
        modal.fieldSecond.text = "6";
        modal.SetCountDown();
        host.Run(0.1);
        Assert.Null(Host.Active<SetCountDownModal>());
        // Setting a time keeps the part and sets its countdown type to 0; the type becomes 1 once
        // that countdown ends, within 5 s.
        Assert.True(Host.At("PHOTO_SLIDE") && LessonScene.Instance.GetCurrentPart().type_countdown == 0);
        host.Run(2.5);
        Assert.Equal("00:04", Host.Active<SlideCountDownPanel>().text.text);
        Assert.True(host.RunUntil(() => LessonScene.Instance.GetCurrentPart().type_countdown == 1, 5));

        // The part's own 9 s over three slides: a page each 3 s, after the 4 s title and 4.1 s start.
        host.Run(4 + 4.1 + 3 * 3 + 0.5);
        // The sum, 17.6 s, ends just after the last slide's page time, so the lesson has moved on
        // to the photo-and-video part.
        Assert.True(Host.At("PHOTO_SLIDE_VIDEO"));
    }

    [Fact]
    public void CountDownInputRules()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "PHOTO_SLIDE");
        LessonScene.Instance.NextPart();
        Assert.True(host.RunUntil(() => Host.Active<SetCountDownModal>() != null));
        var modal = Host.Active<SetCountDownModal>();
        // Each row sends bad minutes or seconds and expects its own toast: a non-number, negative
        // minutes, a decimal, seconds above 60 and a zero total.
        foreach (var (minutes, seconds, toast) in new[]
        {
            ("một", "0", "Định dạnh số phút làm bài không hợp lệ."),
            ("-1", "30", "Số phút làm bài phải lớn hơn hoặc bằng 0."),
            ("1", "1.5", "Định dạnh số giây làm bài không hợp lệ."),
            ("1", "61", "Số giây làm bài phải trong khoảng từ 0 đến 60."),
            ("", "0", "Thời gian làm bài phải lớn hơn 0."),
        })
        {
            modal.fieldMinute.text = minutes;
            modal.fieldSecond.text = seconds;
            modal.SetCountDown();
            Assert.True(host.RunUntil(() => Host.Toast == toast, 5), toast);
        }
        // Empty minutes with 60 seconds is accepted, so empty counts as zero and 60 is inside the
        // range; 1.1 s later the panel shows 00:59.
        modal.fieldMinute.text = "";
        modal.fieldSecond.text = "60";
        modal.SetCountDown();
        host.Run(1.1);
        Assert.Equal("00:59", Host.Active<SlideCountDownPanel>().text.text);
    }

    [Fact]
    public void TheGuideShowsThePartsLinesAndItsFontSizeStaysInBounds()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "PHOTO_SLIDE");
        // Setting Hovered to the guide button acts as a pointer hover, which opens the guide
        // panel.
        UnityEngine.UI.GraphicRaycaster.Hovered = Engine.SceneObjects().First(g => g.name == "GuideButton");
        host.Run(0.5);
        var guide = Host.Active<TeacherGuidePanel>();
        var items = guide.GuidedParent.GetComponentsInChildren<TeacherGuideItem>();
        Assert.Equal("Gợi ý cho giáo viên", guide.GuideTitle.text);
        Assert.Equal(new[] { "Cho học sinh quan sát từng bức tranh. <br>Hỏi: <b>Các bạn nhỏ đang làm gì?</b>",
            "Nhắc học sinh đi bộ trên vỉa hè và nắm tay người lớn khi qua đường." }, items.Select(i => i.Text()));
        // One increase raises the size to 25; fifty more stop at the 64 ceiling, and fifty
        // decreases stop at the 18 floor.
        guide.IncreaseGuideFontsize();
        Assert.All(items, i => Assert.Equal(25, i.content.fontSize));
        for (var i = 0; i < 50; i++) guide.IncreaseGuideFontsize();
        Assert.All(items, i => Assert.Equal(64, i.content.fontSize));
        for (var i = 0; i < 50; i++) guide.DecreaseGuideFontsize();
        Assert.All(items, i => Assert.Equal(18, i.content.fontSize));

        // Ending the hover closes the panel within 2.5 s.
        UnityEngine.UI.GraphicRaycaster.Hovered = null;
        host.Run(2.5);
        Assert.False(guide.GuidedPanel.activeSelf);
    }

    [Fact]
    public void TheCreditsShowTheClassAndSendTheRating()
    {
        var host = Host.StartLesson();
        Host.GoTo(host, "CREDIT");
        Assert.True(host.RunUntil(() => Host.Active<CreditComponent>() != null));
        var credit = Host.Active<CreditComponent>();
        Assert.Equal(new[] { "Hà Nội", "Phường Hoàn Kiếm", "Trường Tiểu học Hoàn Kiếm", "Nguyễn Văn An", "1A", "Lớp 1", "0 bài học" },
            new[] { credit.departmentEducation.text, credit.divisionEducation.text, credit.centerName1.text, credit.teacherName.text,
                credit.className.text, credit.grade.text, credit.completesLessons.text });

        // Sending with no stars, then with stars but no comment, gives a different toast each
        // time; with both it thanks the user and resets the comment and every star.
        credit.OnSendClick();
        Assert.True(host.RunUntil(() => Host.Toast == "Hãy số sao đánh giá chất lượng bài học.", 5));
        // Clicking star index 3 lights it and every star below it, four in all.
        credit.stars[3].OnClick();
        Assert.Equal(new[] { true, true, true, true, false }, credit.stars.Select(s => s.active));
        credit.OnSendClick();
        Assert.True(host.RunUntil(() => Host.Toast == "Hãy nhập nội dung phản hồi bài học.", 5));
        credit.commnentInput.text = "Bài học rất hay.";
        credit.OnSendClick();
        Assert.True(host.RunUntil(() => Host.Toast == "Cảm ơn bạn đã gửi đánh giá.", 5));
        Assert.Equal("", credit.commnentInput.text);
        Assert.All(credit.stars, s => Assert.False(s.active));
    }
}
