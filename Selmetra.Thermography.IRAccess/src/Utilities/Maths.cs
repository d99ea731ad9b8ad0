/*
 * Two independent numeric helpers that share no state: a hypotenuse that scales by the larger
 * magnitude so squaring cannot overflow, and a generic clamp for any comparable type.
 */
using System;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    internal class Maths
    {
        /// <summary>
        /// Computes the value of sqrt(a^2 + b^2) without under/overflow.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static double Hypot(double a, double b)
        {
            double result = 0.0;
            // Dividing by the larger magnitude keeps the ratio within -1..1. For example, a=3 and
            // b=4 take the next branch: 4*sqrt(1+0.5625) gives 5.
            if (Math.Abs(a) > Math.Abs(b))
            {
                result = b / a;
                result = Math.Abs(a) * Math.Sqrt(1.0 + result * result);
            }
            else if (b != 0.0)
            {
                result = a / b;
                result = Math.Abs(b) * Math.Sqrt(1.0 + result * result);
            }
            else
            {
                // Both inputs are zero here, so this avoids dividing by zero.
                result = 0.0;
            }
            return result;
        }
    }
}

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Limits a value to the range min..max.
    /// </summary>
    public static class ClampMath
    {
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            // The minimum is tested first, so if min exceeds max, a value below min returns min.
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }
    }
}
