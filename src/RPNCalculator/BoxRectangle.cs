/*
 * Wraps an Android RectF as a float rectangle built from an origin and a size. It derives
 * location, size and extent from the edges, and tests points and rectangles for containment and
 * overlap.
 */
using System;
using Android.Graphics;
using System.Drawing;
using PointF = System.Drawing.PointF;

namespace RPNCalculator
{
	public class BoxRectangleF
	{
		public RectF RectF { get; protected set; }

		public PointF Location
		{ get { return new PointF(RectF.Left, RectF.Top); } }
		public BoxSizeF Size
		{ get { return new BoxSizeF(RectF.Width(), RectF.Height()); } }
		public float Width
		{ get { return RectF.Width(); } }
		public float Height
		{ get { return RectF.Height(); } }

		public BoxRectangleF(float x, float y, float width, float height)
		{
			RectF = new RectF(x, y, x + width, y + height);
		}

		public BoxRectangleF(PointF pt, BoxSizeF size)
		{
			RectF = new RectF(pt.X, pt.Y, pt.X + size.Width, pt.Y + size.Height);
		}

		public bool Contains(float x, float y)
		{
			return RectF.Contains(x, y);
		}

		public bool Contains(PointF pt)
		{
			return Contains(pt.X, pt.Y);
		}

		public bool Contains(BoxRectangleF rect)
		{
			// Containment holds only when every edge of rect lies on or inside this one's, so
			// shared edges still count as contained.
			if (RectF.Top > rect.RectF.Top) {
				return false;
			}
			if (RectF.Bottom < rect.RectF.Bottom) {
				return false;
			}
			if (RectF.Left > rect.RectF.Left) {
				return false;
			}
			if (RectF.Right < rect.RectF.Right) {
				return false;
			}

			return true;
		}

		public bool IntersectsWith(BoxRectangleF rect)
		{
			// All comparisons are inclusive, so rectangles that only touch intersect; for example,
			// spans of x 0–10 and 10–20 overlap.
			return RectF.Top <= rect.RectF.Bottom && RectF.Bottom >= rect.RectF.Top && RectF.Left <= rect.RectF.Right && RectF.Right >= rect.RectF.Left;
		}
	}
}
