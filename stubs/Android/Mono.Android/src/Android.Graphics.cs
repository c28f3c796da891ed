// Stands in for Mono.Android's Android.Graphics (Color, Bitmap, Canvas, Paint), drawing with SkiaSharp.
using System;
using System.Globalization;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly uint _argb;

        public Color(int argb)
        {
            _argb = unchecked((uint)argb);
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color((alpha << 24) | (red << 16) | (green << 8) | blue);
        }

        /// <summary>#RRGGBB or #AARRGGBB, as on Android; anything else throws.</summary>
        public static Color ParseColor(string colorString)
        {
            // Colour names such as "red" throw here, unlike Android's parseColor, which accepts a
            // set of named colours.
            if (colorString == null || colorString.Length < 7 || colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9))
            {
                throw new ArgumentException("Unknown color");
            }

            var value = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber);
            if (colorString.Length == 7)
            {
                value |= 0xFF000000;
            }

            return new Color(unchecked((int)value));
        }

        public int ToArgb() => unchecked((int)_argb);

        public static implicit operator int(Color color) => color.ToArgb();
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap bitmap) { Native = bitmap; }

        internal SKBitmap Native { get; }

        public int Width => Native.Width;
        public int Height => Native.Height;

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            // The config argument is ignored; every bitmap is SkiaSharp RGBA8888 with
            // premultiplied alpha.
            return new Bitmap(new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
        }

        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config();
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; } = Color.Black;
        public float TextSize { get; set; } = 12;
        public bool AntiAlias { get; set; }

        public float MeasureText(string text)
        {
            using (var paint = ToSkia())
            {
                return paint.MeasureText(text);
            }
        }

        internal SKPaint ToSkia()
        {
            return new SKPaint { Color = new SKColor(Color.R, Color.G, Color.B, Color.A), TextSize = TextSize, IsAntialias = AntiAlias };
        }
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly SKCanvas _canvas;

        public Canvas(Bitmap bitmap)
        {
            _canvas = new SKCanvas(bitmap.Native);
        }

        public void DrawColor(Color color)
        {
            _canvas.Clear(new SKColor(color.R, color.G, color.B, color.A));
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            using (var skPaint = paint.ToSkia())
            {
                _canvas.DrawText(text, x, y, skPaint);
            }

            _canvas.Flush();
        }
    }
}
