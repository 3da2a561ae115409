/*
 * Builds an Android Paint for outlining shapes with a stroke style, the given color and width,
 * anti-aliasing and, optionally, a named dash pattern. Width and DashStyle keep the values the pen
 * was made with, so callers can read them back without querying the Paint.
 */
using System;
using Android.Graphics;

namespace RPNCalculator
{
	public class BoxPen
	{
		public Paint Paint { get; protected set; }

		public BoxPen (Android.Graphics.Color color, int width)
		{
			Paint = new Paint();
			Paint.StrokeWidth = width;
			Width = width;
			Paint.SetStyle(Paint.Style.Stroke);
			// Alpha is copied along with the colour channels, so a translucent Color stays
			// translucent.
			Paint.SetARGB(color.A, color.R, color.G, color.B);
			Paint.Flags |= PaintFlags.AntiAlias;
		}

		public BoxPen (Android.Graphics.Color color, float width)
		{
			Paint = new Paint();
			Paint.StrokeWidth = width;
			Width = width;
			Paint.SetStyle(Paint.Style.Stroke);
			Paint.SetARGB(color.A, color.R, color.G, color.B);
			Paint.Flags |= PaintFlags.AntiAlias;
		}

		public BoxPen (Android.Graphics.Color color, float width, string dashStyle)
		{
			Paint = new Paint();
			Paint.StrokeWidth = width;
			Width = width;
			Paint.SetStyle(Paint.Style.Stroke);
			Paint.SetARGB(color.A, color.R, color.G, color.B);
			Paint.Flags |= PaintFlags.AntiAlias;
			// Any name other than the four below, including null, leaves a solid line while
			// DashStyle still records the string.
			DashStyle = dashStyle;

			if (dashStyle == "dash") {
				// Intervals alternate between on and off lengths scaled by BoxGraphics.Density, so
				// a density of 2 gives 8-pixel dashes with 8-pixel gaps.
				Paint.SetPathEffect(new DashPathEffect(new float[] { 4 * BoxGraphics.Density, 4 * BoxGraphics.Density}, 0.0f));
			}
			else if (dashStyle == "dot") {
				Paint.SetPathEffect(new DashPathEffect(new float[] { 2 * BoxGraphics.Density, 2 * BoxGraphics.Density}, 0.0f));
			}
			else if (dashStyle == "dashDot") {
				// A 4-unit dash, then a 2-unit dot, each followed by a 2-unit gap.
				Paint.SetPathEffect(new DashPathEffect(new float[] { 4 * BoxGraphics.Density, 2 * BoxGraphics.Density, 2 * BoxGraphics.Density, 2 * BoxGraphics.Density}, 0.0f));
			}
			else if (dashStyle == "dashDotDot") {
				Paint.SetPathEffect(new DashPathEffect(new float[] { 4 * BoxGraphics.Density, 2 * BoxGraphics.Density, 2 * BoxGraphics.Density, 2 * BoxGraphics.Density, 2 * BoxGraphics.Density, 2 * BoxGraphics.Density}, 0.0f));
			}
		}

		public float Width { get; protected set; }

		public string DashStyle { get; protected set; }
	}
}
