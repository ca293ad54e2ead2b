namespace Tool.Parsers.JSON
{
    using System;

    /// <summary>
    /// Used by JsonSerializer.
    /// </summary>
    internal static class MathUtils
    {
        #region Public methods

        /// <summary>
        /// Gets the length of the int.
        /// </summary>
        /// <param name="i">I.</param>
        /// <returns>Length of int.</returns>
        public static int IntLength(ulong i)
        {
            // Splitting at 10^10 keeps every path to about ten comparisons. For example, 0 returns
            // 1, 12345 returns 5 and 9999999999 returns 10.
            if (i < 10000000000)
            {
                if (i < 10)
                {
                    return 1;
                }

                if (i < 100)
                {
                    return 2;
                }

                if (i < 1000)
                {
                    return 3;
                }

                if (i < 10000)
                {
                    return 4;
                }

                if (i < 100000)
                {
                    return 5;
                }

                if (i < 1000000)
                {
                    return 6;
                }

                if (i < 10000000)
                {
                    return 7;
                }

                if (i < 100000000)
                {
                    return 8;
                }

                if (i < 1000000000)
                {
                    return 9;
                }

                return 10;
            }

            if (i < 100000000000)
            {
                return 11;
            }

            if (i < 1000000000000)
            {
                return 12;
            }

            if (i < 10000000000000)
            {
                return 13;
            }

            if (i < 100000000000000)
            {
                return 14;
            }

            if (i < 1000000000000000)
            {
                return 15;
            }

            if (i < 10000000000000000)
            {
                return 16;
            }

            if (i < 100000000000000000)
            {
                return 17;
            }

            if (i < 1000000000000000000)
            {
                return 18;
            }

            // 10^19 still fits in a ulong, whose maximum is 18446744073709551615. Values from
            // 10^19 up to that maximum have 20 digits.
            if (i < 10000000000000000000)
            {
                return 19;
            }

            return 20;
        }

        /// <summary>
        /// Converts the int to hexadecimal character.
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns>The hexadecimal representation of int .</returns>
        public static char IntToHex(int n) => n <= 9 ? (char)(n + 48) : (char)(n - 10 + 97);

        /// <summary>
        /// Min value.
        /// </summary>
        /// <param name="val1">The val1.</param>
        /// <param name="val2">The val2.</param>
        /// <returns>Minimum value of the given two values.</returns>
        public static int? Min(int? val1, int? val2)
        {
            // A null argument is ignored rather than propagated: Min(null, 3) is 3, and Min(null,
            // null) is null.
            if (val1 == null)
            {
                return val2;
            }

            if (val2 == null)
            {
                return val1;
            }

            return Math.Min(val1.Value, val2.Value);
        }

        /// <summary>
        /// Max value.
        /// </summary>
        /// <param name="val1">The val1.</param>
        /// <param name="val2">The val2.</param>
        /// <returns>Maximum value of the given two values.</returns>
        public static int? Max(int? val1, int? val2)
        {
            if (val1 == null)
            {
                return val2;
            }

            if (val2 == null)
            {
                return val1;
            }

            return Math.Max(val1.Value, val2.Value);
        }

        /// <summary>
        /// Max value.
        /// </summary>
        /// <param name="val1">The val1.</param>
        /// <param name="val2">The val2.</param>
        /// <returns>Maximum value of the given two values.</returns>
        public static double? Max(double? val1, double? val2)
        {
            // Null is ignored as in the int overload. When both values are present, Math.Max
            // returns NaN if either one is NaN.
            if (val1 == null)
            {
                return val2;
            }

            if (val2 == null)
            {
                return val1;
            }

            return Math.Max(val1.Value, val2.Value);
        }

        /// <summary>
        /// Approx equals.
        /// </summary>
        /// <param name="d1">The d1.</param>
        /// <param name="d2">The d2.</param>
        /// <returns>Is there approximate equality of two double values.</returns>
        public static bool ApproxEquals(double d1, double d2)
        {
            // The exact check comes first so that equal infinities compare equal. Without it,
            // infinity minus infinity gives NaN, and both comparisons below would be false.
            if (d1 == d2)
            {
                return true;
            }

            // The tolerance is the double machine epsilon scaled by the magnitudes plus 10, so it
            // is about absolute near zero and relative for large values. For d1 = d2 = 1, it is 12
            // × 2.22e-16, about 2.66e-15.
            double tolerance = (Math.Abs(d1) + Math.Abs(d2) + 10D) * 2.220446049250313e-16;
            double delta = d1 - d2;
            return (-tolerance < delta) && (tolerance > delta);
        }

        #endregion Public methods
    }
}
