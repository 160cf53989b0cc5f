using System;
using System.Globalization;

namespace SegSocWebS
{
    /// <summary>
    /// Conversions the client uses on the values it sends and reads back: bad or empty input gives
    /// 0 or DateTime.MinValue instead of an exception.
    /// </summary>
    public static class MainMod
    {
        public static int drint(object value)
        {
            int result;
            if (value == null || value is DBNull) { return 0; }
            try { return Convert.ToInt32(value, CultureInfo.InvariantCulture); } catch { }
            return int.TryParse(value.ToString().Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static long drlong(object value)
        {
            long result;
            if (value == null || value is DBNull) { return 0; }
            try { return Convert.ToInt64(value, CultureInfo.InvariantCulture); } catch { }
            return long.TryParse(value.ToString().Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static double drdouble(object value)
        {
            double result;
            if (value == null || value is DBNull) { return 0; }
            if (value is string) { value = ((string)value).Trim().Replace(",", "."); }
            try { return Convert.ToDouble(value, CultureInfo.InvariantCulture); } catch { }
            return double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static DateTime drDateTime(object value)
        {
            DateTime result;
            if (value == null || value is DBNull) { return DateTime.MinValue; }
            if (value is DateTime) { return (DateTime)value; }
            return DateTime.TryParse(value.ToString().Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : DateTime.MinValue;
        }

        /// <summary>
        /// The service URL with its scheme and host replaced by SEGSOC_URL (for example
        /// http://127.0.0.1:8910) when that environment variable is set; otherwise unchanged.
        /// </summary>
        public static string ServiceUrl(string url)
        {
            string host = Environment.GetEnvironmentVariable("SEGSOC_URL");
            if (string.IsNullOrEmpty(host)) { return url; }
            return host.TrimEnd('/') + new Uri(url).PathAndQuery;
        }
    }
}
