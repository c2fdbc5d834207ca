using System.Collections.Concurrent;
using System.Drawing;
using System.Reflection;
using Com.Galnobex.Common.Extensions;

namespace Com.Galnobex.Appcore;

/// <summary>
/// Icons embedded in the application, loaded once per asset path and kept for later icon changes.
/// </summary>
public sealed class AppIconCache
{
	private readonly ConcurrentDictionary<string, Icon?> _icons = new();

	/// <summary>
	/// Gives the icon embedded under the asset path, its manifest resource name
	/// (e.g. "Com.Galnobex.DtApp.Assets.Icons.galnobex.ico"); null when there is none.
	/// </summary>
	/// <param name="assetPath">Manifest resource name of the icon</param>
	/// <returns>The icon, or null</returns>
	public Icon? Load(string assetPath) => _icons.GetOrAdd(assetPath, p => Assembly.GetEntryAssembly()?.LoadIcon(p));
}
