using System.Collections.Concurrent;
using System.Diagnostics;
using Com.Galnobex.Hardware.Comms;
using Com.Galnobex.Hardware.Definitions;
using Com.Galnobex.Hardware.Interfaces.Comms;
using Com.Galnobex.Hardware.Management;

namespace Galnobex.Tests;

public sealed class HardwareTests : IDisposable
{
    /// <summary>The V2 emulator, noting each command the manager sends it.</summary>
    private sealed class Button : PanicButtonPortOpsEmulatorV2, ISerialPortOps
    {
        private readonly ConcurrentQueue<string> _sent = new();
        public string Sent => string.Join(" ", _sent);

        public new bool Send(string data)
        {
            _sent.Enqueue(data.Trim());
            return base.Send(data);
        }
    }

    private readonly Button _button = new();
    private readonly PanicButtonStateManager _manager;
    private readonly ConcurrentQueue<PanicButtonState> _states = new();

    public HardwareTests()
    {
        _manager = new PanicButtonStateManager(_button, null);
        _manager.StateChanged += (_, e) => _states.Enqueue(e.State);
    }

    public void Dispose() => _manager.Dispose();

    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 250 && !done(); i++) await Task.Delay(20);
        Assert.True(done());
    }

    [Fact]
    public async Task PressIsAcknowledgedReplayedAfterReadyAndCommandsSetTheirStates()
    {
        Assert.False(_manager.IsAvailable);

        // The emulator raises the press once its ping link is up, just after it reports ready,
        // which makes the manager available.
        _button.Press();
        await Until(() => _states.Count == 1);
        Assert.True(_manager.IsAvailable);
        _manager.Ping();
        _manager.Ping();
        Assert.True(_manager.Responding());
        _manager.Cancel();
        _manager.ForcePress();

        Assert.Equal(
            [PanicButtonState.Acknowledged, PanicButtonState.Acknowledged, PanicButtonState.Responding, PanicButtonState.Connected, PanicButtonState.AcknowledgedManual],
            _states.ToArray());
        Assert.Equal("a q f q r c q f", _button.Sent);
    }

    [Fact]
    public async Task ExternalErrorsDropPressesAndSwitchThePing()
    {
        _manager.SetExternalErrors(true);
        _button.Press();
        // State 1: the emulator has raised HELP, after its ready.
        await Until(() => _button.CurrentState == (PanicButtonState)1);
        _manager.Ping();
        _manager.ForcePress();
        _manager.SetExternalErrors(false);
        _manager.Ping();

        Assert.Equal([PanicButtonState.Connected, PanicButtonState.AcknowledgedManual], _states.ToArray());
        Assert.Equal("p c f q", _button.Sent);
    }

    [Fact]
    public async Task PortErrorRemovesTheConnectionAndClearsAvailability()
    {
        await Until(() => _manager.IsAvailable);
        var changes = 0;
        _manager.IsAvailableChanged += (_, _) => changes++;

        _manager.ComErrorTest();
        _manager.Ping();

        Assert.False(_manager.IsAvailable);
        Assert.Equal(1, changes);
        Assert.False(_manager.Responding());
        Assert.Equal("", _button.Sent);
    }

    [Fact]
    public async Task OlderEmulatorHoldsAPressForTwoSecondsBeforeItsNextTickAnswersAPing()
    {
        using var button = new PanicButtonPortOpsEmulator();
        var clock = Stopwatch.StartNew();
        var received = new ConcurrentQueue<(string Data, long At)>();
        button.SerialDataReceived += (_, e) => received.Enqueue((e.Data, clock.ElapsedMilliseconds));

        // The tick that raises HELP sleeps 2 s with the LED lit; no other tick runs meanwhile.
        button.Press();
        Assert.True(await TestSetup.WaitFor(() => received.Count == 1));
        button.Send("p");
        Assert.True(await TestSetup.WaitFor(() => received.Count == 2));

        var (help, ack) = (received.First(), received.Last());
        Assert.Equal(("HELP", "ACK"), (help.Data, ack.Data));
        Assert.True(ack.At - help.At >= 1900, $"ACK came {ack.At - help.At} ms after HELP");
    }
}
