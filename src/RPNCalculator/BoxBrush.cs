using Android.Graphics;
using Android.Content.Res;
#if __ANDROID__
#elif __DESKTOP__
using RPNCalculatorDesktop;
#else
using XamarinFormsTextEditor.IOS;
#endif

namespace RPNCalculator
{
  public class BoxBrush
  {
    public Paint Paint
    {
      get;
      protected set;
    }
    public BoxBrush(Android.Graphics.Color color)
    {
      Paint = new Paint();
      Paint.SetStyle(global::Android.Graphics.Paint.Style.Fill);
      Paint.SetARGB(color.A, color.R, color.G, color.B);
    }
  }

  public class BoxSolidBrush : BoxBrush
  {
    public BoxSolidBrush(Android.Graphics.Color color) : base(color)
    {
    }
  }
}
