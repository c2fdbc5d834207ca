using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Com.Galnobex.Common.Definitions;

namespace Com.Galnobex.Common.Extensions;

public static class IntRectExtensions
{
    /// <summary>
    /// Translate a Rect into an IntRect
    /// </summary>
    public static IntRect ToIntRect(this Rect rect)
    {
        // Casting truncates toward zero, e.g. a left of 10.7 becomes 10 and -0.5 becomes 0.
        return new IntRect((int)rect.Left, (int)rect.Top, (int)rect.Width, (int)rect.Height);
    }

    /// <summary>
    /// Translate an IntRect to Rect
    /// </summary>
    public static Rect ToRect(this IntRect rect, double scale = 1)
    {
        // Scaling multiplies every component, e.g. left 10 with scale 1.5 gives 15.
        return new Rect(rect.Left * scale, rect.Top * scale, rect.Width * scale, rect.Height * scale);
    }

    /// <summary>
    /// Union an IEnumerable
    /// </summary>
    public static IntRect UnionRects(this IEnumerable<IntRect> rects)
    {
        return rects.SafeAggregate((r1, r2) => r1.Union(r2));
    }

    /// <summary>
    /// Center a Rect within a Size - function used to center a Text Object on a Flag
    /// </summary>
    public static IntRect CenterWithin(this IntRect rect, IntSize sz)
    {
        // A size larger than the rect gives a negative difference and so an origin left of or
        // above the rect: width 100 in a rect of 60 moves left by 20.
        int width = rect.Width - sz.Width;
        int height = rect.Height - sz.Height;
        return new IntRect(rect.Left + width/2, rect.Top + height/2, sz.Width, sz.Height);
    }
}
