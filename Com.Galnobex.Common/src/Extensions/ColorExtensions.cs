using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace Com.Galnobex.Common.Extensions;

public static class ColorExtensions
{
    /// <summary>
    /// A solid brush of the colour at the given opacity, from 0 (clear) to 1 (solid).
    /// </summary>
    public static Brush GetBrush(this Color color, double opacity) => new SolidColorBrush(color) { Opacity = opacity };
}
