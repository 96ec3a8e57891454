// Stand-in for the log memory of an I-series locator (hardware, not here): one logged file and its
// readings, as the locator sends them in its Head and T lines.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IseriesStandIn
{
    /// <summary>One reading, sent as a T line.</summary>
    public class IseriesLogLine
    {
        public DateTime Time { get; set; }
        public int CalDue { get; set; }
        public char Est { get; set; }
        public int Battery { get; set; }
        public char Mode { get; set; }
        public int Signal { get; set; }
        public bool Hazard { get; set; }
        public char Unit { get; set; }
        public char LineSonde { get; set; }
        public int? Depth { get; set; }
        /// <summary>NMEA form, signed ddmm.mmmm; null when there was no fix.</summary>
        public double? Latitude { get; set; }
        /// <summary>NMEA form, signed dddmm.mmmm.</summary>
        public double? Longitude { get; set; }

        /// <summary>T, date, time, cal due, EST, battery, mode, signal, hazard/unit/line-sonde, depth, lat, lon.</summary>
        public string ToTLine()
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            string s = string.Format(inv, "T{0:dd/MM/yy},{0:HH:mm:ss},{1:00},{2},{3},{4},{5:00},{6}{7}{8},{9}",
                Time, CalDue, Est, Battery, Mode, Signal, Hazard ? '1' : '0', Unit, LineSonde,
                Depth.HasValue ? Depth.Value.ToString("000", inv) : "   ");
            if (Latitude.HasValue && Longitude.HasValue)
                s += Latitude.Value.ToString("+0000.0000;-0000.0000", inv) + Longitude.Value.ToString("+00000.0000;-00000.0000", inv);
            return s + "\r\n";
        }
    }

    /// <summary>One file of the log memory.</summary>
    public class IseriesLogFile
    {
        public int Number { get; set; }
        public DateTime Date { get; set; }
        public List<IseriesLogLine> Lines { get; } = new List<IseriesLogLine>();
    }
}
