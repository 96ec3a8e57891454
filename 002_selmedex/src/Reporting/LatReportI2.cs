/*
 * Builds a locator usage report for one device serial number and writes it as an XML file.
 * CreateReport loads a table schema into a DataSet and fetches the device's log rows and
 * health-check count for the date range. It fills the document, locator and string-list tables
 * from them. It then tallies each row's detection mode and frequency into three dictionary fields,
 * which the pie-chart and statistics writers then read. The tallies must run after the resets and
 * before those writers. Each log row counts as one second of use, so row counts become durations.
 */
using selmedex.StringTables;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selmedex.Enumerations;
using Mode = CalbeRel.Locators.I2.Csv.Enumerations.DetectionMode;
using Frequency = CalbeRel.Locators.I2.Csv.Enumerations.DetectionFrequency;

namespace Selmedex.Reporting
{
    /// <summary>
    /// The public properties are inputs and must be set before CreateReport. The three count
    /// dictionaries are instance fields that CreateReport and its helper methods share.
    /// </summary>
    public class LatReportI2 : ICriteriaBasedReport
    {
        /// <summary>
        /// Builds the three count dictionaries at once so they are never null, even before the
        /// first report.
        /// </summary>
        public LatReportI2()
        {
            SelectAllDates = false;
            ResetModeCounts();
            ResetCriteriaModeCounts();
            ResetTransmitterCounts();
        }

        /// <summary>
        /// When true, it is passed to both data queries, and after the logs load, TimeFrom and
        /// TimeTo are replaced with the earliest and latest LogDate found.
        /// </summary>
        public bool SelectAllDates { get; set; }

        public string SerialNumber { get; set; }

        public string ReportFor { get; set; }

        public DateTime TimeFrom { get; set; }

        public DateTime TimeTo { get; set; }

        /// <summary>
        /// The Avg and Good properties are percentage thresholds used by CreateModeStatisticsTable.
        /// A mode whose share is at or above its Avg value rates Average, and at or above its Good
        /// value rates Good.
        /// </summary>
        public int CriteriaPowerAvg { get; set; }

        public int CriteriaRadioAvg { get; set; }

        public int CriteriaAutoAvg { get; set; }

        public int CriteriaTransmitterAvg { get; set; }

        public int CriteriaPowerGood { get; set; }

        public int CriteriaRadioGood { get; set; }

        public int CriteriaAutoGood { get; set; }

        public int CriteriaTransmitterGood { get; set; }

