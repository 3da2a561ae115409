// Stand-in for Android (Mono.Android): Android.Graphics, handing on to SkiaSharp; only what the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;
        public static Color Black => new Color(unchecked((int)0xFF000000));
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1
    }

    public enum TypefaceStyle
    {
        Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3
    }

    public class Point
    {
        public int X, Y;
    }

    public class Rect
    {
        public int Left, Top, Right, Bottom;
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    public class RectF
    {
        public float Left, Top, Right, Bottom;
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
        public bool Contains(float x, float y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
        internal SKRect SK => new SKRect(Left, Top, Right, Bottom);
    }

    public class Region
    {
        public enum Op
        {
            Replace = 5
        }
    }

    public class Matrix
    {
        internal SKMatrix M = SKMatrix.Identity;
        public void Reset() => M = SKMatrix.Identity;
        public void GetValues(float[] values) => Array.Copy(M.Values, values, 9);
        public void SetValues(float[] values) => M = new SKMatrix(values);
        public bool PostTranslate(float dx, float dy) { M = M.PostConcat(SKMatrix.CreateTranslation(dx, dy)); return true; }
        public bool PostScale(float sx, float sy) { M = M.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }
        public bool PreConcat(Matrix other) { M = M.PreConcat(other.M); return true; }

        public bool Invert(Matrix inverse)
        {
            if (!M.TryInvert(out var i)) return false;
            inverse.M = i;
            return true;
        }

        public void MapPoints(float[] pts)
        {
            for (int i = 0; i + 1 < pts.Length; i += 2)
            {
                var p = M.MapPoint(pts[i], pts[i + 1]);
                pts[i] = p.X;
                pts[i + 1] = p.Y;
            }
        }

        public override string ToString() => $"Matrix{{[{M.ScaleX}, {M.SkewX}, {M.TransX}][{M.SkewY}, {M.ScaleY}, {M.TransY}][{M.Persp0}, {M.Persp1}, {M.Persp2}]}}";
    }

    public class Path
    {
        internal readonly SKPathBuilder P = new SKPathBuilder();
        public void MoveTo(float x, float y) => P.MoveTo(x, y);
        public void LineTo(float x, float y) => P.LineTo(x, y);
        public void AddArc(RectF oval, float startAngle, float sweepAngle) => P.AddArc(oval.SK, startAngle, sweepAngle);
        public void ArcTo(RectF oval, float startAngle, float sweepAngle) => P.ArcTo(oval.SK, startAngle, sweepAngle, false);
        public void Close() => P.Close();
    }

    public class PathEffect
    {
        internal SKPathEffect E;
    }

    public class DashPathEffect : PathEffect
    {
        public DashPathEffect(float[] intervals, float phase) { E = SKPathEffect.CreateDash(intervals, phase); }
    }

    public class Typeface
    {
        internal readonly SKTypeface T;
        Typeface(SKTypeface t, TypefaceStyle style) { T = t; Style = style; }
        public TypefaceStyle Style { get; }

        /// <summary>Loads the font file from the assets folder; its style comes from the font, as Android's.</summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            using (var s = mgr.Open(path))
            {
                var t = SKTypeface.FromData(SKData.Create(s));
                return new Typeface(t, (t.IsBold ? TypefaceStyle.Bold : 0) | (t.IsItalic ? TypefaceStyle.Italic : 0));
            }
        }

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            var slant = (style & TypefaceStyle.Italic) != 0 ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
            var t = SKTypeface.FromFamilyName(familyName, (style & TypefaceStyle.Bold) != 0 ? 700 : 400, 5, slant);
            return new Typeface(t ?? SKTypeface.Default, style);
        }
    }

    public class Paint
    {
        internal readonly SKPaint P = new SKPaint();
        internal readonly SKFont F = new SKFont { Edging = SKFontEdging.Alias };
        PaintFlags flags;

        public enum Style
        {
            Fill, Stroke
        }

        public Color Color { get => new Color((int)(uint)P.Color); set => P.Color = new SKColor((uint)value.ToArgb()); }
        public int Alpha { get => P.Color.Alpha; set => P.Color = P.Color.WithAlpha((byte)value); }
        public float TextSize { get => F.Size; set => F.Size = value; }
        public float StrokeWidth { get => P.StrokeWidth; set => P.StrokeWidth = value; }

        public PaintFlags Flags
        {
            get => flags;
            set
            {
                flags = value;
                P.IsAntialias = (value & PaintFlags.AntiAlias) != 0;
                F.Edging = P.IsAntialias ? SKFontEdging.Antialias : SKFontEdging.Alias;
            }
        }

        public void SetARGB(int a, int r, int g, int b) => P.Color = new SKColor((byte)r, (byte)g, (byte)b, (byte)a);
        public void SetStyle(Style style) => P.Style = style == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill;

        public PathEffect SetPathEffect(PathEffect effect)
        {
            P.PathEffect = effect?.E;
            return effect;
        }

        /// <summary>As Android: a style the font lacks is faked (bold by emboldening, italic by skewing).</summary>
        public Typeface SetTypeface(Typeface typeface)
        {
            F.Typeface = typeface?.T;
            F.Embolden = typeface != null && (typeface.Style & TypefaceStyle.Bold) != 0 && !typeface.T.IsBold;
            F.SkewX = typeface != null && (typeface.Style & TypefaceStyle.Italic) != 0 && !typeface.T.IsItalic ? -0.25f : 0;
            return typeface;
        }

        public float MeasureText(string text) => Runs(text).Sum(run => run.Font.MeasureText(run.Text, P));

        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            float x = 0;
            var r = SKRect.Empty;
            foreach (var run in Runs(text.Substring(start, end - start)))
            {
                float width = run.Font.MeasureText(run.Text, out SKRect b, P);
                b.Offset(x, 0);
                if (!b.IsEmpty) r = r.IsEmpty ? b : SKRect.Union(r, b);
                x += width;
            }
            bounds.Left = (int)MathF.Floor(r.Left);
            bounds.Top = (int)MathF.Floor(r.Top);
            bounds.Right = (int)MathF.Ceiling(r.Right);
            bounds.Bottom = (int)MathF.Ceiling(r.Bottom);
        }

        /// <summary>The text in runs, each with a font that has its glyphs: as on Android, a glyph the typeface lacks comes from a system font.</summary>
        internal List<(string Text, SKFont Font)> Runs(string text)
        {
            var typeface = F.Typeface ?? SKTypeface.Default;
            var runs = new List<(string Text, SKFont Font)>();
            if (F.ContainsGlyphs(text)) runs.Add((text, F));
            else
            {
                SKTypeface current = typeface;
                int start = 0;
                for (int i = 0; i < text.Length; i += char.IsSurrogatePair(text, i) ? 2 : 1)
                {
                    int cp = char.IsSurrogatePair(text, i) ? char.ConvertToUtf32(text, i) : text[i];
                    var t = F.ContainsGlyph(cp) ? typeface : SKFontManager.Default.MatchCharacter(typeface.FamilyName, typeface.FontStyle, null, cp) ?? typeface;
                    if (t.Handle == current.Handle) continue;
                    if (i > start) runs.Add((text.Substring(start, i - start), FontWith(current, typeface)));
                    start = i;
                    current = t;
                }
                runs.Add((text.Substring(start), FontWith(current, typeface)));
            }
            return runs;
        }

        SKFont FontWith(SKTypeface t, SKTypeface own) => t.Handle == own.Handle ? F : new SKFont(t, F.Size, F.ScaleX, F.SkewX) { Edging = F.Edging, Embolden = F.Embolden };
    }

    public sealed class Bitmap
    {
        internal readonly SKBitmap B;
        Bitmap(SKBitmap b) { B = b; }
        public int Width => B.Width;
        public int Height => B.Height;

        public enum Config
        {
            Rgb565
        }

        public enum CompressFormat
        {
            Png
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            var b = new SKBitmap(width, height, SKColorType.Rgb565, SKAlphaType.Opaque);
            b.Erase(SKColors.Black);
            return new Bitmap(b);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream) => B.Encode(stream, SKEncodedImageFormat.Png, quality);
    }

    /// <summary>Keeps matrix and clip itself (Skia has no Region.Op.Replace) and re-applies them to the SKCanvas.</summary>
    public class Canvas
    {
        readonly Bitmap bitmap;
        readonly SKCanvas c;
        readonly Stack<(SKMatrix, SKRect?)> saved = new Stack<(SKMatrix, SKRect?)>();
        SKMatrix m = SKMatrix.Identity;
        SKRect? clip; // in device pixels; null: the whole bitmap

        public Canvas(Bitmap bitmap)
        {
            this.bitmap = bitmap;
            c = new SKCanvas(bitmap.B);
            c.Save();
        }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;

        public Matrix Matrix
        {
            get => new Matrix { M = m };
            set { m = value?.M ?? SKMatrix.Identity; c.SetMatrix(m); }
        }

        public Rect ClipBounds
        {
            get
            {
                m.TryInvert(out var inverse);
                var r = inverse.MapRect(c.DeviceClipBounds);
                return new Rect { Left = Round(r.Left), Top = Round(r.Top), Right = Round(r.Right), Bottom = Round(r.Bottom) };
            }
        }

        static int Round(float x) => (int)MathF.Floor(x + 0.5f);

        public int Save()
        {
            saved.Push((m, clip));
            return saved.Count;
        }

        public void Restore()
        {
            (m, clip) = saved.Pop();
            Apply();
        }

        public bool ClipRect(float left, float top, float right, float bottom, Region.Op op)
        {
            var r = m.MapRect(new SKRect(left, top, right, bottom));
            clip = op == Region.Op.Replace ? r : SKRect.Intersect(clip ?? r, r);
            return Apply();
        }

        bool Apply()
        {
            c.RestoreToCount(1);
            c.Save();
            if (clip.HasValue) c.ClipRect(clip.Value);
            c.SetMatrix(m);
            return !c.IsClipEmpty;
        }

        public void Translate(float dx, float dy)
        {
            m = m.PreConcat(SKMatrix.CreateTranslation(dx, dy));
            c.SetMatrix(m);
        }

        public void Scale(float sx, float sy)
        {
            m = m.PreConcat(SKMatrix.CreateScale(sx, sy));
            c.SetMatrix(m);
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) => c.DrawBitmap(bitmap.B, left, top, SKSamplingOptions.Default, paint?.P);
        public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) => c.DrawArc(oval.SK, startAngle, sweepAngle, useCenter, paint.P);
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => c.DrawLine(startX, startY, stopX, stopY, paint.P);
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) => c.DrawRect(new SKRect(left, top, right, bottom), paint.P);
        public void DrawRect(RectF rect, Paint paint) => c.DrawRect(rect.SK, paint.P);

        public void DrawText(string text, float x, float y, Paint paint)
        {
            foreach (var run in paint.Runs(text))
            {
                c.DrawText(run.Text, x, y, SKTextAlign.Left, run.Font, paint.P);
                x += run.Font.MeasureText(run.Text, paint.P);
            }
        }

        public void DrawPath(Path path, Paint paint)
        {
            using (var p = path.P.Snapshot()) c.DrawPath(p, paint.P);
        }
    }
}
