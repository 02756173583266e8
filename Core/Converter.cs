using System;
using System.Globalization;
using System.Text;

namespace Welririx.Core
{
    /// <summary>
    /// Forgiving conversions.
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// The value as an int: null, DBNull, empty or unreadable text give 0, a fraction is cut off.
        /// </summary>
        public static int CastToInt(object oValue)
        {
            if (oValue == null || oValue is DBNull) { return 0; }
            decimal dValue;
            string sValue = oValue as string;
            if (sValue != null)
            {
                int iValue;
                sValue = sValue.Trim();
                if (int.TryParse(sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue)) { return iValue; }
                if (!decimal.TryParse(sValue, NumberStyles.Number, CultureInfo.InvariantCulture, out dValue)) { return 0; }
            }
            else
            {
                try
                {
                    dValue = Convert.ToDecimal(oValue, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            dValue = decimal.Truncate(dValue);
            if (dValue > int.MaxValue || dValue < int.MinValue) { return 0; }
            return (int)dValue;
        }

        /// <summary>
        /// Every entry of the Result's chain as "code severity: description", separated by "; ".
        /// </summary>
        public static string ResultToString(Result oResult)
        {
            if (oResult == null) { return string.Empty; }
            StringBuilder sbText = new StringBuilder();
            for (int i = 0; i < oResult.EntryCount; i++)
            {
                Result oEntry = oResult[i];
                if (i > 0) { sbText.Append("; "); }
                sbText.Append(oEntry.Code).Append(' ').Append(oEntry.Severity).Append(": ").Append(oEntry.Description);
            }
            return sbText.ToString();
        }
    }
}
