using UnityEngine;
using UnityStandIn;
using Xunit;

public class StartUpTests
{
    [Fact]
    public void OfflineStartIsRefusedOnAFreshInstall()
    {
        var host = new Host().Load("SplashScene");

        Assert.True(host.RunUntil(() => Host.Active<UIConfirmDialog>() != null));
        Assert.Equal("Bạn có muốn tiếp tục với chế độ ngoại tuyến không?", Host.Active<UIConfirmDialog>().message.text);

        Host.Active<UIConfirmDialog>().OnYesClick();
        Assert.True(host.RunUntil(() => Host.Active<UIAlertDialog>() != null));
        Assert.Equal(4, ES3.Load<int>("s3.lock_offline"));
        Assert.StartsWith("Thời gian sử dụng ứng dụng offline đã quá hạn", Host.Active<UIAlertDialog>().message.text);

        Host.Active<UIAlertDialog>().OnButtonClick();
        Assert.True(Engine.QuitRequested);
    }
}
