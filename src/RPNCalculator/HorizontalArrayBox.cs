/*
 * Lays children out left to right. Each gets its fraction from _sizes times the available width,
 * plus the full height, and starts where the previous one ended.
 */
using System.Drawing;

namespace RPNCalculator
{
    public class HorizontalArrayBox : Box
    {
        private float[] _sizes;

        public HorizontalArrayBox(Box[] boxes, float[] sizes)
        {
            _sizes = sizes;
            foreach (Box b in boxes)
            {
                Child.Add(b);
            }
        }

        public override void PrePaint(BoxGraphics g, BoxSizeF size)
        {
            // Layout is redone only when dirty or when the offered size differs from the current
            // one.
            if (Dirty || size.Width != LocalWidth || size.Height != LocalHeight)
            {
                LocalUpperLeft = new PointF(0, 0);
                LocalLowerRight = size.ToPointF();
                PointF pt = new PointF(0, 0);
                for (int i = 0; i < Child.Count; i++)
                {
                    // With sizes {0.25, 0.75} and width 400, the children are offered 100 and 300.
                    // x then advances by each child's actual Width, which can differ from the
                    // offer.
                    Child[i].PrePaint(g, new BoxSizeF(_sizes[i] * size.Width, size.Height));
                    Child[i].Translate(Child[i].UpperLeft, pt);
                    pt.X += Child[i].Width;
                }
                Dirty = false;
            }
        }
    }
}
