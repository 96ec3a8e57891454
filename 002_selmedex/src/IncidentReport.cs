/*
 * Builds an incident report for one device as an XML data set. It loads the report schema, pulls
 * the logs for the whole calendar day of IncidentTime, and fills the schema's named tables with
 * text strings, document and locator details, two pie charts, criteria thresholds, per-mode
 * statistics and a per-second timeline around the incident. CreateReport drives everything. Each
 * helper adds rows to one table, reading either the values passed in or the modeCounts and
 * transmitterCounts dictionaries that AnalyseLocatorModes fills. Each log row counts as one second
 * of use, so log counts become durations directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selmedex.Enumerations;
using Selmedex.Reporting;
using selmedex.StringTables;

namespace Selmedex
{
    public class IncidentReport : Selmedex.Reporting.IIncidentReport, Selmedex.Reporting.ICriteriaBasedReport
    {
        /// <summary>
        /// Log counts per mode for the day, keyed "power", "radio", "auto" and "tx". The "tx" key
        /// holds the total of all four transmitter frequencies.
        /// </summary>
        private Dictionary<string, int> modeCounts;
        /// <summary>
        /// Log counts per transmitter frequency, keyed "tx33k", "tx8k", "tx640" and "tx512". Each
        /// increment here is matched by one increment of modeCounts["tx"].
        /// </summary>
        private Dictionary<string, int> transmitterCounts;

        /// <summary>
        /// Fills both dictionaries with zeroed keys, so the chart and statistics methods can index
        /// them without a missing-key exception.
        /// </summary>
        public IncidentReport()
        {
            ResetModeCounts();
            ResetTransmitterCounts();
        }

        public string SerialNumber { get; set; }
        public DateTime IncidentTime { get; set; }
        public int IncidentMinutes { get; set; }
        public string ReportFor { get; set; }
        public string Location { get; set; }
        public string IncidentType { get; set; }
        public string Operator { get; set; }

        /// <summary>
        /// Percentage thresholds per mode, compared against the share of day use in
        /// CreateModeStatisticsTable. A mode reaching its Avg value rates Average, and one reaching
        /// its Good value rates Good.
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
        /// Returns NoSchema if the schema file cannot be read and NoLogs if the day has no logs.
        /// Otherwise it writes the report XML to xmlFilename and returns Ok.
        /// </summary>
        public ResultCode CreateReport(string xmlFilename)
        {
            DateTime datePart = IncidentTime.Date;
            // The query window runs from midnight to 23:59:59 of the incident's date, covering the
            // whole day rather than only the incident period.
            DateTime endDate = datePart + new TimeSpan(23, 59, 59);	

			DataSet ds = new DataSet();

			// Load schema
			try {
                // The relative path resolves against the process's current directory. Any failure
                // here, not only a missing file, yields NoSchema.
                ds.ReadXmlSchema(@"Schema\IncidentReportDataSet.xsd");
			} catch {
				return ResultCode.NoSchema;
			}

            // Get all logs for the Day The Incident Happened
            DataTable logsTable = DataInterface.GetReportLogs(SerialNumber, datePart, endDate, false);
            // The zero check also guarantees that numActivities below is at least one, so the
            // division that follows cannot be by zero.
            int numLogs = logsTable.Rows.Count;
            if (numLogs <= 0)
            {
                return ResultCode.NoLogs;
            }

            // Find the Num of Acticivities by getting the unique instances of the ActivityID
            int numActivities = logsTable.AsEnumerable()
                             .Select(r => r.Field<long>("ActivityId"))
                             .Distinct().Count();

            // Calculate the average scan time
            int averageScanTime = numLogs / numActivities;
            
            // Model, serial number, user and the two clock readings are all taken from the first
            // log row only.
            var firstRow = logsTable.Rows[0];

            // Gives the offset between the device clock and the PC clock at transfer. This cast
            // requires both columns to hold DateTime values.
            TimeSpan timeDiff = (DateTime)firstRow["LocatorDateTime"] - (DateTime)firstRow["TransferDateTime"];

            // Count the EST formatted log files
            int numEST = DataInterface.GetReportESTFileCount(SerialNumber, datePart, endDate, false);

            // These three calls only add rows from already computed values. They do not depend on
            // the mode counts, so they may run before the counting step.
            CreateStringList(ds, firstRow, numLogs, numActivities, averageScanTime, numEST);
            CreateDocumentInformation(ds, firstRow);
            CreateLocatorInformation(ds, numLogs, numActivities, averageScanTime, firstRow, timeDiff, numEST);

            // Must run before the pie and statistics methods, which read modeCounts and
            // transmitterCounts. The counts start at zero, so a second CreateReport on the same
            // instance does not add to the earlier totals.
            ResetModeCounts();
            ResetTransmitterCounts();
            // Counts over the whole day's logs; the incident-period chart below also uses these
            // day totals.
            AnalyseLocatorModes(logsTable);			

			// Display the usage in Different modes
			string[] pieTitles = new string[] { "None", "Power", "Radio", "Auto", "Transmitter" };
			// Index 0 stands for "None" and has no thresholds. Indices 1 to 4 line up with
			// pieTitles and with the rows that CreateModeStatisticsTable rates.
			int[] pieGoodCriteria = new int[] { 0, CriteriaPowerGood, CriteriaRadioGood, CriteriaAutoGood, CriteriaTransmitterGood, };
			int[] pieAverageCriteria = new int[] { 0, CriteriaPowerAvg, CriteriaRadioAvg, CriteriaAutoAvg, CriteriaTransmitterAvg, };

			// The returned total of counted seconds feeds the incident chart, which uses it to
			// size its "None" slice.
			int totalTime = CreateDayUsePieChart(ds, pieTitles, pieGoodCriteria, pieAverageCriteria);

			// Incident period
			string[] pie02Titles = new string[] { "None", "Power", "Radio", "Auto", "Tx 33kHz", "Tx 8kHz", "Tx 640Hz", "Tx 512Hz" };

			CreateIncidentPeriodPieChart(ds, pie02Titles, pieGoodCriteria, pieAverageCriteria, totalTime);

			string[] criteriaTableNames = new string[] { "None", "Power", "Radio", "Auto", "Transmitter Sum", "Tx 33kHz", "Tx 8kHz", "Tx 640Hz", "Tx 512Hz" };

			GenerateCriteriaTable(ds, pieTitles, pieGoodCriteria, pieAverageCriteria);
			CreateModeStatisticsTable(ds, criteriaTableNames, pieGoodCriteria, pieAverageCriteria);

            // Inciden Timeline
            var dbTimeline = DataInterface.GetIncidentReportTimeline(SerialNumber, IncidentTime, IncidentMinutes);

            // With no timeline rows, tableTimeline gets no rows at all, not even empty ones.
            if (dbTimeline.Rows.Count > 0)
            {
                // Create one entry per second from -IncidentMinutes to +IncidentMinutes
                var timeline = new TimelineEntry[IncidentMinutes * 2 * 60 + 1];
                for (int i = 0; i < timeline.Length; i++)
                {
                    // Time is in minutes relative to the incident. With IncidentMinutes = 5 there
                    // are 601 entries: index 0 has Time -5.0, index 300 has 0 and index 600 has
                    // +5.0.
                    timeline[i] = new TimelineEntry { Time = (i / 60.0f) - IncidentMinutes };
                }

                // Entries that no row touches keep the default Mode of TimelineEntry.
                var timeDifference = new TimeSpan();
				foreach (DataRow row in dbTimeline.Rows)
                {
                    DateTime logDate = (DateTime)row["LogDate"];
                    timeDifference = (logDate - IncidentTime);
                    // The cast truncates toward zero. With IncidentMinutes = 5, a log 12.7 seconds
                    // before the incident gives -12 + 300 = 288.
                    int index = (int)timeDifference.TotalSeconds + IncidentMinutes * 60;
                    // An index outside the array throws here and is swallowed by the empty catch,
                    // so that row is dropped. When two rows map to the same second, the later one
                    // wins.
                    try
                    {
						switch (row["Mode"].ToString().ToLower())
						{
							case "power":
								timeline[index].Mode = (int)TransmitterModeType.Power;
								break;
							case "radio":
								timeline[index].Mode = (int)TransmitterModeType.Radio;
								break;
							case "auto":
								timeline[index].Mode = (int)TransmitterModeType.Auto;
								break;
							case "33khz":
								timeline[index].Mode = (int)TransmitterModeType.TxBootMode33k;
								break;
							case "8khz":
								timeline[index].Mode = (int)TransmitterModeType.TxBootMode8k;
								break;
							case "640hz":
								timeline[index].Mode = (int)TransmitterModeType.TxCrossIn;
								break;
							case "512hz":
								timeline[index].Mode = (int)TransmitterModeType.TxCrossOut;
								break;
							default:
								timeline[index].Mode = (int)TransmitterModeType.NONE;
								break;
						}
					}
					catch
                    {
                    }
                }

                foreach (var entry in timeline)
                {
                    DataRow row = ds.Tables["tableTimeline"].NewRow();
                    row["Time"] = entry.Time;
                    row["Mode"] = entry.Mode;
                    ds.Tables["tableTimeline"].Rows.Add(row);
                }
            }
            // Writes the data only; the schema is not embedded by this overload.
            ds.WriteXml(xmlFilename);

            return ResultCode.Ok;
		}

		/// <summary>
		/// Adds one row for each of indices 1 to 4 of pieTitles, skipping "None". The Poor column
		/// is written as 0 on every row.
		/// </summary>
		private void GenerateCriteriaTable(DataSet ds, string[] pieNames, int[] criteriaGood, int[] criteriaAverage)
		{
			// create criterial rows
			for (int i = 1; i < pieNames.GetLength(0); i++) {
				DataRow rowCriteria1 = ds.Tables["tableCriteria"].NewRow();
				rowCriteria1["Name"] = pieNames[i];
				rowCriteria1["Mode"] = i;
				rowCriteria1["Good"] = criteriaGood[i];
				rowCriteria1["Average"] = criteriaAverage[i];
				rowCriteria1["Poor"] = 0;
				ds.Tables["tableCriteria"].Rows.Add(rowCriteria1);
			}
		}

		/// <summary>
		/// Percentages here are of a fixed 3600 seconds, not of the day total. For example, day
		/// total 1000 with power 600 gives power 16.7% and None 2600 seconds.
		/// </summary>
		private void CreateIncidentPeriodPieChart(DataSet ds, string[] pieNames, int[] criteriaGood, int[] criteriaAverage, int totalTime)
		{
			int totalPeriodtime = 60 * 60; // one hour in seconds

			// Index 0 is the time left over from one hour after subtracting the day's counted
			// seconds. The other slices split the transmitter total into its four frequencies.
			int[] pieData = new int[] {
				totalPeriodtime - totalTime, 
				modeCounts["power"], 
				modeCounts["radio"], 
				modeCounts["auto"], 
				transmitterCounts["tx33k"], 
				transmitterCounts["tx8k"], 
				transmitterCounts["tx640"], 
				transmitterCounts["tx512"]
			};

			// Create Piechart2
			// create pie rows	
			for (int i = 0; i < pieNames.GetLength(0); i++)
			{
				DataRow row02 = ds.Tables["tablePie02"].NewRow();
				row02["Name"] = pieNames[i];
				// The Frequency column receives the slice index, 0 to 7, matching pieNames.
				row02["Frequency"] = i;
				// A negative value, which occurs when the day total exceeds 3600, gives a negative
				// TimeSpan.
				row02["Period"] = new TimeSpan(0, 0, pieData[i]); // self calculated

				// Get The Percentage
				float percentage = 100.0f * ((float)pieData[i] / (float)totalPeriodtime);
				row02["Percentage"] = percentage; // self calculated
				ds.Tables["tablePie02"].Rows.Add(row02);
			}
		}

		/// <summary>
		/// Skips index 0, so "None" never gets a row. Returns the sum of the four mode counts for
		/// use by CreateIncidentPeriodPieChart.
		/// </summary>
		private int CreateDayUsePieChart(DataSet ds, string[] pieNames, int[] criteriaGood, int[] criteriaAverage)
		{
			// Set Empty Value
			int[] pieData = new int[] {0, modeCounts["power"], modeCounts["radio"], modeCounts["auto"], modeCounts["tx"] };
			int totalTime = modeCounts["power"] + modeCounts["radio"] + modeCounts["auto"] + modeCounts["tx"];   // total day use time

			// create pie rows
			for (int i = 1; i < pieNames.GetLength(0); i++)
			{
				DataRow row01 = ds.Tables["tablePie01"].NewRow();
				row01["Name"] = pieNames[i];
				row01["Mode"] = i;
				row01["Period"] = new TimeSpan(0, 0, pieData[i]);               // self calculated
				
				// For example, power 600 of a 1000 total gives "60". A zero total makes the float
				// division NaN instead of throwing.
				row01["Percentage"] = (100.0f * ((float)pieData[i] / (float)totalTime)).ToString("0"); // Is formatted as a whole number
				ds.Tables["tablePie01"].Rows.Add(row01);
			}
			return totalTime;
		}

		/// <summary>
		/// Rows 0 to 3 are set in the initializer and rows 4 to 6 are filled afterwards. All seven
		/// are then copied into tableLocatorInfo in order.
		/// </summary>
		private void CreateLocatorInformation(DataSet ds, int numLogs, int numActivities, int averageScanTime, DataRow firstRow, TimeSpan timeDiff, int numEST)
		{
			DateTime LocatorDateTime, TransferDateTime;
			// If parsing fails, the date stays DateTime.MinValue and that value is shown.
			DateTime.TryParse(firstRow["LocatorDateTime"].ToString(), out LocatorDateTime);
			DateTime.TryParse(firstRow["TransferDateTime"].ToString(), out TransferDateTime);
			var locatorFieldContainer = new string[,]{
				{UiStrings.LocatorDateAndTime, LocatorDateTime.ToLongDateString() + " " + LocatorDateTime.ToLongTimeString()},
				{UiStrings.PCDateAndTime,  TransferDateTime.ToLongDateString() + " " + TransferDateTime.ToLongTimeString()},
				{UiStrings.TimeDiff, timeDiff.ToString()},
				{UiStrings.TotalUsage, null},
				{null,null},{null,null},{null,null}
			};
			// Total usage is the log count read as seconds, so 125 logs show as 00:02:05.
			locatorFieldContainer[3,1] = new TimeSpan(0,0,numLogs).ToString();
			locatorFieldContainer[4, 0] = UiStrings.NumScans;
			locatorFieldContainer[4, 1] = numActivities.ToString();

			locatorFieldContainer[5, 0] = UiStrings.AvgScanTime;
			locatorFieldContainer[5, 1] = new TimeSpan(0, 0, averageScanTime).ToString();

			locatorFieldContainer[6, 0] = UiStrings.ScansWithEst;
			locatorFieldContainer[6, 1] = numEST.ToString();

			for (int i = 0; i < locatorFieldContainer.GetLength(0); i++)
			{
				DataRow rowLoginfo = ds.Tables["tableLocatorInfo"].NewRow();
				rowLoginfo["Name"] = locatorFieldContainer[i,0];
				rowLoginfo["Value"] = locatorFieldContainer[i, 1];
				ds.Tables["tableLocatorInfo"].Rows.Add(rowLoginfo);
			}
		}

		/// <summary>
		/// Eight name/value pairs in fixed order. The operator row takes the log's UserID column,
		/// whereas CreateStringList uses the Operator property.
		/// </summary>
		private void CreateDocumentInformation(DataSet ds, DataRow firstRow)
		{
			var documentFieldContainer = new string[8, 2];
			documentFieldContainer[0, 0] = UiStrings.ReportFor;
			documentFieldContainer[0, 1] = ReportFor;
			documentFieldContainer[1, 0] = UiStrings.ReportDateAndTime;
			documentFieldContainer[1, 1] = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
			documentFieldContainer[2, 0] = UiStrings.Model;
			documentFieldContainer[2, 1] = firstRow["Model"].ToString();
			documentFieldContainer[3, 0] = UiStrings.SerialNumber;
			documentFieldContainer[3, 1] = firstRow["SerialNumber"].ToString();
			documentFieldContainer[4, 0] = UiStrings.IncidentLocation;
			documentFieldContainer[4, 1] = Location;
			documentFieldContainer[5, 0] = UiStrings.IncidentType;
			documentFieldContainer[5, 1] = IncidentType;
			documentFieldContainer[6, 0] = UiStrings.IncidentDateTime;
			documentFieldContainer[6, 1] = IncidentTime.ToLongDateString() + " " + IncidentTime.ToLongTimeString();
			documentFieldContainer[7, 0] = UiStrings.OperatorName;
			documentFieldContainer[7, 1] = firstRow["UserID"].ToString();

			for (int i = 0; i < documentFieldContainer.GetLength(0); i++)
			{
				DataRow row = ds.Tables["tableDocumentInfo"].NewRow();
				row["Name"] = documentFieldContainer[i, 0];
				row["Value"] = documentFieldContainer[i, 1];
				ds.Tables["tableDocumentInfo"].Rows.Add(row);
			}
		}

		/// <summary>
		/// Keys run from "Str01" to "Str37", always one above the array index. Most values are
		/// localized labels, and a few are computed values placed between them.
		/// </summary>
		private void CreateStringList(DataSet ds, DataRow firstRow, int numLogs, int numActivities, int averageScanTime, int numEST)
		{
			var stringArray = new string[37,2];
			stringArray[0, 0] = "Str01";
			stringArray[0, 1] = UiStrings.IncidentReport;
			stringArray[1, 0] = "Str02";
			stringArray[1, 1] = UiStrings.CreatedAt;
			stringArray[2, 0] = "Str03";
			// Creation time uses the short formats, while CreateDocumentInformation uses the long
			// formats.
			stringArray[2, 1] = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
			stringArray[3, 0] = "Str04";
			stringArray[3, 1] = UiStrings.Period;
			stringArray[4, 0] = "Str05";
			stringArray[4, 1] = IncidentTime.ToShortDateString() + " " + IncidentTime.ToShortTimeString() + " +/- " + IncidentMinutes + " mins";
			stringArray[5, 0] = "Str06";
			stringArray[5, 1] = UiStrings.DocDetails;
			stringArray[6, 0] = "Str07";
			stringArray[6, 1] = UiStrings.ReportFor;
			stringArray[7, 0] = "Str08";
			stringArray[7, 1] = ReportFor;
			stringArray[8, 0] = "Str09";
			stringArray[8, 1] = UiStrings.IncidentLocation;
			stringArray[9, 0] = "Str10";
			stringArray[9, 1] = Location;
			stringArray[10, 0] = "Str11";
			stringArray[10, 1] = UiStrings.IncidentType;
			stringArray[11, 0] = "Str12";
			stringArray[11, 1] = IncidentType;
			stringArray[12, 0] = "Str13";
			stringArray[12, 1] = UiStrings.Resources;
			stringArray[13, 0] = "Str14";
			stringArray[13, 1] = UiStrings.Device;
			stringArray[14, 0] = "Str15";
			stringArray[14, 1] = firstRow["Model"].ToString() + ", " + firstRow["SerialNumber"].ToString();
			stringArray[15, 0] = "Str16";
			stringArray[15, 1] = UiStrings.Operator;
			stringArray[16, 0] = "Str17";
			stringArray[16, 1] = Operator;
			stringArray[17, 0] = "Str18";
			stringArray[17, 1] = UiStrings.ReportInfo;
			stringArray[18, 0] = "Str19";
			stringArray[18, 1] = UiStrings.ReportInfoPara1;
			stringArray[19, 0] = "Str20";
			stringArray[19, 1] = UiStrings.ReportInfoPara2;
			stringArray[20, 0] = "Str21";
			stringArray[20, 1] = UiStrings.DayUse;
			stringArray[21, 0] = "Str22";
			stringArray[21, 1] = UiStrings.IncidentPeriod;
			stringArray[22, 0] = "Str23";
			stringArray[22, 1] = UiStrings.DayDetail;
			stringArray[23, 0] = "Str24";
			stringArray[23, 1] = UiStrings.Mode;
			stringArray[24, 0] = "Str25";
			stringArray[24, 1] = UiStrings.DurationOfUse;
			stringArray[25, 0] = "Str26";
			stringArray[25, 1] = UiStrings.Percentage;
			stringArray[26, 0] = "Str27";
			stringArray[26, 1] = UiStrings.Performance;
			stringArray[27, 0] = "Str28";
			stringArray[27, 1] = UiStrings.GoodPc;
			stringArray[28, 0] = "Str29";
			stringArray[28, 1] = UiStrings.AveragePc;
			stringArray[29, 0] = "Str30";
			stringArray[29, 1] = UiStrings.Poor;
			stringArray[30, 0] = "Str31";
			stringArray[30, 1] = UiStrings.Timeline;
			stringArray[31, 0] = "Str32";
			stringArray[31, 1] = UiStrings.TimeLineAxis;
			stringArray[32, 0] = "Str33";
			// Same seconds-from-log-count conversion as the locator table's total usage.
			stringArray[32, 1] = new TimeSpan(0, 0, numLogs).ToString();
			stringArray[33, 0] = "Str34";
			stringArray[33, 1] = UiStrings.AverageScanDuration;
			stringArray[34, 0] = "Str35";
			stringArray[34, 1] = new TimeSpan(0, 0, averageScanTime).ToString();
			stringArray[35, 0] = "Str36";
			stringArray[35, 1] = UiStrings.ScansWithProductTestResults;
			stringArray[36, 0] = "Str37";
			stringArray[36, 1] = numEST.ToString();

			// Copies all 37 pairs in order. If the array grows, the size in the declaration above
			// must grow with it.
			for (int i = 0; i < stringArray.GetLength(0); i++)
			{
				DataRow rowStringListRow = ds.Tables["tableStringList"].NewRow();
				rowStringListRow["Name"] = stringArray[i, 0];
				rowStringListRow["Value"] = stringArray[i, 1];
				ds.Tables["tableStringList"].Rows.Add(rowStringListRow);
			}
		}

		/// <summary>
		/// Replaces the dictionary rather than clearing it, leaving exactly the four keys at zero.
		/// </summary>
		private void ResetModeCounts()
		{
			modeCounts = new Dictionary<string, int>
			{
				{ "power", 0 }, { "radio", 0 }, { "auto", 0 }, { "tx", 0 }
			};
		}

		private void ResetTransmitterCounts()
		{
			transmitterCounts = new Dictionary<string, int>
			{
				{ "tx33k", 0 }, { "tx8k", 0 }, { "tx640", 0 }, { "tx512", 0 }
			};
		}

		/// <summary>
		/// Matching is case-insensitive through ToLower. A mode outside the listed values is not
		/// counted anywhere, so it adds to neither the totals nor the "None" slice.
		/// </summary>
		private void AnalyseLocatorModes(DataTable data)
		{
			// count the logs in each mode
			foreach (DataRow row in data.Rows)
			{
				string mode = row["Mode"].ToString().ToLower();
				switch(mode)
				{
					case "power":
					case "radio":
					case "auto":
						// Only the three mode strings that equal their own dictionary key reach
						// this case.
						modeCounts[mode]++;
						break;
					case "33khz":
						modeCounts["tx"]++;
						transmitterCounts["tx33k"]++;
						break;
					case "8khz":
						modeCounts["tx"]++;
						transmitterCounts["tx8k"]++;
						break;
					case "640hz":
						modeCounts["tx"]++;
						transmitterCounts["tx640"]++;
						break;
					case "512hz":
						modeCounts["tx"]++;
						transmitterCounts["tx512"]++;
						break;
				}
			}
		}

		/// <summary>
		/// Row 4 ("Transmitter Sum") uses the tx total, and rows 5 to 8 list the single
		/// frequencies. Percentages are of the day total, so rows 5 to 8 together add up to row 4.
		/// </summary>
		private void CreateModeStatisticsTable(DataSet ds, string[] criteriaTableNames, int[] criteriaGood, int[] criteriaAverage)
		{
			// Set Empty Value
			int[] pieData = new int[] { 
				0,  
				modeCounts["power"], 
				modeCounts["radio"], 
				modeCounts["auto"], 
				modeCounts["tx"], 
				transmitterCounts["tx33k"], 
				transmitterCounts["tx8k"], 
				transmitterCounts["tx640"], 
				transmitterCounts["tx512"]
			};

			int totalTime = modeCounts["power"] + modeCounts["radio"] + modeCounts["auto"] + modeCounts["tx"];   // total day use time

			// create statistics rows
			for (int i = 1; i < criteriaTableNames.GetLength(0); i++)
			{
				DataRow row0 = ds.Tables["tableModeStatistics"].NewRow();
				row0["Name"] = criteriaTableNames[i];
				row0["Mode"] = i;
				row0["Duration"] = new TimeSpan(0, 0, pieData[i]);

				float percentage = 100.0f * ((float)pieData[i] / (float)totalTime);
				row0["Percentage"] = percentage.ToString("0");

				int performance = (int)UsageCriteria.NotApplicable;
				// Only rows 1 to 4 have thresholds; rows 5 to 8 stay NotApplicable. The Good check
				// runs last, so it overrides Average. For example, 60% with Avg 40 and Good 70
				// rates Average, and 75% rates Good.
				if (i >= 1 && i <= 4) {
					performance = (int)UsageCriteria.Poor;
					// A NaN percentage, from a zero total, fails both comparisons and stays Poor.
					if (percentage >= criteriaAverage[i]) performance = (int)UsageCriteria.Average;
					if (percentage >= criteriaGood[i]) performance = (int)UsageCriteria.Good;
				}
				row0["Criteria"] = performance;

				ds.Tables["tableModeStatistics"].Rows.Add(row0);
			}	
		}
	}
}
