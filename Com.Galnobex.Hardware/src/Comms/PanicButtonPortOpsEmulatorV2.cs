/*
 * Emulates a panic button device that tracks its link through pings. A RestrictedRepeatTimer set
 * to 1500 ms enqueues 'p', and one set to 100 ms runs ProcessingLoop. Each ProcessingLoop call
 * dequeues at most one message and passes its first character to loop. loop decides from the last
 * processed ping whether the link is up, and applies transitions that follow idle, pressed, 'a',
 * 'r', with 'c' returning to idle from anywhere. It raises ACK, HELP and Ready, then advances the
 * LED pattern chosen by setLedParameters by the time since the previous tick.
 */
using System.Collections.Concurrent;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Threading;
using Com.Galnobex.Hardware.Args;
using Com.Galnobex.Hardware.Definitions;
using Com.Galnobex.Hardware.Interfaces.Comms;

namespace Com.Galnobex.Hardware.Comms;

public class PanicButtonPortOpsEmulatorV2 : ISerialPortOps
{
    private const int ButtonPin = 9;
    private const int LedPin = 10;
    private readonly RestrictedRepeatTimer _processingTimer;
    private readonly RestrictedRepeatTimer _pingLoop;
    private const int HIGH = 255;
    private const int LOW = 0;
    private int _buttonPinValue;
    private int _ledPinValue;

    private const int buttonPin = 9;
    private const int ledPin = 10;
    /// <summary>
    /// Disconnected pattern: on for 800 ms of every 5000 ms cycle.
    /// </summary>
    private const int noSignalFlashTimeout = 5000;
    private const int noSignalFlashLength = 800;
    private const int buttonPressTimeout = 5000;
    /// <summary>
    /// With pings queued every 1500 ms, the link survives one missed ping (3000 ms gap) but drops
    /// after two (4500 ms).
    /// </summary>
    private const int lastPingTimeout = 4000;

    private int _buttonState;
    /// <summary>
    /// Stays 0 until the first 'p' is processed, which isValidPingState treats as never connected.
    /// </summary>
    private ulong _lastPing;
    private ulong _currentMsecs;
    private bool _connected;
    private int _ledState;
    /// <summary>
    /// Pattern fields are set together by setLedParameters and read by processLedState;
    /// _flashElapsed accumulates tick time toward the next flash edge or pulse step.
    /// </summary>
    private int _flashPeriod;
    private int _flashOnLength;
    private float _pulsePeriod;
    private float _pulseDirection;
    private int _flashElapsed;
    private bool _pulse;
    private readonly ConcurrentQueue<string> _msgQueue = new();
    /// <summary>
    /// Set at construction, so the first tick's elapsed time covers the gap since the constructor
    /// ran.
    /// </summary>
    private ulong _lastMsecs = (ulong)Environment.TickCount;

    public PanicButtonPortOpsEmulatorV2()
    {
        // Stands for the device instance ID a real connection is given.
        Identifier = $"{nameof(PanicButtonPortOpsEmulatorV2)}\\{Guid.NewGuid():N}";
        // The link is down until the first ping, so the LED starts with the no-signal flash.
        setDefaultLedParameters();
        _processingTimer = new RestrictedRepeatTimer(100, ProcessingLoop, false);
        _pingLoop = new RestrictedRepeatTimer(1500, () => { _msgQueue.Enqueue("p"); }, true);
    }

    public void Press()
    {
        if (_buttonState == 0) this._buttonPinValue = HIGH;
    }

    public PanicButtonState CurrentState => (PanicButtonState)_buttonState;

    public string Identifier { get; }
    public string ComPort { get; }
    public bool IsOk => true;

    public bool Send(string data)
    {
        _msgQueue.Enqueue(data);
        return true;
    }

    private void digitalWrite(int pin, int brightness)
    {
        switch (pin)
        {
            case ButtonPin:
                _buttonPinValue = brightness;
                break;
            case LedPin:
                _ledPinValue = brightness;
                break;
        }
    }

    private int digitalRead(int pin)
    {
        switch (pin)
        {
            case ButtonPin:
                var toReturn = _buttonPinValue;
                // Reading clears the pin, so one press raises HELP once.
                _buttonPinValue = 0;
                return toReturn;
            case LedPin:
                return _ledPinValue;
        }

        return 0;
    }

    private void delay(int msecDelay)
    {
        Thread.Sleep(msecDelay);
    }

    private void analogWrite(int pin, int brightness)
    {
        switch (pin)
        {
            case ButtonPin:
                _buttonPinValue = brightness;
                break;
            case LedPin:
                _ledPinValue = brightness;
                break;
        }
    }


    private void ProcessingLoop()
    {
        this._msgQueue.TryDequeue(out var message);

        var c = message?.Trim().FirstOrDefault();
        loop(c);
    }

    public void StartTimer(int msecsTimeout)
    {
    }


    public bool SimulateError()
    {
        // Only raises PortError; the link state and LED are not affected.
        this.PortError.TryFire(this);
        return false;
    }

    public event EventHandler? Ready;
    public event EventHandler<SerialPortOpsEventArgs>? SerialDataReceived;
    public event EventHandler? Timeout;
    public event EventHandler? PortError;

