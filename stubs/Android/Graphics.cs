// Stand-in for Android.Graphics.Color (Xamarin.Android): an ARGB colour.
namespace Android.Graphics
{
    public readonly struct Color
    {
        public Color(int argb) => ToArgb = argb;

        public Color(byte r, byte g, byte b, byte a = 255) => ToArgb = a << 24 | r << 16 | g << 8 | b;

        /// <summary>
        /// ToArgb is a property in this stub, whereas Xamarin.Android's Color exposes it as a
        /// method, ToArgb().
        /// </summary>
        public int ToArgb { get; }

        public byte A => (byte)(ToArgb >> 24);
        public byte R => (byte)(ToArgb >> 16);
        public byte G => (byte)(ToArgb >> 8);
        public byte B => (byte)ToArgb;

        public static Color Transparent => new Color(0);
        public static Color Gray => new Color(unchecked((int)0xFF888888));

        public override string ToString() => A == 255 ? $"#{R:X2}{G:X2}{B:X2}" : $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}
