/*
 * Tests the PIC AN1310 bootloader host against a simulated chip. Join connects the host's output
 * to the simulator, optionally through a wire function that alters each frame, and sends the
 * simulator's replies straight back; it also counts frames sent and collects feedback under a
 * lock. Transfer builds Intel-HEX lines with Record, parses them through a temp file, and retries
 * transferFirmware until the host accepts, then waits for the first frame. Tests poll with
 * WaitUntil for completion or errors and then inspect the simulated flash. Every test uses the one
 * shared host and re-joins it first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CalbeRel.Transmitters;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TransmitterDevices;

namespace Tests.Transmitters
{
    [TestClass]
    public class PicAn1310Tests
    {
        // PicAn1310's worker never stops, so the tests share one (it goes back to Idle after each run).
        private static PicAn1310 shared;
        /// <summary>
        /// Replaced by each Join, so flash assertions always read the chip of the running test.
        /// </summary>
        private An1310Bootloader device;
        /// <summary>
        /// Incremented with Interlocked from the output handler so concurrent increments are not
        /// lost; Transfer compares it with a snapshot.
        /// </summary>
        private int framesSent;
        /// <summary>
        /// MSTest creates a new instance for each test, so this list starts empty each time even
        /// though the host is shared.
        /// </summary>
        private readonly List<Feedback> feedback = new List<Feedback>();

        [ClassInitialize]
        public static void CreateBootLoader(TestContext context)
        {
            shared = new PicAn1310();
        }

        /// <summary>
        /// Evaluates the condition before any sleep, so one that already holds returns true at
        /// once. The condition may have side effects: Transfer passes transferFirmware itself,
        /// which is called again every 5 ms until it returns true or the limit passes.
        /// </summary>
        internal static bool WaitUntil(Func<bool> condition, int milliseconds = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>Joins the bootloader to a stand-in chip; wire may alter what reaches the chip.</summary>
        private void Join(PicAn1310 bootLoader, An1310Bootloader.Chip chip, Func<byte[], byte[]> wire = null)
        {
            device = new An1310Bootloader(chip);
            // The wire alters only host-to-chip frames. The count rises before delivery, so
            // Transfer sees the frame even when the chip ignores it.
            bootLoader.DataOutputEventHandler = data => { Interlocked.Increment(ref framesSent); device.dataInputCallback(wire == null ? data : wire(data)); };
            device.DataOutputEventHandler = bootLoader.dataInputCallback;
            // Replaces the handler of the previous test, so the shared host reports only into this
            // instance's list.
            bootLoader.FeedbackEventHandler = f => { lock (feedback) feedback.Add(f); };
        }

        /// <summary>
        /// Starts the transfer once the bootloader is Idle (before that it refuses), then waits until it sends.
        /// </summary>
        private void Transfer(PicAn1310 bootLoader, string[] hexLines, bool writeConfig)
        {
            // HexFile.readFile takes a path, so the lines go through a temp file, which is deleted
            // once parsed.
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, hexLines);
            HexFile hex = new HexFile();
            Assert.IsTrue(hex.readFile(file));
            File.Delete(file);
            // Snapshot taken before starting, so only frames from this transfer satisfy the second
            // wait.
            int sent = framesSent;
            Assert.IsTrue(WaitUntil(() => bootLoader.transferFirmware(hex, writeConfig)), "bootloader never idle");
            Assert.IsTrue(WaitUntil(() => framesSent > sent), "transfer never started");
        }

        private void WaitForUpgradeComplete()
        {
            Assert.IsTrue(WaitUntil(() => { lock (feedback) return feedback.Any(f => f.type == Feedback.Type.Control && f.message == "UPGRADE_COMPLETE"); }));
        }

        private List<string> Messages(Feedback.Type type)
        {
            lock (feedback) return feedback.Where(f => f.type == type).Select(f => f.message).ToList();
        }

        /// <summary>One Intel-HEX record with its checksum.</summary>
        private static string Record(int address, int type, params byte[] data)
        {
            // Sums the byte count, both address bytes and the type, then the data bytes, modulo
            // 256; the negation gives the two's-complement checksum. For example, Record(0, 1)
            // sums to 1, and (byte)-1 is 0xFF, giving ":00000001FF".
            byte sum = (byte)(data.Length + (address >> 8) + address + type);
            string line = ":" + data.Length.ToString("X2") + address.ToString("X4") + type.ToString("X2");
            foreach (byte b in data)
            {
                line += b.ToString("X2");
                sum += b;
            }
            return line + ((byte)-sum).ToString("X2");
        }

        /// <summary>
        /// Counts up from first and wraps past 0xFF, so Bytes(0x10, 16) is 0x10 through 0x1F.
        /// </summary>
        private static byte[] Bytes(int first, int count)
        {
            return Enumerable.Range(first, count).Select(i => (byte)i).ToArray();
        }

        [DataTestMethod]
        [DataRow(An1310Bootloader.Chip.PIC18F4480, false)]
        [DataRow(An1310Bootloader.Chip.PIC18F4680, true)]
        public void UpgradeWritesTheHexFileIntoTheFlash(An1310Bootloader.Chip chip, bool writeConfig)
        {
            Join(shared, chip);
            // second spans 0x318 to 0x327, across the 0x320 boundary.
            byte[] first = Bytes(0x10, 16), second = Bytes(0x40, 16);

            Transfer(shared, new[]
            {
                Record(0, 4, 0x00, 0x00),
                Record(0x0000, 0, 0x12, 0x34),      // boot area: left alone
                Record(0x0300, 0, first),
                Record(0x0318, 0, second),          // crosses a 32-byte write block
                Record(0, 4, 0x00, 0x30),
                Record(0x0001, 0, 0x1E),            // config byte 0x300001
                Record(0, 1),
            }, writeConfig);

            WaitForUpgradeComplete();
            Assert.AreEqual(0, Messages(Feedback.Type.Error).Count, string.Join("; ", Messages(Feedback.Type.Error)));
            Assert.IsTrue(Messages(Feedback.Type.Information).Any(m => m.StartsWith("Device = " + chip)));
            CollectionAssert.AreEqual(first, device.Flash.Skip(0x300).Take(16).ToArray());
            CollectionAssert.AreEqual(second, device.Flash.Skip(0x318).Take(16).ToArray());
            Assert.AreEqual(0xFF, device.Flash[0x0000]);
            // The type-4 record sets the upper address to 0x0030, so offset 0x0001 lands at
            // 0x300001; it is written only when writeConfig is true, and the rows cover both
            // cases.
            Assert.AreEqual(writeConfig ? 0x1E : 0xFF, device.Read(0x300001));
            Assert.IsTrue(device.ApplicationRunning);
            lock (feedback) Assert.IsTrue(feedback.First(f => f.message == "Written").progressPercent > 0);
        }

        [TestMethod]
        public void VerifyReportsEveryLineTheFlashDoesNotHold()
        {
            Join(shared, An1310Bootloader.Chip.PIC18F4480);

            // the two writes to 0x300 are ANDed by the flash, so it holds neither
            Transfer(shared, new[]
            {
                Record(0, 4, 0x00, 0x00),
                Record(0x0300, 0, 0x0F),
                Record(0x0300, 0, 0xF0),
                Record(0x0340, 0, 0x12),
                Record(0, 1),
            }, false);

            WaitForUpgradeComplete();
            CollectionAssert.AreEqual(new[] { "Verification Failed at line 2", "Verification Failed at line 3" }, Messages(Feedback.Type.Error));
            Assert.AreEqual(0x12, device.Flash[0x340]);
        }

        [TestMethod]
        public void Crc16IsTheCcittCrcTheBootloaderChecks()
        {
            Crc16 crc = new Crc16();
            foreach (byte b in Encoding.ASCII.GetBytes("123456789"))
                crc.add(b);

            // 0x31C3 is the check value of CRC-16 with polynomial 0x1021 and start value 0 over
            // ASCII "123456789"; msb and lsb are joined into one 16-bit number.
            Assert.AreEqual(0x31C3, crc.msb() << 8 | crc.lsb());
        }

        [TestMethod]
        public void DeviceIdReplyTimeoutFinishesTheTransfer()
        {
            PicAn1310 bootLoader = shared;
            // A short timeout lets the test finish quickly; it is set back to 3000 at the end
            // because the host is shared.
            bootLoader.setReplyTimeout(300);
            // line noise on every read command, so the chip sees a bad CRC and stays silent
            Join(bootLoader, An1310Bootloader.Chip.PIC18F4480, data =>
            {
                // Cloned so the host's own buffer is left unchanged; only frames whose first byte
                // is 0x01 get bit 0x40 of their second byte flipped.
                byte[] copy = (byte[])data.Clone();
                if (copy[0] == 0x01)
                    copy[1] ^= 0x40;
                return copy;
            });

            Transfer(bootLoader, new[] { Record(0x0300, 0, 0x01), Record(0, 1) }, false);

            Assert.IsTrue(WaitUntil(bootLoader.isFinished));
            CollectionAssert.Contains(Messages(Feedback.Type.Error), "Timeout waiting for etx in state_GetDeviceID");
            // The timeout ends the transfer without the completion signal.
            Assert.IsFalse(Messages(Feedback.Type.Control).Contains("UPGRADE_COMPLETE"));
            bootLoader.setReplyTimeout(3000);
        }
    }
}
