/*
 * Clamp(5, 0, 3) gives 3; when min exceeds max, the result is max.
 */
using System;
namespace Core.Utility.Extentions
{
    public static class DoubleValue
    {
        public static double Clamp(this double self, double min, double max)
        {
            return Math.Min(max, Math.Max(self, min));
        }
    }
}
