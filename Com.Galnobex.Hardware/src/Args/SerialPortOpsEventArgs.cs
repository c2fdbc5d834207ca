/*
 * Event data carrying one line of text received over a serial link.
 */
namespace Com.Galnobex.Hardware.Args;

public class SerialPortOpsEventArgs : EventArgs
{
    public SerialPortOpsEventArgs(string data)
    {
        Data = data;
    }

    public string Data { get; }
}
