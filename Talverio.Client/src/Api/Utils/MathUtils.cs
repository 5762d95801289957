/*
 * Clamps an int into [min, max]; for example, Clamp(12, 0, 10) returns 10.
 */
namespace Talverio.Api.Utils
{
    public class MathUtils
    {
        public static int Clamp(int value, int min, int max)
        {
            // This check runs first, so when min exceeds max, min wins: Clamp(5, 8, 3) returns 8.
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }
    }
}
