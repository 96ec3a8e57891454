// Stand-in for an I-series cable locator reached over Bluetooth (serial port profile); the locator is
// hardware and not here. It answers the commands CalbeRel.Locators.IseriesLocator sends (raw ASCII, no
// terminator, one command per write) from its own state: clock, owner details and a log memory of a few
// files. Outside download mode it streams continuous strings (BT1 and BT2 in turn) unasked; "ExitlogFile"
// stops them and gives the file list, "Index"/"All" and "Main" send Head and T lines, "Exit" resumes them.
// 7xx models count files with four digits. It joins the wcl stand-in through wclStandIn.Devices.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

namespace IseriesStandIn
{
    public class IseriesDevice : wcl.IwclStandInDevice
    {
        // Model names in the order of the model digit of the Common reply
        private static readonly string[] models = { "600", "650", "600xf", "650xf", "700", "750", "700xf", "750xf" };
        private const int RECORD_BYTES = 32;
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        private TimeSpan rtcOffset = TimeSpan.Zero;
        private readonly Stopwatch sinceSent = Stopwatch.StartNew();
        private bool sendBt2;
        private readonly Queue<int> transfer = new Queue<int>();
        private IseriesLogFile current;
        // Commands may be written from another thread than the one collecting the unasked output
        private readonly object sync = new object();

        public IseriesDevice(string serial, string model)
        {
            Serial = serial;
            Model = model;
            Address = "00:80:25:" + serial.Substring(0, 2) + ":" + serial.Substring(2, 2) + ":" + serial.Substring(4, 2);
            CalDue = Rtc.Date.AddMonths(12);
            // Its own log memory: the newest files, numbered from 1, in date order
            AddFile(1, new DateTime(2009, 3, 1), 3);
            AddFile(2, new DateTime(2009, 3, 15), 4);
            AddFile(3, new DateTime(2009, 3, 15), 2);
            AddFile(4, new DateTime(2009, 3, 15), 5);
            AddFile(5, new DateTime(2009, 3, 20), 3);
        }

        public string Name { get { return "ISERIES-" + Serial; } }
        public string Address { get; private set; }
        public string Serial { get; private set; }
        public string Model { get; private set; }
        public string Firmware { get; set; } = "3.31";
        public string User { get; private set; } = "USER01";
        public string Contact { get; private set; } = "CONTAC";
        public string Telephone { get; private set; } = "01234567890123";
        public DateTime CalDue { get; private set; }
        public int Battery { get; set; } = 7;
        public char Mode { get; set; } = 'A';
        public int Signal { get; set; } = 45;
        public char Unit { get; set; } = 'M';
        public int Depth { get; set; } = 15;
        public int ContinuousPeriodMsec { get; set; } = 100;
        /// <summary>False while in download mode.</summary>
        public bool Continuous { get; private set; } = true;
        public List<IseriesLogFile> Files { get; } = new List<IseriesLogFile>();

        public DateTime Rtc { get { return DateTime.Now + rtcOffset; } }

        private bool fourDigits { get { return Model.StartsWith("7"); } }

        private int calDueMonths
        {
            get { return Math.Max(0, Math.Min(99, (CalDue.Year - Rtc.Year) * 12 + CalDue.Month - Rtc.Month)); }
        }

        /// <summary>Logs a file of the given number of readings, walking north-east from a point per file.</summary>
        public IseriesLogFile AddFile(int number, DateTime date, int readings)
        {
            IseriesLogFile file = new IseriesLogFile { Number = number, Date = date.Date };
            for (int i = 0; i < readings; i++)
            {
                file.Lines.Add(new IseriesLogLine
                {
                    Time = date.Date.AddHours(9).AddMinutes(number).AddSeconds(17 * i),
                    CalDue = calDueMonths,
                    Est = (i % 2 == 0) ? '7' : '0',
                    Battery = Battery,
                    Mode = "0123456"[(number + i) % 7],
                    Signal = 40 + i,
                    Hazard = i == 1,
                    Unit = Unit,
                    LineSonde = (i % 3 == 2) ? 'S' : 'L',
                    Depth = (i == 3) ? (int?)null : 10 + 3 * i,
                    Latitude = 5130.1234 + number * 0.01 + i * 0.0011,
                    Longitude = -12.5 + number * 0.01 + i * 0.0017
                });
            }
            Files.Add(file);
            return file;
        }

        public byte[] Receive(byte[] data)
        {
            lock (sync) return Encoding.ASCII.GetBytes(answer(Encoding.ASCII.GetString(data)));
        }

