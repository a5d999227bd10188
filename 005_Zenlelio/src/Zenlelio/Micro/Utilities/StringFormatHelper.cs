/*
 * Builds a numeric format string with a fixed number of decimals: 2 gives "0.00", or "0.##"
 * without trailing zeros, and 0 or less gives "0".
 */
namespace Zenlelio.Micro.Utilities;
public static class StringFormatHelper
{
    public static string DoubleStringFormat(int decimalPlace, bool keepTrailingZero = true)
    {
        string format = "0.";
        if (decimalPlace <= 0)
        {
            format = "0";
        }

        char zeroOrDigit = keepTrailingZero ? '0' : '#';
        for (var i = 0; i < decimalPlace; i++)
        {
            format += zeroOrDigit;
        }

        return format;
    }
}