        /// <summary>
        /// Returns NoSchema if the schema cannot be read and NoLogs if the query returns no rows.
        /// Otherwise it fills every table, writes the file and returns Ok.
        /// </summary>
        public ResultCode CreateReport(string xmlFilename)
        {
            var timeFrom = TimeFrom.Date;
            // Widens the range to cover whole days; for example, a TimeTo of 5 March 14:00 becomes
            // 5 March 23:59:59.
            var timeTo = TimeTo.Date + new TimeSpan(23, 59, 59);
            var ds = new DataSet();

            try
            {
                // The relative path is resolved against the process's current directory. The
                // schema defines every table the helper methods add rows to, so any failure here
                // stops the report.
                ds.ReadXmlSchema("Schema\\LocatorAnalysisDataSet.xsd");
            }
            catch
            {
                return ResultCode.NoSchema;
            }

            var dataTable = DataInterface.GetReportLogsI2(SerialNumber, timeFrom, timeTo, SelectAllDates);
            int numLogEntries = dataTable.Rows.Count;
            // Returning here also keeps the division below safe, because a table with rows has at
            // least one activity id.
            if (numLogEntries <= 0)
            {
                return ResultCode.NoLogs;
            }

            // Each distinct ActivityId is counted as one scan.
            int numActivityIds = dataTable.AsEnumerable().Select(r => r.Field<long>("ActivityId")).Distinct().Count();

            // Integer division of one-second rows per scan truncates; for example, 125 rows over 4
            // scans gives 31 seconds.
            int averageScanTime = numLogEntries / numActivityIds;

            // The first row supplies the model, serial number and user shown in the headers.
            var firstRow = dataTable.Rows[0];

            int healthCheckCount = DataInterface.GetReportHealthCheckFileCount(SerialNumber, timeFrom, timeTo, SelectAllDates);

            if (SelectAllDates)
            {
                try
                {
                    // This must run before SetupStringList and SetupDoumentInformation, which
                    // print TimeFrom and TimeTo. The empty catch leaves both properties unchanged
                    // if reading LogDate fails.
                    TimeFrom = (dataTable.AsEnumerable().OrderBy(r => r.Field<DateTime>("LogDate")).Select(r => r.Field<DateTime>("LogDate"))).First();
                    TimeTo = (dataTable.AsEnumerable().OrderBy(r => r.Field<DateTime>("LogDate")).Select(r => r.Field<DateTime>("LogDate"))).Last();
                }
                catch
                {
                }

            }

            // These three calls only add header rows and do not depend on the mode counts.
            SetupStringList(ds, firstRow, numLogEntries, numActivityIds, averageScanTime, healthCheckCount);
            SetupDoumentInformation(ds, firstRow);
            SetupLocatorInformation(ds, numLogEntries, numActivityIds, averageScanTime, healthCheckCount);

            // Clears counts left from an earlier call on the same instance.
            ResetModeCounts();
            ResetCriteriaModeCounts();
            ResetTransmitterCounts();
            // Fills modeCounts and transmitterCounts from every log row.
            GenerateModeCounts(dataTable);

            // The positions match the data array in CreateModePieChart; index 0 is a placeholder
            // that the loop skips.
            var modeNames = new[] {
                "None",     //0
                "Power",    //1
                "Radio",    //2
                "Auto",     //3
                "Transmitter Sum", //4
                "Sonde Sum"
            };

            // The positions match the data array in CreateTransmitterPieChart, and each index is
            // written as the row's Frequency value.
            var transNames = new[] {
                "None",     //0
                "Tx Auto",  //1
                "Tx 131kHz",//2
                "Tx 33kHz", //3
                "Tx 8kHz",  //4
                "Tx 640Hz", //5
                "Tx 512Hz"  //6
            };

            //Do our Management Report accoding to I.2 format
            GenerateCriteriaTableModeCounts(dataTable);
            // The positions match the data array in CreateModeStatisticsTable; only indices 1 to 4
            // receive a rating.
            var modeStatisticsNames = new[] {
                "None",
                "Power",
                "Radio",
                "Auto",
                "Transmitter Sum",
                "Tx Auto",
                "Tx 131kHz",
                "Tx 33kHz",
                "Tx 8kHz",
                "Tx 640Hz",
                "Tx 512Hz",
                "Sonde Sum",
                "Sonde 33kHz",
                "Sonde 8kHz",
                "Sonde 640Hz",
                "Sonde 512Hz"
                
            };

            // Indices 1 to 4 line up with the arrays built by SetupCriteria.
            var criteriaTableNames = new[] {
                "None",
                "Power",
                "Radio",
                "Auto",
                "Transmitter"
            };

            int[] criteriaGood = null, criteriaAverage = null;

            // Builds threshold arrays indexed the same way as criteriaTableNames, with slot 0 for
            // "None".
            SetupCriteria(out criteriaGood, out criteriaAverage);

            CreateModePieChart(ds, modeNames, criteriaGood, criteriaAverage);
            CreateTransmitterPieChart(ds, transNames);

            CreateModeStatisticsTable(ds, modeStatisticsNames, criteriaGood, criteriaAverage);

            CreateCriteriaTable(ds, criteriaTableNames, criteriaGood, criteriaAverage);
            // Writes every table, including the schema-defined ones, to the given path.
            ds.WriteXml(xmlFilename);

            return ResultCode.Ok;
        }