        private string answer(string cmd)
        {
            // A command holds back the next continuous string for a period
            sinceSent.Restart();
            string reply = "";

            if (cmd == "ExitlogFile")
            {
                Continuous = false;
                reply = fileList();
            }
            else if (cmd == "Exit")
            {
                Continuous = true;
                transfer.Clear();
                current = null;
            }
            else if (Continuous)
            {
                reply = setting(cmd);
            }
            else if (cmd == "Common")
            {
                reply = string.Format(inv, "SN{0} SW{1}{2}CD{3:00}UM{4}\r\n", Serial.PadRight(6), Firmware.PadRight(4).Substring(0, 4),
                    Array.IndexOf(models, Model), calDueMonths, Unit);
            }
            else if (cmd == "All")
            {
                // Oldest first: the old block, then the new block
                int newEnd = newBlockEnd();
                foreach (IseriesLogFile f in Files.Where(f => f.Number > newEnd).OrderBy(f => f.Number)
                    .Concat(Files.Where(f => f.Number <= newEnd).OrderBy(f => f.Number)))
                    transfer.Enqueue(f.Number);
                reply = nextHead();
            }
            else if (cmd.StartsWith("Index"))
            {
                int half = (cmd.Length - 5) / 2;
                int first, last;
                if (int.TryParse(cmd.Substring(5, half), out first) && int.TryParse(cmd.Substring(5 + half), out last))
                {
                    transfer.Clear();
                    for (int n = first; n <= last; n++)
                        if (find(n) != null) transfer.Enqueue(n);
                }
                reply = nextHead();
            }
            else if (cmd == "Main" && current != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (IseriesLogLine line in current.Lines) sb.Append(line.ToTLine());
                // The next file of the transfer follows unasked
                sb.Append(nextHead());
                reply = sb.ToString();
            }
            return reply;
        }

        public byte[] Transmit()
        {
            lock (sync) return Encoding.ASCII.GetBytes(continuousString());
        }

        private string continuousString()
        {
            if (!Continuous || sinceSent.ElapsedMilliseconds < ContinuousPeriodMsec)
                return "";
            sinceSent.Restart();
            DateTime rtc = Rtc;
            string model = Model.Substring(0, 3);
            string sw = Firmware.PadRight(4).Substring(0, 4);
            string s;
            if (sendBt2)
                s = string.Format(inv, "DP{0:0000}UM{1}MO{2}SS{3:00}MD{4}SN{5}CD{6:00}BT{7}ES0SW{8}DT{9:dd/MM/yy}TM{9:HH:mm}\r\n",
                    Depth, Unit, Mode, Signal, model, Serial, calDueMonths, Battery, sw, rtc);
            else
                s = string.Format(inv, "MD{0}SN{1}SW{2}TM{3:HH:mm}DT{3:dd/MM/yy}CD{4:00}ES0BT{5}MO{6}SS{7:00}UM{8}DP{9:000}\r\n",
                    model, Serial, sw, rtc, calDueMonths, Battery, Mode, Signal, Unit, Depth);
            sendBt2 = !sendBt2;
            return s;
        }

        // d date ddMMyy, t time HHmm, s serial, c calibration due ddMMyy, i user, m contact, p telephone;
        // rxyz asks for the contact details
        private string setting(string cmd)
        {
            if (cmd == "rxyz")
                return "i" + User + ">m" + Contact + ">p" + Telephone.Substring(0, 13);
            if (cmd.Length < 2)
                return "";
            string value = cmd.Substring(1);
            DateTime when;
            switch (cmd[0])
            {
                case 'd':
                    if (DateTime.TryParseExact(value, "ddMMyy", inv, DateTimeStyles.None, out when))
                        rtcOffset = when.Add(Rtc.TimeOfDay) - DateTime.Now;
                    break;
                case 't':
                    if (DateTime.TryParseExact(value, "HHmm", inv, DateTimeStyles.None, out when))
                        rtcOffset = Rtc.Date.Add(when.TimeOfDay) - DateTime.Now;
                    break;
                case 'c':
                    if (DateTime.TryParseExact(value, "ddMMyy", inv, DateTimeStyles.None, out when))
                        CalDue = when;
                    break;
                case 's':
                    Serial = value;
                    break;
                case 'i':
                    User = value;
                    break;
                case 'm':
                    Contact = value;
                    break;
                case 'p':
                    Telephone = value;
                    break;
            }
            return "";
        }

        private IseriesLogFile find(int number)
        {
            return Files.FirstOrDefault(f => f.Number == number);
        }

        // New files run from 1 without a gap; the old block is whatever lies after the gap
        private int newBlockEnd()
        {
            int end = 0;
            while (find(end + 1) != null) end++;
            return end;
        }

        private string fileList()
        {
            int newEnd = newBlockEnd();
            int[] old = Files.Where(f => f.Number > newEnd).Select(f => f.Number).ToArray();
            int oldStart = old.Length > 0 ? old.Min() : 0;
            int oldEnd = old.Length > 0 ? old.Max() : 0;
            return string.Format(inv, fourDigits ? "File{0:0000} {1:0000}{2:0000}\r" : "File{0:000} {1:000}{2:000}\r", newEnd, oldStart, oldEnd);
        }

        // Head: file number, start address, length in lines (low byte first, 3-digit decimals), DDMMYY
        private string nextHead()
        {
            current = transfer.Count > 0 ? find(transfer.Dequeue()) : null;
            if (current == null)
                return "";
            int address = Files.Where(f => f.Number < current.Number).Sum(f => f.Lines.Count * RECORD_BYTES) & 0xFFFF;
            int length = current.Lines.Count;
            return string.Format(inv, "Head{0:000}{1:000} {2:000}{3:000} {4:000}{5:000}{6:000} {7:ddMMyy}\r\n",
                current.Number & 255, current.Number >> 8, address & 255, address >> 8,
                length & 255, (length >> 8) & 255, length >> 16, current.Date);
        }
    }
}
