/*
 * Serial link operations plus start, stop and skipping named ports.
 */
namespace Com.Galnobex.Hardware.Interfaces.Comms;

public interface ISerialPortConnection : ISerialPortOps
{
    bool Start(string? comPort = null);

    void Stop();

    void Ignore(string comPort);
}
