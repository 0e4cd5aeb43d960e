/*
 * Number helpers that truncate floats to two decimals and parse decimals written with either
 * separator.
 */
using System;
using System.Globalization;

namespace Core.Utils
{
    public static class MathUtils
    {
        public static float TruncateToSecondDecimal(float f)
        {
            // Truncates toward zero: 3.149 becomes 3.14 and -1.239 becomes -1.23.
            return (float) (Math.Truncate(f*100)/100);
        }

		public static decimal ParseDecimal(string valueString)
		{
			var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			// Both "." and "," become the culture's separator, so "1,5" and "1.5" parse alike.
			// "1.234,5" ends up with two separators and fails.
			var text = valueString.Replace(".", decimalSeparator).Replace(",", decimalSeparator);
			return decimal.Parse(text);
		}

		public static bool TryParseDecimal(string valueString, out decimal decimalValue)
		{
			try
			{
				decimalValue = ParseDecimal(valueString);
				return true;
			}
			catch (Exception)
			{
				decimalValue = 0;
				return false;
			}
		}
    }
}
