/*
 * Writes random numbers into the console text instead of pushing them, in scientific mode only.
 * One shared static Random instance serves every call.
 */
using System;
using IrrationalNumber;

namespace RPNCalculator
{
    public sealed class MathRandom
    {
        MathRandom() { }
        static Random _r = new Random();

        public static StackBox.StackAction Action = delegate (StackBox s)
        {
            if (!s.IsScientific) {
                StackBox.Beep();
                return;
            }

            if (s.Console.Text.Length > 0)
            {
                if (s.EnsureParameters(x => x.Value.IsFinite()))
                {
                    Irrational imax = s.Pop(false).Equation.StripDisplay().Value;
                    {
                        var integerMax = imax as IrrationalInteger;
                        if (integerMax != null)
                        {
                            // Twelve random bytes form a 96-bit unsigned decimal, and dividing by
                            // the all-ones 96-bit decimal scales it into 0 to 1. Multiplying by
                            // the maximum and rounding gives an integer from 0 to max; for
                            // example, 0.5 with max 6 gives 3.
                            byte[] buff = new byte[12];
                            _r.NextBytes(buff);
                            decimal val = new decimal(BitConverter.ToInt32(buff, 0), BitConverter.ToInt32(buff, 4), BitConverter.ToInt32(buff, 8), false, 0);
                            val /= new decimal(-1, -1, -1, false, 0);
                            s.Console.Text = Math.Round(val * integerMax.integer).ToString();
                            return;
                        }
                    }
                    // A maximum that is not an integer scales a double in [0, 1) by its
                    // approximation, with no rounding.
                    s.Console.Text = (_r.NextDouble() * imax.approximate).ToString();
                    return;
                }
            }
            // Reached with an empty console or when the finiteness check fails, giving a double in
            // [0, 1).
            s.Console.Text = _r.NextDouble().ToString();
        };
    }
}
