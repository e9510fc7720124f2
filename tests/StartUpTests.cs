/*
 * Checks how the splash scene starts when the server is unreachable and when the network answers
 * with a web page. With no server address on a fresh install, the offline confirm appears;
 * choosing yes stores lock 4, shows the expired alert, and its button requests quit. SignInPage
 * serves a fixed HTML page on a loopback port to every request, and the app must still go on to
 * the sign-in scene.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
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

    /// <summary>A network whose sign-in page answers every request with 200 and HTML.</summary>
    static string SignInPage()
    {
        // Port 0 lets the system choose a free port, which the returned address reads back.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The accept loop runs for the rest of the process, and each client is served in its own
        // task.
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    using var stream = client.GetStream();
                    var request = "";
                    var buffer = new byte[4096];
                    int read;
                    // Reads until the blank line that ends the headers, or until the client
                    // closes.
                    while (!request.Contains("\r\n\r\n") && (read = await stream.ReadAsync(buffer)) > 0)
                        request += Encoding.ASCII.GetString(buffer, 0, read);
                    var page = "<html><body>Wi-Fi</body></html>";
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(
                        $"HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: {page.Length}\r\nConnection: close\r\n\r\n{page}"));
                    // The short delay lets the client read the reply before the connection is
                    // disposed.
                    await Task.Delay(100);
                    client.Dispose();
                });
            }
        });
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    [Fact]
    public void AStartWhoseRepliesAreNotJsonGoesOnToSignIn()
    {
        var host = new Host(SignInPage()).Load("SplashScene");
        Assert.True(host.RunUntil(() => Engine.ActiveScene == "SignInScene"));
    }
}
