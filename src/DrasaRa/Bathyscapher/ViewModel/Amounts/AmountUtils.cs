using System;
using System.Globalization;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;

namespace DrasaRa.Bathyscapher.ViewModel.Amounts
{
    /// <summary>
    /// Shortens amounts with a suffix per thousand: 1234567 gives "1.23M". The format gets the
    /// shortened number as {0} and the suffix as {1}, e.g. "{0:0.##}{1}" or "{0:} {1}".
    /// truncate cuts the number to the format's decimals instead of rounding it (1999 with
    /// "{0:0.}{1}" shows "1K", not "2K"), so an amount never shows more than it is.
    /// wholeBelowThousand shows amounts without a suffix as whole numbers (12.7 gives "12" or
    /// "13"); without it they follow the format too (0.5 with "{0:0.##}{1}" gives "0.5").
    /// </summary>
    public static class AmountUtils
    {
        private const string DefaultFormat = "{0:0.##}{1}";
        private const double Step = 1000d;

        private static string[] multipliers = { string.Empty, "K", "M", "B", "T" };

        /// <summary>
        /// The localized suffixes from the thousands up, split by commas, semicolons or spaces:
        /// "K,M,B,T". Fewer than two suffixes (a missing term reads as its own name) keep the
        /// table.
        /// </summary>
        public static void SetupMultipliersFromString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            string[] parts = value.Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                return;
            }

            var table = new string[parts.Length + 1];
            table[0] = string.Empty;
            Array.Copy(parts, 0, table, 1, parts.Length);
            multipliers = table;
        }

        public static string ToPrettyString(this CurrencyAmount amount)
        {
            return ToPrettyString((double)amount.value, true, DefaultFormat, true);
        }

        public static string ToPrettyString(this CurrencyAmount amount, bool truncate)
        {
            return ToPrettyString((double)amount.value, truncate, DefaultFormat, true);
        }

        public static string ToPrettyString(this CurrencyAmount amount, bool truncate, string format, bool wholeBelowThousand)
        {
            return ToPrettyString((double)amount.value, truncate, format, wholeBelowThousand);
        }

        public static string ToPrettyString(this ResourceAmount amount)
        {
            return ToPrettyString((double)amount.value, true, DefaultFormat, true);
        }

        public static string ToPrettyString(this ResourceAmount amount, bool truncate)
        {
            return ToPrettyString((double)amount.value, truncate, DefaultFormat, true);
        }

        public static string ToPrettyString(this long value)
        {
            return ToPrettyString((double)value, true, DefaultFormat, true);
        }

        public static string ToPrettyString(this float value, bool truncate)
        {
            return ToPrettyString((double)value, truncate, DefaultFormat, true);
        }

        public static string ToPrettyString(this double value, bool truncate)
        {
            return ToPrettyString(value, truncate, DefaultFormat, true);
        }

        public static string ToPrettyString(this double value, bool truncate, string format, bool wholeBelowThousand)
        {
            int index = 0;
            double shown = value;
            while (Math.Abs(shown) >= Step && index < multipliers.Length - 1)
            {
                shown /= Step;
                index++;
            }

            int decimals = (index == 0 && wholeBelowThousand) ? 0 : GetDecimals(format);
            shown = Cut(shown, decimals, truncate);
            // Rounding can reach the next thousand: 999.996 with two decimals shows "1K".
            if (Math.Abs(shown) >= Step && index < multipliers.Length - 1)
            {
                shown = Cut(shown / Step, decimals, truncate);
                index++;
            }

            return string.Format(CultureInfo.InvariantCulture, format, shown, multipliers[index]);
        }

        private static double Cut(double value, int decimals, bool truncate)
        {
            if (decimals < 0)
            {
                return value;
            }

            double power = Math.Pow(10d, decimals);
            // The inner round drops float noise first, so 1.23 cut to two decimals stays 1.23.
            double scaled = Math.Round(value * power, 6);
            return (truncate ? Math.Truncate(scaled) : Math.Round(scaled, MidpointRounding.AwayFromZero)) / power;
        }

        /// <summary>
        /// Digits after the point in the {0:...} spec: "{0:0.##}" gives 2, "{0:0.}" gives 0. An
        /// empty spec ("{0:}") prints the number as it is and gives -1.
        /// </summary>
        private static int GetDecimals(string format)
        {
            int start = format.IndexOf("{0:", StringComparison.Ordinal);
            int end = start < 0 ? -1 : format.IndexOf('}', start);
            if (end < 0 || end == start + 3)
            {
                return -1;
            }

            int point = format.IndexOf('.', start, end - start);
            int decimals = 0;
            for (int i = point + 1; point >= 0 && i < end && (format[i] == '0' || format[i] == '#'); i++)
            {
                decimals++;
            }
            return decimals;
        }
    }
}
