/*
 * Exports the imported I-series and DD activities to CSV in a chosen field layout and compares
 * whole files. Layout copies the named fields out of a model's full field list. Export writes the
 * file with the import culture and joins its lines with "|". The expected text shows the file
 * shape: a "sep=," line, then one "title,value" line per header field, then a row of body titles,
 * then one row per log entry.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Selmedex.Csv;
using Selmedex.CsvExporting;

namespace Tests.Csv
{
    [TestClass]
    public class CsvExportTests
    {
        string folder;

        [TestInitialize]
        public void CreateFolder()
        {
            folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
        }

        [TestCleanup]
        public void RemoveFolder()
        {
            try { Directory.Delete(folder, true); } catch { }
        }

        static CustomCsvFormat Layout(CustomCsvFormat full, params string[] names)
        {
            CustomCsvFormat layout = new CustomCsvFormat();
            foreach (string name in names)
            {
                // Each name is looked up in both lists, so it adds fields wherever it matches and
                // adds nothing if it matches no field. Fields come out in the order of the names
                // given, not their order in the full list.
                layout.HeaderFields.AddRange(full.HeaderFields.FindAll(f => f.Name == name));
                layout.BodyFields.AddRange(full.BodyFields.FindAll(f => f.Name == name));
            }
            return layout;
        }

        string Export(long activityId, CustomCsvFormat layout)
        {
            string file = Path.Combine(folder, "export.csv");
            // WriteCustomCsvFile reports success as a bool; the file is only read once it returned
            // true.
            Assert.IsTrue(CsvExport.WriteCustomCsvFile(file, activityId, layout, ImportedActivities.Culture));
            // Joining with "|" lets a whole multi-line file be compared as one string.
            return string.Join("|", File.ReadAllLines(file));
        }

        [TestMethod]
        public void ImportedActivitiesAreExportedInTheChosenLayout()
        {
            long iseries = ImportedActivities.Iseries(folder);
            // The Signal column shows 3 for this entry, without the leading zero it has in the
            // I-series log.
            Assert.AreEqual("sep=,|SerialNo,000123|Mode,Signal,Line/Sonde|Power,50,L|Radio,3,S",
                Export(iseries, Layout(LocatorFileFieldListISeries.GetFullFieldList(), "SerialNumber", "Mode", "Signal", "LineSonde")));

            long dd = ImportedActivities.DD(folder);
            Assert.AreEqual("sep=,|Model,DD Locator|Serial No,100200|Offset Time,Line/Sonde|13:30:00,L|13:30:01,S",
                Export(dd, Layout(LocatorFileFieldListDD.GetFullFieldList(), "Model", "SerialNumber", "OffsetTime", "LineSonde")));
        }
    }
}
