/*
 * Emulates a panic button device behind ISerialPortOps. A 100 ms timer drives ProcessingLoop. Each
 * tick takes at most one message queued by Send, changes the numeric button state or answers a
 * ping, then runs the LED step for that state and sleeps to pace it. Press latches the button pin
 * high, and the next idle tick reads and clears it, moving the state from 0 to 1 and raising HELP.
 * The state, brightness and pin fields are shared between the timer thread and callers of Press
 * and Send.
 */
using System.Collections.Concurrent;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Hardware.Args;
using Com.Galnobex.Hardware.Definitions;
using Com.Galnobex.Hardware.Interfaces.Comms;

namespace Com.Galnobex.Hardware.Comms;

public class PanicButtonPortOpsEmulator : ISerialPortOps
{
    private const int ButtonPin = 9;
    private const int LedPin = 10;
    /// <summary>
    /// Numeric state: 0 idle, 1 pressed and HELP sent, 2 after 'a', 3 after 'r'; CurrentState casts
    /// it to PanicButtonState.
    /// </summary>
    private int _buttonState;
    private int _brightness;
    private const int HIGH = 255;
    private const int LOW = 0;
    private int _buttonPinValue;
    private int _ledPinValue;
    private readonly System.Timers.Timer _processingTimer;

    public PanicButtonPortOpsEmulator()
    {
        _processingTimer = new System.Timers.Timer(100);
        _processingTimer.Elapsed += ProcessingLoop;
        _processingTimer.Start();
    }

    /// <summary>
    /// Step added to _brightness on each state 2 tick; its sign flips at each end of the 0 to 255
    /// range.
    /// </summary>
    private int _fadeAmount = 10;
    private readonly ConcurrentQueue<string> _msgQueue = new();
    private int _lastButtonState = -1;
    private int _inTick;

    public void Press()
    {
        // A press only counts while idle; in any other state the pin is left untouched.
        if (this._buttonState == 0)
        {
            this._buttonPinValue = HIGH;
        }
    }

    /// <summary>
    /// The cast follows the enum's declaration order, so 2 reads as Unacknowledged and 3 as
    /// Acknowledged.
    /// </summary>
    public PanicButtonState CurrentState => (PanicButtonState)this._buttonState;

    public string Identifier { get; }

    public string ComPort { get; }

    public bool IsOk => true;

    public bool Send(string data)
    {
        this._msgQueue.Enqueue(data);
        return true;
    }

    private void DigitalWrite(int pin, int brightness)
    {
        switch (pin)
        {
            case ButtonPin: this._buttonPinValue = brightness; break;
            case LedPin: this._ledPinValue = brightness; break;
        }
    }

    private int DigitalRead(int pin)
    {
        switch (pin)
        {
            // Reading the button pin clears it, so each Press is seen by a single read.
            case ButtonPin: var toReturn = this._buttonPinValue; this._buttonPinValue = 0; return toReturn;
            case LedPin: return this._ledPinValue;
        }

        return 0;
    }

    private void Delay(int msecDelay)
    {
        Thread.Sleep(msecDelay);
    }

    private void AnalogWrite(int pin, int brightness)
    {
        switch (pin)
        {
            case ButtonPin: this._buttonPinValue = brightness; break;
            case LedPin: this._ledPinValue = brightness; break;
        }
    }


    private void ProcessingLoop(object sender, object e)
    {
        // A tick that comes while the previous one still sleeps is skipped, so ticks never overlap.
        if (Interlocked.CompareExchange(ref this._inTick, 1, 0) == 1) { return; }

        // An empty queue leaves message null, so none of the letter checks below match.
        this._msgQueue.TryDequeue(out var message);

        // Only the first character after trimming counts, so "ack" acts like "a".
        var c = message?.Trim().FirstOrDefault();
        // Letters set the state whatever it was before, and because they are handled first, the
        // LED branches below already follow the new state in this tick.
        if (c == 'a') { this._buttonState = 2; }
        if (c == 'r') { this._buttonState = 3; }
        if (c == 'c') { this._buttonState = 0; }
        if (c == 'p') { this.SerialDataReceived.TryFire(this, new SerialPortOpsEventArgs("ACK")); }

        //check to see if it's time to change the state of the LED
        if (this._buttonState == 0)
        {
            //normal (disconn)
            if (this.DigitalRead(ButtonPin) == HIGH)
            {
                // Trace of a press: this tick lights the LED and sleeps 2 s, then the state 1
                // check below reads the already cleared pin as LOW and turns the LED off.
                this._buttonState = 1;
                this.SerialDataReceived.TryFire(this, new SerialPortOpsEventArgs("HELP"));
                this._brightness = HIGH;
                this.DigitalWrite(LedPin, this._brightness);
                this.Delay(2000);
            }
            else
            {
                this._brightness = LOW;
                this.DigitalWrite(LedPin, this._brightness);
                this.Delay(15);
            }
        }

        // Each later tick in state 1 keeps the LED off and sleeps 300 ms until a letter moves the
        // state on.
        if (this._buttonState == 1 && this.DigitalRead(ButtonPin) == LOW)
        {
            this._brightness = LOW;
            this.DigitalWrite(LedPin, this._brightness);
            this.Delay(300);
        }

        if (this._buttonState == 2)
        {
            // pulse - slow, 90% off to 100%, growing solid
            this._brightness = this._brightness + this._fadeAmount;
            // Example from 0: 10, 20 up to 250, then 260 is clamped to 255 and the step becomes
            // -10; at 5 the next step gives -5, clamped to 0, and the step turns back to +10.
            if (this._brightness >= HIGH)
            {
                this._brightness = HIGH;
                this._fadeAmount = -this._fadeAmount;
            }

            if (this._brightness <= LOW)
            {
                this._brightness = LOW;
                this._fadeAmount = -this._fadeAmount;
            }

            this.AnalogWrite(LedPin, this._brightness);
            this.Delay(30);
        }

        // Brightness alternates between 20 and 255 on successive ticks, starting with 20 if the
        // previous state left it above 20.
        if (this._buttonState == 3)
        {
            // busy state, fast flash, steady
            if (this._brightness > 20)
            {
                this._brightness = 20;
            }
            else
            {
                this._brightness = HIGH;
            }

            this.AnalogWrite(LedPin, this._brightness);
            this.Delay(250);
        }

        this._lastButtonState = this._buttonState;
        Interlocked.Exchange(ref this._inTick, 0);
    }

    public event EventHandler? Ready;
    public event EventHandler<SerialPortOpsEventArgs>? SerialDataReceived;

    public void StartTimer(int msecsTimeout)
    {
    }

    public bool SimulateError()
    {
        return false;
    }

    public event EventHandler? Timeout;
    public event EventHandler? PortError;

    public void Dispose()
    {
        // A tick already running is not interrupted and still finishes its sleep.
        this._processingTimer.Dispose();
    }
}
