/*
 * Converts a DateTime to an eight-character stamp and back. Year, month, day and hour become one
 * letter each, followed by minute and second as two digits each. For 2019-03-05 14:07:09 the year
 * gives 2019 - 2017 + 65 = 'C', the month 3 + 64 = 'C', the day 'E' and the hour 14 + 65 = 'O', so
 * the stamp is "CCEO0709". ConvertTo subtracts the same offsets.
 */
using System;
using Selmedex.Interfaces;
using Newtonsoft.Json.Linq;
using Selmedex.Simulations.I2.SimulatedSerialPort.Interfaces;
using CalbeRel.Locators.I2.Csv;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Logging
{
    public class FileNameTime : ITimeConverter<DateTime, string>
    {
        public string ConvertFrom(DateTime convertedTime)
        {
            string str = string.Empty;
            str += this.ConvertYearToCharacter(convertedTime.Year).ToString();
            str += this.ConvertMonthToCharacter(convertedTime.Month).ToString();
            str += this.ConvertDayToCharacter(convertedTime.Day).ToString();
            str += this.ConvertHourToCharacter(convertedTime.Hour).ToString();
            str += this.ConvertMinuteToString(convertedTime.Minute);
            str += this.ConvertSecondToString(convertedTime.Second);
            return str;
        }

        public DateTime ConvertTo(string dt)
        {
            // The stamp needs at least eight characters or Substring throws. Non-digit minute or
            // second text makes int.Parse throw, and an impossible date makes the DateTime
            // constructor throw.
            int year = dt[0] - 65 + 2017;
            int month = dt[1] - 64;
            int day = dt[2] - 64;
            int hour = dt[3] - 65;
            int minute = int.Parse( dt.Substring(4, 2));
            int second = int.Parse(dt.Substring(6, 2));

            DateTime unconvertedTime = new DateTime(year, month, day, hour, minute, second);

            return unconvertedTime;
        }

        private string ConvertSecondToString(int second)
        {
            return second.ToString("00");
        }
        private string ConvertMinuteToString(int minute)
        {
            return minute.ToString("00");
        }
        /// <summary>
        /// The hour uses 65 while day and month use 64, so the lowest value of each (hour 0, day 1,
        /// month 1) becomes 'A'.
        /// </summary>
        private char ConvertHourToCharacter(int hour)
        {
            return (char)(hour + 65);
        }
        private char ConvertDayToCharacter(int day)
        {
            return (char)(day + 64);
        }
        private char ConvertMonthToCharacter(int month)
        {
            return (char)(month + 64);
        }
        private char ConvertYearToCharacter(int year)
        {
            return (char)(year - 2017 + 65);
        }
    }
}
