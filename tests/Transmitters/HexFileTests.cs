/*
 * Reads small Intel HEX files through HexFile.readFile, checks the record types, address, data and
 * extended address of a good file, and checks that a single bad checksum makes the whole read
 * fail.
 */
using System.IO;
using CalbeRel.Transmitters;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests.Transmitters
{
    [TestClass]
    public class HexFileTests
    {
        [TestMethod]
        public void GoodFileGivesItsLinesAndAddresses()
        {
            string file = Path.GetTempFileName();
            // Each checksum is the two's complement of the record's byte sum; for the data line,
            // 04+00+10+00+01+02+03+04 = 0x1E, and 0x100 - 0x1E = 0xE2.
            File.WriteAllLines(file, new[] { ":020000040001F9", ":0400100001020304E2", ":00000001FF" });
            HexFile hex = new HexFile();

            Assert.IsTrue(hex.readFile(file));
            Assert.AreEqual(3, hex.lines.Count);
            Assert.AreEqual(HexFileLine.LineType.ExAddr, hex.lines[0].type);
            HexFileLine data = hex.lines[1];
            Assert.AreEqual(HexFileLine.LineType.Data, data.type);
            CollectionAssert.AreEqual(new byte[] { 0x00, 0x10 }, data.address);
            CollectionAssert.AreEqual(new byte[] { 1, 2, 3, 4 }, data.data);
            // The extended address record before the data line (data 0001) is carried onto the
            // data line as extAddress 1.
            Assert.AreEqual((byte)1, data.extAddress);
            Assert.AreEqual(HexFileLine.LineType.Eof, hex.lines[2].type);
        }

        [TestMethod]
        public void LineWithBadChecksumRefusesTheFile()
        {
            string file = Path.GetTempFileName();
            // E3 is one more than the correct E2, so the sum check fails and readFile returns
            // false.
            File.WriteAllLines(file, new[] { ":0400100001020304E3", ":00000001FF" });

            Assert.IsFalse(new HexFile().readFile(file));
        }
    }
}
