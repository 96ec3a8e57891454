/*
 * Simulates a device's configuration module behind a simulated serial port. It keeps one value per
 * setting and answers Set and Get requests against those values. HandleConfigurationMessage reads
 * the message ID from the third comma-separated field of the frame and the JSON from its outer
 * braces, then routes on the Cmd value. Set requests go through HandleAlarmsSetMessage and
 * GenerateSetResponse, which parse the text value into the matching property. Get requests go
 * through HandleAlarmsGetMessage and GenerateGetResponse, which encode the value back as text.
 * Both paths write a reply frame into the ref string: Get with a JSON payload, Set without one.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Selmedex.Interfaces;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Configuration
{
    public class ConfigurationDataModel
    {
        #region Constructor

        /// <summary>
        /// These defaults are what Get returns until a Set changes them. The three dates start at
        /// the moment of construction.
        /// </summary>
        public ConfigurationDataModel()
        {
            ServiceDate = DateTime.Now;
            ServiceReminderMode = ServiceReminderMode.OFF;
            CalFailThresh = 100;
            DefaultUnits = DefaultUnits.METRIC;
            SwingAlert = SwingAlert.ENABLED;
            // A new SwingLimit has all three limits at 0. A Set updates the fields of this same
            // instance rather than replacing it.
            SwingLimit = new SwingLimit();
            SelfTestFrequency = 8192;
            SelfCalibrationFrequency = 8192;
            DataLoggingFrequency = 1000;
            CustomisedStream = 0;
            EventMap = 0;
            CalibrationAlert = true;
            NumericSSI = false;
            Volume = 70;
            Brightness = 70;
            AutoDepth = true;
            CurrentUnits = DefaultUnits.METRIC;
            BTState = BTState.BT_OFF;
            HazardStrike = HazardStrike.ZERO_METRE;
            PeakHold = false;
            KeyClick = true;
            DspFileName = "defdsp.img";
            FeatMatrix = "AgcAAwQFAQ==";
            HealthCheckDate = DateTime.Now;
            HealthCheckReminderMode = HealthCheckReminderMode.MONTHLY;
            SelfCalibrationDate = DateTime.Now;
            SelfCalReminderMode = SelfCalReminderMode.YEARLY;
            CalCheck = false;
            RTCFailLockout = false;
            CustomBluetoothString = string.Empty;
        }

        #endregion

        #region Public Properties

        public DateTime ServiceDate { get; set; }
        public ServiceReminderMode ServiceReminderMode { get; set; }
        public UInt32 CalFailThresh { get; set; }
        public DefaultUnits DefaultUnits { get; set; }
        public SwingAlert SwingAlert { get; set; }
        public SwingLimit SwingLimit { get; set; }
        public UInt32 SelfTestFrequency { get; set; }
        public UInt32 SelfCalibrationFrequency { get; set; }
        public UInt32 DataLoggingFrequency { get; set; }
        public UInt32 CustomisedStream { get; set; }
        public UInt32 EventMap { get; set; }
        public bool CalibrationAlert { get; set; }
        public bool NumericSSI { get; set; }
        public byte Volume { get; set; }
        public byte Brightness { get; set; }
        public bool AutoDepth { get; set; }
        public DefaultUnits CurrentUnits { get; set; }
        public BTState BTState { get; set; }
        public HazardStrike HazardStrike { get; set; }
        public bool PeakHold { get; set; }
        public bool KeyClick { get; set; }
        public String DspFileName { get; set; }
        public String FeatMatrix { get; set; }
        public DateTime HealthCheckDate { get; set; }
        public HealthCheckReminderMode HealthCheckReminderMode { get; set; }
        public DateTime SelfCalibrationDate { get; set; }
        public SelfCalReminderMode SelfCalReminderMode { get; set; }
        public bool CalCheck { get; set; }
        public bool RTCFailLockout { get; set; }
        public String CustomBluetoothString { get; set; }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// messageToWrite changes only for Set and Get; any other Cmd leaves it as the caller
        /// passed it. Errors from parsing the value are not caught here and reach the caller.
        /// </summary>
        public void HandleConfigurationMessage(string ic, ref string messageToWrite, ITimeConverter<UInt32, DateTime> timeConverter)
        {
            string messageID = ExtractMessageID(ic);
            JObject jsonObject = ExtractMessage(ic);

            string cmd = (string)jsonObject["Cmd"];
            string item = string.Empty;
            string itemValue = string.Empty;

            // Every key except Mod and Cmd overwrites item, so the last such key wins. For Set,
            // that key is the setting, and its value is kept as text. For Get, the item found by
            // the loop is replaced below.
            foreach (var element in jsonObject)
            {
                if (element.Key != "Mod" && element.Key != "Cmd")
                {
                    item = element.Key;

                    // JToken.ToString gives a string's content without quotes, a number as digits,
                    // a boolean as True or False, and an object as JSON text.
                    // HandleAlarmsSetMessage parses that JSON text for SwingLimit.
                    if (cmd == "Set")
                        itemValue = element.Value.ToString();
                }
            }

            if (cmd == "Set")
            {
                GenerateSetResponse(timeConverter, item, itemValue);
                // For example, the frame a,b,17,{"Mod":"Cfg","Cmd":"Set","Volume":55} sets Volume
                // to 55 and replies 62509,17,001,001,000, with nothing after the last comma.
                messageToWrite = "62509," + messageID + ",001,001,000,";
            }
            else if (cmd == "Get")
            {
                item = (string)jsonObject["Item"];
                GenerateGetResponse(jsonObject, item, ref itemValue);
                // For example, {"Mod":"Cfg","Cmd":"Get","Item":"Volume"} with ID 17 replies
                // 62509,17,001,001,000,{"Mod":"Cfg","Volume":55}. itemValue is inserted without
                // quotes, so the Get encoders add quotes around text values themselves.
                messageToWrite = "62509," + messageID + ",001,001,000," + "{\"Mod\":\"Cfg\",\"" + item + "\":" + itemValue + "}";
            }
        }

        #endregion

        #region Private Methods

        private string ExtractMessageID(string data)
        {
            string messageID = string.Empty;

            // extract the message id from the received message. message id is at index 2.
            string[] splitMessage = data.Split(',');

            // The whole frame is split, JSON included, but only the third field is taken, so
            // a,b,17,{...} yields 17. A frame with fewer than three fields gives an empty ID.
            if (splitMessage.Count() > 2)
            {
                messageID = splitMessage[2];
            }
            return messageID;
        }

        private void GenerateSetResponse(ITimeConverter<UInt32, DateTime> timeConverter, string item, string itemValue)
        {
            // The alarm keys and the keys below do not overlap, so at most one of the two switches
            // acts on an item. An unknown item changes nothing.
            HandleAlarmsSetMessage(item, itemValue);

            switch (item)
            {
                case "ServiceDate":
                    // Dates arrive as unsigned integers and are turned into a DateTime by the
                    // caller's converter.
                    ServiceDate = timeConverter.ConvertFrom(UInt32.Parse(itemValue));
                    break;
                case "ServiceReminderMode":
                    // The enum cast accepts any number, whether or not it is a defined member, so
                    // the value is stored as sent.
                    ServiceReminderMode = (ServiceReminderMode)UInt32.Parse(itemValue);
                    break;
                case "CalFailThresh":
                    CalFailThresh = UInt32.Parse(itemValue);
                    break;
                case "DefaultUnits":
                    DefaultUnits = (DefaultUnits)UInt32.Parse(itemValue);
                    break;
                case "STFreq":
                    SelfTestFrequency = UInt32.Parse(itemValue);
                    break;
                case "SCFreq":
                    SelfCalibrationFrequency = UInt32.Parse(itemValue);
                    break;
                case "DLFreq":
                    DataLoggingFrequency = UInt32.Parse(itemValue);
                    break;
                case "CustStream":
                    CustomisedStream = UInt32.Parse(itemValue);
                    break;
                case "EventMap":
                    EventMap = UInt32.Parse(itemValue);
                    break;
                case "LiveSSI":
                    // Only 1 means true; 0, 2 or any other integer gives false. A non-integer such
                    // as True throws FormatException.
                    NumericSSI = int.Parse(itemValue) == 1 ? true : false;
                    break;
                case "Volume":
                    // Volume and Brightness are bytes, so a value above 255 throws
                    // OverflowException.
                    Volume = byte.Parse(itemValue);
                    break;
                case "Brightness":
                    Brightness = byte.Parse(itemValue);
                    break;
                case "AutoDepth":
                    AutoDepth = int.Parse(itemValue) == 1 ? true : false;
                    break;
                case "CurrentUnits":
                    CurrentUnits = (DefaultUnits)UInt32.Parse(itemValue);
                    break;
                case "BTState":
                    BTState = (BTState)UInt32.Parse(itemValue);
                    break;
                case "HazardStrike":
                    HazardStrike = (HazardStrike)UInt32.Parse(itemValue);
                    break;
                case "PeakHold":
                    PeakHold = int.Parse(itemValue) == 1 ? true : false;
                    break;
                case "KeyClick":
                    KeyClick = int.Parse(itemValue) == 1 ? true : false;
                    break;
                case "DspFileName":
                    DspFileName = itemValue;
                    break;
                case "FeatMatrix":
                    FeatMatrix = itemValue;
                    break;
                case "HealthCheckDate":
                    HealthCheckDate = timeConverter.ConvertFrom(UInt32.Parse(itemValue));
                    break;
                case "HealthCheckMode":
                // Both names set the same property, and GenerateGetResponse accepts the same pair.
                case "HealthCheckReminderMode":
                    HealthCheckReminderMode = (HealthCheckReminderMode)UInt32.Parse(itemValue);
                    break;
                case "CalCheck":
                    // CalCheck and RTCFailLockout take true/false text, unlike the 0/1 flags
                    // above. JToken's "True" still parses, because bool.Parse ignores case.
                    CalCheck = bool.Parse(itemValue);
                    break;
                case "RTCFailLockout":
                    RTCFailLockout = bool.Parse(itemValue);
                    break;
                case "CustBTString":
                    CustomBluetoothString = itemValue;
                    break;
                case "SelfCalDate":
                    SelfCalibrationDate = timeConverter.ConvertFrom(UInt32.Parse(itemValue));
                    break;
                case "SelfCalReminderMode":
                    SelfCalReminderMode = (SelfCalReminderMode)UInt32.Parse(itemValue);
                    break;
            }
        }

        private void HandleAlarmsSetMessage(string item, string itemValue)
        {
            switch (item)
            {
                case "SwingAlert":
                    // Takes true/false text as well: True enables the alert and False disables it.
                    SwingAlert = bool.Parse(itemValue) ? SwingAlert.ENABLED : SwingAlert.DISABLED;
                    break;
                case "SwingLimit":
                    // itemValue is the JSON text of the nested object, for example
                    // {"XLimit":10,"YLimit":20,"ZLimit":30}. Each member is cast to a string and
                    // then parsed, so a missing member or a negative number throws.
                    JObject jsonObject = JObject.Parse(itemValue);
                    SwingLimit.XLimit = UInt32.Parse((String)jsonObject["XLimit"]);
                    SwingLimit.YLimit = UInt32.Parse((String)jsonObject["YLimit"]);
                    SwingLimit.ZLimit = UInt32.Parse((String)jsonObject["ZLimit"]);
                    break;
                case "CalibAlert":
                    CalibrationAlert = int.Parse(itemValue) == 1 ? true : false;
                    break;
            }
        }

        /// <summary>
        /// The value is encoded in the same form Set accepts: enums and flags as integers (SwingAlert,
        /// CalCheck and RTCFailLockout as true/false), dates as
        /// Unix seconds, and text as a quoted string.
        /// </summary>
        private void GenerateGetResponse(JObject jsonObject, string item, ref string itemValue)
        {
            // An alarm item gets its itemValue there and then passes through the main switch
            // unchanged, because no case below matches it.
            HandleAlarmsGetMessage(item, ref itemValue);

            switch (item)
            {
                case "ServiceDate":
                    // Get always encodes dates with UnixTime.Instance, not with the converter
                    // passed in for Set.
                    itemValue = UnixTime.Instance.ConvertTo(ServiceDate).ToString();
                    break;
                case "ServiceReminderMode":
                    itemValue = ((UInt32)ServiceReminderMode).ToString();
                    break;
                case "CalFailThresh":
                    itemValue = CalFailThresh.ToString();
                    break;
                case "DefaultUnits":
                    itemValue = (((UInt32)DefaultUnits)).ToString();
                    break;
                case "STFreq":
                    itemValue = SelfTestFrequency.ToString();
                    break;
                case "SCFreq":
                    itemValue = SelfCalibrationFrequency.ToString();
                    break;
                case "DLFreq":
                    itemValue = DataLoggingFrequency.ToString();
                    break;
                case "CustStream":
                    itemValue = CustomisedStream.ToString();
                    break;
                case "EventMap":
                    itemValue = EventMap.ToString();
                    break;
                case "LiveSSI":
                    int l = NumericSSI ? 1 : 0;
                    itemValue = l.ToString();
                    break;
                case "Volume":
                    itemValue = Volume.ToString();
                    break;
                case "Brightness":
                    itemValue = Brightness.ToString();
                    break;
                case "AutoDepth":
                    int m = AutoDepth ? 1 : 0;
                    itemValue = m.ToString();
                    break;
                case "CurrentUnits":
                    itemValue = (((UInt32)CurrentUnits)).ToString();
                    break;
                case "BTState":
                    itemValue = (((UInt32)BTState)).ToString();
                    break;
                case "HazardStrike":
                    itemValue = (((UInt32)HazardStrike)).ToString();
                    break;
                case "PeakHold":
                    int p = PeakHold ? 1 : 0;
                    itemValue = p.ToString();
                    break;
                case "KeyClick":
                    int k = KeyClick ? 1 : 0;
                    itemValue = k.ToString();
                    break;
                case "DspFileName":
                    // Wrapped in double quotes so the reply payload remains a JSON string, for
                    // example "defdsp.img".
                    itemValue = '"' + DspFileName + '"';
                    break;
                case "FeatMatrix":
                    itemValue = '"' + FeatMatrix + '"';
                    break;
                case "HealthCheckDate":
                    itemValue = UnixTime.Instance.ConvertTo(HealthCheckDate).ToString();
                    break;
                case "HealthCheckMode":
                case "HealthCheckReminderMode":
                    itemValue = ((UInt32)HealthCheckReminderMode).ToString();
                    break;
                case "CalCheck":
                    itemValue = CalCheck ? "true" : "false";
                    break;
                case "RTCFailLockout":
                    itemValue = RTCFailLockout ? "true" : "false";
                    break;
                case "CustBTString":
                    // JsonConvert.ToString adds the quotes and escapes special characters, so a"b
                    // becomes "a\"b".
                    itemValue = Newtonsoft.Json.JsonConvert.ToString(CustomBluetoothString);
                    break;
                case "SelfCalDate":
                    itemValue = UnixTime.Instance.ConvertTo(SelfCalibrationDate).ToString();
                    break;
                case "SelfCalReminderMode":
                    itemValue = ((UInt32)SelfCalReminderMode).ToString();
                    break;
            }
        }

        private void HandleAlarmsGetMessage(string item, ref string itemValue)
        {
            switch (item)
            {
                case "SwingAlert":
                    itemValue = (SwingAlert == SwingAlert.ENABLED) ? "true" : "false";
                    break;
                case "SwingLimit":
                    // SwingLimit.ToString produces a JSON object, so the reply nests it, as in
                    // "SwingLimit":{"XLimit":0,"YLimit":0,"ZLimit":0}.
                    itemValue = SwingLimit.ToString();
                    break;
                case "CalibAlert":
                    // CalibAlert is reported as 0 or 1, the same form Set reads.
                    int l = CalibrationAlert ? 1 : 0;
                    itemValue = l.ToString();
                    break;
            }
        }
 
        JObject ExtractMessage(string ic)
        {
            // Takes everything from the first { to the last } inclusive, so a nested object such
            // as SwingLimit stays inside. The frame must contain both braces, or Substring throws.
            int firstOccurrenceOfBrace = ic.IndexOf("{");
            int lastOccurrenceOfBrace = ic.LastIndexOf("}");
            string parsedMessage = ic.Substring(firstOccurrenceOfBrace, lastOccurrenceOfBrace - firstOccurrenceOfBrace + 1);
            JObject json = JObject.Parse(parsedMessage);
            return json;
        }

        #endregion
    }
}
