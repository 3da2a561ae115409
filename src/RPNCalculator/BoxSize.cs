/*
 * A mutable pair of float width and height; ToPointF reuses them as a point's X and Y.
 */
using System.Drawing;

namespace RPNCalculator
{
	public class BoxSizeF
	{
		public float Width;
		public float Height;

		public BoxSizeF(float width, float height)
		{
			Width = width;
			Height = height;
		}

		public PointF ToPointF()
		{
			return new PointF(Width, Height);
		}
	}
}
