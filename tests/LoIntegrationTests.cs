using System.Diagnostics;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.RegularExpressions;
using Com.Galnobex.LoIntegration.Arguments;
using Com.Galnobex.LoIntegration.Definitions;
using Com.Galnobex.LoIntegration.Extensions;
using Com.Galnobex.LoIntegration.Threading;
using Com.Galnobex.LoIntegration.Web;
using Galnobex.StandIn;

namespace Galnobex.Tests;

public sealed class LoIntegrationTests : IAsyncLifetime
{
    private const string Page = "https://lab.example/order?patient=12&ward=3";
    private const string Script = "function testFunction() \r\n{ \r\n\twindow.external.Callback('Called from injected script') \r\n}";

    private StandInServer _server;
    private readonly HttpClient _http = new();

    public async Task InitializeAsync() => _server = await StandInServer.StartAsync();

    public async Task DisposeAsync()
    {
        _http.Dispose();
        await _server.DisposeAsync();
    }

    private string CallbackUrl => _server.BaseUrl + "/integration/callback";

    private Task<StandInServer.IntegrationCallback[]> ReportsAsync()
        => _http.GetFromJsonAsync<StandInServer.IntegrationCallback[]>(_server.BaseUrl + "/integration/callbacks");

    /// <summary>The command line as LabOrderingEngine.StartBrowserInstance builds it (DtAppCore is not referenced here).</summary>
    private static string LabOrderingCommandLine(string url, string callbackUrl, bool showControls, string title)
    {
        static string EscapeArg(string value)
            => value == null ? null : Regex.Replace(Regex.Replace(value, @"(\\*)""", @"$1$1\"""), @"(\\+)$", @"$1$1");

        string args = $"-u \"{EscapeArg(url)}\" -c \"{EscapeArg(callbackUrl)}\"";
        if (showControls)
            args += " -f";
        if (title != null)
            args += $" -t \"{EscapeArg(title)}\"";
        return args;
    }

    /// <summary>
    /// Splits a command line into the program's arguments as Windows does: .NET parses
    /// ProcessStartInfo.Arguments by those rules on every system, and printf echoes one per line.
    /// </summary>
    private static string[] SplitAsWindows(string commandLine)
    {
        using var p = Process.Start(new ProcessStartInfo("printf", @"%s\n " + commandLine) { RedirectStandardOutput = true })!;
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output.Split('\n')[..^1];
    }

    [Fact]
    public void AppArgumentsReadTheCommandLineTheDesktopProgramBuilds()
    {
        const string title = @"Orders for ""Smith, J"" in C:\lab\";
        var full = new AppArguments(SplitAsWindows(LabOrderingCommandLine(Page, "http://127.0.0.1:23330/lo?id=\"7\"", true, title)));
        var plain = new AppArguments(SplitAsWindows(LabOrderingCommandLine(Page, "http://127.0.0.1:23330/lo", false, null)));
        var untitled = new AppArguments(SplitAsWindows(LabOrderingCommandLine(Page, "http://127.0.0.1:23330/lo", true, "")));

        Assert.Equal((Page, "http://127.0.0.1:23330/lo?id=\"7\"", true, title), (full.Url, full.CallbackUrl, full.IsFullUi, full.WindowTitle));
        Assert.Equal((Page, "http://127.0.0.1:23330/lo", false, null), (plain.Url, plain.CallbackUrl, plain.IsFullUi, plain.WindowTitle));
        Assert.Equal((true, ""), (untitled.IsFullUi, untitled.WindowTitle));
    }

    [Fact]
    public async Task APageLoadIsReportedAndAnsweredWithThePagesScriptAndTheScriptsCallbackWithTheNext()
    {
        await _http.PutAsync($"{_server.BaseUrl}/integration/scripts?page={Uri.EscapeDataString(Page)}", new StringContent(Script));
        var api = new GalnobexRemoteApiService();
        var main = new WebBrowserPageDetails(Page, "<html><head></head><body></body></html>");

        var loaded = await api.CallbackFromLegacyRequestAsync(CallbackUrl, null, main, new WebBrowserPageDetails(Page + "#frame", "<html></html>"));
        var called = await api.CallbackFromLegacyRequestAsync(CallbackUrl, "Called from injected script".Encode64(), main);

        Assert.Equal(Script, loaded.GetDecodedJavascript());
        Assert.True(called.Success);
        Assert.Null(called.GetDecodedJavascript());
        Assert.Equal(
            [new("page-load", Page, null), new("script-callback", Page, "Called from injected script")],
            await ReportsAsync());
    }

    [Fact]
    public async Task CloseIsReportedToTheCallbackUrlAndNothingIsPostedWithoutOne()
    {
        var api = new GalnobexRemoteApiService();

        await api.CallbackWithCloseAsync(null);
        await api.CallbackWithCloseAsync(CallbackUrl);

        Assert.Equal([new StandInServer.IntegrationCallback("closed", CallbackUrl, null)], await ReportsAsync());
    }

    [Fact]
    public async Task ARepeatTimerWhoseCallbackThrowsOnceKeepsTickingAndTheProcessLives()
    {
        int ticks = 0;
        using var timer = new RestrictedRepeatTimer(20, () =>
        {
            if (Interlocked.Increment(ref ticks) == 1)
                throw new InvalidOperationException("first tick fails");
        });

        Assert.True(await TestSetup.WaitFor(() => Volatile.Read(ref ticks) >= 3));
    }

    [Fact]
    public void TheInjectedFunctionsNameIsFoundWhenItsBodyOnTheSameLineCallsAnotherFunction()
    {
        var regex = (Regex)typeof(WebPageLoader).GetField("ExtractFnNameRegex", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

        Assert.Equal("testFunction", regex.Match(Script).Value);
        Assert.Equal("report", regex.Match("function report() { window.external.Callback(getOrder()); }").Value);
    }
}
