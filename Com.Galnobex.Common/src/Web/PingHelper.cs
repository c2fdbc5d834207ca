/*
 * Pings a host and optional alternatives in rotation. It returns Ok on the first success, Timeout
 * when every attempt fails, and Fail when the host is rejected or no attempt is made.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Pattern;

namespace Com.Galnobex.Common.Web
{
	public static class PingHelper
	{
		public static async Task<PingResult> PingAsync(string host, int retryCount = 1, uint retryTimeoutMs = 3000, params string[] alternatives)
		{
			if (host.HasValue())
			{
				var res = PingResult.Fail;

				var sw = Stopwatch.StartNew();
				int alts = alternatives.Length;
				var list = new List<string> { host };

				if (alts > 0)
					list.AddRange(alternatives);

				int count = list.Count;
                int index = 0;

				// Total attempts are retryCount times the number of hosts. Host A, alternative B
				// and retryCount 2 give A, B, wait, A, B, while zero or less makes no attempt and
				// returns Fail.
				retryCount *= count;

				for (var n = 0; n < retryCount; n++)
				{
                    using var p = new Ping();

					var destination = list[index];
					PingReply reply = null;
					
					// The wait comes only before the primary host, so when an alternative equals
					// the host, every attempt after the first is delayed.
					if (n > 0 && destination.Equals(host))
					{
						// wait between retries to the same host
						await Task.Delay((int)retryTimeoutMs);
                    }

					sw.Restart();

					try
					{
						reply = await p.SendPingAsync(destination);
					}
					catch (Exception ex)
					{
						GenericLogger.Logger.ExceptionCallerLog(ex, "Exception while attempting Ping");
					}

					var elapsed = sw.ElapsedMilliseconds;
					// A ping that throws is logged and counted as Unknown, which takes the failure
					// path.
					var status = reply?.Status ?? IPStatus.Unknown;

					if (status != IPStatus.Success)
					{
						if (alts > 0)
						{
							index++;

							if (index > count - 1)
								index = 0;
						}

						GenericLogger.Logger.ErrorCallerLog($"Ping for network check failed. Header: {status}, Elapsed (msecs): {elapsed}");
						res = PingResult.Timeout;
					}
					else
					{
						res = PingResult.Ok;
						break;
					}
				}

				return res;
			}

			return PingResult.Fail;
		}
	}
}