        /// <summary>
        /// Writes one row per rated mode, starting at index 1 so the "None" placeholder at index 0
        /// is skipped. Poor is always written as 0.
        /// </summary>
        void CreateCriteriaTable(DataSet ds, string[] criteriaTableNames, int[] criteriaGood, int[] criteriaAverage)
        {
            for (int c = 1; c < criteriaTableNames.GetLength(0); ++c)
            {
                DataRow row = ds.Tables["tableCriteria"].NewRow();

                row["Name"] = criteriaTableNames[c];
                // The Mode column stores the array index, not a detection mode value.
                row["Mode"] = c;
                row["Good"] = criteriaGood[c].ToString();
                row["Average"] = criteriaAverage[c].ToString();
                row["Poor"] = 0.ToString();

                ds.Tables["tableCriteria"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Both arrays hold 0 in slot 0 so that index c selects the same mode as in the name
        /// arrays.
        /// </summary>
        void SetupCriteria(out int[] criteriaGood, out int[] criteriaAverage)
        {
            criteriaGood = new[] {
                0,
                CriteriaPowerGood,
                CriteriaRadioGood,
                CriteriaAutoGood,
                CriteriaTransmitterGood
            };

            criteriaAverage = new[] {
                0,
                CriteriaPowerAvg,
                CriteriaRadioAvg,
                CriteriaAutoAvg,
                CriteriaTransmitterAvg
            };
        }

        /// <summary>
        /// Reads criteriaModeCounts, which GenerateCriteriaTableModeCounts must have filled
        /// beforehand. Each name's row gets a duration, a rounded percentage and a rating.
        /// </summary>
        void CreateModeStatisticsTable(DataSet ds, string[] criteriaTableNames, int[] criteriaGood, int[] criteriaAverage)
        {
            var data = new[] {
                0,
                criteriaModeCounts["Power"],
                criteriaModeCounts["Radio"],
                criteriaModeCounts["Auto"],
                criteriaModeCounts["Transmitter Sum"],

                criteriaModeCounts["Tx Auto"],
                criteriaModeCounts["Tx 131kHz"],
                criteriaModeCounts["Tx 33kHz"],
                criteriaModeCounts["Tx 8kHz"],
                criteriaModeCounts["Tx 640Hz"],
                criteriaModeCounts["Tx 512Hz"],

                criteriaModeCounts["Sonde Sum"],
                criteriaModeCounts["Sonde 33kHz"],
                criteriaModeCounts["Sonde 8kHz"],
                criteriaModeCounts["Sonde 640Hz"],
                criteriaModeCounts["Sonde 512Hz"]
            };

            // The total adds only the five group counts, so each per-frequency row is a share of
            // all rows in the five groups and not a share of its own group.
            int modeTotal = criteriaModeCounts["Power"] + criteriaModeCounts["Radio"] + criteriaModeCounts["Auto"] + criteriaModeCounts["Transmitter Sum"] + criteriaModeCounts["Sonde Sum"];

            for (int c = 1; c < criteriaTableNames.GetLength(0); ++c)
            {
                DataRow row = ds.Tables["tableModeStatistics"].NewRow();

                row["Name"] = criteriaTableNames[c];
                row["Mode"] = c;
                row["Duration"] = new TimeSpan(0, 0, data[c]);
                // For example, a Power count of 30 with a total of 120 gives 25. The written text
                // is rounded, but the rating below compares the unrounded value.
                float percentage = (float)(100.0f * ((float)data[c] / (float)modeTotal));
                row["Percentage"] = percentage.ToString("0");

                int statistic = (int)UsageCriteria.NotApplicable;
                // The Good check comes after the Average check so Good wins when both thresholds
                // are met. For example, Good 50 and Avg 20 with 35 percent gives Average, and 10
                // percent stays Poor.
                if (c >= 1 && c <= 4)
                {
                    statistic = (int)UsageCriteria.Poor;
                    if (percentage >= criteriaAverage[c])
                    {
                        statistic = (int)UsageCriteria.Average;
                    }

                    if (percentage >= criteriaGood[c])
                    {
                        statistic = (int)UsageCriteria.Good;
                    }

                }

                row["Criteria"] = statistic;

                ds.Tables["tableModeStatistics"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Writes one row per top-level mode from modeCounts, where "tx" combines automatic and
        /// manual transmitter rows. The threshold parameters are not read here.
        /// </summary>
        void CreateModePieChart(DataSet ds, string[] pieNames, int[] criteriaGood, int[] criteriaAverage)
        {

            var data = new[] {
                0,
                modeCounts["power"],
                modeCounts["radio"],
                modeCounts["auto"],
                modeCounts["tx"],
                modeCounts["sonde"]

            };

            int modeTotal = modeCounts["power"] + modeCounts["radio"] + modeCounts["auto"] + modeCounts["tx"] + modeCounts["sonde"];


            for (int c = 1; c < pieNames.GetLength(0); ++c)
            {
                DataRow row = ds.Tables["tablePie01"].NewRow();

                row["Name"] = pieNames[c];
                row["Mode"] = c;
                row["Period"] = new TimeSpan(0, 0, data[c]);
                float percentage = (float)(100.0f * ((float)data[c] / (float)modeTotal));
                row["Percentage"] = percentage.ToString("0");

                ds.Tables["tablePie01"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Writes one slice per transmitter setting from transmitterCounts, using the same
        /// percentage formula as the mode chart.
        /// </summary>
        void CreateTransmitterPieChart(DataSet ds, string[] pieNames)
        {

            var data = new[] {
                0,
                transmitterCounts["txauto"],
                transmitterCounts["tx131k"],
                transmitterCounts["tx33k"],
                transmitterCounts["tx8k"],
                transmitterCounts["tx640"],
                transmitterCounts["tx512"]

            };

            int modeTotal = transmitterCounts["txauto"] + transmitterCounts["tx131k"] + transmitterCounts["tx33k"] + transmitterCounts["tx8k"] + transmitterCounts["tx640"] + transmitterCounts["tx512"];

            // With no transmitter rows, the else branch writes a single "No Data" row at 100
            // percent, so the table is never empty and there is no division by zero.
            if (modeTotal > 0)
            {

                for (int c = 1; c < pieNames.GetLength(0); ++c)
                {
                    DataRow row = ds.Tables["tablePie02"].NewRow();

                    row["Name"] = pieNames[c];
                    row["Frequency"] = c;
                    row["Period"] = new TimeSpan(0, 0, data[c]);
                    float percentage = (float)(100.0f * ((float)data[c] / (float)modeTotal));
                    row["Percentage"] = percentage.ToString("0");

                    ds.Tables["tablePie02"].Rows.Add(row);
                }
            }
            else
            {
                DataRow row = ds.Tables["tablePie02"].NewRow();

                row["Name"] = "No Data";
                row["Frequency"] = 0;
                row["Period"] = new TimeSpan(0, 0, 0);
                row["Percentage"] = 100.ToString("0");

                ds.Tables["tablePie02"].Rows.Add(row);

            }

        }

        /// <summary>
        /// The mode and frequency columns are converted to strings and parsed as ints, so a
        /// non-numeric value throws and ends CreateReport. Rows with unlisted modes are ignored.
        /// </summary>
        void GenerateModeCounts(DataTable data)
        {
            foreach (DataRow row in data.Rows)
            {
                var frequency = 0;

                switch (int.Parse(row["DetectionMode"].ToString()))
                {
                    case (int)Mode.POWER:
                        modeCounts["power"]++;
                        break;
                    case (int)Mode.RADIO:
                        modeCounts["radio"]++;
                        break;
                    case (int)Mode.PASSIVE_AUTO:
                        modeCounts["auto"]++;
                        break;
                    case (int)Mode.TX_AUTO:
                        // Automatic transmitter rows count both toward the "tx" mode and toward
                        // the "txauto" slice.
                        modeCounts["tx"]++;
                        transmitterCounts["txauto"]++;
                        break;
                    case (int)Mode.TX_MANUAL:
                        modeCounts["tx"]++;
                        // A manual row with an unlisted frequency still counts in "tx" but in no
                        // transmitter slice, so the transmitter chart total can be smaller than
                        // "tx".
                        frequency = int.Parse(row["DetectionFrequency"].ToString());
                        switch (frequency)
                        {
                            case (int)Frequency.FIVE_ONE_TWO_HERTZ:
                                transmitterCounts["tx512"]++;
                                break;
                            case (int)Frequency.SIX_FOUR_ZERO_HERTZ:
                                transmitterCounts["tx640"]++;
                                break;
                            case (int)Frequency.EIGHT_KILOHERTZ:
                                transmitterCounts["tx8k"]++;
                                break;
                            case (int)Frequency.THIRTY_THREE_KILOHERTZ:
                                transmitterCounts["tx33k"]++;
                                break;
                            case (int)Frequency.ONE_THREE_ONE_KILOHERTZ:
                                transmitterCounts["tx131k"]++;
                                break;
                        }
                        break;
                    case (int)Mode.SONDE:
                        // Sonde rows are counted here only by mode; the per-frequency sonde split
                        // is done by GenerateCriteriaTableModeCounts.
                        modeCounts["sonde"]++;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Turns seconds into TimeSpan text; for example, 3725 rows gives "01:02:05". numEST is the
        /// health-check file count from CreateReport.
        /// </summary>
        void SetupLocatorInformation(DataSet ds, int numLogs, int numActivities, int averageScanTime, int numEST)
        {
            string[,] subTableData = {
                {UiStrings.TotalUsage           ,new TimeSpan(0, 0, numLogs).ToString()},
                {UiStrings.NumScans             ,numActivities.ToString()},
                {UiStrings.AvgScanTime          ,new TimeSpan(0, 0, averageScanTime).ToString()},
                {UiStrings.ScansWithEst         ,numEST.ToString()}
            };

            for (int c = 0; c < subTableData.GetLength(0); ++c)
            {
                DataRow row = ds.Tables["tableLocatorInfo"].NewRow();

                row["Name"] = subTableData[c, 0];
                row["Value"] = subTableData[c, 1];

                ds.Tables["tableLocatorInfo"].Rows.Add(row);
            }
        }

        void SetupDoumentInformation(DataSet ds, DataRow firstRow)
        {
            string[,] subTableData = {
                {UiStrings.ReportFor, ReportFor},
                {UiStrings.ReportDateAndTime, DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString()},
                {UiStrings.Model, firstRow["Model"].ToString()},
                {UiStrings.SerialNumber,firstRow["SerialNumber"].ToString()},
                {UiStrings.OperatorName,firstRow["UserID"].ToString()},
                {UiStrings.StartDate, TimeFrom.ToLongDateString()},
                {UiStrings.EndDate, TimeTo.ToLongDateString()}
            };

            for (int c = 0; c < subTableData.GetLength(0); ++c)
            {
                DataRow row = ds.Tables["tableDocumentInfo"].NewRow();

                row["Name"] = subTableData[c, 0];
                row["Value"] = subTableData[c, 1];

                ds.Tables["tableDocumentInfo"].Rows.Add(row);
            }
        }

        private void SetupStringList(DataSet ds, DataRow firstRow, int numLogs, int numActivities, int averageScanTime, int numEST)
        {
            // Each fixed key Str01 to Str31 is paired with either a localized label or a computed
            // value and written as one Name/Value row. The order of the keys does not affect the
            // values.
            string[,] subTableData = {
                {"Str01",UiStrings.Lat},
                {"Str02",UiStrings.DocDetails},
                {"Str03",UiStrings.LocDetails},
                {"Str04",UiStrings.LocatorMode},
                {"Str05",UiStrings.Time},
                {"Str06",UiStrings.Percentage},
                {"Str07",UiStrings.ScoreCriteria},
                {"Str08",UiStrings.GoodPc},
                {"Str09",UiStrings.AveragePc},
                {"Str10",UiStrings.Poor},
                {"Str11",UiStrings.NotApplic},
                {"Str12",UiStrings.TransmitterDetails},
                {"Str13",UiStrings.CreatedAt},

                {"Str14",DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString()},

                {"Str15",UiStrings.Period},
                {"Str16",TimeFrom.Date.ToShortDateString()+" - "+ TimeTo.Date.ToShortDateString()},
                {"Str17",UiStrings.ReportFor},
                {"Str18",ReportFor},
                {"Str19",UiStrings.Resources},
                {"Str20",firstRow["UserID"].ToString()},
                {"Str21",UiStrings.Device},
                {"Str22",firstRow["Model"].ToString() + ", "+firstRow["SerialNumber"].ToString()},
                {"Str23",UiStrings.DurationOfUse},
                {"Str24",new TimeSpan(0, 0, numLogs).ToString()},
                {"Str25",UiStrings.AverageScanDuration},
                {"Str26",new TimeSpan(0, 0, averageScanTime).ToString()},
                {"Str27",UiStrings.NumScans},
                {"Str28",numActivities.ToString()},
                {"Str29",UiStrings.ScansWithProductTestResults},
                {"Str30",numEST.ToString()},
                {"Str31",UiStrings.Mode}
            };

            for (int c = 0; c < subTableData.GetLength(0); ++c)
            {
                DataRow row = ds.Tables["tableStringList"].NewRow();

                row["Name"] = subTableData[c, 0];
                row["Value"] = subTableData[c, 1];

                ds.Tables["tableStringList"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Lowercase keys filled by GenerateModeCounts and read by CreateModePieChart; a key
        /// missing from the reset would throw KeyNotFoundException when incremented.
        /// </summary>
        Dictionary<string, int> modeCounts;
        void ResetModeCounts()
        {
            modeCounts = new Dictionary<string, int>
             {
                { "power", 0 },
                { "radio", 0 },
                { "auto", 0 },
                { "tx", 0 },
                { "sonde", 0 }
            };
        }

        /// <summary>
        /// Keys are filled by GenerateModeCounts and read by CreateTransmitterPieChart.
        /// </summary>
        Dictionary<string, int> transmitterCounts;
        void ResetTransmitterCounts()
        {
            transmitterCounts = new Dictionary<string, int>
             {
                { "txauto", 0 },
                { "tx131k", 0 },
                { "tx33k", 0 },
                { "tx8k", 0 },
                { "tx640", 0 },
                { "tx512", 0 }
            };
        }

        /// <summary>
        /// Keys must exactly match the strings used in GenerateCriteriaTableModeCounts and
        /// CreateModeStatisticsTable. The "None" entry is never incremented.
        /// </summary>
        Dictionary<string, int> criteriaModeCounts;
        void ResetCriteriaModeCounts()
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
                { "Sonde 512Hz", 0 }
            };
        }

        /// <summary>
        /// Uses the same row walk as GenerateModeCounts, so the Power, Radio and Auto counts match
        /// there. It also splits sonde rows by frequency and keeps automatic transmitter rows under
        /// their own key.
        /// </summary>
        void GenerateCriteriaTableModeCounts(DataTable data)
        {
            foreach (DataRow row in data.Rows)
            {
                var frequency = 0;

                switch (int.Parse(row["DetectionMode"].ToString()))
                {
                    case (int)Mode.POWER:
                        criteriaModeCounts["Power"]++;
                        break;
                    case (int)Mode.RADIO:
                        criteriaModeCounts["Radio"]++;
                        break;
                    case (int)Mode.PASSIVE_AUTO:
                        criteriaModeCounts["Auto"]++;
                        break;
                    case (int)Mode.TX_AUTO:
                        criteriaModeCounts["Tx Auto"]++;
                        criteriaModeCounts["Transmitter Sum"]++;
                        break;
                    case (int)Mode.TX_MANUAL:
                        criteriaModeCounts["Transmitter Sum"]++;
                        frequency = int.Parse(row["DetectionFrequency"].ToString());
                        switch (frequency)
                        {
                            case (int)Frequency.FIVE_ONE_TWO_HERTZ:
                                criteriaModeCounts["Tx 512Hz"]++;
                                break;
                            case (int)Frequency.SIX_FOUR_ZERO_HERTZ:
                                criteriaModeCounts["Tx 640Hz"]++;
                                break;
                            case (int)Frequency.EIGHT_KILOHERTZ:
                                criteriaModeCounts["Tx 8kHz"]++;
                                break;
                            case (int)Frequency.THIRTY_THREE_KILOHERTZ:
                                criteriaModeCounts["Tx 33kHz"]++;
                                break;
                            case (int)Frequency.ONE_THREE_ONE_KILOHERTZ:
                                criteriaModeCounts["Tx 131kHz"]++;
                                break;
                        }
                        break;
                    case (int)Mode.SONDE:
                        criteriaModeCounts["Sonde Sum"]++;
                        // There is no 131kHz sonde key, so a sonde row at that or an unlisted
                        // frequency counts only in "Sonde Sum".
                        frequency = int.Parse(row["DetectionFrequency"].ToString());
                        switch (frequency)
                        {
                            case (int)Frequency.FIVE_ONE_TWO_HERTZ:
                                criteriaModeCounts["Sonde 512Hz"]++;
                                break;
                            case (int)Frequency.SIX_FOUR_ZERO_HERTZ:
                                criteriaModeCounts["Sonde 640Hz"]++;
                                break;
                            case (int)Frequency.EIGHT_KILOHERTZ:
                                criteriaModeCounts["Sonde 8kHz"]++;
                                break;
                            case (int)Frequency.THIRTY_THREE_KILOHERTZ:
                                criteriaModeCounts["Sonde 33kHz"]++;
                                break;
                        }
                        break;
                }
            }
        }

    }
}
