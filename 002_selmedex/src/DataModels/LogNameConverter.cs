using System;

namespace Selmedex.DataModels
{
    /// <summary>
    /// Converts a file name to a DateTime and back again
    /// </summary>
    public class LogNameConverter
    {
        /// <summary>
        /// Converts a DateTime to a logname
        /// </summary>
        /// <param name="logDateTime">The date time of the log</param>
        /// <returns>Alpha numeric filename</returns>
        public string ConvertToLogName(DateTime logDateTime)
        {
            return string.Empty;
        }

        /// <summary>
        /// Converts a logname to a DateTime.
        /// </summary>
        /// <param name="logName">The logmane to convert</param>
        public DateTime ConvertToLogDateTime(string logName)
        {
            // Each character is a code: year 'A' is 2017 and 'B' is 2018; month 'A' is January.
            int year = logName[0] + 2017 - 'A';
            int month = logName[1] - 'A' + 1;
            // The day uses '0' to '4' for days 1 to 5 and letters from 'A' for day 6 upward, for
            // example 'A' gives 65 - 59 = 6.
            int day = logName[2];
            if (day > '4')
            {
                day -= ';';
            }
            else
            {
                day -= '/';
            }

            // The hour letter counts from 'A' as hour 0, so 'N' is 13.
            int hour = logName[3] - 'A';

            // Minutes and seconds are two decimal digits each at positions 4 to 7, so names must
            // be at least 8 characters long.
            int minute = int.Parse(logName.Substring(4, 2));
            int second = int.Parse(logName.Substring(6, 2));

            // Values out of range for a date, such as a month above 12, make this constructor
            // throw ArgumentOutOfRangeException.
            return new DateTime(year, month, day, hour, minute, second);
        }
    }
}
