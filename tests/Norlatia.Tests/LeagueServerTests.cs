/*
 * LeagueServer starts the server build as a child process on a free loopback port and waits until
 * it answers. ServerCollection shares one instance across every class in the "server" collection
 * and kills the process on Dispose. The tests sign in through the browser helper into a file store
 * and check that DefaultHttpClient refreshes an expired access token. They also drive the console
 * host as a process through standard input and output.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Norlatia.Models.Dto;
using Norlatia.Services;
using Norlatia.Services.Interfaces;

namespace Norlatia.Tests;

/// <summary>
/// The stand-in server on a free loopback port, with access tokens that live two seconds.
/// </summary>
public sealed class LeagueServer : IDisposable
{
    private readonly Process _process;
    public string Url { get; }

    /// <summary>
    /// Climbs five folders from the test output and reuses its configuration folder name. From
    /// repo/tests/Norlatia.Tests/bin/Debug/net10.0, Built("Server") yields the Debug/net10.0
    /// Server.dll of the project folder under repo.
    /// </summary>
    public static string Built(string project) =>
        Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs", project, "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net10.0", project + ".dll"));

    public LeagueServer()
    {
        // Port 0 lets the OS choose a free port; the listener is stopped at once so the server can
        // bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        // Standard output is captured, so the server's log is not printed among test output.
        _process = Process.Start(new ProcessStartInfo("dotnet", [Built("Server"), "--urls", Url, "--TokenLifetime", "2"]) { RedirectStandardOutput = true })!;
        using var http = new HttpClient();
        // Polls up to 100 times at 200 ms, about 20 seconds. Any HTTP response, even an error
        // status, counts as ready, because only connection failures throw. If the server never
        // answers, the constructor still returns.
        for (var i = 0; i < 100; i++)
        {
            try
            {
                http.GetAsync(Url + "/api/players").GetAwaiter().GetResult();
                return;
            }
            catch (HttpRequestException)
            {
                Thread.Sleep(200);
            }
        }
    }

    public void Dispose() => _process.Kill();
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<LeagueServer> { }

[Collection("server")]
public class LeagueServerTests(LeagueServer server)
{
    /// <summary>Signs a player in as the host's browser does and keeps the tokens as the app does.</summary>
    private async Task<DefaultHttpClient> SignIn(string email)
    {
        // Without an app container, the client is built directly over the connectivity service
        // once the tokens are stored.
        var data = Directory.CreateTempSubdirectory().FullName;
        var store = new FileStore(Path.Combine(data, "store.json"));
        Device.Install(typeof(Preferences), store);
        Device.Install(typeof(SecureStorage), store);
        Device.Install(typeof(Connectivity), new Device());
        store.Set("server", server.Url);
        var result = await new Browser(_ => Task.FromResult(email)).AuthenticateAsync(new WebAuthenticatorOptions
        {
            Url = new Uri(server.Url + "/account/login?app=maui"),
            CallbackUrl = new Uri("norlatia://"),
        });
        await store.SetAsync("access_token", result.AccessToken);
        await store.SetAsync("refresh_token", result.RefreshToken);
        return new DefaultHttpClient(new ConnectivityService());
    }

    [Fact]
    public async Task AnExpiredAccessTokenIsRefreshedAndTheCallGoesThrough()
    {
        var http = await SignIn("cyril@norlatia.example");
        // Three seconds outlasts the token lifetime, so this call only succeeds if the client
        // refreshes.
        await Task.Delay(TimeSpan.FromSeconds(3));
        var me = await http.GetAsync<CurrentUserDto>("/api/account/me");
        Assert.Equal("Cyril Dvorak", me.DisplayName);
    }

    [Fact]
    public async Task TheHostSignsInRestoresTheSessionAndLogsOut()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        // Both runs share the data folder, so the second sees the session the first saved. The
        // whole script is written and stdin closed before all output is read.
        string Run(string input)
        {
            var host = Process.Start(new ProcessStartInfo("dotnet", [LeagueServer.Built("Host"), "--server", server.Url, "--data", data])
            { RedirectStandardInput = true, RedirectStandardOutput = true })!;
            host.StandardInput.Write(input);
            host.StandardInput.Close();
            var output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            return output;
        }

        // The first run must reach the sign-in prompt and a dashboard showing Anna, with no
        // [error] line.
        var first = Run("nobody@norlatia.example\ntap 1\n\ntap 1\nanna@norlatia.example\nquit\n");
        Assert.DoesNotContain("[error]", first);
        Assert.Contains("? Sign in as", first);
        Assert.Contains("=== Dashboard ===", first);
        Assert.Contains("Anna Novak", first);

        // The second run opens straight on the dashboard with no sign-in prompt before "> yes".
        // Answering no keeps the session, and after yes the prompt appears again.
        var second = Run("tap 2\nno\ntap 2\nyes\n\nquit\n");
        Assert.DoesNotContain("? Sign in as", second[..second.IndexOf("> yes")]);
        Assert.StartsWith("\n=== Dashboard ===", second.ReplaceLineEndings("\n"));
        Assert.Contains("? Sign in as", second[second.IndexOf("> yes")..]);
    }

    [Fact]
    public void PickingASeasonWhileTheServerIsDownShowsTheError()
    {
        // A separate server, so stopping it leaves the shared one running.
        var down = new LeagueServer();
        var host = Process.Start(new ProcessStartInfo("dotnet", [LeagueServer.Built("Host"), "--server", down.Url, "--data", Directory.CreateTempSubdirectory().FullName])
        { RedirectStandardInput = true, RedirectStandardOutput = true })!;
        host.StandardInput.WriteLine("anna@norlatia.example");
        // Reads until the dashboard header, so the host is signed in before the server goes away.
        while (host.StandardOutput.ReadLine() is { } line && !line.StartsWith("=== Dashboard")) { }
        down.Dispose();
        host.StandardInput.Write("pick 8 0\nquit\n");
        host.StandardInput.Close();
        var output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        // The failure must be shown as a snackbar line after the pick command's echo.
        Assert.Contains("[snackbar]", output[output.IndexOf("> pick")..]);
    }
}
