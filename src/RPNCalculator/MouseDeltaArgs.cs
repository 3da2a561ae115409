using System;

namespace RPNCalculator
{
	// the Arguments passed on a mouse down or mouse up event.
	public class MouseDeltaArgs : EventArgs
	{
		public float DX;
		public float DY;

		/// <summary>
		/// Stores both offsets exactly as given, with no clamping or checks.
		/// </summary>
		public MouseDeltaArgs(float dx, float dy)
		{
			DX = dx;
			DY = dy;
		}
	}
}
