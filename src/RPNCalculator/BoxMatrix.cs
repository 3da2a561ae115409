/*
 * Wraps an Android Matrix for the drawing code, adding point mapping in both directions and a
 * lazily built inverse. Every method here that changes _matrix clears _inverseAvailable, and
 * EnsureInverse rebuilds _inverse only on the next inverse request, so repeated reverse mappings
 * against an unchanged transform invert once. Scale and Translate act after the current transform,
 * while Multiply acts before it.
 */
using System.Drawing;
using Android.Graphics;
using PointF = System.Drawing.PointF;

namespace RPNCalculator
{
  public class BoxMatrix
  {
    /// <summary>
    /// Public so BoxGraphics can bind it to a canvas matrix; changes made through this field
    /// directly do not clear _inverseAvailable.
    /// </summary>
    public Matrix _matrix = new Matrix();
    /// <summary>
    /// Scratch buffer reused by every point mapping on this instance, so calls on one instance must
    /// not overlap.
    /// </summary>
    private float[] _tmpPoint = new float[2];
    private Matrix _inverse = new Matrix();
    private bool _inverseAvailable = false;
    private float[] _tmpMatrix = new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
    internal PointF TransformPoint(PointF input)
    {
      _tmpPoint[0] = input.X;
      _tmpPoint[1] = input.Y;
      _matrix.MapPoints(_tmpPoint);
      return new PointF(_tmpPoint[0], _tmpPoint[1]);
    }

    internal PointF TransformPoint(float X, float Y)
    {
      _tmpPoint[0] = X;
      _tmpPoint[1] = Y;
      _matrix.MapPoints(_tmpPoint);
      return new PointF(_tmpPoint[0], _tmpPoint[1]);
    }

    internal PointF InvertTransformPoint(PointF input)
    {
      EnsureInverse();
      _tmpPoint[0] = input.X;
      _tmpPoint[1] = input.Y;
      _inverse.MapPoints(_tmpPoint);
      return new PointF(_tmpPoint[0], _tmpPoint[1]);
    }

    internal PointF InvertTransformPoint(float X, float Y)
    {
      EnsureInverse();
      _tmpPoint[0] = X;
      _tmpPoint[1] = Y;
      _inverse.MapPoints(_tmpPoint);
      return new PointF(_tmpPoint[0], _tmpPoint[1]);
    }

    private void EnsureInverse()
    {
      if (_inverseAvailable)
        return;
      _matrix.Invert(_inverse);
      _inverseAvailable = true;
    }
    /// <summary>
    /// Copies the cached inverse into a fresh instance, leaving this matrix and its cache
    /// unchanged.
    /// </summary>
    public BoxMatrix Inverse()
    {
      BoxMatrix newMatrix = new BoxMatrix();
      EnsureInverse();
      _inverse.GetValues(_tmpMatrix);
      newMatrix._matrix.SetValues(_tmpMatrix);
      return newMatrix;
    }
    /// <summary>
    /// Swaps in the inverse values, then clears the flag because _inverse still holds the inverse
    /// of the old matrix.
    /// </summary>
    public void Invert()
    {
      EnsureInverse();
      _inverse.GetValues(_tmpMatrix);
      _matrix.SetValues(_tmpMatrix);
      _inverseAvailable = false;
    }

    internal void Translate(float v1, float v2, object append)
    {
      _matrix.PostTranslate(v1, v2);
      _inverseAvailable = false;
    }

    /// <summary>
    /// Copies values, not the Matrix object, so the clone changes independently; its inverse cache
    /// starts empty.
    /// </summary>
    internal BoxMatrix Clone()
    {
      BoxMatrix newMatrix = new BoxMatrix();
      _matrix.GetValues(_tmpMatrix);
      newMatrix._matrix.SetValues(_tmpMatrix);
      return newMatrix;
    }

    internal void Reset()
    {
      _matrix.Reset();
      _inverseAvailable = false;
    }

    /// <summary>
    /// PostScale acts after the existing transform: with a translation by (3,0) already set,
    /// Scale(2,2) maps (1,0) to (4,0) and then to (8,0).
    /// </summary>
    internal void Scale(float sx, float sy)
    {
      _matrix.PostScale(sx, sy);
      _inverseAvailable = false;
    }

    internal void Translate(float dx, float dy)
    {
      _matrix.PostTranslate(dx, dy);
      _inverseAvailable = false;
    }

    /// <summary>
    /// PreConcat makes mat act on points first: with _matrix translating by (3,0) and mat scaling
    /// by 2, (1,0) becomes (2,0) and then (5,0).
    /// </summary>
    internal void Multiply(BoxMatrix mat)
    {
      _matrix.PreConcat(mat._matrix);
      _inverseAvailable = false;
    }

    /// <summary>
    /// Returns a new nine-value array in Android's row-major 3x3 order, so callers cannot alter
    /// _matrix through it.
    /// </summary>
    internal float[] Elements
    {
      get
      {
        float[] ret = new float[9];
        _matrix.GetValues(ret);
        return ret;
      }
    }

    public override string ToString()
    {
      return _matrix.ToString();
    }
  }
}
