using System.Windows;
using System.Windows.Media;

namespace Com.Galnobex.LoIntegration.Extensions
{
	/// <summary>
	/// Extensions to WPF colours and windows.
	/// </summary>
	public static class WpfExtensions
	{
		/// <summary>
		/// A solid brush of the colour at the given opacity, from 0 (clear) to 1 (solid).
		/// </summary>
		public static Brush GetBrush(this Color color, double opacity) => new SolidColorBrush(color) { Opacity = opacity };

		/// <summary>
		/// Bring the window in front of all others and activate it; a window not yet shown is
		/// brought forward once it has loaded.
		/// </summary>
		public static void ForceToForeground(this Window window)
		{
			if (!window.IsLoaded)
			{
				window.Loaded += (_, _) => window.ForceToForeground();
				return;
			}

			// Topmost for a moment lifts the window above the others even when another program
			// holds the foreground.
			window.Topmost = true;
			window.Activate();
			window.Topmost = false;
		}
	}
}
