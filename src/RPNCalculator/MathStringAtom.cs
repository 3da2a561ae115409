namespace RPNCalculator
{
    /// <summary>
    /// Leaf box showing a text: operator signs, function names.
    /// </summary>
    public class MathStringAtom : DynamicStringAtom
    {
        /// <summary>
        /// Adds no behaviour of its own; DynamicStringAtom measures and draws the text.
        /// </summary>
        public MathStringAtom(string value, DrawProps draw) : base(value, draw)
        {
        }
    }
}
