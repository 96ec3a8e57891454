/*
 * Produces a locator usage analysis as an XML file. CreateReport loads a dataset schema and
 * fetches log rows for one serial number and date range through DataInterface. It counts rows per
 * locator mode and transmitter frequency, fills the schema's tables with text, summary figures,
 * pie chart data and criteria ratings, and then writes the dataset out. The two count dictionaries
 * are shared state: AnalyseLocatorModes fills them and the chart and statistics builders read
 * them, so the analysis must run first. GetDateRange may replace TimeFrom and TimeTo before the
 * text tables read them. Each log row counts as one second of use.
 */
using Selmedex.Enumerations;
using selmedex.StringTables;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Selmedex.Reporting
{
    public class LatReport : ICriteriaBasedReport
    {
        public LatReport()
        {
            SelectAllDates = false;
            ResetModeCounts();
            ResetTransmitterCounts();
        }
        /// <summary>
        /// Row counts keyed power, radio, auto and tx, where tx is the total across all transmitter
        /// frequencies. The builders look these keys up directly.
        /// </summary>
        private Dictionary<string, int> modeCounts;
        private Dictionary<string, int> transmitterCounts;
        /// <summary>
        /// When true, GetDateRange replaces TimeFrom and TimeTo with the earliest and latest
        /// LogDate found. The flag is also passed to both DataInterface queries.
        /// </summary>
        public Boolean SelectAllDates { get; set; }
        public string SerialNumber { get; set; }
        public string ReportFor { get; set; }
        public DateTime TimeFrom { get; set; }
        public DateTime TimeTo { get; set; }
        /// <summary>
        /// Percentage thresholds for rating each mode's share. A share at or above the Good value
        /// rates Good, one at or above the Avg value rates Average, and one below both rates Poor.
        /// </summary>
        public int CriteriaPowerAvg { get; set; }
        public int CriteriaRadioAvg { get; set; }
        public int CriteriaAutoAvg { get; set; }
        public int CriteriaTransmitterAvg { get; set; }
        public int CriteriaPowerGood { get; set; }
        public int CriteriaRadioGood { get; set; }
        public int CriteriaAutoGood { get; set; }
        public int CriteriaTransmitterGood { get; set; }

        public ResultCode CreateReport(string xmlFilename)
        {
            // The end bound is moved to 23:59:59 on TimeTo's day, so logs from that whole day up
            // to its last whole second fall inside the range. For example, a TimeTo of 10:00
            // becomes 23:59:59 of the same day.
            DateTime dateFrom = TimeFrom.Date;
            DateTime dateTo = TimeTo.Date + new TimeSpan(23, 59, 59);

            // create the dataset and populate the schema.
            DataSet theDataSet = new DataSet();
            try
            {
                // The relative path resolves against the process's current directory. If the
                // schema can't be read, the report stops with NoSchema, because every table the
                // helpers fill comes only from this schema.
                theDataSet.ReadXmlSchema(@"Schema\LocatorAnalysisDataSet.xsd");
            }
            catch
            {
                return ResultCode.NoSchema;
            }

            // get the locator usage data from the DB
            DataTable theLocatorLogsDataTable = DataInterface.GetReportLogs(SerialNumber, dateFrom, dateTo, SelectAllDates);

            int numLogs = theLocatorLogsDataTable.Rows.Count;

            // Returning here when there are no rows also guarantees that firstRow exists and that
            // numActivities is at least one before it is used as a divisor.
            if (numLogs <= 0)
                return ResultCode.NoLogs;

            // Distinct ActivityId values count as scans, and integer division gives seconds per
            // scan. For example, 125 rows over 4 activities gives 31, shown as 00:00:31 against a
            // total of 00:02:05.
            int numActivities = theLocatorLogsDataTable.AsEnumerable().Select(r => r.Field<long>("ActivityId")).Distinct().Count();
            int averageScanTime = numLogs / numActivities;

            // Model, serial number and user for the report text are all read from this first row
            // only.
            DataRow firstRow = theLocatorLogsDataTable.Rows[0];

            int numEST = DataInterface.GetReportESTFileCount(SerialNumber, dateFrom, dateTo, SelectAllDates);

            // This must run before the setup methods below, which print TimeFrom and TimeTo. The
            // log queries above have already used the original range.
            GetDateRange(theLocatorLogsDataTable);

            SetupStringList(theDataSet, firstRow, numLogs, numActivities, averageScanTime, numEST);
            SetupDocumentInformation(theDataSet, firstRow);
            SetupLocatorInformation(theDataSet, numLogs, numActivities, averageScanTime, numEST);
            // AnalyseLocatorModes only increments, so the mode and transmitter counts must start at zero.
            ResetModeCounts();
            ResetTransmitterCounts();

            AnalyseLocatorModes(theLocatorLogsDataTable);

            // Index 0 of each name array is a None placeholder that the builders skip. This keeps
            // the names aligned with the count arrays, which also hold 0 at index 0.
            string[] locatorModeNames = new string[] { "None", "Power", "Radio", "Auto", "Transmitter Sum" };
            GenerateModePieChart(theDataSet, locatorModeNames);

            string[] transmitterModeNames = new[] { "None", "Tx 33kHz", "Tx 8kHz", "Tx 640Hz", "Tx 512Hz" };
            CreateTransmitterPieChart(theDataSet, transmitterModeNames);

            // Rows 1 to 4 of this list are rated against the criteria, and rows 5 to 8, the single
            // transmitter frequencies, are marked not applicable.
            string[] criteriaModeNames = new[] { "None", "Power", "Radio", "Auto", "Transmitter Sum", "Tx 33kHz", "Tx 8kHz", "Tx 640Hz", "Tx 512Hz" };
            string[] criteriaNames = new[] { "Power", "Radio", "Auto", "Transmitter" };

            // criteria tables
            int[] criteriaGood = new int[] { 0, CriteriaPowerGood, CriteriaRadioGood, CriteriaAutoGood, CriteriaTransmitterGood };
            int[] criteriaAverage = new int[] { 0, CriteriaPowerAvg, CriteriaRadioAvg, CriteriaAutoAvg, CriteriaTransmitterAvg };
            CreateModeStatisticsTable(theDataSet, criteriaModeNames, criteriaGood, criteriaAverage);
            // Passing the five-entry locatorModeNames limits the criteria table to Power, Radio,
            // Auto and Transmitter Sum, matching the five-entry threshold arrays.
            GenerateCriteriaTable(theDataSet, locatorModeNames, criteriaGood, criteriaAverage);

            theDataSet.WriteXml(xmlFilename);

            return ResultCode.Ok;
        }

        /// <summary>
        /// Writes one row per rated mode with its Good and Average thresholds. The Poor column is
        /// always written as 0.
        /// </summary>
        private void GenerateCriteriaTable(DataSet ds, string[] pieNames, int[] criteriaGood, int[] criteriaAverage)
        {
            for (int i = 1; i < pieNames.GetLength(0); i++)
            {
                DataRow row = ds.Tables["tableCriteria"].NewRow();
                row["Name"] = pieNames[i];
                row["Mode"] = i;
                row["Good"] = criteriaGood[i];
                row["Average"] = criteriaAverage[i];
                row["Poor"] = 0;
                ds.Tables["tableCriteria"].Rows.Add(row);
            }
        }

        /// <summary>
        /// When no transmitter rows were counted, a single No Data row at 100 percent replaces the
        /// four frequency rows. Otherwise each frequency gets its count as a duration and its share
        /// of the transmitter total; for example, counts 30, 10, 0 and 0 give 75, 25, 0 and 0.
        /// </summary>
        private void CreateTransmitterPieChart(DataSet ds, string[] pieNames)
        {
            int[] pieSizes = new int[] { 0, transmitterCounts["tx33k"], transmitterCounts["tx8k"], transmitterCounts["tx640"], transmitterCounts["tx512"] };
            int sum = transmitterCounts["tx33k"] + transmitterCounts["tx8k"] + transmitterCounts["tx640"] + transmitterCounts["tx512"];

            if (sum > 0)
            {
                for (int i = 1; i < pieNames.GetLength(0); i++)
                {
                    DataRow row = ds.Tables["tablePie02"].NewRow();
                    row["Name"] = pieNames[i];
                    // The Frequency column receives the row's index, 1 to 4, not a frequency
                    // value.
                    row["Frequency"] = i;
                    row["Period"] = new TimeSpan(0, 0, pieSizes[i]);
                    float percentage = (100.0f * ((float)pieSizes[i] / (float)sum));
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
                row["Percentage"] = (100).ToString("0");
                ds.Tables["tablePie02"].Rows.Add(row);

            }


        }

        /// <summary>
        /// Each mode's count becomes a duration in seconds and a rounded share of all counted rows.
        /// For example, power 30, radio 10, auto 0 and tx 60 give 30, 10, 0 and 60 percent.
        /// </summary>
        private void GenerateModePieChart(DataSet ds, string[] pieNames)
        {
            int[] pieSizes = new int[] { 0, modeCounts["power"], modeCounts["radio"], modeCounts["auto"], modeCounts["tx"] };
            int sum = modeCounts["power"] + modeCounts["radio"] + modeCounts["auto"] + modeCounts["tx"];

            for (int i = 1; i < pieNames.GetLength(0); i++)
            {
                DataRow row = ds.Tables["tablePie01"].NewRow();
                row["Name"] = pieNames[i];
                row["Mode"] = i;
                row["Period"] = new TimeSpan(0, 0, pieSizes[i]);
                float percentage = (100.0f * ((float)pieSizes[i] / (float)sum));
                // The "0" format rounds to a whole number, so 2 of 3 rows shows as 67.
                row["Percentage"] = percentage.ToString("0");
                ds.Tables["tablePie01"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Mode text is compared in lower case. Power, radio and auto count under their own key,
        /// each of the four frequencies counts under both tx and its frequency key, and any other
        /// value is not counted, so tx equals the sum of the transmitter counts.
        /// </summary>
        private void AnalyseLocatorModes(DataTable data)
        {
            foreach (DataRow row in data.Rows)
            {
                string modeName = row["Mode"].ToString().ToLower();
                switch (modeName)
                {
                    case "power":
                    case "radio":
                    case "auto":
                        {
                            modeCounts[modeName]++;
                        }
                        break;

                    case "33khz":
                        {
                            modeCounts["tx"]++;
                            transmitterCounts["tx33k"]++;
                        }
                        break;
                    case "8khz":
                        {
                            modeCounts["tx"]++;
                            transmitterCounts["tx8k"]++;
                        }
                        break;
                    case "640hz":
                        {
                            modeCounts["tx"]++;
                            transmitterCounts["tx640"]++;
                        }
                        break;
                    case "512hz":
                        {
                            modeCounts["tx"]++;
                            transmitterCounts["tx512"]++;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the locator information table with total usage (the row count in seconds), the
        /// scan count, the average scan duration and the number of scans with EST files reported by
        /// DataInterface.
        /// </summary>
        private void SetupLocatorInformation(DataSet ds, int numLogs, int numActivities, int averageScanTime, int numEST)
        {
            string[,] locatorInfoPairs = {
                    { UiStrings.TotalUsage, new TimeSpan(0,0,numLogs).ToString() },
                    { UiStrings.NumScans, numActivities.ToString()},
                    { UiStrings.AvgScanTime, new TimeSpan(0,0,averageScanTime).ToString() },
                    { UiStrings.ScansWithEst, numEST.ToString() }
            };

            for (int i = 0; i < locatorInfoPairs.GetLength(0); i++)
            {
                DataRow row = ds.Tables["tableLocatorInfo"].NewRow();
                row["Name"] = locatorInfoPairs[i, 0];
                row["Value"] = locatorInfoPairs[i, 1];
                ds.Tables["tableLocatorInfo"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Pairs UiStrings labels with values. The generation time is read from the clock while the
        /// table is built.
        /// </summary>
        private void SetupDocumentInformation(DataSet ds, DataRow firstRow)
        {
            string[,] docPairs = {
                    { UiStrings.ReportFor, ReportFor },
                    { UiStrings.ReportDateAndTime, DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString() },
                    { UiStrings.Model, firstRow["Model"].ToString() },
                    { UiStrings.SerialNumber, firstRow["SerialNumber"].ToString() },
                    { UiStrings.OperatorName, firstRow["UserID"].ToString() },
                    { UiStrings.StartDate, TimeFrom.ToLongDateString() },
                    { UiStrings.EndDate, TimeTo.ToLongDateString() }
            };

            for (int i = 0; i < docPairs.GetLength(0); i++)
            {
                DataRow row = ds.Tables["tableDocumentInfo"].NewRow();
                row["Name"] = docPairs[i, 0];
                row["Value"] = docPairs[i, 1];
                ds.Tables["tableDocumentInfo"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Fills tableStringList with keys Str01 to Str31. Str01 to Str12 hold headings, and from
        /// Str13 to Str30 each label key is followed by its value key; for example, Str23 is the
        /// duration label and Str24 the total usage.
        /// </summary>
        private void SetupStringList(DataSet ds, DataRow firstRow, int numLogs, int numActivities, int averageScanTime, int numEST)
        {
            string[,] strings = {
                    { "Str01", UiStrings.Lat },
                    { "Str02", UiStrings.DocDetails },
                    { "Str03", UiStrings.LocDetails },
                    { "Str04", UiStrings.LocatorMode },
                    { "Str05", UiStrings.Time },
                    { "Str06", UiStrings.Percentage },
                    { "Str07", UiStrings.ScoreCriteria },
                    { "Str08", UiStrings.GoodPc },
                    { "Str09", UiStrings.AveragePc },
                    { "Str10", UiStrings.Poor },
                    { "Str11", UiStrings.NotApplic },
                    { "Str12", UiStrings.TransmitterDetails },
                    { "Str13", UiStrings.CreatedAt },
                    { "Str14", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() },
                    { "Str15", UiStrings.Period },
                    { "Str16", TimeFrom.Date.ToShortDateString() + " - " + TimeTo.Date.ToShortDateString() },
                    { "Str17", UiStrings.ReportFor },
                    { "Str18", ReportFor },
                    { "Str19", UiStrings.Resources },
                    { "Str20", firstRow["UserID"].ToString() },
                    { "Str21", UiStrings.Device },
                    { "Str22", firstRow["Model"].ToString() + ", " + firstRow["SerialNumber"].ToString() },
                    { "Str23", UiStrings.DurationOfUse },
                    { "Str24", new TimeSpan(0,0,numLogs).ToString() },
                    { "Str25", UiStrings.AverageScanDuration },
                    { "Str26", new TimeSpan(0,0,averageScanTime).ToString() },
                    { "Str27", UiStrings.NumScans },
                    { "Str28", numActivities.ToString() },
                    { "Str29", UiStrings.ScansWithProductTestResults },
                    { "Str30", numEST.ToString() },
                    { "Str31", UiStrings.Mode }
            };

            for (int i = 0; i < strings.GetLength(0); i++)
            {
                DataRow row = ds.Tables["tableStringList"].NewRow();
                row["Name"] = strings[i, 0];
                row["Value"] = strings[i, 1];
                ds.Tables["tableStringList"].Rows.Add(row);
            }
        }

        /// <summary>
        /// Sets the datefrom and dateto based on the earliest/latest information present in the data.
        /// </summary>
        /// <param name="data">The data.</param>
        private void GetDateRange(DataTable data)
        {
            // This only applies when SelectAllDates is set; otherwise the caller's TimeFrom and
            // TimeTo are kept.
            if (SelectAllDates)
            {
                try
                {
                    // Rows are sorted by LogDate and the first and last values become the range,
                    // so TimeTo keeps the time of the last log rather than the end of its day.
                    TimeFrom = (from r in data.AsEnumerable() orderby r.Field<DateTime>("LogDate") select r.Field<DateTime>("LogDate")).First();
                    TimeTo = (from r in data.AsEnumerable() orderby r.Field<DateTime>("LogDate") select r.Field<DateTime>("LogDate")).Last();
                }
                catch
                {
                    // nothing really for the exception. The dates will be whatever the user sets them to.
                }
            }
        }

        /// <summary>
        /// Replaces the dictionary rather than zeroing it, so the key set is exactly these four.
        /// </summary>
        private void ResetModeCounts()
        {
            modeCounts = new Dictionary<string, int>() { { "power", 0 }, { "radio", 0 }, { "auto", 0 }, { "tx", 0 } };
        }

        private void ResetTransmitterCounts()
        {
            transmitterCounts = new Dictionary<string, int>() { { "tx33k", 0 }, { "tx8k", 0 }, { "tx640", 0 }, { "tx512", 0 } };
        }

        /// <summary>
        /// Every share is taken of the total of all mode counts, including the single transmitter
        /// frequencies at indices 5 to 8. A frequency's percentage is therefore part of the whole
        /// usage, not of the transmitter total.
        /// </summary>
        private void CreateModeStatisticsTable(DataSet ds, string[] criteriaTableNames, int[] criteriaGood, int[] criteriaAverage)
        {
            int[] pieSizes = new int[] { 0, modeCounts["power"], modeCounts["radio"], modeCounts["auto"], modeCounts["tx"], transmitterCounts["tx33k"], transmitterCounts["tx8k"], transmitterCounts["tx640"], transmitterCounts["tx512"] };
            int sum = modeCounts["power"] + modeCounts["radio"] + modeCounts["auto"] + modeCounts["tx"];

            for (int i = 1; i < criteriaTableNames.GetLength(0); i++)
            {
                DataRow row = ds.Tables["tableModeStatistics"].NewRow();
                row["Name"] = criteriaTableNames[i];
                row["Mode"] = i;
                row["Duration"] = new TimeSpan(0, 0, pieSizes[i]);
                float percentage = (100.0f * ((float)pieSizes[i] / (float)sum));

                row["Percentage"] = percentage.ToString("0");

                // Rows outside 1 to 4 stay NotApplicable. The range check also keeps the
                // five-entry threshold arrays from being indexed past 4.
                int criteria = (int)UsageCriteria.NotApplicable;

                if (i >= 1 && i <= 4)
                {
                    criteria = (int)UsageCriteria.Poor;
                    // The thresholds are checked from lowest to highest, so the Good test, applied
                    // last, wins. For example, a 42 percent share with Average 30 and Good 50
                    // rates Average, and 55 would rate Good.
                    if (percentage >= criteriaAverage[i])
                    {
                        criteria = (int)UsageCriteria.Average;
                    }
                    if ((percentage >= criteriaGood[i]))
                    {
                        criteria = (int)UsageCriteria.Good;
                    }
                }

                row["Criteria"] = criteria;
                ds.Tables["tableModeStatistics"].Rows.Add(row);
            }
        }
    }
}
