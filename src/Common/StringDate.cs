using System.Globalization;

namespace Common
{
    /// <summary>
    /// Dates as the server and the profile store them: UTC text, to the second.
    /// </summary>
    public static class StringDate
    {
        private const string FORMAT = "yyyy-MM-dd HH:mm:ss";

        public static string String(System.DateTime date)
        {
            return date.ToString(FORMAT, CultureInfo.InvariantCulture);
        }

        public static System.DateTime DateTime(string text)
        {
            return System.DateTime.ParseExact(text, FORMAT, CultureInfo.InvariantCulture);
        }
    }
}
