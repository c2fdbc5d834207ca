namespace Com.Galnobex.Hardware.Comms;

/// <summary>
/// Name/Value response from an ID check
/// </summary>
/// <param name="Id">If known, the identifier for the comm port under check</param>
/// <param name="Name">If know, the name for the comm port under check</param>
/// <param name="Permitted">True if the device is ok to use, false to ignore it</param>
public record ComPortCheckInfo(string Id, string Name, bool Permitted);
