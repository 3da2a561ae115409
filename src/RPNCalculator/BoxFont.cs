using System;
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
  public class BoxFont
  {
    static public Typeface Roboto
    {
      get; set;
    }
    static public Typeface RobotoItalics
    {
      get; set;
    }
    static public Typeface RobotoLight
    {
      get; set;
    }

    private float _unscaledSize;
    private float _scaledSize;
    private Typeface _typeface;

    public Typeface Typeface
    {
      get
      {
        return _typeface;
      }
    }

    public TypefaceStyle TypefaceStyle
    {
      get
      {
        return _typeface.Style;
      }
    }

    public string TypefaceName
    {
      get
      {
        return _name;
      }
    }

    private string _name = "";

    public BoxFont(Typeface typeface, float size)
    {
      _unscaledSize = size;
      _scaledSize = size * BoxGraphics.Density;
      _typeface = typeface;
    }

    public BoxFont(string name, float size)
    {
      _name = name;
      _unscaledSize = size;
      _scaledSize = size * BoxGraphics.Density;
      if (name == "Roboto")
        _typeface = BoxFont.Roboto;
      else if (name == "Roboto Condensed Light")
        _typeface = BoxFont.RobotoLight;
      else
        _typeface = Typeface.Create(name, TypefaceStyle.Normal);
    }

    public BoxFont(string name, float size, TypefaceStyle style)
    {
      _name = name;
      _unscaledSize = size;
      _scaledSize = size * BoxGraphics.Density;
      if (name == "Roboto" && style == TypefaceStyle.Normal)
        _typeface = BoxFont.Roboto;
      else if (name == "Roboto" && style == TypefaceStyle.Italic)
        _typeface = BoxFont.RobotoItalics;
      else if (name == "Roboto Condensed Light" && style == TypefaceStyle.Normal)
        _typeface = BoxFont.RobotoLight;
      else
        _typeface = Typeface.Create(name, style);
    }

    public Paint CreatePaint(Color color)
    {
      Paint ret = new Paint
      {
        Color = color,
        TextSize = _scaledSize
      };
      ret.SetTypeface(_typeface);
      ret.Flags |= PaintFlags.AntiAlias;
      return ret;
    }

    public float SizeInPoints
    {
      get
      {
        return _scaledSize;
      }
    }

    public float UnscaledSize
    {
      get
      {
        return _unscaledSize;
      }
    }
  }
}
