/*
 * Wraps one packed 32-bit ARGB integer as a value type that converts implicitly to and from
 * System.Drawing.Color and int. Every other member is derived from that integer: the channel bytes
 * come from shifting it, and hue, saturation and brightness come from rebuilding a
 * System.Drawing.Color. Equality, hashing and ordering also compare that integer. Building from a
 * System.Drawing.Color keeps only its ARGB value, so named and unnamed colors with equal channels
 * compare equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace taltetix.Imagine
{
    /// <summary>
    /// Color with ARGB values
    /// </summary>
    [Serializable]
    public struct Color : IEquatable<Color>, IComparable<Color>
    {
        public readonly static Color Transparent = new Color(System.Drawing.Color.Transparent);
        public readonly static Color White = new Color(System.Drawing.Color.White);
        public readonly static Color Black = new Color(System.Drawing.Color.Black);

        //properties
        /// <summary>
        /// Source color
        /// </summary>
        public System.Drawing.Color SourceColor
        {
            get
            {
                return System.Drawing.Color.FromArgb(ARGB);
            }
            set
            {
                ARGB = value.ToArgb();
            }
        }
        /// <summary>
        /// This is the only stored state: alpha is in the top byte, then red, green and blue.
        /// </summary>
        public int ARGB
        {
            get;
            set;
        }
        public byte A
        {
            get
            {
                // The right shift and byte cast keep the low eight bits, so 0x80FF4020 gives A
                // 0x80, R 0xFF, G 0x40 and B 0x20; the cast also drops the sign bits of a negative
                // ARGB.
                return (byte)(ARGB >> 24);
            }
        }
        public byte R 
        {
            get
            {
                return (byte)(ARGB >> 16);
            }
        }
        public byte G
        {
            get
            {
                return (byte)(ARGB >> 8);
            }
        }
        public byte B
        {
            get
            {
                return (byte)ARGB;
            }
        }

        public double Hue
        {
            get
            {
                // These go through System.Drawing.Color, which gives hue in degrees from 0 to 360
                // and saturation and brightness from 0 to 1.
                return SourceColor.GetHue();
            }
        }
        public double Saturation
        {
            get
            {
                return SourceColor.GetSaturation();
            }
        }
        public double Brightness
        {
            get
            {
                return SourceColor.GetBrightness();
            }
        }

        //constructors
        public Color(System.Drawing.Color sourceColor)
        {
            // Zeroes the struct so it is fully assigned before the SourceColor setter writes ARGB.
            this = new Color();
            SourceColor = sourceColor;
        }
        public Color(int argb)
        {
            this = new Color();
            ARGB = argb;
        }

        public static Color FromArgb(int argb)
        {
            return new Color(System.Drawing.Color.FromArgb(argb));
        }
        public static Color FromArgb(byte a, Color baseColor)
        {
            // Keeps the base color's red, green and blue and replaces only its alpha.
            return new Color(System.Drawing.Color.FromArgb(a, baseColor));
        }
        public static Color FromArgb(byte r, byte g, byte b)
        {
            // The result is fully opaque.
            return new Color(System.Drawing.Color.FromArgb(r, g, b));
        }
        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color(System.Drawing.Color.FromArgb(a, r, g, b));
        }

        //comparing
        public static bool operator ==(Color color1, Color color2)
        {
            return color1.ARGB == color2.ARGB;
        }
        public static bool operator !=(Color color1, Color color2)
        {
            return color1.ARGB != color2.ARGB;
        }

        //conversions
        public static implicit operator Color(System.Drawing.Color sourceColor)
        {
            return new Color(sourceColor);
        }
        public static implicit operator Color(int argb)
        {
            return new Color(argb);
        }
        public static implicit operator System.Drawing.Color(Color color)
        {
            return color.SourceColor;
        }
        public static implicit operator int(Color color)
        {
            return color.ARGB;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is Color))
                return false;
            else
                return this == (Color)obj;
        }
        public override int GetHashCode()
        {
            return ARGB;
        }

        /// <summary>
        /// Averages each channel separately: the sums are kept as ints, divided as doubles and
        /// truncated by the byte cast, so red values 10 and 21 give 15.
        /// </summary>
        public static Color GetMiddleColor(params Color[] colors)
        {
            int a = 0;
            int r = 0;
            int g = 0;
            int b = 0;
            double length = colors.Length;
            foreach (Color color in colors)
            {
                a += color.A;
                r += color.R;
                g += color.G;
                b += color.B;
            }
            return FromArgb((byte)(a / length), (byte)(r / length), (byte)(g / length), (byte)(b / length));
        }
        public static Color GetMiddleColor(List<Color> colors)
        {
            return GetMiddleColor(colors.ToArray());
        }

        public bool Equals(Color color)
        {
            return this == color;
        }

        public int CompareTo(Color color)
        {
            // Orders by the signed ARGB value, so colors with alpha 128 or more, whose top bit is
            // set, sort before more transparent ones; opaque black 0xFF000000 sorts below
            // 0x00000000.
            return ARGB.CompareTo(color.ARGB);
        }
    }
}
