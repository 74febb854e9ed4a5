// Stand-in for Microsoft.Xna.Framework.Graphics.Color as in XNA 3 (not served by any registry); written from the callers in src/.
namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        /// <summary>
        /// Plain fields here; XNA's Color packs these into one uint behind properties, and its
        /// PackedValue and == are absent.
        /// </summary>
        public byte R, G, B, A;
        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public Vector4 ToVector4() => new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);

        public static Color Black => new Color(0, 0, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color BlueViolet => new Color(138, 43, 226);
        public static Color Crimson => new Color(220, 20, 60);
        public static Color DarkGray => new Color(169, 169, 169);
        public static Color DarkRed => new Color(139, 0, 0);
        public static Color Gray => new Color(128, 128, 128);
        public static Color Green => new Color(0, 128, 0);
        public static Color LightBlue => new Color(173, 216, 230);
        public static Color LightGray => new Color(211, 211, 211);
        public static Color LightPink => new Color(255, 182, 193);
        public static Color LimeGreen => new Color(50, 205, 50);
        public static Color MediumSlateBlue => new Color(123, 104, 238);
        public static Color Orange => new Color(255, 165, 0);
        public static Color OrangeRed => new Color(255, 69, 0);
        public static Color PaleVioletRed => new Color(219, 112, 147);
        public static Color PeachPuff => new Color(255, 218, 185);
        public static Color Pink => new Color(255, 192, 203);
        public static Color Red => new Color(255, 0, 0);
        public static Color SkyBlue => new Color(135, 206, 235);
        public static Color TransparentBlack => new Color(0, 0, 0, 0);
        public static Color TransparentWhite => new Color(255, 255, 255, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Yellow => new Color(255, 255, 0);
        public static Color YellowGreen => new Color(154, 205, 50);
    }
}
