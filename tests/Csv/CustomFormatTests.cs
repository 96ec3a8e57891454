/*
 * Saves, lists, reads back and deletes one custom CSV layout, one shield format and one Bluetooth
 * format. Each store class is pointed at a fresh temporary folder through its static SetFormatPath
 * before use. After saving under a name, each test expects the listing to hold exactly that name.
 * It reads the format into a new object, compares it with what was saved, deletes it and expects
 * an empty listing.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Selmedex.BluetoothFormatEditor;
using Selmedex.Csv;
using Selmedex.CsvExporting;
using Selmedex.ShieldEditor;

namespace Tests.Csv
{
    [TestClass]
    public class CustomFormatTests
    {
        string folder;

        /// <summary>
        /// The folder is kept in a field so that RemoveFolder deletes the folder of the test that
        /// just ran.
        /// </summary>
        string NewFolder()
        {
            folder = Path.Combine(Path.GetTempPath(), "formats-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [TestCleanup]
        public void RemoveFolder()
        {
            // Removes everything the test saved, recursively.
            Directory.Delete(folder, true);
        }

        [TestMethod]
        public void CsvLayoutIsSavedListedReadBackAndDeleted()
        {
            CustomCsv.SetFormatPath(NewFolder());
            CustomCsvFormat full = LocatorFileFieldListDD.GetFullFieldList();
            CustomCsvFormat layout = new CustomCsvFormat() { Model = "DD" };
            // Find returns the first field of that name in the full DD list.
            layout.HeaderFields.Add(full.HeaderFields.Find(f => f.Name == "SerialNumber"));
            layout.BodyFields.Add(full.BodyFields.Find(f => f.Name == "Date"));
            layout.BodyFields.Add(full.BodyFields.Find(f => f.Name == "LineSonde"));

            Assert.AreEqual(CustomCsv.Result.Ok, CustomCsv.WriteCustomCsvFormat("dd layout", layout));
            CollectionAssert.AreEqual(new[] { "dd layout" }, CustomCsv.GetCustomCsvFormats());

            CustomCsvFormat read = new CustomCsvFormat();
            Assert.AreEqual(CustomCsv.Result.Ok, CustomCsv.ReadCustomCsvFormat("dd layout", read));
            Assert.AreEqual("DD", read.Model);
            // CollectionAssert compares the fields pairwise and in order, so a layout read back
            // with fields reordered fails.
            CollectionAssert.AreEqual(layout.HeaderFields, read.HeaderFields);
            CollectionAssert.AreEqual(layout.BodyFields, read.BodyFields);

            CustomCsv.DeleteCustomCsvFormat("dd layout");
            Assert.AreEqual(0, CustomCsv.GetCustomCsvFormats().Length);
        }

        [TestMethod]
        public void ShieldFormatIsSavedListedReadBackAndDeleted()
        {
            CustomShield.SetFormatPath(NewFolder());
            CustomShieldFormat format = new CustomShieldFormat() { Separator = ";" };
            // Index 1 of the full shield list is the calibration date field, as the expected
            // read-back below shows.
            format.Fields.Add(ShieldFieldList.GetFullFieldList().Fields[1]);

            Assert.AreEqual(CustomShield.Result.Ok, CustomShield.WriteCustomCsvFormat("cal only", format));
            CollectionAssert.AreEqual(new[] { "cal only" }, CustomShield.GetCustomShieldFormats());

            CustomShieldFormat read = new CustomShieldFormat();
            Assert.AreEqual(CustomShield.Result.Ok, CustomShield.ReadCustomShieldFormat("cal only", read));
            Assert.AreEqual(";", read.Separator);
            // The read-back field compares equal to one built from its code and title, so those
            // two values survive the save.
            CollectionAssert.AreEqual(new[] { new CustomShieldField("CAL", "Calibration Date") }, read.Fields);

            CustomShield.DeleteCustomCsvFormat("cal only");
            Assert.AreEqual(0, CustomShield.GetCustomShieldFormats().Length);
        }

        [TestMethod]
        public void BluetoothFormatIsSavedReadBackAsTheLocatorStringAndDeleted()
        {
            CustomBluetooth.SetFormatPath(NewFolder());
            CustomBluetoothFormat full = BluetoothFieldList.GetFullFieldList();
            CustomBluetoothFormat format = new CustomBluetoothFormat() { Separator = "|" };
            format.Fields.Add(full.Fields[1]);
            format.Fields.Add(full.Fields[11]);
            // Fields are added in the order 1, 11, 0, and the saved format keeps that order.
            format.Fields.Add(full.Fields[0]);

            Assert.AreEqual(CustomBluetooth.Result.Ok, CustomBluetooth.WriteCustomCsvFormat("depth", format));
            CollectionAssert.AreEqual(new[] { "depth" }, CustomBluetooth.GetCustomBluetoothFormats());

            CustomBluetoothFormat read = new CustomBluetoothFormat();
            Assert.AreEqual(CustomBluetooth.Result.Ok, CustomBluetooth.ReadCustomBluetoothFormat("depth", read));
            // The locator string is the field codes joined with the format's separator; the three
            // fields here give "SN|DP|DV".
            Assert.AreEqual("SN|DP|DV", read.ConvertToLocatorFormatString());

            CustomBluetooth.DeleteCustomCsvFormat("depth");
            // After deletion the listing is empty, not null.
            Assert.AreEqual(0, CustomBluetooth.GetCustomBluetoothFormats().Length);
        }
    }
}
