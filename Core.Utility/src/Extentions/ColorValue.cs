/*
 * Formats a colour as #AARRGGBB with alpha first: opaque red gives #FFFF0000, and a component of
 * 0.5 truncates to 7F.
 */
using System;
using Xamarin.Forms;

namespace Core.Utility.Extentions
{
    public static class ColorValue
    {
        public static string ToHex(this Color color)
        {
             var red = (int)(color.R * 255);
             var green = (int)(color.G * 255);
             var blue = (int)(color.B * 255);
             var alpha = (int)(color.A * 255);
             var hex = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", alpha, red, green, blue);

             return hex;
        }
    }
}
