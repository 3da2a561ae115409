/*
 * Holds the fonts, brushes, pens, padding and scale that the box drawing code reads, and derives a
 * disable brush from the back brush each time the back brush is set. Instances are built only
 * through the two static Create methods, one of which takes its values from another instance.
 */
namespace RPNCalculator
{
    public class DrawProps
    {
        public BoxFont BoxFont { get; set; }
        public BoxFont LightFont { get; set; }
        public BoxBrush ForeBrush { get; set; }
        private BoxBrush _backBrush;
        public BoxBrush BackBrush
        {
            get
            {
                return _backBrush;
            }
            set
            {
                _backBrush = value;
                // Rebuilt on every set, so DisableBrush always follows the current back colour
                // with alpha 192; the value must not be null because its Paint is read straight
                // away.
                _disableBrush = new BoxSolidBrush(_backBrush.Paint.Color);
                _disableBrush.Paint.Alpha = 192;
            }
        }
        public BoxBrush BorderBrush { get; set; }
        private BoxBrush _disableBrush;
        public BoxBrush DisableBrush { get { return _disableBrush; } }
        public BoxPen ForePen { get; set; }
        public BoxPen BorderPen { get; set; }
        public BoxBrush HighlightBrush { get; set; }
        public float Padding { get; set; }
        public Scale MatchScale { get; set; }
        private DrawProps(BoxFont font, BoxFont lightFont, BoxBrush foreBrush, BoxBrush backBrush, BoxBrush borderBrush, BoxPen forePen, BoxPen borderPen, BoxBrush highlightBrush, float padding, Scale matchScale)
        {
            BoxFont = font;
            LightFont = lightFont;
            ForeBrush = foreBrush;
            // Assigned through the property rather than the field so that the disable brush also
            // exists after construction.
            BackBrush = backBrush;
            BorderBrush = borderBrush;
            ForePen = forePen;
            BorderPen = borderPen;
            HighlightBrush = highlightBrush;
            Padding = padding;
            MatchScale = matchScale;
        }

        /// <summary>
        /// Passes each property of d to the constructor; because BackBrush goes through its setter,
        /// the new instance gets its own newly built disable brush.
        /// </summary>
        public static DrawProps Create(DrawProps d)
        {
            return new DrawProps(d.BoxFont, d.LightFont, d.ForeBrush, d.BackBrush, d.BorderBrush, d.ForePen, d.BorderPen, d.HighlightBrush, d.Padding, d.MatchScale);
        }
        public static DrawProps Create(BoxFont font, BoxFont lightFont, BoxBrush foreBrush, BoxBrush backBrush, BoxBrush borderBrush, BoxPen forePen, BoxPen borderPen, BoxBrush highlightBrush, float padding, Scale matchScale)
        {
            return new DrawProps(font, lightFont, foreBrush, backBrush, borderBrush, forePen, borderPen, highlightBrush, padding, matchScale);
        }
    }
}
