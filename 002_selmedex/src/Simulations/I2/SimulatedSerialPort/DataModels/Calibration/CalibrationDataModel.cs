using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Selmedex.Interfaces;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Calibration
{
    /// <summary>
    /// Holds the simulated device's calibration verification state: its peripherals, the factory
    /// aerial levels per frequency and the date of the last verification that passed. The
    /// simulated aerials read exactly their factory levels.
    /// </summary>
    public class CalibrationDataModel
    {
        #region Constructor

        public CalibrationDataModel()
        {
            Peripherals = new Dictionary<string, string>();
            foreach (string peripheral in new string[] { "Speaker", "Mems", "Sdram", "Battery", "Eeprom", "FileSys", "Bluetooth", "GPS", "RTC" })
            {
                Peripherals.Add(peripheral, "pass");
            }

            // Null levels, then maximum transmitter levels, bottom and top aerial.
            FactoryValues = new Dictionary<string, float[]>();
            FactoryValues.Add("8kHz", new float[] { 0.5f, 0.4f, 812.0f, 540.0f });
            FactoryValues.Add("33kHz", new float[] { 0.7f, 0.6f, 905.0f, 610.0f });

            LastGoodDate = DateTime.Now;
            PhaseIndex = -1;
        }

        #endregion

        #region Public Properties

        public Dictionary<string, string> Peripherals { get; set; }
        public Dictionary<string, float[]> FactoryValues { get; set; }
        public DateTime LastGoodDate { get; set; }

        /// <summary>
        /// The phase the next VerifyNext reports; -1 when no verification runs.
        /// </summary>
        public int PhaseIndex { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// VerifyStart reports peripherals and factory values, each VerifyNext one phase (Noise,
        /// Null, BotTx, TopTx per frequency, then Done), VerifyStop ends the run, GetCalRecords
        /// gives the date of the last verification that passed. Other commands get status 001.
        /// </summary>
        public void HandleCalibrationMessage(string ic, ref string messageToWrite, ITimeConverter<UInt32, DateTime> timeConverter)
        {
            string messageID = ExtractMessageID(ic);
            JObject jsonObject = ExtractMessage(ic);
            string header = "62509," + messageID + ",001,001,";

            switch ((string)jsonObject["Cmd"])
            {
                case "GetCalRecords":
                    messageToWrite = header + "000,{\"Mod\":\"Cal\",\"CalVerifyInfo\":{\"LastGoodDate\":" + timeConverter.ConvertTo(LastGoodDate) + "}}";
                    break;
                case "VerifyStart":
                    PhaseIndex = 0;
                    JArray factory = new JArray();
                    foreach (KeyValuePair<string, float[]> f in FactoryValues)
                    {
                        factory.Add(new JObject(new JProperty("Freq", f.Key), new JProperty("NullBottom", f.Value[0]), new JProperty("NullTop", f.Value[1]),
                            new JProperty("TxBottom", f.Value[2]), new JProperty("TxTop", f.Value[3])));
                    }
                    JObject start = new JObject(new JProperty("Mod", "Cal"), new JProperty("Peripherals", JObject.FromObject(Peripherals)), new JProperty("FactoryValues", factory));
                    messageToWrite = header + "000," + start.ToString(Newtonsoft.Json.Formatting.None);
                    break;
                case "VerifyNext":
                    messageToWrite = (PhaseIndex < 0) ? header + "002," : header + "000," + NextPhase().ToString(Newtonsoft.Json.Formatting.None);
                    break;
                case "VerifyStop":
                    PhaseIndex = -1;
                    messageToWrite = header + "000,";
                    break;
                case "VerifySetFactory":
                    // The aerials read their factory levels, so these stay as they are.
                    messageToWrite = header + "000,";
                    break;
                default:
                    messageToWrite = header + "001,";
                    break;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Four phases per frequency in the order of FactoryValues; after the last, "Done", which
        /// also records the date of this passed verification.
        /// </summary>
        private JObject NextPhase()
        {
            string[] phases = new string[] { "Noise", "Null", "BotTx", "TopTx" };
            JObject phase = new JObject(new JProperty("Mod", "Cal"));
            if (PhaseIndex >= phases.Length * FactoryValues.Count)
            {
                phase.Add("Phase", "Done");
                LastGoodDate = DateTime.Now;
                PhaseIndex = -1;
                return phase;
            }

            KeyValuePair<string, float[]> levels = FactoryValues.ElementAt(PhaseIndex / phases.Length);
            string name = phases[PhaseIndex % phases.Length];
            // Noise and Null read the null levels, the transmitter phases the maximum levels.
            bool tx = name.EndsWith("Tx");
            phase.Add("Phase", name);
            phase.Add("Freq", levels.Key);
            phase.Add("Bottom", tx ? levels.Value[2] : levels.Value[0]);
            phase.Add("Top", tx ? levels.Value[3] : levels.Value[1]);
            phase.Add("Outcome", "Pass");
            PhaseIndex++;
            return phase;
        }

        /// <summary>
        /// Returns an empty string when the header has fewer than three fields.
        /// </summary>
        private string ExtractMessageID(string data)
        {
            string messageID = string.Empty;
            string[] splitMessage = data.Split(',');

            if (splitMessage.Count() > 2)
            {
                messageID = splitMessage[2];
            }
            return messageID;
        }

        /// <summary>
        /// Takes the span from the first '{' to the last '}'.
        /// </summary>
        JObject ExtractMessage(string ic)
        {
            int firstOccurrenceOfBrace = ic.IndexOf("{");
            int lastOccurrenceOfBrace = ic.LastIndexOf("}");
            string parsedMessage = ic.Substring(firstOccurrenceOfBrace, lastOccurrenceOfBrace - firstOccurrenceOfBrace + 1);
            return JObject.Parse(parsedMessage);
        }

        #endregion
    }
}
