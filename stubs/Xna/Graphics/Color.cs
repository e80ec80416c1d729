// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics.Color (3.1 namespace): an RGBA colour of four bytes.
// The game calls it as (int, int, int, byte) with literal channels and a byte alpha; that shape, the
// all-int and all-byte shapes bind without ambiguity, and the float shape clamps to 0..1 as in XNA.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private byte r;
        private byte g;
        private byte b;
        private byte a;

        public Color(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(int r, int g, int b)
            : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, byte a)
            : this(r, g, b, (int)a)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            this.r = ClampByte(r);
            this.g = ClampByte(g);
            this.b = ClampByte(b);
            this.a = ClampByte(a);
        }

        public Color(float r, float g, float b, float a)
            : this(FromUnit(r), FromUnit(g), FromUnit(b), FromUnit(a))
        {
        }

        private static int FromUnit(float value)
        {
            return (int)Math.Round(MathHelper.Clamp(value, 0f, 1f) * 255f);
        }

        private static byte ClampByte(int value)
        {
            return (byte)(value < 0 ? 0 : (value > 255 ? 255 : value));
        }

        public byte R
        {
            get { return r; }
            set { r = value; }
        }

        public byte G
        {
            get { return g; }
            set { g = value; }
        }

        public byte B
        {
            get { return b; }
            set { b = value; }
        }

        public byte A
        {
            get { return a; }
            set { a = value; }
        }

        public static Color Black
        {
            get { return new Color(0, 0, 0, 255); }
        }

        public static Color White
        {
            get { return new Color(255, 255, 255, 255); }
        }

        public static Color Gray
        {
            get { return new Color(128, 128, 128, 255); }
        }

        public static Color DarkGray
        {
            get { return new Color(169, 169, 169, 255); }
        }

        public static Color Yellow
        {
            get { return new Color(255, 255, 0, 255); }
        }

        // Channel-wise linear blend; amount is clamped to 0..1.
        public static Color Lerp(Color value1, Color value2, float amount)
        {
            amount = MathHelper.Clamp(amount, 0f, 1f);
            return new Color(
                LerpChannel(value1.r, value2.r, amount),
                LerpChannel(value1.g, value2.g, amount),
                LerpChannel(value1.b, value2.b, amount),
                LerpChannel(value1.a, value2.a, amount));
        }

        private static int LerpChannel(byte from, byte to, float amount)
        {
            return (int)Math.Round(from + (to - from) * amount);
        }

        public bool Equals(Color other)
        {
            return r == other.r && g == other.g && b == other.b && a == other.a;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        public override string ToString()
        {
            return "{R:" + r + " G:" + g + " B:" + b + " A:" + a + "}";
        }
    }
}
