/*
 * Drives an IseriesLocator end to end over a BluetoothLocatorManager against IseriesDevice objects
 * added to wclStandIn.Devices, then asserts on what the locator reports and on what each device
 * holds afterwards. Connect registers a device and builds the manager and locator once per test.
 * It wires handlers that record identities, file lists, saved file names and progress into this
 * class's fields, then waits for a fresh identity. Pump is the only thing that moves the exchange
 * forward, so every request in a test must be followed by a Pump whose condition those handlers
 * will eventually make true. Setup gives each test its own temporary folder, and Cleanup deletes
 * it after disconnecting and removing the devices the test added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CalbeRel.LocatorCommunications;
using CalbeRel.Locators;
using CalbeRel.LocatorUtils;
using IseriesStandIn;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using wcl;

namespace Tests.Locators
{
    /// <summary>
    /// The I-series jobs over the Bluetooth manager, joined as the program joins them: the manager is the
    /// locator's comms channel, the four handlers are registered, and getReceiveDataFromChannel()/clock()
    /// are pumped on the thread that owns the channel.
    /// </summary>
    [TestClass]
    public class IseriesLocatorTests
    {
        /// <summary>
        /// Passed both to the locator and to readCsvFileUsingCulture, so files are written and read
        /// back with one fixed culture whatever the thread culture is; one test changes the thread
        /// culture on purpose.
        /// </summary>
        private readonly CultureInfo culture = new CultureInfo("en-GB");
        /// <summary>
        /// Made the current synchronization context for the duration of the connect call, and run
        /// on every pass of Pump on the test thread.
        /// </summary>
        private readonly MessageLoop loop = new MessageLoop();
        /// <summary>
        /// Every device a test created, so Cleanup can remove each one from the shared
        /// wclStandIn.Devices list, including both devices when a test connects twice.
        /// </summary>
        private readonly List<IseriesDevice> devices = new List<IseriesDevice>();
        private readonly List<string> files = new List<string>();
        /// <summary>
        /// Each comms status is stored as its overallDownloadProgress together with files.Count at
        /// the moment it arrived, so tests can check when 100 was reported relative to the files
        /// saved.
        /// </summary>
        private readonly List<Tuple<double, int>> progress = new List<Tuple<double, int>>();
        private BluetoothLocatorManager manager;
        private IseriesLocator locator;
        private IseriesDevice device;
        private LocatorIdentity identity;
        /// <summary>
        /// Counts identity events; callers read it before an action and pump until it grows, which
        /// tells a new identity from one already received.
        /// </summary>
        private int identities;
        private FileList fileList;
        private string folder;

        [TestInitialize]
        public void Setup()
        {
            // A fresh folder per test, so files downloaded by one test can never satisfy another
            // test's expectations.
            folder = Path.Combine(Path.GetTempPath(), "iseries-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
        }

        [TestCleanup]
        public void Cleanup()
        {
            // The locator is disconnected before the manager drops the link; both stay null when a
            // test never called Connect.
            if (locator != null) locator.disconnect();
            if (manager != null) manager.DisconnectFromLocator();
            // Changed under the same lock used when the devices were added, since the list is
            // shared.
            lock (wclStandIn.Devices) devices.ForEach(d => wclStandIn.Devices.Remove(d));
            // Every file is reset to Normal attributes first, because a recursive Directory.Delete
            // fails on read-only files.
            foreach (string f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                File.SetAttributes(f, FileAttributes.Normal);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Adds a device with the given serial and model, builds and wires the manager and locator
        /// only on the first call, then searches, connects by device name and pumps until a new
        /// identity arrives. A later call after disconnecting reuses the same locator and handlers
        /// with the new device.
        /// </summary>
        private void Connect(string serial = "591556", string model = "650")
        {
            device = new IseriesDevice(serial, model);
            devices.Add(device);
            lock (wclStandIn.Devices) wclStandIn.Devices.Add(device);
            if (manager == null)
            {
                manager = new BluetoothLocatorManager();
                locator = new IseriesLocator();
                // The manager is set as the locator's comms channel before any handler is added or
                // any connection is attempted.
                locator.setCommsChannel(manager);
                locator.addReceivedIdentityEventHandler(id => { identity = id; identities++; });
                locator.addReceivedFileListEventHandler(list => fileList = list);
                locator.addReceivedFileEventHandler(name => files.Add(name));
                // files.Count is read when the status arrives, which is what
                // AssertProgressReaches100OnlyAtTheEnd checks against.
                locator.addCommsStatusEventHandler(status => progress.Add(Tuple.Create(status.overallDownloadProgress, files.Count)));
                locator.SetCulture(culture);
                // A trailing separator is appended to the folder; the save-failure test expects
                // files to land in a subfolder named after the serial number.
                locator.setFileDestination(folder + Path.DirectorySeparatorChar);
                locator.setTransferredByName("Tester");
            }
            // Discovery runs before every connect; the discovery test then finds the device in
            // manager.locatorList.
            manager.SearchForLocators();
            // The loop is current only while ConnectToLocatorByName runs, and the earlier context
            // is put back straight after, so the test thread's context is unchanged elsewhere.
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(loop);
            Assert.IsTrue(manager.ConnectToLocatorByName(device.Name));
            SynchronizationContext.SetSynchronizationContext(previous);
            // Waiting for the count to pass the value read here means a second Connect waits for
            // the new device's identity instead of returning on the first device's.
            int seen = identities;
            Pump(() => identities > seen);
        }

        /// <summary>
        /// Repeats one pass until done returns true. Each pass runs queued loop work, lets the
        /// locator read what the channel has received, then clocks it so timed steps advance; the 1
        /// ms sleep keeps the loop from spinning flat out.
        /// </summary>
        private void Pump(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                // Checked before each pass, so a condition already true costs no pass, and a
                // stalled exchange fails with this message after 10 seconds instead of hanging.
                Assert.IsTrue(watch.ElapsedMilliseconds < 10000, "no answer from the locator");
                loop.Run();
                locator.getReceiveDataFromChannel();
                locator.clock();
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// enterDownloadMode only starts the switch; the mode is reached while pumping, and the
        /// locator's file list has arrived by then, as the download-mode test reads fileList right
        /// after.
        /// </summary>
        private void EnterDownloadMode()
        {
            Assert.AreEqual(LocatorResult.Success, locator.enterDownloadMode());
            Pump(() => locator.status.mode == LocatorCommsMode.InDownloadMode);
        }

        /// <summary>
        /// fileList is cleared first so the pump waits for this search's answer and not for the
        /// list received on entering download mode; the result must be marked as a date search.
        /// </summary>
        private FileList Search(DateTime day)
        {
            fileList = null;
            Assert.AreEqual(LocatorResult.Success, locator.getFileRangeForDate(day));
            Pump(() => fileList != null);
            Assert.AreEqual(FileList.Source.DateSearchFileList, fileList.source);
            return fileList;
        }

        /// <summary>
        /// Reads a saved CSV with the fixed culture and compares it with the device's log file:
        /// file number, line count, then time, signal, hazard, depth and both coordinates per row,
        /// with coordinates converted by nmeaTodegrees and allowed to differ by 1e-7 degrees.
        /// </summary>
        private void AssertReadsBackAsLogged(string csv, IseriesLogFile logged)
        {
            IseriesFile file = new IseriesFile();
            file.readCsvFileUsingCulture(csv, culture);
            Assert.AreEqual(logged.Number, file.fileIndex);
            Assert.AreEqual(logged.Lines.Count, file.lines.Count);
            for (int i = 0; i < logged.Lines.Count; i++)
            {
                IseriesLogLine line = logged.Lines[i];
                IseriesFileLine row = file.lines[i];
                Assert.AreEqual(line.Time, row.logDateTime);
                Assert.AreEqual(line.Signal, row.signal);
                Assert.AreEqual(line.Hazard, row.hazard);
                Assert.AreEqual((double?)line.Depth, row.depth);
                Assert.AreEqual(LocatorFunctions.nmeaTodegrees(line.Latitude.Value), row.latitude.Value, 1e-7);
                Assert.AreEqual(LocatorFunctions.nmeaTodegrees(line.Longitude.Value), row.longitude.Value, 1e-7);
            }
        }

        private void AssertProgressReaches100OnlyAtTheEnd(int fileCount)
        {
            // Holds when the largest progress seen is exactly 100 and every status at or above 100
            // arrived once all fileCount files were saved; for a three-file range, a 100 reported
            // while files.Count was 2 fails.
            Assert.AreEqual(100.0, progress.Max(p => p.Item1));
            Assert.IsTrue(progress.Where(p => p.Item1 >= 100).All(p => p.Item2 == fileCount));
        }

        [TestMethod]
        public void DiscoveryFindsTheLocatorAndConnectGivesItsIdentityAndContactDetails()
        {
            Connect();

            // Discovery lists the device as ISERIES- followed by its serial, at the device's
            // address.
            Assert.IsTrue(manager.locatorList.Any(l => l.name == "ISERIES-591556" && l.address == device.Address));
            Assert.AreEqual("650", identity.modelType);
            Assert.AreEqual("591556", identity.serialNumber);
            Assert.AreEqual("3.31", identity.firmwareVersion);
            Assert.AreEqual(12, identity.calDueMonths);
            // The reported clock only has to be within two minutes of the device's Rtc, because
            // time passes between the device reading and the assertion.
            Assert.IsTrue(Math.Abs((device.Rtc - identity.dateAndTime).TotalMinutes) < 2);
            Assert.AreEqual("USER01", identity.userName);
            Assert.AreEqual("CONTAC", identity.contactName);
            Assert.AreEqual("0123456789012", identity.contactTelephone);
            Assert.AreEqual(LocatorCommsMode.Connected, locator.status.mode);
        }

        [TestMethod]
        public void DateTimeAndOwnerReachTheLocatorInItsForm()
        {
            Connect();

            // The date is sent as day, month, two-digit year and the time as hours, minutes,
            // seconds: "131226" and "154130" become 13 December 2026 at 15:41:30 on the device.
            Assert.AreEqual(LocatorResult.Success, locator.setDate("131226"));
            Assert.AreEqual(LocatorResult.Success, locator.setTime("154130"));
            Assert.AreEqual(LocatorResult.Success, locator.setContactName("OWNER NAME"));
            Assert.AreEqual(LocatorResult.Success, locator.setUserId("AB"));
            Assert.AreEqual(LocatorResult.Success, locator.setTelephone("0123456789"));

            Assert.AreEqual("13/12/26 15:41", device.Rtc.ToString("dd/MM/yy HH:mm", CultureInfo.InvariantCulture));
            // The device holds fixed-width fields padded with spaces: contact and user id are six
            // characters, so "OWNER NAME" is cut to "OWNER ", and the telephone is fourteen.
            Assert.AreEqual("OWNER ", device.Contact);
            Assert.AreEqual("AB    ", device.User);
            Assert.AreEqual("0123456789    ", device.Telephone);
            // The identity that follows the settings reports 13 December 2026 15:41 with the
            // seconds at zero, even though 30 seconds were sent.
            int seen = identities;
            Pump(() => identities > seen);
            Assert.AreEqual(new DateTime(2026, 12, 13, 15, 41, 0), identity.dateAndTime);
        }

        [TestMethod]
        public void DownloadModeGivesTheFileListAndADateSearchFindsTheFilesOfADay()
        {
            Connect();
            // Files 8 and 9, dated 2 February 2009, are added next to the device's existing files
            // and are reported as the old range 8-9, beside the new range 1-5.
            device.AddFile(8, new DateTime(2009, 2, 2), 2);
            device.AddFile(9, new DateTime(2009, 2, 2), 3);

            EnterDownloadMode();
            Assert.AreEqual(FileList.Source.LocatorFileList, fileList.source);
            // Ranges are compared as one string, new start-end then old start-end, so a failure
            // shows all four numbers at once.
            Assert.AreEqual("1-5 8-9", string.Format("{0}-{1} {2}-{3}", fileList.newFileStart, fileList.newFileEnd, fileList.oldFileStart, fileList.oldFileEnd));

            // A search matches by day whatever the time: 15 March at 10:00 finds new files 2-4, 2
            // February finds only old files 8-9, and 10 March finds nothing, giving 0-0 in both
            // ranges.
            FileList day = Search(new DateTime(2009, 3, 15, 10, 0, 0));
            Assert.AreEqual("2-4 0-0", string.Format("{0}-{1} {2}-{3}", day.newFileStart, day.newFileEnd, day.oldFileStart, day.oldFileEnd));
            day = Search(new DateTime(2009, 2, 2));
            Assert.AreEqual("0-0 8-9", string.Format("{0}-{1} {2}-{3}", day.newFileStart, day.newFileEnd, day.oldFileStart, day.oldFileEnd));
            day = Search(new DateTime(2009, 3, 10));
            Assert.AreEqual("0-0 0-0", string.Format("{0}-{1} {2}-{3}", day.newFileStart, day.newFileEnd, day.oldFileStart, day.oldFileEnd));
        }

        [TestMethod]
        public void ADateSearchWithNoNewFilesSearchesTheOldOnes()
        {
            Connect();
            // With the device's existing files cleared, only files 8 and 9 remain, so the search
            // has to find them in the old range.
            device.Files.Clear();
            device.AddFile(8, new DateTime(2009, 2, 2), 2);
            device.AddFile(9, new DateTime(2009, 2, 2), 3);
            EnterDownloadMode();

            FileList day = Search(new DateTime(2009, 2, 2));
            Assert.AreEqual("0-0 8-9", string.Format("{0}-{1} {2}-{3}", day.newFileStart, day.newFileEnd, day.oldFileStart, day.oldFileEnd));
        }

        [TestMethod]
        public void RangeDownloadWritesCsvFilesThatReadBackAsTheLogLines()
        {
            Connect();
            EnterDownloadMode();

            // Files 2 to 4 arrive as files[0] to files[2], and the test pairs file n with
            // device.Files[n - 1].
            Assert.AreEqual(LocatorResult.Success, locator.getRangeOfFiles(2, 4));
            Pump(() => files.Count == 3);

            // Saved names are sn, the serial, f and a three-digit file number, then the day the
            // file was logged: file 2 is from 15 March 2009.
            StringAssert.EndsWith(files[0], "sn591556_f002_150309.CSV");
            for (int i = 0; i < 3; i++)
                AssertReadsBackAsLogged(files[i], device.Files[i + 1]);
            AssertProgressReaches100OnlyAtTheEnd(3);
            // The header of the last file, number 4, holds the serial, file index, model, the
            // device's user and the name given to setTransferredByName.
            IseriesFile header = new IseriesFile();
            Assert.IsTrue(header.readCsvFileHeader(files[2]));
            Assert.AreEqual("591556 4 650 USER01 Tester", string.Join(" ", header.serialNumber, header.fileIndex, header.model, header.userID, header.transferredBy));
        }

        [TestMethod]
        public void LegacyCsvFilesReadBackUnderACommaDecimalCulture()
        {
            // de-DE uses a comma as its decimal separator; the previous culture is restored in
            // finally so later tests on this thread are unaffected.
            CultureInfo previous = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Connect();
                // Set before download mode is entered; the file saved afterwards must begin with a
                // sep=, line.
                locator.ImportLegacyCSV = true;
                EnterDownloadMode();
                locator.getRangeOfFiles(1, 1);
                Pump(() => files.Count == 1);

                StringAssert.StartsWith(File.ReadAllText(files[0]), "sep=," + Environment.NewLine);
                IseriesFile file = new IseriesFile();
                // readCsvFile takes no culture and runs under de-DE here, yet the coordinates must
                // still read back within 1e-7 degrees.
                Assert.IsTrue(file.readCsvFile(files[0]));
                IseriesLogLine logged = device.Files[0].Lines[0];
                Assert.AreEqual(LocatorFunctions.nmeaTodegrees(logged.Latitude.Value), file.lines[0].latitude.Value, 1e-7);
                Assert.AreEqual(LocatorFunctions.nmeaTodegrees(logged.Longitude.Value), file.lines[0].longitude.Value, 1e-7);

                // Changing the depth and writing a copy checks that a decimal value survives a
                // write and a read under the same comma-decimal culture.
                file.lines[0].depth = 1.5;
                string copy = Path.Combine(folder, "copy.CSV");
                file.writeCsvFile(copy);
                IseriesFile reread = new IseriesFile();
                Assert.IsTrue(reread.readCsvFile(copy));
                Assert.AreEqual(1.5, reread.lines[0].depth);
                Assert.AreEqual(file.lines[0].latitude.Value, reread.lines[0].latitude.Value, 1e-7);

                // Both readers must return false for a path that does not exist.
                Assert.IsFalse(new IseriesFile().readCsvFile(Path.Combine(folder, "missing.CSV")));
                Assert.IsFalse(new IseriesFile().readCsvFileUsingCulture(Path.Combine(folder, "missing.CSV"), culture));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        [TestMethod]
        public void AFileThatCannotBeSavedIsNotReportedAsReceived()
        {
            Connect();
            EnterDownloadMode();
            // A directory sits exactly where file 2's CSV would be written, so saving that file
            // fails. The pump therefore waits for progress to reach 100 instead of a file count,
            // and only file 3 may be reported.
            Directory.CreateDirectory(Path.Combine(folder, "591556", "sn591556_f002_150309.CSV"));

            locator.getRangeOfFiles(2, 3);
            Pump(() => progress.Any(p => p.Item1 >= 100));

            Assert.AreEqual(1, files.Count);
            StringAssert.Contains(files[0], "sn591556_f003_");
        }

        [TestMethod]
        public void AFinishedDownloadLeavesDownloadModeReadyForTheNextDownloadAndADateSearch()
        {
            Connect();
            EnterDownloadMode();
            Assert.AreEqual(LocatorResult.Success, locator.getRangeOfFiles(2, 3));
            Pump(() => files.Count == 2);

            // After a finished download the locator returns to download mode, which is awaited
            // before the next request. File 5 is then saved with its 20 March 2009 date, and a
            // search on that day finds 5-5.
            Pump(() => locator.status.mode == LocatorCommsMode.InDownloadMode);
            Assert.AreEqual(LocatorResult.Success, locator.getRangeOfFiles(5, 5));
            Pump(() => files.Count == 3);
            StringAssert.EndsWith(files[2], "sn591556_f005_200309.CSV");
            Pump(() => locator.status.mode == LocatorCommsMode.InDownloadMode);
            FileList day = Search(new DateTime(2009, 3, 20));
            Assert.AreEqual("5-5 0-0", string.Format("{0}-{1} {2}-{3}", day.newFileStart, day.newFileEnd, day.oldFileStart, day.oldFileEnd));
        }

        [TestMethod]
        public void AllDownloadWritesEveryFileAndProgressReaches100OnlyAtTheEnd()
        {
            Connect();
            EnterDownloadMode();

            // All five files are saved in order, each one matching device.Files at the same index.
            Assert.AreEqual(LocatorResult.Success, locator.getAllFiles());
            Pump(() => files.Count == 5);

            for (int i = 0; i < 5; i++)
                AssertReadsBackAsLogged(files[i], device.Files[i]);
            AssertProgressReaches100OnlyAtTheEnd(5);
        }

        [TestMethod]
        public void AbortReturnsTheLocatorToContinuousStrings()
        {
            Connect();
            EnterDownloadMode();
            locator.getAllFiles();
            // The abort is sent once the first file is saved and the rest are still pending.
            Pump(() => files.Count == 1);

            // downloadComplete is already set when abortDownload returns. A new identity then
            // arrives, the device is back in continuous mode, the locator is Connected and no
            // further file has been saved.
            Assert.AreEqual(LocatorResult.Success, locator.abortDownload());

            Assert.IsTrue(locator.status.downloadComplete);
            int seen = identities;
            Pump(() => identities > seen);
            Assert.IsTrue(device.Continuous);
            Assert.AreEqual(LocatorCommsMode.Connected, locator.status.mode);
            Assert.AreEqual(1, files.Count);
        }

        [TestMethod]
        public void KmlOfADownloadedFileHoldsItsGpsPoints()
        {
            Connect();
            EnterDownloadMode();
            locator.getRangeOfFiles(1, 1);
            Pump(() => files.Count == 1);
            IseriesFile file = new IseriesFile();
            file.readCsvFileUsingCulture(files[0], culture);

            string kml = Path.Combine(folder, "f1.kml");
            Assert.AreEqual(ExportResult.Ok, file.writeKmlFile(kml));

            // Each coordinates element is expected to hold exactly two values, longitude first,
            // with one element per logged line.
            MatchCollection points = Regex.Matches(File.ReadAllText(kml), "<coordinates>(.*),(.*)</coordinates>");
            List<IseriesLogLine> logged = device.Files[0].Lines;
            Assert.AreEqual(logged.Count, points.Count);
            for (int i = 0; i < logged.Count; i++)
            {
                Assert.AreEqual(LocatorFunctions.nmeaTodegrees(logged[i].Longitude.Value), double.Parse(points[i].Groups[1].Value, CultureInfo.InvariantCulture), 1e-7);
                Assert.AreEqual(LocatorFunctions.nmeaTodegrees(logged[i].Latitude.Value), double.Parse(points[i].Groups[2].Value, CultureInfo.InvariantCulture), 1e-7);
            }
        }

        [TestMethod]
        public void FourDigitFileNumbersHoldOnlyWhileA7xxLocatorIsConnected()
        {
            // A model 750 locator gets four-digit file numbers, as in f0005. After switching to
            // the 650 on the same locator object, download mode reports new files 1-5 and no old
            // range.
            Connect("702101", "750");
            EnterDownloadMode();
            Assert.AreEqual(5, fileList.newFileEnd);
            locator.getRangeOfFiles(5, 5);
            Pump(() => files.Count == 1);
            StringAssert.EndsWith(files[0], "sn702101_f0005_200309.CSV");

            // Both disconnects come before the next Connect, which reuses the existing manager and
            // locator.
            locator.disconnect();
            manager.DisconnectFromLocator();
            Connect("591556", "650");
            EnterDownloadMode();

            Assert.AreEqual("1-5 0-0", string.Format("{0}-{1} {2}-{3}", fileList.newFileStart, fileList.newFileEnd, fileList.oldFileStart, fileList.oldFileEnd));
        }
    }
}
