/*
 * Unit tests for the Common library. They cover JSON reading through an interface converter, the
 * debounce and repeat timers, and posting work through UiContext. They also cover the message-box
 * stack and countdown, the ping helper, the undoable collection, a visibility converter, string
 * and sequence extensions, and reading a chunked HTTP request body. Each test builds its own
 * objects, and the timing tests cap their waits with limits well above the delays under test.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Text.Json.Serialization;
using Com.Galnobex.Common.Collection;
using Com.Galnobex.Common.Converters;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Json;
using Com.Galnobex.Common.Threading;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.Common.Web;
using Microsoft.UI.Xaml;

namespace Galnobex.Tests;

public class CommonTests
{
    public interface IStamp
    {
        string? Name { get; }
        DateTime? At { get; }
    }

    public class Stamp : IStamp
    {
        [JsonPropertyName("name")] public string? Name { get; set; }
        [JsonPropertyName("at")] public DateTime? At { get; set; }
    }

    /// <summary>
    /// Shared by the JSON tests: the first converter lets a member typed IStamp be read as a Stamp,
    /// and the second handles the dates.
    /// </summary>
    private static readonly JsonConverter[] Converters = [new JsonConcreteConverter<IStamp, Stamp>(), new JsonDateTimeConverter()];

    /// <summary>
    /// Runs what is posted on the pool, as a dispatcher runs it on its thread, and keeps what it
    /// throws from ending the test run.
    /// </summary>
    private sealed class DispatchingContext : SynchronizationContext
    {
        /// <summary>
        /// Post returns at once and the callback runs later on a pool thread; the catch matters
        /// because an exception escaping a pool thread would end the test process.
        /// </summary>
        public override void Post(SendOrPostCallback d, object? state) => Task.Run(() =>
        {
            try { d(state); }
            catch (Exception) { }
        });
    }

    [Fact]
    public void InterfaceTypedJsonReadsThroughItsClassWithServerTimesAsLocal()
    {
        // The first time carries no offset and the second carries +02:00, so the two are read
        // differently.
        var list = """[{"name":"a","at":"2024-05-01 10:20:30"},{"name":"b","at":"2024-05-01T10:20:30+02:00"}]""".FromJson<IStamp[]>(Converters);

        Assert.IsType<Stamp>(list![0]);
        // A time without an offset is expected to be taken as UTC and shown as local time, while
        // 10:20:30 at +02:00 below is 08:20:30 UTC.
        Assert.Equal(new DateTime(2024, 5, 1, 10, 20, 30, DateTimeKind.Utc).ToLocalTime(), list[0].At);
        Assert.Equal(new DateTime(2024, 5, 1, 8, 20, 30, DateTimeKind.Utc).ToLocalTime(), list[1].At);

        var back = list[1].ToJson(false)!.FromJson<IStamp>(Converters);
        Assert.Equal(("b", list[1].At), (back!.Name, back.At));
        Assert.Null("not json".FromJson<IStamp>(Converters));
    }

    [Fact]
    public async Task ResettableExecRunsTheLastActionOnceAfterABurst()
    {
        // The five triggers below come about 10 ms apart, so each one restarts the wait before it
        // can run out, and only the last action is expected to run.
        using var exec = ResettableExec.Create(500);
        var runs = new List<int>();

        for (var i = 1; i <= 5; i++)
        {
            // This is a copy per pass: the lambdas would otherwise share i, which is 6 when the
            // loop ends, and the expected [5] would fail.
            var n = i;
            exec.Trigger(() => runs.Add(n));
            await Task.Delay(10);
        }

        Assert.Equal(5, exec.TripCount);
        // Other tests load the thread pool, so the timer may fire late: wait for it, then a while more.
        for (var waited = 0; runs.Count == 0 && waited < 10000; waited += 100)
            await Task.Delay(100);
        // The extra wait gives a second, unwanted run time to show up before the list is checked.
        await Task.Delay(600);
        Assert.Equal([5], runs);
        Assert.Equal(0, exec.TripCount);
    }

    [Fact]
    public async Task RestrictedRepeatTimerKeepsTickingAfterItsCallbackThrows()
    {
        var ticks = 0;
        using var timer = new RestrictedRepeatTimer(20, () =>
        {
            Interlocked.Increment(ref ticks);
            throw new InvalidOperationException("tick failed");
        });

        Assert.True(await TestSetup.WaitFor(() => Volatile.Read(ref ticks) >= 3));
    }

    [Fact]
    public async Task CallAsyncOffTheUiThreadFaultsItsTaskWhenTheFunctionThrows()
    {
        var ui = new UiContext();
        var previous = SynchronizationContext.Current;
        // UiContext is initialised while DispatchingContext is current, and the old context is put
        // back at once so later code on this thread keeps its own.
        SynchronizationContext.SetSynchronizationContext(new DispatchingContext());
        ui.Init(new object());
        SynchronizationContext.SetSynchronizationContext(previous);

        var call = ui.CallAsync<int>(() => throw new InvalidOperationException("func failed"));

        // The 10-second delay turns a call that never finishes into a failed assertion instead of
        // a hung test.
        Assert.Same(call, await Task.WhenAny(call, Task.Delay(10000)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => call);
    }

    [Fact]
    public void MessageBoxStackKeepsMessagesOldestFirstAndUpdatesThemById()
    {
        var t = new DateTime(2024, 1, 1, 12, 0, 0);
        MessageBoxParameters Msg(string id, int minutes, string text = "m") =>
            new(id, "title", text, "sub", MessageButton.Ok, dtInfo: t.AddMinutes(minutes));
        var stack = new MessageBoxStack();
        stack.Update(Msg("b", 2), Msg("a", 1));
        var c = Msg("c", 3);
        stack.Update(c);

        // b is replaced by id with new text, and d, at minute 0, goes first; the returned list
        // holds the entries this update did not name, a and c.
        var untouched = stack.Update(Msg("b", 2, "changed"), Msg("d", 0));

        Assert.Equal(["d", "a", "b", "c"], stack.Messages.Select(m => m.Id));
        Assert.Equal("changed", stack.Messages[2].Message);
        Assert.Equal(["a", "c"], untouched.Select(m => m.Id));
        stack.Remove(stack.IndexOf(c));
        Assert.Equal(["d", "a", "b"], stack.Messages.Select(m => m.Id));
    }

    [Fact]
    public void MessageTextChangesNotifyTheTextAndItsVisibilityAndCountdownRunsFiveToZero()
    {
        var p = new MessageBoxParameters(1, "t", "m", "sub", MessageButton.Ok);
        var raised = new List<string?>();
        p.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        p.SubMessage = "";
        var shown = new List<string>();
        // The loop stops when no next value is left, so the last value is added after it; the
        // expected texts carry the plural s only for 5 down to 2.
        while (p.MoveToNextCountdownValue("closing in {0} second{1}"))
            shown.Add(p.SubSubMessageItems![0].Value);
        shown.Add(p.SubSubMessageItems![0].Value);

        Assert.Equal(nameof(p.SubMessage), raised[0]);
        Assert.Equal(nameof(p.SubMessageVisibility), raised[1]);
        Assert.Contains(nameof(p.SubSubMessageItems), raised);
        Assert.Contains(nameof(p.SubSubMessageVisibility), raised);
        Assert.Equal(["closing in 5 seconds", "closing in 4 seconds", "closing in 3 seconds", "closing in 2 seconds",
                      "closing in 1 second", "closing in 0 second"], shown);
        Assert.False(p.InCountdown);
    }

    [Fact]
    public async Task PingTriesTheAlternativesAndReportsTimeoutWhenNoneAnswers()
    {
        // The .invalid name never resolves, so the answer has to come from the alternative
        // address.
        Assert.Equal(PingResult.Ok, await PingHelper.PingAsync("host.invalid", 1, 10, "127.0.0.1"));
        // With the alternative unresolvable too, the result is expected to be Timeout; an empty
        // host gives Fail.
        Assert.Equal(PingResult.Timeout, await PingHelper.PingAsync("host.invalid", 2, 10, "other.invalid"));
        Assert.Equal(PingResult.Fail, await PingHelper.PingAsync(""));
    }

    [Fact]
    public void ObservableCollectionUndoesItsFirstChangeAndHoldsBackAdditionsUntilConfirmed()
    {
        var items = new ObservableCollectionEx<int>();
        items.AddRangeNotify(false, 1, 2, 3);
        items.AutoUndo = true;
        // With AutoUndo on, Undo is expected to revert the most recent change: first the added 4
        // and then the removed 1.
        items.Add(4);
        items.Undo();
        Assert.Equal([1, 2, 3], items);
        items.Remove(1);
        items.Undo();
        Assert.Equal([1, 2, 3], items);

        items.AutoUndo = false;
        var changes = new List<NotifyCollectionChangedEventArgs>();
        items.CollectionChanged += (_, e) => changes.Add(e);
        // These additions stay out of the list and raise no event until ConfirmAdditions, which
        // adds them with a single event carrying both.
        items.AddWithoutNotify(5);
        items.AddWithoutNotify(6);
        Assert.Equal([1, 2, 3], items);
        Assert.Empty(changes);
        items.ConfirmAdditions();
        Assert.Equal([1, 2, 3, 5, 6], items);
        Assert.Equal([5, 6], changes.Single().NewItems!.Cast<int>());
    }

    [Fact]
    public void VisibilityConverterHidesAnUnsetDateAndConvertsAVisibilityBack()
    {
        var converter = new BoolToVisibilityConverterEx();

        Assert.Equal(Visibility.Collapsed, converter.Convert(DateTime.MinValue, typeof(Visibility), null!, ""));
        Assert.Equal(Visibility.Visible, converter.Convert(DateTime.Now, typeof(Visibility), null!, ""));
        Assert.Equal(false, converter.ConvertBack(Visibility.Collapsed, typeof(bool), null!, ""));
        Assert.Equal(true, converter.ConvertBack(Visibility.Visible, typeof(bool), null!, ""));
    }

    [Fact]
    public void SplitOnMatchKeepsEveryItemThatFailsThePredicate()
    {
        var (even, odd) = new[] { 1, 2, 3, 3, 2, 5 }.SplitOnMatch(n => n % 2 == 0);

        Assert.Equal([2, 2], even);
        Assert.Equal([1, 3, 3, 5], odd);
    }

    [Fact]
    public void NeedsFormattingCountsPlaceholdersWithLongFormatsAndNotUnclosedBraces()
    {
        // Colons inside a format, as in {1:HH:mm}, stay within one placeholder; in the second
        // string {1{ is never closed and is not counted.
        Assert.Equal(3, "On {0:yyyy-MM-dd} at {1:HH:mm} paid {2:N2}".NeedsFormatting());
        Assert.Equal(1, "{0} {1{".NeedsFormatting());
    }

    [Fact]
    public async Task RequestBodySentInChunksIsReadIntoItsClass()
    {
        var port = RestApiClientTests.FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        using var client = new HttpClient();
        var request = new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:{port}/") { Content = new StringContent("""{"name":"a"}""") };
        // Chunked transfer sends no Content-Length, which HttpListener reports as -1, as checked
        // below.
        request.Headers.TransferEncodingChunked = true;
        // The send is not awaited yet: the response only comes after the listener has taken the
        // request and closed it.
        var send = client.SendAsync(request);

        var context = await listener.GetContextAsync();
        var (text, stamp) = context.Request.FromRequest<IStamp, Stamp>();
        context.Response.Close();
        await send;

        Assert.Equal(-1, context.Request.ContentLength64);
        Assert.Equal(("""{"name":"a"}""", "a"), (text, stamp?.Name));
    }
}
