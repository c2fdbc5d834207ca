/*
 * Turns a COM port name into Windows device details. Each method builds a serial-device selector
 * for the port, queries device enumeration with it, and reads properties from the first match
 * only. GetComPortInfoAsync returns the instance ID and display name and can log a property dump,
 * while GetDeviceInstanceId returns just the ID. Both return null rather than throw, and they log
 * any exception to the optional logger.
 */
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Pattern;
using System.Text;
using Windows.Devices.Enumeration;
using Windows.Devices.SerialCommunication;

namespace Com.Galnobex.Hardware.Extensions
{
    public static class ComPortExtensions
    {
        /// <summary>
        /// Gets information on a serial port and extracts some information that we decide
        /// is useful such as the instance ID and device name
        /// </summary>
        /// <param name="self">COM port to query</param>
        /// <param name="logger">Logger</param>
        /// <param name="dumpIgnoreIds">IDs that we are not interested in</param>
        /// <returns>(Id, Name) where any value may be null</returns>
        public static async Task<(string Id, string DisplayName)?> GetComPortInfoAsync(
            this string self,
            IGenericLogger? logger,
            string[] dumpIgnoreIds)
        {
            // A port name that fails HasValue(true) gets no lookup at all.
            if (!self.HasValue(true))
            {
                return null;
            }

            try
            {
                var devSelector = SerialDevice.GetDeviceSelector(self);
                if (devSelector is not null)
                {
                    // Logging goes through this copy, so an ignored ID can silence the dump and
                    // the name messages without touching the caller's logger.
                    var dumpLogger = logger;
                    var sb = new StringBuilder();
                    sb.AppendLine($"COM Port {self} has device selector of: {devSelector}");

                    var results = await DeviceInformation.FindAllAsync(devSelector);
                    if (results != null && results.Count > 0)
                    {
                        // When several devices match the selector, only the first one is read.
                        var info = results[0];
                        if (info.Properties.TryGetValue("System.Devices.DeviceInstanceId", out var id))
                        {
                            // A device whose instance ID is listed in dumpIgnoreIds still has its
                            // ID and name returned; only its logging is suppressed.
                            if (dumpIgnoreIds.Contains(id))
                            {
                                dumpLogger = null;
                            }

                            dumpLogger?.InfoCallerLog($"{self} is using ID: {id}");
                        }

                        if (dumpLogger is not null)
                        {
                            sb.AppendLine($"COM Port {self} property dump follows:");
                            info.Properties.ForEach(p => sb.AppendLine($"{p.Key}=>{p.Value}"));
                            dumpLogger.InfoCallerLog(sb.ToString());
                        }

                        if (info.Properties.TryGetValue("System.ItemNameDisplay", out var name))
                        {
                            dumpLogger?.InfoCallerLog($"{self} is using Display Name: {name}");
                        }

                        // A missing property comes back as an empty string, so a non-null result
                        // always holds two strings; for example, an ID with no display name gives
                        // (id, "").
                        return ((id?.ToString()) ?? string.Empty, (name?.ToString()) ?? string.Empty);
                    }

                    // This is reached when the query finds no devices, so the builder then holds
                    // the selector line plus this one.
                    sb.AppendLine("Device Information Unavailable!");
                    dumpLogger?.InfoCallerLog(sb.ToString());
                }
                else
                {
                    logger?.WarningCallerLog($"COM Port {self} has no device information available");
                }
            }
            catch (Exception ex)
            {
                logger?.ExceptionCallerLog(ex, $"Failed to extract information on COM port {self}");
            }

            // Null covers a null selector, no matching device and any caught exception.
            return null;
        }

        public static async Task<string?> GetDeviceInstanceId(this string comPort, IGenericLogger? logger)
        {
            if (!comPort.HasValue(true))
            {
                return null;
            }

            try
            {
                // This is the same lookup as above but with no dump. A match that lacks the
                // instance ID property yields null rather than an empty string.
                var devSelector = SerialDevice.GetDeviceSelector(comPort);
                if (devSelector is not null)
                {
                    var results = await DeviceInformation.FindAllAsync(devSelector);
                    if (results != null &&
                        results.Count > 0 &&
                        results[0].Properties.TryGetValue("System.Devices.DeviceInstanceId", out var id))
                    {
                        return id.ToString();
                    }
                }
                else
                {
                    logger?.WarningCallerLog($"COM Port {comPort} has no device information available");
                }
            }
            catch (Exception ex)
            {
                logger?.ExceptionCallerLog(ex, $"Failed to extract device instance ID from COM port {comPort}");
            }

            return null;
        }
    }
}