    private void loop(char? c)
    {
        _currentMsecs = (ulong)Environment.TickCount;
        // The body always ends in the break below, so it runs once per call.
        for (;;)
        {
            var validPingState = isValidPingState();
            // This check runs before the message switch, so a 'p' handled in this call only brings
            // the link up on the next tick.
            if (validPingState != _connected)
            {
                _connected = validPingState;
                if (_connected)
                {
                    // The current state's pattern comes back, as 'a' and 'r' set it.
                    if (_buttonState == 2)
                        setLedParameters(300, 150, false);
                    else if (_buttonState == 3)
                        setLedParameters(1800, 0, true);
                    else
                        setLedParameters(0, 0, false);
                    // Like a real port once opened, a link that comes up reports ready.
                    this.Ready.TryFire(this);
                }
                else
                    setDefaultLedParameters();
            }

            switch (c)
            {
                case 'p':
                {
                    this.SerialDataReceived.TryFire(this, new SerialPortOpsEventArgs("ACK"));
                    _lastPing = _currentMsecs;
                    break;
                }

                // 'a' is ignored unless the state is 1 and 'r' unless it is 2, so neither can skip
                // a step.
                case 'a' when _buttonState == 1:
                    _buttonState = 2;
                    // Flash on for 150 ms of each 300 ms cycle; with 100 ms ticks that is about
                    // one tick on and two off.
                    setLedParameters(300, 150, false);
                    break;
                case 'r' when _buttonState == 2:
                    _buttonState = 3;
                    setLedParameters(1800, 0, true);
                    break;
                case 'c':
                    _buttonState = 0;
                    // A flash period of 0 means steady on in processLedState.
                    setLedParameters(0, 0, false);
                    break;
            }

            // The short-circuit leaves the pin unread while disconnected, so a press made then
            // stays latched and raises HELP once the link comes up.
            if (_connected && _buttonState == 0 && digitalRead(buttonPin) == HIGH)
            {
                this.SerialDataReceived.TryFire(this, new SerialPortOpsEventArgs("HELP"));
                _buttonState = 1;
            }

            processLedState();
            // Stored after processLedState so the next tick measures from this one.
            _lastMsecs = _currentMsecs;
            break;
        }
    }

    private void applyLed(int brightness)
    {
        // Writes only on change; the pulse code also updates _ledState, so it always holds the
        // last level written.
        if (brightness != _ledState)
        {
            _ledState = brightness;
            digitalWrite(ledPin, _ledState);
        }
    }

    private void applyNextLedPulse(int factor)
    {
        // factor counts the pulse steps that fit in the elapsed time, so a late tick moves the
        // level further instead of falling behind.
        _ledState += (int)(_pulseDirection * factor);
        if (_ledState >= HIGH)
        {
            _pulseDirection = -1;
            _ledState = HIGH;
        }

        if (_ledState <= 0)
        {
            _pulseDirection = 1;
            _ledState = 0;
        }

        analogWrite(ledPin, _ledState);
    }

    private bool isValidPingState()
    {
        // Example: last ping at 10000 and now 13900 gives 3900, still connected; at 14000 the link
        // drops.
        return _lastPing > 0 && _currentMsecs - _lastPing < lastPingTimeout;
    }

    private void processLedState()
    {
        var msecs = (int)(_currentMsecs - _lastMsecs);
        if (!_pulse)
        {
            if (_flashPeriod == 0)
            {
                applyLed(HIGH);
            }
            else
            {
                _flashElapsed += msecs;

                // An on-length of 0 with a non-zero period keeps the LED on for the whole cycle.
                if (_flashOnLength == 0 || _flashElapsed <= _flashOnLength)
                {
                    applyLed(HIGH);
                }
                else
                {
                    applyLed(LOW);

                    // The cycle resets only at the end of its off part, so the next cycle starts
                    // lit.
                    if (_flashPeriod == 0 || _flashElapsed >= _flashPeriod)
                    {
                        _flashElapsed = 0;
                    }
                }
            }
        }
        else
        {
            _flashElapsed += msecs;
            if (_flashElapsed >= _pulsePeriod)
            {
                // Example with period 1800: _pulsePeriod is about 3.53 ms, so a 100 ms tick gives
                // factor 28; the remainder is dropped when _flashElapsed resets.
                int factor = (int)(_flashElapsed / _pulsePeriod);
                applyNextLedPulse(factor);
                _flashElapsed = 0;
            }
        }
    }

    private void setDefaultLedParameters()
    {
        setLedParameters(noSignalFlashTimeout, noSignalFlashLength, false);
    }

    private void setLedParameters(int flashPeriod, int flashOnLength, bool pulse)
    {
        _flashPeriod = flashPeriod;
        _flashOnLength = flashOnLength;
        _pulse = pulse;
        if (pulse)
            _pulsePeriod = _flashPeriod / 510f;
        else
            _pulsePeriod = 0;
        // Every pattern change restarts the pulse upward and the flash cycle from its lit part.
        _pulseDirection = 1;
        _flashElapsed = 0;
    }

    public void Dispose()
    {
        this._processingTimer.Dispose();
        this._pingLoop.Dispose();
    }
}
