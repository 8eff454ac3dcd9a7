using System;

namespace PELLERIX.Common
{
    public static class Helper
    {
        /// <summary>
        /// Size with a unit from Bytes up to TB, steps of 1024; for example 1536 gives "1.5 KB"
        /// (current culture).
        /// </summary>
        public static string FormatBytes(long bytes)
        {
            string[] units = { "Bytes", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString("0.##") + " " + units[unit];
        }
    }
}
