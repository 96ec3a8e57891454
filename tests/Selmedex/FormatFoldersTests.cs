/*
 * Points the three custom-format stores at a new data folder through
 * CombinedViewModel.SetFormatFolders, writes one format to each store, and checks that each store
 * lists only the name written to it. If one store listed another store's format, the collection
 * check would fail. The folder is deleted at the end whether or not the checks pass.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Selmedex.BluetoothFormatEditor;
using Selmedex.CsvExporting;
using Selmedex.ShieldEditor;
using Selmedex.ViewModels;

namespace Tests.SelmedexShell
{
    [TestClass]
    public class FormatFoldersTests
    {
        [TestMethod]
        public void EachFormatStoreListsOnlyItsOwnFormats()
        {
            string dataFolder = Path.Combine(Path.GetTempPath(), "data-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The folders have to be set before any write, or the writes go wherever the
                // stores pointed before.
                CombinedViewModel.SetFormatFolders(dataFolder);

                Assert.AreEqual(CustomCsv.Result.Ok, CustomCsv.WriteCustomCsvFormat("layout", new CustomCsvFormat()));
                Assert.AreEqual(CustomShield.Result.Ok, CustomShield.WriteCustomCsvFormat("shield", new CustomShieldFormat()));
                Assert.AreEqual(CustomBluetooth.Result.Ok, CustomBluetooth.WriteCustomCsvFormat("output", new CustomBluetoothFormat()));

                // Each list must hold exactly one name; a format picked up from another store
                // would add a second.
                CollectionAssert.AreEqual(new[] { "layout" }, CustomCsv.GetCustomCsvFormats());
                CollectionAssert.AreEqual(new[] { "shield" }, CustomShield.GetCustomShieldFormats());
                CollectionAssert.AreEqual(new[] { "output" }, CustomBluetooth.GetCustomBluetoothFormats());
            }
            finally
            {
                Directory.Delete(dataFolder, true);
            }
        }
    }
}
