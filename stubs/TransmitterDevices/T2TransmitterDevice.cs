// Stand-in for a T2 transmitter in application mode, the device at the far end of the serial link that
// T2Transmitter talks to (no such device is here). It speaks the T2 protocol as T2Transmitter sends it:
// ASCII frames "LLLL,III,EEE,CMD,PAYLOAD,CC" ended by CR, where LLLL is the length without the CR and CC the
// byte sum (hex) of everything before it. Each request gets one reply with the same id and command and an
// error code (000 = OK). It answers from its own state: identity, working and committed parameters, user
// info lines, logon level and the state of its self-tested circuits.
// Join it like a serial port: the host's DataOutputEventHandler feeds dataInputCallback, and this
// device's DataOutputEventHandler feeds the host's dataInputCallback.
using System;
using System.Collections.Generic;
using System.Text;

namespace TransmitterDevices
{
    public class T2TransmitterDevice
    {
        // error codes of the reply's second numeric field
        public const int Ok = 0;
        public const int UnknownCommand = 1;
        public const int UnknownParameter = 3;
        public const int InvalidPayload = 4;
        public const int InvalidChecksum = 5;
        public const int BadMessageLength = 6;

        public delegate void DataOutputDelegate(byte[] data);
        public DataOutputDelegate DataOutputEventHandler;

        public string ModelRange = "T2";
        public string Serial;
        public string FirmwareVersion;
        public string Model;
        public string ProtocolVersion = "1";

        /// <summary>Working values (SETPAR/GETPAR) and the values COMMIT stored.</summary>
        public readonly Dictionary<string, string> Settings;
        public readonly Dictionary<string, string> CommittedSettings;
        public List<string> UserInfo = new List<string>();
        public int LogonLevel = 0;

        public bool LedOk = true;
        public bool Induction8kOk = true;
        public bool Induction33kOk = true;
        public bool ConnectionCircuitOk = true;

        private readonly List<byte> received = new List<byte>();

        public T2TransmitterDevice(string serial, string model, string firmwareVersion, IDictionary<string, string> settings)
        {
            Serial = serial;
            Model = model;
            FirmwareVersion = firmwareVersion;
            Settings = new Dictionary<string, string>(settings);
            CommittedSettings = new Dictionary<string, string>(settings);
        }

        /// <summary>Takes the bytes the host writes; each CR ends one request.</summary>
        public void dataInputCallback(byte[] data)
        {
            foreach (byte b in data)
            {
                if (b == 0x0D)
                {
                    string request = Encoding.UTF8.GetString(received.ToArray());
                    received.Clear();
                    handleRequest(request);
                }
                else if (b != 0x0A)
                {
                    received.Add(b);
                }
            }
        }

        private void handleRequest(string request)
        {
            // LLLL,III,EEE,CMD then the payload up to the comma before the checksum
            string[] fields = request.Split(',');
            if (fields.Length < 6)
            {
                reply("000", BadMessageLength, "", "");
                return;
            }
            string id = fields[1];
            string command = fields[3];
            int lastComma = request.LastIndexOf(',');
            int payloadStart = fields[0].Length + fields[1].Length + fields[2].Length + fields[3].Length + 4;
            string payload = request.Substring(payloadStart, lastComma - payloadStart);

            int length;
            if (!int.TryParse(fields[0], out length) || length != request.Length)
            {
                reply(id, BadMessageLength, command, "");
                return;
            }
            if (checksum(request.Substring(0, lastComma + 1)) != request.Substring(lastComma + 1).ToUpper())
            {
                reply(id, InvalidChecksum, command, "");
                return;
            }

            string answer = "";
            int error = Ok;
            int number;
            switch (command)
            {
                case "ENQ":
                    answer = ModelRange + "/" + Serial + "/" + FirmwareVersion + "/" + Model + "/" + ProtocolVersion;
                    break;
                case "GETPAR":
                    if (Settings.ContainsKey(payload))
                        answer = payload + "/" + Settings[payload];
                    else
                        error = UnknownParameter;
                    break;
                case "SETPAR":
                    int slash = payload.IndexOf('/');
                    if (slash < 0)
                        error = InvalidPayload;
                    else if (!Settings.ContainsKey(payload.Substring(0, slash)))
                        error = UnknownParameter;
                    else
                        Settings[payload.Substring(0, slash)] = payload.Substring(slash + 1);
                    break;
                case "COMMIT":
                    foreach (KeyValuePair<string, string> setting in Settings)
                        CommittedSettings[setting.Key] = setting.Value;
                    break;
                case "LOGON":
                    if (int.TryParse(payload, out number))
                        LogonLevel = number;
                    else
                        error = InvalidPayload;
                    break;
                case "EXIT":
                    LogonLevel = 0;
                    break;
                case "SELFTEST":
                    answer = pass(LedOk) + "/" + pass(Induction8kOk) + "/" + pass(Induction33kOk) + "/" + pass(ConnectionCircuitOk);
                    break;
                case "SETINFO":
                    UserInfo = new List<string>(payload.Split('/'));
                    break;
                case "GETINFO":
                    if (int.TryParse(payload, out number) && number >= 0 && number < UserInfo.Count)
                        answer = UserInfo[number];
                    else
                        error = InvalidPayload;
                    break;
                default:
                    error = UnknownCommand;
                    break;
            }
            reply(id, error, command, answer);
        }

        private static string pass(bool ok)
        {
            return ok ? "1" : "0";
        }

        private static string checksum(string text)
        {
            byte sum = 0;
            foreach (char c in text)
            {
                sum += (byte)c;
            }
            return sum.ToString("X2");
        }

        private void reply(string id, int error, string command, string payload)
        {
            string body = id + "," + error.ToString("000") + "," + command + "," + payload;
            string frame = (5 + body.Length + 3).ToString("0000") + "," + body + ",";
            frame += checksum(frame) + "\r";
            if (DataOutputEventHandler != null)
            {
                DataOutputEventHandler(Encoding.UTF8.GetBytes(frame));
            }
        }
    }
}
