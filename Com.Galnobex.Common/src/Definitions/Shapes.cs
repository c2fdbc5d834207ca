using System.Diagnostics;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Pattern;

namespace Com.Galnobex.Common.Definitions
{
    /// <summary>An integer representation of a point</summary>
    public record IntPoint(int X, int Y);
    /// <summary>A simple size based on integers</summary>
    public record IntSize(int Width, int Height)
    {
        public static implicit operator Windows.Foundation.Size(IntSize sz)
        {
            return new(sz.Width, sz.Height);
        }

        public static implicit operator IntSize(Windows.Foundation.Size sz)
        {
            // Casting truncates toward zero, e.g. 10.9 becomes 10.
            return new((int) sz.Width, (int) sz.Height);
        }
    }

    /// <summary>A very basic rect</summary>
    [DebuggerDisplay("{Left},{Top},{Right},{Bottom} ({Width},{Height})")]
    public record IntRect(int Left, int Top, int Width, int Height)
    {
        /// <summary>Casts the rect into a <see cref="Windows.Graphics.RectInt32"/></summary>
        /// <param name="r"></param>
        public static implicit operator Windows.Graphics.RectInt32(IntRect r) => new(r.Left, r.Top, r.Width, r.Height);
        /// <summary>The size of the rect</summary>
        public Windows.Graphics.SizeInt32 Size => new(Width, Height);
        /// <summary>Gets the position of the rectangle</summary>
        public Windows.Graphics.PointInt32 Position => new(Left, Top);
        /// <summary>The right border (Left + Width)</summary>
        public int Right => Left + Width;
        /// <summary>The bottom border (Top + Height)</summary>
        public int Bottom => Top + Height;
        /// <summary>Generates a rect the contains both this rect and <see cref="rect"/></summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public IntRect Union(IntRect rect)
        {
            var left = Math.Min(rect.Left, Left);
            var top = Math.Min(rect.Top, Top);
            var right = Math.Max(rect.Right, Right);
            var bottom = Math.Max(rect.Bottom, Bottom);
            // Union keeps the outermost edges, e.g. (0,0,10,10) with (5,5,10,10) gives
            // (0,0,15,15).
            return new IntRect(left, top, right - left, bottom - top);
        }
        /// <summary>Generates a rect the contains all of the rects passed in</summary>
        /// <param name="rects"></param>
        /// <returns></returns>
        public IntRect Union(params IntRect[] rects) =>
            rects.SafeAggregate(static (r1, r2) => r1.Union(r2));

        /// <summary>Generates a rect where the X and Y are expanded out x and y in both direction (so an additional x*2 and y*2 in width and height)</summary>
        /// <param name="x">The Additional Left and Right Border</param>
        /// <param name="y">The Additional Top and Bottom Border</param>
        /// <returns></returns>
        public IntRect Inflate(int x, int y)
        {
            // Negative x or y shrink the rect; size clamps at zero, and a collapsed axis keeps its
            // original edge.
            int newWidth = Math.Max(0, Width + 2 * x), newHeight = Math.Max(0, Height + 2 * y);
            return new IntRect(newWidth == 0 ? Left : Left - x, newHeight == 0 ? Top : Top - y, newWidth, newHeight);
        }

        public IntRect Scale(double scalingFactor)
        {
            int width = Width, height = Height;
            double scaledWidth = width * scalingFactor, scaledHeight = height * scalingFactor;
            // Keeps the centre fixed, e.g. (0,0,100,50) at 1.5 gives (-25,-12,150,75), with each
            // value truncated toward zero.
            return new IntRect((int) (Left - (scaledWidth - width)/2), (int) (Top - (scaledHeight - height)/2), (int)scaledWidth, (int)scaledHeight);
        }
        /// <summary>Generates a the same size rect but translates it by the values x and y</summary>
        /// <returns></returns>
        public IntRect Offset(int x, int y) => new(Left + x, Top + y, Width, Height);

        /// <summary>Determines if a rect is completely contained within this rect</summary>
        /// <param name="rect"></param>
        /// <returns>True if this rect contains the <see cref="rect"/></returns>
        public bool Contains(IntRect rect)
        {
            if (rect == null)
                return false;
            return rect.Left >= Left && rect.Top >= Top && rect.Right <= Right && rect.Bottom <= Bottom;
        }
        /// <summary>Determines if this rect intersects with rect. </summary>
        /// <param name="rect"></param>
        /// <returns>True if they intersect or false if they do not</returns>
        public bool IntersectsWith(IntRect rect)
        {
            if (IsEmpty || rect.IsEmpty)
                return false;
            // Touching edges count as intersecting, e.g. a rect ending at x 10 meets one starting
            // at 10.
            return rect.Left <= Right && rect.Right >= Left && rect.Top <= Bottom && rect.Bottom >= Top;
        }

        /// <summary>Tests if a point (X, Y) is within this rect</summary>
        /// <param name="x">The X coordinate of the point</param>
        /// <param name="y">The Y coordinate of the point</param>
        /// <returns>True if the X and Y are within the rect including the borders</returns>
        public bool Contains(int x, int y) => x >= Left && x <= Left + Width && y >= Top && y <= Top + Height;

        /// <summary>Specifies whether this rect has a width or a height equal to 0.</summary>
        /// <returns>True if this rect has a width or a height equal to 0</returns>
        public bool IsEmpty => Width == 0 || Height == 0;
    }

    /// <summary>A class for representing an HTTP headers first line in a data packet</summary>
    public record HeaderPair(string Key, string Value);
}
