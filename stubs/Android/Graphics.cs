// Stand-in for Android: Android.Graphics (Bitmap, BitmapFactory, Color, Typeface, TypefaceStyle).
using System.IO;

namespace Android.Graphics
{
    /// <summary>A picture kept as the bytes it was decoded from.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; private set; }

        public override void Dispose()
        {
            Bytes = null;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Any bytes, image or not, give a Bitmap here; Android's DecodeStream returns null for
        /// data it cannot decode.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return new Bitmap(memory.ToArray());
        }
    }

    public readonly struct Color
    {
        private Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        internal byte R { get; }

        internal byte G { get; }

        internal byte B { get; }

        public static Color White => new Color(255, 255, 255);

        public static Color IndianRed => new Color(205, 92, 92);
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface()
        {
        }

        public static Typeface Default { get; } = new Typeface();
    }
}
