using System;
using System.Drawing;
using Android.Graphics;
#if __ANDROID__
#elif __DESKTOP__
using RPNCalculatorDesktop;
#else
using XamarinFormsTextEditor.IOS;
#endif
using PointF = System.Drawing.PointF;

namespace RPNCalculator
{
  public class BoxGraphics
  {
    private Canvas _g;
    private BoxMatrix _transform = new BoxMatrix();
    public BoxGraphics(Canvas g)
    {
      _g = g;
      _transform._matrix = _g.Matrix;
      InitializeAssets();
    }

    public static void InitializeAssets()
    {
    }

    public static float Density
    {
      get;
      protected set;
    }

    public static void SetDensity(float density)
    {
      Density = density;
    }

    public void DrawArc(BoxPen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
    {
      _g.DrawArc(new Android.Graphics.RectF(x, y, x + width, y + height), startAngle, sweepAngle, false, pen.Paint);
    }
    public void DrawLine(BoxPen pen, Android.Graphics.Point pt1, Android.Graphics.Point pt2)
    {
      _g.DrawLine(pt1.X, pt1.Y, pt2.X, pt2.Y, pen.Paint);
    }
    public void DrawLine(BoxPen pen, PointF pt1, PointF pt2)
    {
      _g.DrawLine(pt1.X, pt1.Y, pt2.X, pt2.Y, pen.Paint);
    }
    public void DrawLine(BoxPen pen, int x1, int y1, int x2, int y2)
    {
      _g.DrawLine(x1, y1, x2, y2, pen.Paint);
    }
    public void DrawLine(BoxPen pen, float x1, float y1, float x2, float y2)
    {
      _g.DrawLine(x1, y1, x2, y2, pen.Paint);
    }
    public void DrawRectangle(BoxPen pen, BoxRectangleF rect)
    {
      float h = pen.Paint.StrokeWidth / 2;
      _g.DrawRect(rect.Location.X + h, rect.Location.Y + h, rect.Location.X + rect.Width - h, rect.Location.Y + rect.Height - h, pen.Paint);
    }
    public void DrawString(string s, BoxFont font, BoxBrush brush, PointF point)
    {
      BoxRectangleF bounds = MeasureDisplayString(s, font);
      _g.DrawText(s, point.X, point.Y + bounds.Height, font.CreatePaint(brush.Paint.Color));
    }

    public void DrawText(string text, float x, float y, Android.Graphics.Paint paint)
    {
      _g.DrawText(text, x, y, paint);
    }

    public void EnableClipping(BoxRectangleF bounds)
    {
      _g.Save();
      _g.ClipRect(bounds.Location.X, bounds.Location.Y, bounds.Location.X + bounds.Width, bounds.Location.Y + bounds.Height, Region.Op.Replace);
    }
    public void DisableClipping()
    {
      _g.Restore();
    }

    public BoxRectangleF ClippingBounds()
    {
      return new BoxRectangleF(_g.ClipBounds.Left, _g.ClipBounds.Top, _g.ClipBounds.Width(), _g.ClipBounds.Height());
    }

    public void FillRectangle(BoxBrush brush, BoxRectangleF rect)
    {
      _g.DrawRect(rect.RectF, brush.Paint);
    }

    public void FillRectangle(BoxBrush brush, float x, float y, float width, float height)
    {
      _g.DrawRect(x, y, x + width, y + height, brush.Paint);
    }

    public BoxSizeF MeasureString(string text, BoxFont font)
    {
      BoxRectangleF bounds = MeasureDisplayString(text, font);
      return new BoxSizeF(bounds.Width, bounds.Height);
    }

    public void MultiplyTransform(BoxMatrix matrix)
    {
      _transform.Multiply(matrix);
      _g.Matrix = _transform._matrix;
    }

    public BoxRectangleF MeasureDisplayString(string text, BoxFont font)
    {
      Rect bounds = new Rect();
      Paint paint = font.CreatePaint(Android.Graphics.Color.Black);
      paint.GetTextBounds("(", 0, 1, bounds);
      return new BoxRectangleF(bounds.Left, bounds.Top, paint.MeasureText(text), bounds.Height());
    }

    public void FillDisableRectangle(BoxRectangleF rect, DrawProps props)
    {
      _g.DrawRect(rect.RectF, props.DisableBrush.Paint);
    }

    public void FillTriangle(BoxBrush brush, float x1, float y1, float x2, float y2, float x3, float y3)
    {
      Path path = new Path();
      path.MoveTo(x1, y1);
      path.LineTo(x2, y2);
      path.LineTo(x3, y3);
      path.LineTo(x1, y1);
      _g.DrawPath(path, brush.Paint);
    }

    public BoxMatrix Transform
    {
      get
      {
        return _transform;
      }
      set
      {
        _transform = value;
        _g.Matrix = _transform._matrix;
      }
    }

    public static IconBox.DrawIcon DrawShareIcon = (bounds, draw, g)=>
    {
      BoxMatrix originalMatrix = g.Transform.Clone();
      float scale = Math.Min(bounds.Width, bounds.Height) * 0.6f;
      g._g.Translate(bounds.Location.X + bounds.Width / 2 - scale / 2, bounds.Location.Y + bounds.Height / 2 - scale / 2);
      g._g.Scale(scale / 74, scale / 74);
      Path path = new Path();
      RectF rect1 = new RectF(3, 23, 31, 51);
      RectF rect2 = new RectF(43, 0, 71, 28);
      RectF rect3 = new RectF(43, 46, 71, 74);
      path.AddArc(rect1, 50f, 260f);
      path.ArcTo(rect2, 176, 308);
      path.ArcTo(rect1, 2, 4);
      path.ArcTo(rect3, -129f, 308);
      path.Close();
      g._g.DrawPath(path, draw.ForeBrush.Paint);
      g.Transform = originalMatrix;
    };

    public static IconBox.DrawIcon DrawBackspaceIcon = (bounds, draw, g) =>
    {
      BoxMatrix originalMatrix = g.Transform.Clone();
      float scale = Math.Min(bounds.Width, bounds.Height);
      g._g.Translate(bounds.Location.X + bounds.Width / 2 - scale / 2, bounds.Location.Y + bounds.Height / 2 - scale / 2);
      g._g.Scale(scale / Density / 36, scale / Density / 36);
      g._g.DrawLine(10 * Density, 7 * Density, 33 * Density, 7 * Density, draw.ForePen.Paint);
      g._g.DrawLine(33 * Density, 7 * Density, 33 * Density, 26 * Density, draw.ForePen.Paint);
      g._g.DrawLine(33 * Density, 26 * Density, 10 * Density, 26 * Density, draw.ForePen.Paint);
      g._g.DrawLine(10 * Density, 26 * Density, 1 * Density, 17 * Density, draw.ForePen.Paint);
      g._g.DrawLine(1 * Density, 17 * Density, 10 * Density, 7 * Density, draw.ForePen.Paint);
      g._g.DrawLine(14 * Density, 10 * Density, 29 * Density, 23 * Density, draw.ForePen.Paint);
      g._g.DrawLine(14 * Density, 23 * Density, 29 * Density, 10 * Density, draw.ForePen.Paint);
      g.Transform = originalMatrix;
    };
  }

  public class BoxStringFormat
  {
    public BoxStringFormat()
    {
    }
  }
}
