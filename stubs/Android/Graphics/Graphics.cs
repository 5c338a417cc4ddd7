// Stand-in for Mono.Android's Android.Graphics (Bitmap, Canvas, Paint, Typeface, Color): not Android.
// A Bitmap holds encoded image bytes; a Canvas has no pixels and records what is drawn on it.
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        /// <summary>Stand-in: the image, encoded as PNG.</summary>
        public byte[] Png { get; }
        public int Width { get; }
        public int Height { get; }

        /// <summary>Stand-in: a bitmap of the given PNG bytes.</summary>
        public Bitmap(byte[] png)
        {
            Png = png;
            using (var codec = SKCodec.Create(new MemoryStream(png)))
            {
                Width = codec.Info.Width;
                Height = codec.Info.Height;
            }
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (format == CompressFormat.Png)
                stream.Write(Png, 0, Png.Length);
            else
                using (var bmp = SKBitmap.Decode(Png))
                    bmp.Encode(stream, format.Skia, quality);
            // This always returns true here, and a failing encode throws instead. Android returns
            // false when compression fails.
            return true;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            internal readonly SKEncodedImageFormat Skia;
            CompressFormat(SKEncodedImageFormat skia) { Skia = skia; }
        }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        public string FamilyName { get; }
        public TypefaceStyle Style { get; }
        Typeface(string family, TypefaceStyle style) { FamilyName = family; Style = style; }
        public static Typeface Default => new Typeface("", TypefaceStyle.Normal);
        public static Typeface DefaultBold => new Typeface("", TypefaceStyle.Bold);
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName ?? "", style);
    }

    public struct Color
    {
        public byte A, R, G, B;
        public Color(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public static Color Black => new Color(0, 0, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color DarkBlue => new Color(0, 0, 139);
        public static Color OrangeRed => new Color(255, 69, 0);
        public static Color White => new Color(255, 255, 255);
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; } = Color.Black;
        public float TextSize { get; set; } = 12;
        public bool FilterBitmap { get; set; }
        public Typeface Typeface { get; private set; } = Typeface.Default;
        public Typeface SetTypeface(Typeface typeface) { Typeface = typeface; return typeface; }
        public void Reset() { Color = Color.Black; TextSize = 12; FilterBitmap = false; Typeface = Typeface.Default; }
    }

    /// <summary>Stand-in: one thing drawn on a canvas, in the canvas's own (unscaled) units.</summary>
    public class Drawn
    {
        public string Kind;   // "text", "line" or "bitmap"
        public string Text;
        public float X, Y, X2, Y2; // text: its start; line: its ends; bitmap: its rectangle
        public float TextSize;
        public Color Color;
        public TypefaceStyle Style;
        public Bitmap Bitmap;

        public override string ToString() => Kind switch
        {
            "text" => $"text ({X}, {Y}) size {TextSize} {Style} {Color}: {Text}",
            "line" => $"line ({X}, {Y}) - ({X2}, {Y2})",
            _ => $"bitmap ({X}, {Y}) - ({X2}, {Y2}), {Bitmap.Width}x{Bitmap.Height} px",
        };
    }

    /// <summary>Stand-in: no pixels; records each text, line and bitmap drawn, with the scale applied.</summary>
    public class Canvas : Java.Lang.Object
    {
        float sx = 1, sy = 1;
        public List<Drawn> Drawn { get; } = new List<Drawn>();
        public int Width { get; }
        public int Height { get; }

        public Canvas(int width, int height) { Width = width; Height = height; }

        public void Scale(float sx, float sy) { this.sx *= sx; this.sy *= sy; }

        public void DrawText(string text, float x, float y, Paint paint) =>
            Drawn.Add(new Drawn { Kind = "text", Text = text, X = x * sx, Y = y * sy, TextSize = paint.TextSize * sy, Color = paint.Color, Style = paint.Typeface.Style });

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) =>
            Drawn.Add(new Drawn { Kind = "line", X = startX * sx, Y = startY * sy, X2 = stopX * sx, Y2 = stopY * sy, Color = paint.Color });

        /// <summary>
        /// The paint is ignored here, so its colour and FilterBitmap are not recorded. Android
        /// draws the bitmap through the paint.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) =>
            Drawn.Add(new Drawn { Kind = "bitmap", Bitmap = bitmap, X = left * sx, Y = top * sy, X2 = (left + bitmap.Width) * sx, Y2 = (top + bitmap.Height) * sy });
    }
}
