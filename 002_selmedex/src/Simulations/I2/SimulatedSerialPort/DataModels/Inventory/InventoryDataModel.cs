/*
 * Simulates a device's inventory store for a serial-port simulation. HandleInventoryMessage takes
 * an incoming frame, pulls a message ID from its third comma field and a JSON object from its
 * outermost braces, and dispatches on the "Cmd" value. A Get reads one property and formats it
 * into a reply frame, a Set overwrites one property, and a Flush only acknowledges. Nested log
 * JSON in a Set is read through the ParseString methods of the helper classes below. Every reply
 * starts with "62509,<id>,001,001,000,", and only a Get appends a JSON body; the helper classes
 * turn their fields to and from JSON text, with dates carried as UnixTime values.
 */
using Selmedex.Interfaces;
using Selmedex.Simulations.I2.DataModels.Inventory;
using Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Inventory;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmedex.Simulations.I2.SimulatedSerialPort.DataModels.Inventory
{
    public class InventoryDataModel
    {
        /// <summary>
        /// Item names and command words exactly as they appear in the JSON payload; the case labels
        /// in both message generators match on these strings.
        /// </summary>
        private static class InventoryMessages
        {
            public const string Dev = "Dev";
            public const string SerialNumber = "S/N";
            public const string Firmware = "Firmware";
            public const string SysTime = "SysTime";
            public const string ServiceLog = "SvceLog";
            public const string ManufacturingLog = "ManuLog";
            public const string LocatorInformation = "LocInfo";
            public const string SetMode = "SetMode";
            public const string TimeZone = "TimeZone";
            public const string CommandGET = "Get";
            public const string CommandSET = "Set";
            public const string CommandFLUSH = "Flush";
        }

        public ServiceLogsFormatter ServiceLogFormatter { get; set; }

        public string SerialNumber { get; set; }
        public string DeviceType { get; set; }
        public string Firmware { get; set; }
        public string DSPFirmware { get; set; }
        public DateTime SysTime { get; set; }
        public DateTime FirstBootTime { get; set; }
        /// <summary>
        /// Grows by one entry on each Set of SvceLog; nothing in this class removes entries.
        /// </summary>
        public List<ServiceLog> ServiceLogs { get; set; }
        public ManufacturingLog ManufacturingLog { get; set; }
        public LocatorInfo LocatorInformation { get; set; }
        public SetMode SetMode { get; set; }
        /// <summary>
        /// Index into SessionID.UTCTimeZones; the simulated session was logged in zone 10.
        /// </summary>
        public int TimeZone { get; set; }

        /// <summary>
        /// Fills every property with fixed sample values so that a Get has something to return
        /// before any Set.
        /// </summary>
        public InventoryDataModel()
        {
            SerialNumber = "00097";
            DeviceType = "DD220";
            Firmware = "SPR.004.LOG";
            DSPFirmware = "1.2.3.4";
            SysTime = DateTime.Now;
            FirstBootTime = new DateTime(2011, 6, 10, 15, 24, 16);
            ServiceLogs = new List<ServiceLog>();
            ManufacturingLog = new ManufacturingLog();
            LocatorInformation = new LocatorInfo();
            SetMode = SetMode.UNINITIALISED;
            TimeZone = 10;

            // Overwrites the DateTime.Now value assigned above, so a new instance reports this
            // fixed system time.
            SysTime = new DateTime(2011, 6, 10, 15, 24, 16);
            ServiceLogFormatter = new ServiceLogsFormatter();
        }

        /// <summary>
        /// Fills messageToWrite with the reply frame; a Cmd other than Get, Set or Flush leaves it
        /// as the caller passed it. Example: for a frame whose third comma field is "17" and whose
        /// body is {"Mod":"Inv","Cmd":"Get","Item":"S/N"}, the reply is
        /// 62509,17,001,001,000,{"Mod":"Inv","S/N":"00097"}.
        /// </summary>
        public void HandleInventoryMessage(string ic, ref string messageToWrite, ITimeConverter<uint, DateTime> timeConverter)
        {
            string messageID = ExtractMessageID(ic);

            JObject jsonObject = ExtractMessage(ic);

            var command = (string)jsonObject["Cmd"];

            string itemValue = string.Empty;
            string item = string.Empty;

            // Takes the item name from a property key other than Mod and Cmd, so when several such
            // keys exist the last one wins. Only a Set reads the value here, because in a Set the
            // value of that property is the new setting.
            foreach (KeyValuePair<string, JToken> jProp in jsonObject)
            {
                if ((jProp.Key != "Mod") && (jProp.Key != "Cmd"))
                {
                    item = jProp.Key;

                    if (command == InventoryMessages.CommandSET)
                    {
                        // For a string token this gives the bare text; for a nested object it
                        // gives JSON text, which the ParseString methods parse again.
                        itemValue = jProp.Value.ToString();
                    }
                }
            }

            if (command == InventoryMessages.CommandSET)
            {
                messageToWrite = GenerateSetMessage(timeConverter, messageID, jsonObject, item, itemValue);
            }
            else if (command == InventoryMessages.CommandGET)
            {
                // Get does not use the item found by the loop; GenerateGetMessage reads the name
                // from the "Item" property instead.
                itemValue = GenerateGetMessage(out messageToWrite, messageID, jsonObject, out item, itemValue);
            }
            else if (command == InventoryMessages.CommandFLUSH)
            {
                // Flush changes no state and answers with the bare acknowledgement, with no JSON
                // body.
                messageToWrite = "62509," + messageID + ",001,001,000,";
            }
        }

        /// <summary>
        /// Builds the JSON value for the requested item. Text properties are wrapped in quotes,
        /// numbers and enum codes are written bare, and the logs are already JSON text. An item
        /// that matches no case keeps the itemValue passed in.
        /// </summary>
        private string GenerateGetMessage(out string messageToWrite, string messageID, JObject jsonObject, out string item, string itemValue)
        {
            item = (string)jsonObject["Item"];

            switch (item)
            {
                case InventoryMessages.Dev:
                    itemValue = "\"" + DeviceType + "\"";
                    break;
                case InventoryMessages.SerialNumber:
                    itemValue = "\"" + SerialNumber + "\"";
                    break;
                case InventoryMessages.Firmware:
                    itemValue = "\"" + Firmware + "\"";
                    break;
                case InventoryMessages.SysTime:
                    // Uses the shared UnixTime converter, not the converter that
                    // HandleInventoryMessage receives, so a Get and a Set of SysTime can go
                    // through different converters.
                    uint systemTime = UnixTime.Instance.ConvertTo(SysTime);
                    itemValue = systemTime.ToString();
                    break;
                case InventoryMessages.SetMode:
                    // Sends the numeric enum code, for example DEMONSTRATION_MODE as 2.
                    itemValue = ((int)SetMode).ToString();
                    break;
                case InventoryMessages.TimeZone:
                    itemValue = TimeZone.ToString();
                    break;
                case InventoryMessages.ServiceLog:
                    itemValue = ServiceLogFormatter.GetFormattedString(ServiceLogs);
                    break;
                case InventoryMessages.ManufacturingLog:
                    itemValue = ManufacturingLog.ToString();
                    break;
                case InventoryMessages.LocatorInformation:
                    itemValue = LocatorInformation.ToString();
                    break;

            }

            // The item key is echoed as received, so the reply names the same item as the request.
            messageToWrite = "62509," + messageID + ",001,001,000,{\"Mod\":\"Inv\",\"" + item + "\":" + itemValue + "}";

            return itemValue;
        }

        /// <summary>
        /// Stores itemValue in the property named by item and returns an acknowledgement with no
        /// body. An unmatched item changes nothing but is still acknowledged. Numeric items throw
        /// from int.Parse or uint.Parse when the value is not a number.
        /// </summary>
        private string GenerateSetMessage(ITimeConverter<uint, DateTime> timeConverter, string messageID, JObject jsonObject, string item, string itemValue)
        {
            switch (item)
            {
                case InventoryMessages.Dev:
                        DeviceType = itemValue;
                    break;
                case InventoryMessages.SerialNumber:
                        SerialNumber = itemValue;
                    break;
                case InventoryMessages.Firmware:
                        Firmware = itemValue;
                    break;
                case InventoryMessages.SysTime:
                        // Converts the numeric time with the caller's converter; text outside the
                        // uint range makes uint.Parse throw.
                        SysTime = timeConverter.ConvertFrom(uint.Parse(itemValue));
                    break;
                case InventoryMessages.SetMode:
                    // Reads the token straight from the JSON rather than from itemValue and casts
                    // the integer to SetMode, so 1 gives LIVE_MODE.
                    SetMode = (SetMode)(int.Parse(jsonObject.GetValue(item).ToString()));
                    break;
                case InventoryMessages.TimeZone:
                    TimeZone = int.Parse(itemValue);
                    break;
                case InventoryMessages.ServiceLog:
                    // Each Set appends a new log rather than replacing an existing one.
                    ServiceLog log = new ServiceLog();
                    log.ParseString(itemValue);
                    ServiceLogs.Add(log);
                    break;
                case InventoryMessages.ManufacturingLog:
                            // Overwrites the fields of the existing object in place rather than
                            // creating a new one.
                            ManufacturingLog.ParseString(itemValue);
                    break;
                case InventoryMessages.LocatorInformation:
                            LocatorInformation.ParseString(itemValue);
                    break;
            }

            var messageToWrite = "62509," + messageID + ",001,001,000,";
            return messageToWrite;
        }

        /// <summary>
        /// Takes the text from the first '{' to the last '}' inclusive, so nested objects stay
        /// intact. Example: in a,b,17,{"x":1} the braces sit at positions 7 and 13, which gives a
        /// substring of length 7.
        /// </summary>
        private JObject ExtractMessage(string ic)
        {
            int startPos = ic.IndexOf("{");
            int endPos = ic.LastIndexOf("}");
            var json = ic.Substring(startPos, endPos - startPos + 1);

            JObject jsonObject = JObject.Parse(json);
            return jsonObject;
        }

        /// <summary>
        /// Returns the third comma-separated field, or an empty string when there are fewer than
        /// three fields. Commas inside the JSON do not shift it, provided the header before the
        /// JSON has at least three fields.
        /// </summary>
        private string ExtractMessageID(string data)
        {
            string messageID = string.Empty;
            var splitStrings = data.Split(',');

            if (splitStrings.Count() > 2)
            {
                messageID = splitStrings[2];
            }

            return messageID;
        }
    }

    /// <summary>
    /// Numbered 0 to 3 in declaration order; Get replies and Set requests carry these numbers.
    /// </summary>
    public enum SetMode
    {
        UNINITIALISED = 0,
        LIVE_MODE,
        DEMONSTRATION_MODE,
        NOT_YET_BOOTED
    }

    /// <summary>
    /// One manufacturing record. ToString and ParseString use the same keys, with Process and
    /// Result as numbers and Date as a UnixTime value, so the output of one can be read by the
    /// other.
    /// </summary>
    public class ManufacturingLog
    {
        public string Site { get; set; }
        public int ProcessType { get; set; }
        public string Tester { get; set; }
        public int Result { get; set; }
        public DateTime ManufactureDate { get; set; }

        public ManufacturingLog()
        {
            Site = "Northfield";
            ProcessType = 2;
            Tester = "Somebody";
            Result = 1;
            ManufactureDate = DateTime.Now;
        }

        public override string ToString()
        {
            return "{\"Site\":\"" + Site + "\",\"Process\":" + ProcessType.ToString() + ",\"Tester\":\"" + Tester + "\",\"Result\":" + Result.ToString() + ",\"Date\":" + UnixTime.Instance.ConvertTo(ManufactureDate) + "}";
        }

        /// <summary>
        /// Replaces every field. The int and uint casts throw when Process, Result or Date is
        /// missing, while a missing string key gives null.
        /// </summary>
        public void ParseString(string ic)
        {
            var jsonObject = JObject.Parse(ic);
            Site = (string)jsonObject["Site"];
            ProcessType = (int)jsonObject["Process"];
            Tester = (string)jsonObject["Tester"];
            Result = (int)jsonObject["Result"];
            ManufactureDate = UnixTime.Instance.ConvertFrom((uint)jsonObject["Date"]);
        }
    }

    /// <summary>
    /// One service record in the form {"Centre":...,"Type":&lt;int&gt;,"Date":&lt;UnixTime&gt;},
    /// which is the shape ParseString expects from a Set of SvceLog.
    /// </summary>
    public class ServiceLog
    {
        public string Centre { get; set; }
        public ServiceType ServiceType { get; set; }
        public DateTime ServiceDate { get; set; }

        public ServiceLog()
        {
            Centre = "xyz";
            ServiceType = ServiceType.EXCEPTIONAL_SERVICE;
            ServiceDate = DateTime.Now;
        }

        public override string ToString()
        {
            return "{\"Centre\":\"" + Centre + "\",\"Type\":" + ((int)ServiceType).ToString() + ",\"Date\":" + UnixTime.Instance.ConvertTo(ServiceDate) + "}";
        }

        public void ParseString(string ic)
        {
            var jsonObject = JObject.Parse(ic);
            Centre = (string)jsonObject["Centre"];
            ServiceType = (ServiceType)(int)jsonObject["Type"];
            ServiceDate = UnixTime.Instance.ConvertFrom((uint)jsonObject["Date"]);
        }
    }
    
    /// <summary>
    /// Locator contact details whose properties map to short JSON keys, for example CompanyName to
    /// CoName and UserContactName to UsCtctName; ParseString and ToString use the same mapping.
    /// </summary>
    public class LocatorInfo
    {
        public string CompanyName { get; set; }
        public string CompanyUrl { get; set; }
        public string CompanyPhoneNumber { get; set; }
        public string CompanyEmail { get; set; }
        public string UserName { get; set; }
        public string UserContactName { get; set; }
        public string UserUrl { get; set; }
        public string UserPhoneNumber { get; set; }
        public string Information { get; set; }

        public LocatorInfo()
        {
            CompanyName = "Example Co";
            CompanyUrl = "locators.example";
            CompanyPhoneNumber = "01632 960000";
            CompanyEmail = "someone@someone.example";
            UserName = "Sample User";
            UserContactName = "Sample Contact";
            UserUrl = "someurl.somewhere.example";
            UserPhoneNumber = "01632 960001";
            Information = "Some information";
        }

        /// <summary>
        /// A missing key sets its property to null rather than keeping the old value.
        /// </summary>
        public void ParseString(string info)
        {
            var jsonObject = JObject.Parse(info);
            CompanyName = (string)jsonObject["CoName"];
            CompanyUrl = (string)jsonObject["CoHlpURL"];
            CompanyPhoneNumber = (string)jsonObject["CoPhone"];
            CompanyEmail = (string)jsonObject["CoMail"];
            UserName = (string)jsonObject["UsName"];
            UserContactName= (string)jsonObject["UsCtctName"] ;
            UserUrl = (string)jsonObject["UsURL"];
            UserPhoneNumber = (string)jsonObject["UsPhone"];
            Information = (string)jsonObject["Info"];
        }

        /// <summary>
        /// Writes every field as a quoted string, using the keys ParseString reads and in the same
        /// order.
        /// </summary>
        public override string ToString()
        {
            return  "{\"CoName\":\"" + CompanyName + "\"," +
                    "\"CoHlpURL\":\"" + CompanyUrl + "\"," +
                    "\"CoPhone\":\"" + CompanyPhoneNumber + "\"," +
                    "\"CoMail\":\"" + CompanyEmail + "\"," +
                    "\"UsName\":\"" + UserName + "\"," +
                    "\"UsCtctName\":\"" + UserContactName + "\"," +
                    "\"UsURL\":\"" + UserUrl + "\"," +
                    "\"UsPhone\":\"" + UserPhoneNumber + "\"," +
                    "\"Info\":\"" + Information + "\"}";
        }
    }
}
