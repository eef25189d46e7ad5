using System;
using System.Globalization;

namespace TrashAnalyzer.Helpers
{
    public static class SQLTimeStamp
    {
        /// <summary>
        /// Formats a time as an SQL timestamp, such as "2026-08-01 13:05:09".
        /// </summary>
        public static string CreateSQLTimeStamp(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
