namespace RPNCalculator
{
    /// <summary>
    /// Operator priorities, matching the MathValue.Priority* constants.
    /// </summary>
    public enum Priorities
    {
        Div = MathValue.PriorityMultiplyDivide,
        Pow = MathValue.PriorityPower,
        /// <summary>
        /// Root has the same value as Pow, so both group alike.
        /// </summary>
        Root = MathValue.PriorityPower,
    }
}
