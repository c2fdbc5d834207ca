/*
 * Tracks whether this machine is online and offers that state through one lazily created shared
 * instance with a change event. Construction seeds IsConnected from a local check for an up
 * Ethernet or Wi-Fi interface that has IPv4 traffic, and builds a repeat timer whose TimerTick
 * pings two hosts through PingHelper. A successful ping means connected. When every ping times
 * out, the Windows InternetGetConnectedState call decides instead, and only a result that differs
 * from IsConnected updates it and fires IsConnectedChanged.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Threading;
using Com.Galnobex.Common.Utility;

namespace Com.Galnobex.Common.Web
{
	public sealed class NetworkHelper : NotifiableBase, IDisposable
	{
		private static NetworkHelper _instance = null;

		private bool _isConnected;

		/// <summary>
		/// Attempts per host on each tick, raised to 1 if lower. With the default 2 and two hosts,
		/// a tick makes up to four pings.
		/// </summary>
		public int CheckBeforeFailureCount { get; set; } = 2;

		private readonly RestrictedRepeatTimer _pingTimer;

		// The GALNOBEX_PING_HOST setting points both pings at another host, such as this machine
		// in tests and runs.
		private static readonly string PingDestinationOne = Environment.GetEnvironmentVariable("GALNOBEX_PING_HOST") ?? "8.8.8.8";
		private static readonly string PingDestinationTwo = Environment.GetEnvironmentVariable("GALNOBEX_PING_HOST") ?? "1.1.1.1";

		/// <summary>
		/// Stays set for the whole of a tick, so a tick that fires while a ping is still running
		/// returns at once.
		/// </summary>
		private bool _inPing;

		private NetworkHelper()
		{
			IsConnected = IsNetworkAvailable;

			_pingTimer = new RestrictedRepeatTimer(5000, TimerTick, false);
		}

		public static NetworkHelper Instance => _instance ?? (_instance = new NetworkHelper());
		public bool IsConnected
		{
			get => _isConnected;
			private set =>
				this.ChangeAndNotifyWithAction(ref _isConnected, value, () => IsConnectedChanged.TryFire(this));
		}

		public event EventHandler IsConnectedChanged = null;

		public static bool IsNetworkAvailable => GetLiveMacAddress() != null;

		/// <summary>
		/// Formats the first live interface's hardware address as dash-separated two-digit
		/// uppercase hex, so bytes 0A, 1B, 2C give "0A-1B-2C". Returns null when no interface
		/// qualifies.
		/// </summary>
		public static string GetLiveMacAddress()
		{
			NetworkInterface ni = GetFirstLiveNetwork();

			if (ni != null)
			{
				var physicalAddress = ni.GetPhysicalAddress();

				return string.Join("-", physicalAddress.GetAddressBytes().Select(b => b.ToString("X2")));
			}

			return null;
		}

		private static NetworkInterface GetFirstLiveNetwork(bool ethernetOnly = true)
		{
			if (NetworkInterface.GetIsNetworkAvailable())
			{
				foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (ni.OperationalStatus == OperationalStatus.Up)
					{
						bool ok = ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback;

						// With the default true, the tunnel and loopback test above is
						// overwritten, and only the listed Ethernet and Wi-Fi types pass.
						if (ethernetOnly)
						{
							ok = false;

							switch (ni.NetworkInterfaceType)
							{
								case NetworkInterfaceType.Ethernet:
								case NetworkInterfaceType.Ethernet3Megabit:
								case NetworkInterfaceType.FastEthernetT:
								case NetworkInterfaceType.FastEthernetFx:
								case NetworkInterfaceType.Wireless80211:
								case NetworkInterfaceType.GigabitEthernet:
									ok = true;
									break;
							}
						}

						if (ok)
						{
							IPv4InterfaceStatistics stat = ni.GetIPv4Statistics();

							// Requiring traffic in both directions skips interfaces that are up
							// but have not exchanged data.
							if (stat.BytesReceived > 0 && stat.BytesSent > 0)
								return ni;
						}
					}
				}
			}

			return null;
		}

		private async void TimerTick()
		{
			if (_inPing)
				return;

			try
			{
				_inPing = true;

				var res = await PingHelper.PingAsync(PingDestinationOne, Math.Max(1, CheckBeforeFailureCount), 3000, PingDestinationTwo);

				bool ok = res == Definitions.PingResult.Ok;

				// A Fail result, possible only when the ping host is rejected up front, leaves ok
				// false without the fallback.
				if (res == Definitions.PingResult.Timeout)
				{
					ok = IsConnectedToInternet();
				}

				if (ok != IsConnected)
					IsConnected = ok;
			}
			catch (Exception)
			{
				// swallow it
			}
			finally
			{
				_inPing = false;
			}
		}

		[DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
		private static extern bool InternetGetConnectedState(out int description, int reservedValue);

		private static bool IsConnectedToInternet()
		{
			return InternetGetConnectedState(out _, 0);
		}

		public void Dispose()
		{
			_pingTimer?.Dispose();
		}
	}
}
