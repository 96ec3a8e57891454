/*
 * Builds an XML incident report for one locator serial number: it loads a dataset schema, finds
 * that locator's logged activities that overlap the calendar day of IncidentTime, and merges their
 * log rows from that day into one table. From the merged table it fills text tables, a whole-day
 * usage pie, a pie for the window of IncidentMinutes either side of IncidentTime, a criteria
 * table, a mode statistics table rated against the Criteria* thresholds, and a second-by-second
 * timeline of that window, then writes the dataset to the given file. The four count dictionaries
 * are instance state shared by the Reset*, Generate* and Create* methods, so each Reset must run
 * before its Generate, and each Generate before the Create that reads its counts. Each log row is
 * treated as one second of use, which is how row counts become durations and percentages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using CalbeRel.Locators.I2;
using CalbeRel.Locators.I2.Csv;
using Selmedex.Enumerations;
using selmedex.StringTables;
using Mode = CalbeRel.Locators.I2.Csv.Enumerations.DetectionMode;
using Frequency = CalbeRel.Locators.I2.Csv.Enumerations.DetectionFrequency;

namespace Selmedex.Reporting
{
    /// <summary>
    /// Callers set the incident properties and the Criteria thresholds first, then call
    /// CreateReport, which reads them all.
    /// </summary>
    public class IncidentReportI2 : IIncidentReport, ICriteriaBasedReport
    {
        /// <summary>
        /// Whole-day row counts per mode family (power, radio, auto, tx, sonde), read by
        /// CreateDayUsePieChart.
        /// </summary>
        private Dictionary<string, int> dayUseModeCounts;
        /// <summary>
        /// Row counts per mode and frequency, limited to rows inside the incident window, read by
        /// CreateIncidentPeriodPieChart.
        /// </summary>
        private Dictionary<string, int> incidentPeriodModeCounts;
        /// <summary>
        /// Whole-day row counts per mode and frequency plus the "Transmitter Sum" and "Sonde Sum"
        /// totals, read by CreateModeStatisticsTable.
        /// </summary>
        private Dictionary<string, int> criteriaModeCounts;
        /// <summary>
        /// Per-frequency transmitter counts that GenerateDayUseModeCounts increments alongside the
        /// "tx" family count.
        /// </summary>
        private Dictionary<string, int> transmitterCounts;

        /// <summary>
        /// Every Generate* method increments existing keys with ++, so all four dictionaries are
        /// created here before anything counts into them.
        /// </summary>
        public IncidentReportI2()
        {
            ResetModeCounts();
            ResetTransmitterCounts();
            ResetIncidentPeriodModeCounts();
            ResetCriteriaModeCounts();
        }

        #region "IIncidentReport implementation"

        public string SerialNumber { get; set; }
        /// <summary>
        /// Its Date picks the day whose logs are used, and the time itself is the centre of the
        /// incident window and timeline.
        /// </summary>
        public DateTime IncidentTime { get; set; }
        /// <summary>
        /// Half-width of the incident window in minutes, so the window and timeline span twice this
        /// value.
        /// </summary>
        public int IncidentMinutes { get; set; }
        public string ReportFor { get; set; }
        public string Location { get; set; }
        public string IncidentType { get; set; }
        public string Operator { get; set; }

        #endregion

        #region "ICriteriaBasedReport implementation"

        /// <summary>
        /// Average thresholds in percent, compared with the unrounded mode-statistics percentage
        /// for Power, Radio, Auto and Transmitter Sum.
        /// </summary>
        public int CriteriaPowerAvg { get; set; }
        public int CriteriaRadioAvg { get; set; }
        public int CriteriaAutoAvg { get; set; }
        public int CriteriaTransmitterAvg { get; set; }

        /// <summary>
        /// Good thresholds in percent, checked after the average ones, so meeting both rates a mode
        /// Good.
        /// </summary>
        public int CriteriaPowerGood { get; set; }
        public int CriteriaRadioGood { get; set; }
        public int CriteriaAutoGood { get; set; }
        public int CriteriaTransmitterGood { get; set; }

        #endregion

        /// <summary>
        /// Returns NoSchema or NoLogs before writing anything when the schema can't be read or no
        /// log rows fall on the incident day, otherwise writes the XML file and returns Ok.
        /// </summary>
        public ResultCode CreateReport( string xmlFilename )
        {
            // Midnight at the start of the incident day, so any time on that date, not just the
            // incident window, selects the logs.
            DateTime incidentDateStart = IncidentTime.Date;
            // The last whole second of the day; the comparisons below include both ends.
            DateTime incidentDateEnd = incidentDateStart + new TimeSpan( 23, 59, 59 );
            // Later code looks up tables by name, such as tablePie01 and tableTimeline, so these
            // tables must come from the schema read next.
            DataSet ds = new DataSet();

            try
            {
                // A relative path, so it resolves against the process's current directory.
                ds.ReadXmlSchema(
                    @"Schema\IncidentReportDataSet.xsd" );
            }
            catch
            {
                // Any exception while reading the schema ends the report here, before any database
                // access.
                return ResultCode.NoSchema;
            }

            // Get entire list of logged activities for locator serial number
            DataTable activityLogs = DataInterface.GetI2Activities( SerialNumber );

            // Get list of matching activities and their utc timezones
            var csvManager = new CsvManager();
            // Parallel lists: index i in both refers to the same activity, and the merge loop
            // below reads the timezone by that index.
            var validActivities = new List<string>();
            var validActivityTimezones = new List<int>();
            foreach ( DataRow row in activityLogs.Rows )
            {
                var activity = row[ "ActivityId" ].ToString();
                // The stored value is an index into UTCTimeZoneOffsetsInSeconds, not an offset
                // itself.
                var utcTimezone = int.Parse( row[ "UTCTimeZone" ].ToString() );
                // FileLength is treated as a number of seconds when the activity's end time is
                // worked out.
                var length = int.Parse( row[ "FileLength" ].ToString() );
                // Locator time of activity
                var locatorActivityDateStart = ( DateTime ) row[ "ActivityDate" ];
                // Timezone adjusted time of activity
                locatorActivityDateStart = locatorActivityDateStart.AddSeconds( csvManager.UTCTimeZoneOffsetsInSeconds[ utcTimezone ] );
                // End time is the timezone-adjusted start plus FileLength seconds.
                var locatorActivityDateEnd = locatorActivityDateStart.AddSeconds( length );

                // Taken together, the four clauses keep any activity whose span overlaps the
                // incident day at all; for example, one starting at 23:50 the day before with a
                // FileLength of 1200 ends at 00:10 and matches the first clause.
                if ( ( locatorActivityDateStart <= incidentDateStart && locatorActivityDateEnd >= incidentDateStart && locatorActivityDateEnd <= incidentDateEnd ) ||
                     ( locatorActivityDateStart <= incidentDateStart && locatorActivityDateEnd >= incidentDateEnd ) ||
                     ( locatorActivityDateStart >= incidentDateStart && locatorActivityDateStart <= incidentDateEnd && locatorActivityDateEnd >= incidentDateStart && locatorActivityDateEnd <= incidentDateEnd ) ||
                     ( locatorActivityDateStart >= incidentDateStart && locatorActivityDateStart <= incidentDateEnd && locatorActivityDateEnd >= incidentDateEnd ) )
                {
                    // Only the activity id and its timezone index are kept; the rows themselves
                    // are fetched again below.
                    validActivities.Add( activity );
                    validActivityTimezones.Add( utcTimezone );
                }
            }

            // No overlapping activity means no report, and no file is written.
            if ( validActivities.Count == 0 )
                return ResultCode.NoLogs;

            // Build a dataset of activity logs from within requested days
            DataTable masterActivityLog = DataInterface.GetI2LogEntries( validActivities[ 0 ] );
            // The first fetch only supplies the column layout; its rows are cleared because the
            // loop below reads activity 0 again and would otherwise add its rows twice, including
            // those outside the day.
            masterActivityLog.Rows.Clear( );
            for ( var i = 0; i < validActivities.Count; ++i )
            {
                // An activity that crosses midnight contributes only its rows whose adjusted
                // LogDate falls on the incident day.
                var log = DataInterface.GetI2LogEntries( validActivities[ i ] );
                foreach ( DataRow row in log.Rows )
                {
                    var locatorDateTime = ( DateTime )row["LogDate"];
                    // Each row is shifted by its own activity's timezone, taken from the parallel
                    // list.
                    locatorDateTime = locatorDateTime.AddSeconds( csvManager.UTCTimeZoneOffsetsInSeconds[ validActivityTimezones[ i ] ] );
                    if ( locatorDateTime >= incidentDateStart && locatorDateTime <= incidentDateEnd )
                    {
                        // Values are copied through ItemArray because a DataRow already owned by
                        // one table can't be added to another.
                        masterActivityLog.Rows.Add( row.ItemArray );
                    }
                }
            }

            int numLogs = masterActivityLog.Rows.Count;
            // Overlapping activities may still have no rows that fall inside the day, so this
            // check is separate from the one above.
            if ( numLogs <= 0 )
                return ResultCode.NoLogs;
            // The ActivityId column is read as long, so Field<long> throws if the column holds
            // another type; numLogs is above zero here, so this count is at least one.
            int numActivities = masterActivityLog.AsEnumerable().Select( r => r.Field<long>( "ActivityId" ) ).Distinct().Count();
            // Integer division of seconds of use per activity; for example, 3600 rows over 4
            // activities gives 900, shown later as 00:15:00.
            int averageScanTime = numLogs / numActivities;

            // After the merge, the first row comes from the earliest-listed valid activity that
            // had rows on the day.
            DataRow firstRow = masterActivityLog.Rows[0];
            // Locator clock minus PC clock at transfer time, which is negative when the locator
            // clock is behind.
            TimeSpan timeDiff = (DateTime)firstRow[ "LocatorDateTime" ] - (DateTime)firstRow[ "TransferDateTime" ];

            // Counted over the same day window used to select the logs.
            int numEST = DataInterface.GetReportHealthCheckFileCount( this.SerialNumber,
                             incidentDateStart, incidentDateEnd, false );

            // These three text tables need only the first row and the totals, so they are filled
            // before any mode counting.
            CreateStringList( ds, firstRow, numLogs, numActivities, averageScanTime, numEST );
            CreateDocumentInformation( ds, firstRow );
            CreateLocatorInformation( ds, numLogs, numActivities, averageScanTime, firstRow, timeDiff, numEST );

            // Resetting first keeps a second CreateReport call on the same instance from adding to
            // the previous day-use counts.
            ResetModeCounts();
            GenerateDayUseModeCounts( masterActivityLog );
            string[] pieNames = { "None", "Power", "Radio", "Auto", "Transmitter", "Sonde" };
            // Index 0 is a placeholder for "None" so Power to Transmitter sit at 1 to 4, the same
            // indices as criteriaNames and the rated range in CreateModeStatisticsTable.
            int[] criteriaGood = { 0, CriteriaPowerGood, CriteriaRadioGood, CriteriaAutoGood, CriteriaTransmitterGood };
            int[] criteriaAverage = { 0, CriteriaPowerAvg, CriteriaRadioAvg, CriteriaAutoAvg, CriteriaTransmitterAvg };
            // Returns the total of counted day-use rows, the same total used as the denominator
            // for the pie percentages.
            int periodLength = CreateDayUsePieChart( ds, pieNames, criteriaGood, criteriaAverage );

            // Order must match frequencyCounts in CreateIncidentPeriodPieChart; these indices are
            // also the Frequency values of tablePie02 and the Mode codes written to the timeline.
            string[] criteriaTableNames = { "None", "Power", "Radio", "Auto", "Tx Auto", "Tx 131kHz", "Tx 33kHz",
                "Tx 8kHz", "Tx 640Hz", "Tx 512Hz", "Sonde 33kHz",
                "Sonde 8kHz", "Sonde 640Hz", "Sonde 512Hz"};

            // Reset, count within the window, then build the pie, in that order, since the pie
            // reads the dictionary directly.
            ResetIncidentPeriodModeCounts();
            GenerateIncidentPeriodModeCounts( masterActivityLog );
            CreateIncidentPeriodPieChart( ds, criteriaTableNames, criteriaGood, criteriaAverage );

            // Sixteen names whose order must match the modeCounts array in
            // CreateModeStatisticsTable, sums included.
            string[] modeTextNames =
            {
                "None", "Power", "Radio", "Auto", "Transmitter Sum", "Tx Auto",
                "Tx 131kHz", "Tx 33kHz", "Tx 8kHz", "Tx 640Hz", "Tx 512Hz", "Sonde Sum", "Sonde 33kHz",
                "Sonde 8kHz", "Sonde 640Hz", "Sonde 512Hz"
            };
            string[] criteriaNames = {"None", "Power", "Radio", "Auto", "Transmitter"};
            // The loop skips index 0, so criteriaNames[1..4] line up with the criteria arrays.
            GenerateCriteriaTable( ds, criteriaNames, criteriaGood, criteriaAverage );
            // The criteria counts cover the whole day, not just the window, and include both the
            // per-frequency and the sum keys.
            ResetCriteriaModeCounts();
            GenerateCriteriaTableModeCounts( masterActivityLog );
            CreateModeStatisticsTable( ds, modeTextNames, criteriaGood, criteriaAverage );

            // Clone copies the columns without the rows, so ItemArrays from masterActivityLog fit
            // the new table.
            DataTable timelineLogs = masterActivityLog.Clone();
            timelineLogs.Clear();
            // For example, IncidentTime 14:30 with IncidentMinutes 10 gives a window from 14:20 to
            // 14:40, both ends included.
            DateTime startTime = IncidentTime - new TimeSpan( 0, IncidentMinutes, 0 );
            DateTime endTime = IncidentTime + new TimeSpan( 0, IncidentMinutes, 0 );
            foreach( DataRow row in masterActivityLog.Rows )
            {
                var dataRowTime = ( DateTime )row["LogDate"];
                var utcTimeZone = int.Parse( row["UTCTimeZone"].ToString() );
                // The same timezone shift as in the day filter, so both filters compare times on
                // one clock.
                dataRowTime = dataRowTime.AddSeconds( csvManager.UTCTimeZoneOffsetsInSeconds[ utcTimeZone ] );
                if ( dataRowTime >= startTime && dataRowTime <= endTime )
                {
                    timelineLogs.Rows.Add( row.ItemArray );
                }
            }

            // When no row falls in the window, tableTimeline is left empty instead of holding a
            // row of zeros.
            if ( timelineLogs.Rows.Count > 0 )
            {
                // This is a more robust way to regenerate the timeline vs.
                //  just using the log value's notion of time, because there
                //  can be large gaps in the log which may be interpreted as
                //  being over the incident period even though it is out of
                //  the range of the incident values+-minutes (because no
                //  data is logged e.g. the scanning is reset when toggling
                //  between PWR->RAD->AUT->TRA and swapping back & forth with MON
                //  at some points, causing the log to jump forward in time)

                TimelineEntry[] timelineEntries = new TimelineEntry[IncidentMinutes * 2 * 60 + 1];
                // The array has one slot per second plus one so both ends are included; with
                // IncidentMinutes 10 there are 1201 slots, and slot i has Time i/60 - 10 minutes,
                // so slot 330 is -4.5.
                for (int i = 0; i < timelineEntries.Length; i++ )
                {
                    timelineEntries[i] = new TimelineEntry
                    {
                        Time = (float)i / 60 - IncidentMinutes
                    };
                }

                // Seconds from IncidentTime to the adjusted row time, negative for rows before the
                // incident.
                TimeSpan logTimeDiff = new TimeSpan();
                foreach( DataRow row in timelineLogs.Rows )
                {
                    var dataRowTime = ( DateTime )row["LogDate"];
                    var utcTimeZone = int.Parse( row["UTCTimeZone"].ToString() );
                    dataRowTime = dataRowTime.AddSeconds( csvManager.UTCTimeZoneOffsetsInSeconds[ utcTimeZone ] );
                    logTimeDiff = dataRowTime - IncidentTime;
                    // Shifts the offset so the window start maps to slot 0; for example, a row 270
                    // seconds before the incident with IncidentMinutes 10 lands in slot 330, and
                    // when two rows share a second the later one overwrites the earlier.
                    int index = (int)logTimeDiff.TotalSeconds + IncidentMinutes * 60;
                    // A parse failure or an index outside the array throws, and the catch below
                    // skips only that row, leaving its slot as it was initialised.
                    try
                    {
                        int detectionMode = int.Parse( row[ "DetectionMode" ].ToString( ) );
                        int detectionFreq = int.Parse( row[ "DetectionFrequency" ].ToString( ) );
                        // The codes written here are the criteriaTableNames indices: 1 to 4 for
                        // the non-frequency modes, 5 to 9 for manual transmitter frequencies and
                        // 10 to 13 for sonde frequencies.
                        switch( detectionMode )
                        {
                            case (byte)Mode.POWER:
                            case (byte)Mode.RADIO:
                            case (byte)Mode.PASSIVE_AUTO:
                            case (byte)Mode.TX_AUTO:
                                // For these four modes the code is the raw DetectionMode value
                                // plus one.
                                timelineEntries[index].Mode = detectionMode + 1;
                                break;
                            case (byte)Mode.TX_MANUAL:
                                // Manual transmitter rows are told apart by frequency: 5 is Tx
                                // 131kHz, up to 9 for Tx 512Hz.
                                switch( detectionFreq )
                                {
                                    case (int)Frequency.FIVE_ONE_TWO_HERTZ:
                                        timelineEntries[index].Mode = 9; // TX 512Hz
                                        break;
                                    case (int)Frequency.SIX_FOUR_ZERO_HERTZ:
                                        timelineEntries[index].Mode = 8; // Tx 640Hz
                                        break;
                                    case (int)Frequency.EIGHT_KILOHERTZ:
                                        timelineEntries[index].Mode = 7; // Tx 8k
                                        break;
                                    case (int)Frequency.THIRTY_THREE_KILOHERTZ:
                                        timelineEntries[index].Mode = 6; // Tx 33k
                                        break;
                                    case (int)Frequency.ONE_THREE_ONE_KILOHERTZ:
                                        timelineEntries[index].Mode = 5; // Tx 131k
                                        break;
                                    default:
                                        // A manual transmitter frequency outside the five handled
                                        // ones shows as 0, the "None" code.
                                        timelineEntries[index].Mode = 0;
                                        break;
                                }
                                break;
                            case (byte)Mode.SONDE:
                                // Sonde rows use codes 10 to 13, and there is no sonde code for
                                // 131kHz, so that frequency falls to 0.
                                switch( detectionFreq )
                                {
                                    case (int)Frequency.FIVE_ONE_TWO_HERTZ:
                                        timelineEntries[index].Mode = 13; // Sonde TX 512Hz
                                        break;
                                    case (int)Frequency.SIX_FOUR_ZERO_HERTZ:
                                        timelineEntries[index].Mode = 12; // Sonde Tx 640Hz
                                        break;
                                    case (int)Frequency.EIGHT_KILOHERTZ:
                                        timelineEntries[index].Mode = 11; // Sonde Tx 8k
                                        break;
                                    case (int)Frequency.THIRTY_THREE_KILOHERTZ:
                                        timelineEntries[index].Mode = 10; // Sonde Tx 33k
                                        break;
                                    default:
                                        timelineEntries[index].Mode = 0;
                                        break;
                                }
                                break;
                            default:
                                // Any other detection mode marks the second as 0.
                                timelineEntries[ index ].Mode = 0;
                                break;
                        }
                    }
                    catch( Exception )
                    {
                        // no big deal if this mode was unknown...
                    }

                }

                // Every slot is written, including seconds with no row, so the timeline always has
                // IncidentMinutes * 120 + 1 rows.
                foreach( TimelineEntry entry in timelineEntries )
                {
                    var newRow = ds.Tables["tableTimeline"].NewRow();
                    newRow["Time"] = entry.Time;
                    newRow["Mode"] = entry.Mode;
                    ds.Tables["tableTimeline"].Rows.Add( newRow );
                }
            }

            // WriteXml with only a file name writes the table data without the schema.
            ds.WriteXml( xmlFilename );

            return ResultCode.Ok;
        }

        /// <summary>
        /// Writes one row per name after index 0; with the five criteriaNames this gives Power,
        /// Radio, Auto and Transmitter with Mode 1 to 4 and their thresholds.
        /// </summary>
        private void GenerateCriteriaTable( DataSet ds, string[] pieNames, int[] criteriaGood, int[] criteriaAverage )
        {
            for ( int i = 1; i < pieNames.GetLength( 0 ); i++ ) // skip "None"
            {
                DataRow row = ds.Tables[ "tableCriteria" ].NewRow( );
                row[ "Name" ] = pieNames[ i ];
                row[ "Mode" ] = i;
                row[ "Good" ] = criteriaGood[ i ];
                row[ "Average" ] = criteriaAverage[ i ];
                // Only Good and Average thresholds exist, so Poor is always written as 0.
                row[ "Poor" ] = 0;
                ds.Tables[ "tableCriteria" ].Rows.Add( row );
            }
        }

        /// <summary>
        /// Builds the incident-window pie in tablePie02, measured against the whole window length
        /// rather than against the counted rows.
        /// </summary>
        private void CreateIncidentPeriodPieChart( DataSet ds, string[] pieNames, int[] criteriaGood, int[] criteriaAverage )
        {
            // Thirteen counted categories; the dictionary's "None" key is left out of the sum.
            int numDataSets = incidentPeriodModeCounts[ "Power" ] + incidentPeriodModeCounts[ "Radio" ] +
                              incidentPeriodModeCounts[ "Auto" ] + incidentPeriodModeCounts[ "Tx Auto" ] +
                              incidentPeriodModeCounts[ "Tx 131kHz" ] + incidentPeriodModeCounts[ "Tx 33kHz" ] +
                              incidentPeriodModeCounts[ "Tx 8kHz" ] + incidentPeriodModeCounts[ "Tx 640Hz" ] +
                              incidentPeriodModeCounts[ "Tx 512Hz" ] + incidentPeriodModeCounts[ "Sonde 33kHz" ] +
                              incidentPeriodModeCounts[ "Sonde 8kHz" ] + incidentPeriodModeCounts[ "Sonde 640Hz" ] +
                              incidentPeriodModeCounts[ "Sonde 512Hz" ];
            // Window length in seconds, matching one log row per second.
            int periodLength = IncidentMinutes * 2 * 60;
            // The first entry, "None", is the seconds in the window with no counted row; for
            // example, a 10 minute window is 1200 seconds, and with 900 counted rows None is 300
            // seconds, or 25%.
            int[] frequencyCounts = { 
                periodLength - numDataSets,
                incidentPeriodModeCounts[ "Power" ],
                incidentPeriodModeCounts[ "Radio" ],
                incidentPeriodModeCounts[ "Auto" ],
                incidentPeriodModeCounts[ "Tx Auto" ],
                incidentPeriodModeCounts[ "Tx 131kHz" ],
                incidentPeriodModeCounts[ "Tx 33kHz" ],
                incidentPeriodModeCounts[ "Tx 8kHz" ],
                incidentPeriodModeCounts[ "Tx 640Hz" ],
                incidentPeriodModeCounts[ "Tx 512Hz" ],
                incidentPeriodModeCounts[ "Sonde 33kHz" ],
                incidentPeriodModeCounts[ "Sonde 8kHz" ],
                incidentPeriodModeCounts[ "Sonde 640Hz" ],
                incidentPeriodModeCounts[ "Sonde 512Hz" ]
            };

            // Starts at 0 so the "None" slice gets its own row, and i becomes the Frequency code
            // shared with the timeline.
            for ( int i = 0; i < pieNames.GetLength( 0 ); i++ )
            {
                DataRow row = ds.Tables[ "tablePie02" ].NewRow();
                row[ "Name" ] = pieNames[ i ];
                row[ "Frequency" ] = i;
                row[ "Period" ] = new TimeSpan( 0, 0, frequencyCounts[ i ] );
                // Stored as an unformatted float, while tablePie01 and tableModeStatistics store a
                // rounded string.
                float percentage = (float)frequencyCounts[ i ] / (float)periodLength * 100f;
                row[ "Percentage" ] = percentage;
                ds.Tables[ "tablePie02" ].Rows.Add( row );
            }
        }

        /// <summary>
        /// Builds the whole-day pie in tablePie01 from the five mode families, with each percentage
        /// taken over the sum of counted rows.
        /// </summary>
        private int CreateDayUsePieChart( DataSet ds, string[] pieNames, int[] criteriaGood, int[] criteriaAverage )
        {
            // array position 0 will always be default value in the lookup table
            int[] modeCounts =
                { 
                    0, dayUseModeCounts[ "power" ], dayUseModeCounts[ "radio" ],
                    dayUseModeCounts[ "auto" ], dayUseModeCounts[ "tx" ], dayUseModeCounts[ "sonde" ],
                };
            // Rows whose mode matched no family were never counted, so they are left out of this
            // total.
            int numDataSets = dayUseModeCounts[ "power" ] + dayUseModeCounts[ "radio" ] +
                              dayUseModeCounts[ "auto" ] + dayUseModeCounts[ "tx" ] + dayUseModeCounts[ "sonde" ];

            // The loop starts at 1, giving five rows, Power to Sonde, with Mode 1 to 5.
            for ( int i = 1; i < pieNames.GetLength( 0 ); i++) // skip "None"
            {
                DataRow row = ds.Tables[ "tablePie01" ].NewRow();
                row[ "Name" ] = pieNames[ i ];
                row[ "Mode" ] = i;
                row[ "Period" ] = new TimeSpan( 0, 0, modeCounts[ i ] );
                // For example, power 1800, radio 600 and auto 600 with nothing else gives a total
                // of 3000, and "0" formatting writes 60, 20 and 20.
                var percentage = ( float )modeCounts[ i ] / ( float )numDataSets * 100f;
                row[ "Percentage" ] = percentage.ToString( "0" );
                ds.Tables[ "tablePie01" ].Rows.Add( row );
            }

            // The count total, not a time span, though each row stands for one second.
            return numDataSets;
        }

        /// <summary>
        /// Fills tableLocatorInfo with seven name and value rows, in a fixed order, about clocks
        /// and usage.
        /// </summary>
        private void CreateLocatorInformation( DataSet ds, int numLogs, int numActivities, int averageScanTime, 
                                               DataRow firstRow, TimeSpan timeDiff, int numEST )
        {
            DateTime locatorTime;
            // The value goes through text and back; if parsing fails, TryParse leaves
            // DateTime.MinValue, and that is what gets shown.
            DateTime.TryParse( firstRow[ "LocatorDateTime" ].ToString( ), out locatorTime );
            DateTime transferTime;
            DateTime.TryParse( firstRow[ "TransferDateTime" ].ToString( ), out transferTime );

            // The last three rows and the TotalUsage value start as null and are filled in just
            // below.
            var str = new[ ,]
                {
                    { UiStrings.LocatorDateAndTime, locatorTime.ToLongDateString( ) + " " + locatorTime.ToLongTimeString( ) },
                    { UiStrings.PCDateAndTime, transferTime.ToLongDateString( ) + " " + transferTime.ToLongTimeString( ) },
                    { UiStrings.TimeDiff, timeDiff.ToString() },
                    { UiStrings.TotalUsage, null },
                    { null, null }, // placeholders for below
                    { null, null },
                    { null, null },
                };
            // Total usage is the row count as seconds; for example, 5400 rows shows as 01:30:00.
            str[ 3, 1 ] = new TimeSpan( 0, 0, numLogs ).ToString( );
            str[ 4, 0 ] = UiStrings.NumScans;
            str[ 4, 1 ] = numActivities.ToString( );
            str[ 5, 0 ] = UiStrings.AvgScanTime;
            str[ 5, 1 ] = new TimeSpan( 0, 0, averageScanTime ).ToString();
            str[ 6, 0 ] = UiStrings.ScansWithEst;
            str[ 6, 1 ] = numEST.ToString();

            // Rows are added in array order, which fixes the order of the table.
            for ( int i = 0; i < str.GetLength( 0 ); i++ )
            {
                DataRow row = ds.Tables["tableLocatorInfo"].NewRow();
                row[ "Name" ] = str[i, 0];
                row[ "Value" ] = str[i, 1];
                ds.Tables["tableLocatorInfo"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Fills tableDocumentInfo with eight label and value rows, mixing caller-set properties
        /// with columns from the first log row.
        /// </summary>
        private void CreateDocumentInformation( DataSet ds, DataRow firstRow )
        {
            var str = new string[ 8, 2 ];
            str[ 0, 0 ] = UiStrings.ReportFor;
            str[ 0, 1 ] = ReportFor;
            str[ 1, 0 ] = UiStrings.ReportDateAndTime;
            // The report's own creation time, read from the local clock.
            str[ 1, 1 ] = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
            str[ 2, 0 ] = UiStrings.Model;
            // Model and serial number come from the log row's columns, not from the SerialNumber
            // property used for the query.
            str[ 2, 1 ] = firstRow[ "Model" ].ToString();
            str[ 3, 0 ] = UiStrings.SerialNumber;
            str[ 3, 1 ] = firstRow[ "SerialNumber" ].ToString();
            str[ 4, 0 ] = UiStrings.IncidentLocation;
            str[ 4, 1 ] = this.Location;
            str[ 5, 0 ] = UiStrings.IncidentType;
            str[ 5, 1 ] = IncidentType;
            str[ 6, 0 ] = UiStrings.IncidentDateTime;
            str[ 6, 1 ] = IncidentTime.ToLongDateString() + " " + IncidentTime.ToLongTimeString();
            str[ 7, 0 ] = UiStrings.OperatorName;
            // The operator value is the log row's UserID column, while CreateStringList uses the
            // Operator property.
            str[ 7, 1 ] = firstRow[ "UserID" ].ToString();

            for ( int i = 0; i < str.GetLength( 0 ); i++ )
            {
                DataRow row = ds.Tables["tableDocumentInfo"].NewRow();
                row[ "Name" ] = str[i, 0];
                row[ "Value" ] = str[i, 1];
                ds.Tables["tableDocumentInfo"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Fills tableStringList with 37 rows, each keyed Str01 to Str37 by its row position,
        /// holding localized labels or computed values.
        /// </summary>
        private void CreateStringList( DataSet ds, DataRow firstRow, int numLogs, int numActivities, 
                                       int averageScanTime, int numEST )
        {
            // The array size must match the highest filled index; a new entry needs a larger array
            // and the next StrNN name.
            var str = new string[37,2];
            str[ 0, 0 ] = "Str01";
            str[ 0, 1 ] = UiStrings.IncidentReport;
            str[ 1, 0 ] = "Str02";
            str[ 1, 1 ] = UiStrings.CreatedAt;
            str[ 2, 0 ] = "Str03";
            str[ 2, 1 ] = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
            str[ 3, 0 ] = "Str04";
            str[ 3, 1 ] = UiStrings.Period;
            str[ 4, 0 ] = "Str05";
            // For example, an incident at 14:30 with IncidentMinutes 10 shows the short date, then
            // "14:30 +/- 10 mins".
            str[ 4, 1 ] = IncidentTime.ToShortDateString() + " " + IncidentTime.ToShortTimeString() +
                          " +/- " + this.IncidentMinutes + " mins";
            str[ 5, 0 ] = "Str06";
            str[ 5, 1 ] = UiStrings.DocDetails;
            str[ 6, 0 ] = "Str07";
            str[ 6, 1 ] = UiStrings.ReportFor;
            str[ 7, 0 ] = "Str08";
            str[ 7, 1 ] = ReportFor;
            str[ 8, 0 ] = "Str09";
            str[ 8, 1 ] = UiStrings.IncidentLocation;
            str[ 9, 0 ] = "Str10";
            str[ 9, 1 ] = this.Location;
            str[ 10, 0 ] = "Str11";
            str[ 10, 1 ] = UiStrings.IncidentType;
            str[ 11, 0 ] = "Str12";
            str[ 11, 1 ] = IncidentType;
            str[ 12, 0 ] = "Str13";
            str[ 12, 1 ] = UiStrings.Resources;
            str[ 13, 0 ] = "Str14";
            str[ 13, 1 ] = UiStrings.Device;
            str[ 14, 0 ] = "Str15";
            str[ 14, 1 ] = firstRow[ "Model"].ToString() + ", " + 
                           firstRow[ "SerialNumber" ];
            str[ 15, 0 ] = "Str16";
            str[ 15, 1 ] = UiStrings.Operator;
            str[ 16, 0 ] = "Str17";
            str[ 16, 1 ] = this.Operator;
            str[ 17, 0 ] = "Str18";
            str[ 17, 1 ] = UiStrings.ReportInfo;
            str[ 18, 0 ] = "Str19";
            str[ 18, 1 ] = UiStrings.ReportInfoPara1;
            str[ 19, 0 ] = "Str20";
            str[ 19, 1 ] = UiStrings.ReportInfoPara2;
            str[ 20, 0 ] = "Str21";
            str[ 20, 1 ] = UiStrings.DayUse;
            str[ 21, 0 ] = "Str22";
            str[ 21, 1 ] = UiStrings.IncidentPeriod;
            str[ 22, 0 ] = "Str23";
            str[ 22, 1 ] = UiStrings.DayDetail;
            str[ 23, 0 ] = "Str24";
            str[ 23, 1 ] = UiStrings.Mode;
            str[ 24, 0 ] = "Str25";
            str[ 24, 1 ] = UiStrings.DurationOfUse;
            str[ 25, 0 ] = "Str26";
            str[ 25, 1 ] = UiStrings.Percentage;
            str[ 26, 0 ] = "Str27";
            str[ 26, 1 ] = UiStrings.Performance;
            str[ 27, 0 ] = "Str28";
            str[ 27, 1 ] = UiStrings.GoodPc;
            str[ 28, 0 ] = "Str29";
            str[ 28, 1 ] = UiStrings.AveragePc;
            str[ 29, 0 ] = "Str30";
            str[ 29, 1 ] = UiStrings.Poor;
            str[ 30, 0 ] = "Str31";
            str[ 30, 1 ] = UiStrings.Timeline;
            str[ 31, 0 ] = "Str32";
            str[ 31, 1 ] = UiStrings.TimeLineAxis;
            str[ 32, 0 ] = "Str33";
            // Same total usage value as in the locator info table, the row count taken as seconds.
            str[ 32, 1 ] = new TimeSpan( 0, 0, numLogs ).ToString( );
            str[ 33, 0 ] = "Str34";
            str[ 33, 1 ] = UiStrings.AverageScanDuration;
            str[ 34, 0 ] = "Str35";
            str[ 34, 1 ] = new TimeSpan( 0, 0, averageScanTime ).ToString();
            str[ 35, 0 ] = "Str36";
            str[ 35, 1 ] = UiStrings.ScansWithProductTestResults;
            str[ 36, 0 ] = "Str37";
            str[ 36, 1 ] = numEST.ToString();

            // Any row left unset in the array would be written with null name and value.
            for ( int i = 0; i < str.GetLength( 0 ); i++ )
            {
                DataRow row = ds.Tables["tableStringList"].NewRow();
                row[ "Name" ] = str[i, 0];
                row[ "Value" ] = str[i, 1];
                ds.Tables[ "tableStringList" ].Rows.Add( row );
            }
        }

        #region "Criteria table functions"

        /// <summary>
        /// Keys are lowercase and must match the lookups in GenerateDayUseModeCounts and
        /// CreateDayUsePieChart exactly; a missing key throws KeyNotFoundException.
        /// </summary>
        private void ResetModeCounts()
        {
            dayUseModeCounts = new Dictionary<string, int>
                {
                    { "power", 0 },
                    { "radio", 0 },
                    { "auto", 0 },
                    { "tx", 0 },
                    { "sonde", 0 },
                };
        }

        /// <summary>
        /// Called only from the constructor, unlike the other three resets, which CreateReport also
        /// calls.
        /// </summary>
        private void ResetTransmitterCounts()
        {
            transmitterCounts = new Dictionary<string, int>
                {
                    { "txauto", 0 },
                    { "tx131k", 0 },
                    { "tx33k", 0 },
                    { "tx8k", 0 },
                    { "tx640", 0 },
                    { "tx512", 0 }, 
                };
        }

        /// <summary>
        /// Includes the two sum keys, which GenerateCriteriaTableModeCounts increments alongside
        /// the per-frequency keys.
        /// </summary>
        private void ResetCriteriaModeCounts()
        {
            criteriaModeCounts = new Dictionary<string, int>
                {
                    { "None", 0 },
                    { "Power", 0 },
                    { "Radio", 0 },
                    { "Auto", 0 },
                    { "Transmitter Sum", 0 },
                    { "Tx Auto", 0 },
                    { "Tx 131kHz", 0 },
                    { "Tx 33kHz", 0 },
                    { "Tx 8kHz", 0 },
                    { "Tx 640Hz", 0 },
                    { "Tx 512Hz", 0 },
                    { "Sonde Sum", 0 },
                    { "Sonde 33kHz", 0 },
                    { "Sonde 8kHz", 0 },
                    { "Sonde 640Hz", 0 },
                    { "Sonde 512Hz", 0 },
                };
        }

        /// <summary>
        /// Holds no sum keys; the pie works out "None" from the window length.
        /// </summary>
        private void ResetIncidentPeriodModeCounts()
        {
            incidentPeriodModeCounts = new Dictionary<string, int>
                {
                    { "None", 0 },
                    { "Power", 0 },
                    { "Radio", 0 },
                    { "Auto", 0 },
                    { "Tx Auto", 0 },
                    { "Tx 131kHz", 0 },
                    { "Tx 33kHz", 0 },
                    { "Tx 8kHz", 0 },
                    { "Tx 640Hz", 0 },
                    { "Tx 512Hz", 0 },
                    { "Sonde 33kHz", 0 },
                    { "Sonde 8kHz", 0 },
                    { "Sonde 640Hz", 0 },
                    { "Sonde 512Hz", 0 },
                };
        }

        /// <summary>
        /// Counts every row of the merged day log, whether or not it falls in the incident window.
        /// </summary>
        private void GenerateDayUseModeCounts( DataTable data )
        {
            foreach( DataRow row in data.Rows )
            {
                int mode = int.Parse( row[ "DetectionMode" ].ToString( ) );
                switch( mode )
                {
                    case ( int )Mode.POWER:
                        dayUseModeCounts[ "power" ]++;
                        break;
                    case (int)Mode.RADIO:
                        dayUseModeCounts[ "radio" ]++;
                        break;
                    case ( int )Mode.PASSIVE_AUTO:
                        dayUseModeCounts[ "auto" ]++;
                        break;
                    // Automatic transmitter rows count toward both the "tx" family and the
                    // "txauto" transmitter entry.
                    case (int)Mode.TX_AUTO:
                        dayUseModeCounts[ "tx" ]++;
                        transmitterCounts[ "txauto" ]++;
                        break;
                    // The "tx" family count rises for every manual row, but a frequency count only
                    // rises for one of the five known frequencies.
                    case (int)Mode.TX_MANUAL:
                        dayUseModeCounts[ "tx" ]++;
                        var freq = int.Parse( row[ "DetectionFrequency" ].ToString( ) );
                        switch( freq )
                        {
                            case (int)Frequency.FIVE_ONE_TWO_HERTZ:
                                transmitterCounts[ "tx512" ]++;
                                break;
                            case (int)Frequency.SIX_FOUR_ZERO_HERTZ:
                                transmitterCounts[ "tx640" ]++;
                                break;
                            case (int)Frequency.EIGHT_KILOHERTZ:
                                transmitterCounts[ "tx8k" ]++;
                                break;
                            case (int)Frequency.THIRTY_THREE_KILOHERTZ:
                                transmitterCounts[ "tx33k" ]++;
                                break;
                            case (int)Frequency.ONE_THREE_ONE_KILOHERTZ:
                                transmitterCounts[ "tx131k" ]++;
                                break;
                        }
                        break;
                    case (int)Mode.SONDE:
                        // Sonde rows are counted only as a family here, not split by frequency.
                        dayUseModeCounts[ "sonde" ]++;
                        break;
                }
            }
        }

        /// <summary>
        /// Counts only rows inside IncidentTime plus or minus IncidentMinutes, split by mode and
        /// frequency, with no family sums.
        /// </summary>
        private void GenerateIncidentPeriodModeCounts( DataTable data )
        {
            DateTime startTime = IncidentTime - new TimeSpan( 0, IncidentMinutes, 0 );
            DateTime endTime = IncidentTime + new TimeSpan( 0, IncidentMinutes, 0 );
            // Its UTCTimeZoneOffsetsInSeconds table supplies the same shifts used in CreateReport.
            var csvManager = new CsvManager();
            foreach ( DataRow row in data.Rows )
            {
                var dataRowTime = (DateTime)row[ "LogDate" ];
                // LogDate is stored in UTC, so the zone offset is applied as in the timeline filter.
                dataRowTime = dataRowTime.AddSeconds( csvManager.UTCTimeZoneOffsetsInSeconds[ int.Parse( row[ "UTCTimeZone" ].ToString() ) ] );
                // Both ends are included, matching the timeline filter.
                if ( dataRowTime >= startTime && dataRowTime <= endTime )
                {
                    int mode = int.Parse( row[ "DetectionMode" ].ToString( ) );
                    switch( mode )
                    {
                        case (int)Mode.POWER:
                            incidentPeriodModeCounts[ "Power" ]++;
                            break;
                        case (int)Mode.RADIO:
                            incidentPeriodModeCounts[ "Radio" ]++;
                            break;
                        case (int)Mode.PASSIVE_AUTO:
                            incidentPeriodModeCounts[ "Auto" ]++;
                            break;
                        case (int)Mode.TX_AUTO:
                            incidentPeriodModeCounts[ "Tx Auto" ]++;
                            break;
                        case (int)Mode.TX_MANUAL:
                            var freq = int.Parse( row["DetectionFrequency"].ToString( ) );
                            // A manual transmitter frequency outside the five handled ones isn't
                            // counted, so those seconds end up in the pie's "None" remainder.
                            switch( freq )
                            {
                                case (int)Frequency.FIVE_ONE_TWO_HERTZ:
                                    incidentPeriodModeCounts[ "Tx 512Hz" ]++;
                                    break;
                                case (int)Frequency.SIX_FOUR_ZERO_HERTZ:
                                    incidentPeriodModeCounts[ "Tx 640Hz" ]++;
                                    break;
                                case (int)Frequency.EIGHT_KILOHERTZ:
                                    incidentPeriodModeCounts[ "Tx 8kHz" ]++;
                                    break;
                                case (int)Frequency.THIRTY_THREE_KILOHERTZ:
                                    incidentPeriodModeCounts[ "Tx 33kHz" ]++;
                                    break;
                                case (int)Frequency.ONE_THREE_ONE_KILOHERTZ:
                                    incidentPeriodModeCounts[ "Tx 131kHz" ]++;
                                    break;
                            }
                            break;
                        case (int)Mode.SONDE:
                            var freq2 = int.Parse( row["DetectionFrequency"].ToString() );
                            // Four sonde frequencies are counted; there is no sonde 131kHz key.
                            switch( freq2 )
                            {
                                case (int)Frequency.FIVE_ONE_TWO_HERTZ:
                                    incidentPeriodModeCounts[ "Sonde 512Hz" ]++;
                                    break;
                                case (int)Frequency.SIX_FOUR_ZERO_HERTZ:
                                    incidentPeriodModeCounts[ "Sonde 640Hz" ]++;
                                    break;
                                case (int)Frequency.EIGHT_KILOHERTZ:
                                    incidentPeriodModeCounts[ "Sonde 8kHz" ]++;
                                    break;
                                case (int)Frequency.THIRTY_THREE_KILOHERTZ:
                                    incidentPeriodModeCounts[ "Sonde 33kHz" ]++;
                                    break;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Counts every row of the day for the mode statistics table, keeping both per-frequency
        /// counts and family sums.
        /// </summary>
        private void GenerateCriteriaTableModeCounts( DataTable data )
        {
            foreach( DataRow row in data.Rows )
            {
                int mode = int.Parse( row[ "DetectionMode" ].ToString( ) );
                switch( mode )
                {
                    case (int) Mode.POWER:
                        criteriaModeCounts[ "Power" ]++;
                        break;
                    case (int) Mode.RADIO:
                        criteriaModeCounts[ "Radio" ]++;
                        break;
                    case (int) Mode.PASSIVE_AUTO:
                        criteriaModeCounts[ "Auto" ]++;
                        break;
                    // An automatic transmitter row raises both "Tx Auto" and "Transmitter Sum".
                    case (int) Mode.TX_AUTO:
                        criteriaModeCounts[ "Tx Auto" ]++;
                        criteriaModeCounts[ "Transmitter Sum" ]++;
                        break;
                    case (int) Mode.TX_MANUAL:
                        // The sum rises before the frequency is checked, so a row with an unknown
                        // frequency still counts in the sum but in no frequency entry.
                        criteriaModeCounts[ "Transmitter Sum" ]++;
                        var freq = int.Parse( row[ "DetectionFrequency" ].ToString( ) );
                        switch( freq )
                        {
                            case (int)Frequency.FIVE_ONE_TWO_HERTZ:
                                criteriaModeCounts[ "Tx 512Hz" ]++;
                                break;
                            case (int)Frequency.SIX_FOUR_ZERO_HERTZ:
                                criteriaModeCounts[ "Tx 640Hz" ]++;
                                break;
                            case (int)Frequency.EIGHT_KILOHERTZ:
                                criteriaModeCounts[ "Tx 8kHz" ]++;
                                break;
                            case (int)Frequency.THIRTY_THREE_KILOHERTZ:
                                criteriaModeCounts[ "Tx 33kHz" ]++;
                                break;
                            case (int)Frequency.ONE_THREE_ONE_KILOHERTZ:
                                criteriaModeCounts[ "Tx 131kHz" ]++;
                                break;
                        }
                        break;
                    case (int) Mode.SONDE:
                        // Same pattern for sonde: every sonde row is in "Sonde Sum", and only the
                        // four known frequencies have their own counts.
                        criteriaModeCounts[ "Sonde Sum" ]++;
                        var freq2 = int.Parse( row[ "DetectionFrequency" ].ToString( ) );
                        switch( freq2 )
                        {
                            case (int)Frequency.FIVE_ONE_TWO_HERTZ:
                                criteriaModeCounts[ "Sonde 512Hz" ]++;
                                break;
                            case (int)Frequency.SIX_FOUR_ZERO_HERTZ:
                                criteriaModeCounts[ "Sonde 640Hz" ]++;
                                break;
                            case (int)Frequency.EIGHT_KILOHERTZ:
                                criteriaModeCounts[ "Sonde 8kHz" ]++;
                                break;
                            case (int)Frequency.THIRTY_THREE_KILOHERTZ:
                                criteriaModeCounts[ "Sonde 33kHz" ]++;
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Writes tableModeStatistics: one row per mode or frequency with duration, rounded
        /// percentage and a Good, Average or Poor rating for the first four.
        /// </summary>
        private void CreateModeStatisticsTable( DataSet ds, string[] criteriaTableNames, int[] criteriaGood, int[] criteriaAverage )
        {
            // array position 0 will always be default value in the lookup table
            int[] modeCounts =
                { 
                    0, criteriaModeCounts[ "Power" ], criteriaModeCounts[ "Radio" ], criteriaModeCounts[ "Auto" ], criteriaModeCounts[ "Transmitter Sum" ],
                    criteriaModeCounts[ "Tx Auto" ], criteriaModeCounts[ "Tx 131kHz" ], criteriaModeCounts[ "Tx 33kHz" ], criteriaModeCounts[ "Tx 8kHz" ], 
                    criteriaModeCounts[ "Tx 640Hz" ], criteriaModeCounts[ "Tx 512Hz" ], criteriaModeCounts[ "Sonde Sum" ], criteriaModeCounts[ "Sonde 33kHz" ],
                    criteriaModeCounts[ "Sonde 8kHz" ], criteriaModeCounts[ "Sonde 640Hz" ], criteriaModeCounts[ "Sonde 512Hz" ]
                };
            // Uses the two sums and not the per-frequency keys so each row is counted once; for
            // example, Power 600, Radio 0, Auto 900, Transmitter Sum 1200 and Sonde Sum 300 give
            // 3000.
            int numDataSets = criteriaModeCounts[ "Power" ] + criteriaModeCounts[ "Radio" ] +
                              criteriaModeCounts[ "Auto" ] + criteriaModeCounts[ "Transmitter Sum" ] +
                              criteriaModeCounts[ "Sonde Sum" ];

            // Fifteen rows, Power to Sonde 512Hz, with Mode equal to the modeTextNames index.
            for ( int i = 1; i < criteriaTableNames.GetLength( 0 ); i++ ) // skip "None"
            {
                DataRow row = ds.Tables[ "tableModeStatistics" ].NewRow();
                row[ "Name" ] = criteriaTableNames[ i ];
                row [ "Mode" ] = i;
                row[ "Duration" ] = new TimeSpan( 0, 0, modeCounts[ i ] );
                // Frequency rows share the same denominator, so their percentages are parts of the
                // whole-day total, not of their family.
                var percentage = ( float )modeCounts[ i ] / ( float )numDataSets * 100f;
                row[ "Percentage" ] = percentage.ToString( "0" );

                var criteria = (int)UsageCriteria.NotApplicable;
                // Only indices 1 to 4, Power, Radio, Auto and Transmitter Sum, have thresholds;
                // the rest stay NotApplicable.
                if ( i >= 1 && i <= 4) 
                {
                    criteria = (int)UsageCriteria.Poor;
                    // The comparison uses the unrounded float; with Good at 40, a value of 39.6 is
                    // written as "40" yet is not rated Good.
                    if( percentage >= criteriaAverage[i] )
                    {
                        criteria = (int)UsageCriteria.Average;
                    }
                    // Checked last so it overrides Average; for example, with Average 20 and Good
                    // 40, 45% is Good, 30% is Average and 10% stays Poor.
                    if( percentage >= criteriaGood[i] )
                    {
                        criteria= (int)UsageCriteria.Good;
                    }
                }
                row[ "Criteria" ] = criteria;

                ds.Tables["tableModeStatistics"].Rows.Add(row);
            }
        }

        #endregion
    }
}
