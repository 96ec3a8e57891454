using System;
using System.Text;
using System.IO;
using System.Globalization;

namespace CalbeRel.Locators
{
        #region class IseriesLocator
        /// <summary>
        /// Class that implements the Locator virtual class for
        /// the BT1 locator.
        /// </summary>
        public class IseriesLocator : Locator
        {
            #region private variables
            private CultureInfo culture = null;

            // Time of last connects
            private string connectPcDate;
            private string connectPcTime;
            private string currentRtcDate;
            private string currentRtcTime;
            private string connectRtcDate;
            private string connectRtcTime;

            private string locatorUserName;

            // Setting this flag writes CSV files in the legacy format
            // using the list separator instead of the culture
            public bool ImportLegacyCSV { get; set; }

            // File list
            // Seems that the 600, 650 come back in RD009 mode with 3-chars
            // BUT 700, 750 come back in 4-char mode - ie. 2 files per reply....          

            // Contains a flag which says whether we're now in
            // four char mode
            private bool fourCharFileNumbers = false;

            private Int32 oldFileStart = 0;
            private Int32 oldFileEnd = 0;
            private Int32 newFileStart = 0;
            private Int32 newFileEnd = 0;

            private IseriesFile logFile = new IseriesFile();

            // Statistics
            private Int32 filesExpected = 0;
            private Int32 filesCount = 0;
            private Int32 fileLinesExpected = 0;
            private Int32 fileLinesCount = 0;


            private string logFileDestinationFolder = @"c:\";

            private string transferredByUserName = "Unknown";

            private string listSeparator = ",";

            #region Date search

            private DateTime currentSearchDate;
            private DateTime currentSearchFileDate;

            private BinaryDateSearch dateSearcher = new BinaryDateSearch();

            private FileList dateSearchFileList = new FileList();

            private bool searchDone = false;
            // The stage within the overall date search...
            // 0 Prepare newest items
            // 1 Search newest items - first file
            // 2 Prepare newest items - last file
            // 3 Search newest items - last file
            // 4 Prepare oldest items
            // 5 Search oldest items - first file
            // 6 Prepare oldest items - last file
            // 7 Search oldest items - last file
            // 8 Finish
            private int searchStage = 0;

            #endregion

            // Cultural info
            private CultureInfo ukCulture = new CultureInfo("en-GB");

            #endregion
            #region public methods

            public IseriesLocator()
            {
            setNextState(LocatorCommState.WaitingForDeviceType);
            commEnding = LocatorExpectedEnding.CRorLF;
            expectedNumberOfCharacters = 0;
            }
            /// <summary>
            /// Internal method to send a command to the locator.
            /// </summary>
            /// <param name="commandString">The command to be sent without any line
            /// termination characters.</param>
            /// <returns>Boolean indicating transmission success.</returns>
            public override bool sendCommand(string commandString)
            {
            byte[] sendBytes = new byte[commandString.Length];
            for (int i = 0; i < commandString.Length; i++)
            {
                sendBytes[i] = Convert.ToByte(commandString[i]);
            }
            return channel.writeToChannel(sendBytes);
            }

            #region Control methods

            /// <summary>
            /// This method sets the date in the locator's RTC chip.  It can
            /// be used at any time.
            /// 
            /// If the string exceeds 6 characters it is silently truncated to 
            /// that length.
            /// </summary>
            /// <param name="dateString">Date to set - "YYMMDD".</param>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult setDate(string dateString)
            {
            if (getState() != LocatorCommState.Ready)
            {
                // Don't allow since our state machine is busy
                return LocatorResult.Busy;
            }
            string dateStr = dateString;
            if (dateStr.Length > 6)
            {
                dateStr = dateStr.Substring(0, 6);
            }
            string commandStr = "d" + dateStr;
            if (sendCommand(commandStr))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }

            /// <summary>
            /// This method sets the time in the locator's RTC chip.  It can
            /// be used at any time.
            /// 
            /// If the string exceeds 4 characters it is silently truncated to 
            /// that length.
            /// </summary>
            /// <param name="timeString">Time to set - "HHMM".</param>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult setTime(string timeString)
            {
            if (getState() != LocatorCommState.Ready)
            {
                // Don't allow since our state machine is busy
                return LocatorResult.Busy;
            }
            string timeStr = timeString;
            if (timeStr.Length > 4)
            {
                timeStr = timeStr.Substring(0, 4);
            }
            string commandStr = "t" + timeStr;
            if (sendCommand(commandStr))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }

            /// <summary>
            /// This method sets the serial number for writing to files.  It can
            /// be used at any time.
            /// 
            /// If the string exceeds 6 characters it is silently truncated to 
            /// that length.
            /// </summary>
            /// <param name="serialNumber">Serialnumber.</param>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult setSerialNumber(string serialNumber)
            {
            if (getState() != LocatorCommState.Ready)
            {
                // Don't allow since our state machine is busy
                return LocatorResult.Busy;
            }
            string serialStr = serialNumber;
            if (serialStr.Length > 6)
            {
                serialStr = serialStr.Substring(0, 6);
            }
            string commandStr = "s" + serialStr;
            if (sendCommand(commandStr))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }

            /// <summary>
            /// This method sets the calibration date for the locator.  It can
            /// be used at any time.
            /// 
            /// If the string exceeds 6 characters it is silently truncated to 
            /// that length.
            /// </summary>
            /// <param name="calDateString">Date to set - "YYMMDD".</param>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult setCalDate(string calDateString)
            {
            if (getState() != LocatorCommState.Ready)
            {
                // Don't allow since our state machine is busy
                return LocatorResult.Busy;
            }
            string dateStr = calDateString;
            if (dateStr.Length > 6)
            {
                dateStr = dateStr.Substring(0, 6);
            }
            string commandStr = "c" + dateStr;
            if (sendCommand(commandStr))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }

            /// <summary>
            /// This method sets the user id (login name) to write into the locator.
            /// </summary>
            /// <param name="userId">String containing the user id.</param>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult setUserId(string userId)
            {
            if (getState() != LocatorCommState.Ready)
            {
                // Don't allow since our state machine is busy
                return LocatorResult.Busy;
            }
            string userStr = userId;
            if (userStr.Length > 6)
            {
                userStr = userStr.Substring(0, 6);
            }
            else
            {
                userStr = userStr.PadRight(6);
            }
            identity.userName = userStr;
            string commandStr = "i" + userStr;
            if (sendCommand(commandStr))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }

            /// <summary>
            /// This method sets the contact name (to be written to a file).
            /// </summary>
            /// <param name="contactName">String containing the contact name.</param>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult setContactName(string contactName)
            {
            if (getState() != LocatorCommState.Ready)
            {
                // Don't allow since our state machine is busy
                return LocatorResult.Busy;
            }
            string nameStr = contactName;
            if (nameStr.Length > 6)
            {
                nameStr = nameStr.Substring(0, 6);
            }
            else
            {
                nameStr = nameStr.PadRight(6);
            }
            identity.contactName = nameStr;
            string commandStr = "m" + nameStr;
            if (sendCommand(commandStr))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }

            /// <summary>
            /// This method sets the contact telephone number (to be written to a file).
            /// </summary>
            /// <param name="telephone">String containing the telephone number.</param>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult setTelephone(string telephone)
            {
            if (getState() != LocatorCommState.Ready)
            {
                // Don't allow since our state machine is busy
                return LocatorResult.Busy;
            }
            string phoneStr = telephone;
            if (phoneStr.Length > 14)
            {
                phoneStr = phoneStr.Substring(0, 14);
            }
            else
            {
                phoneStr = phoneStr.PadRight(14);
            }
            identity.contactTelephone = phoneStr;
            string commandStr = "p" + phoneStr;
            if (sendCommand(commandStr))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }

            /// <summary>
            /// This method requests the user name, contact and telephone data
            /// set in the locator.  This method is exclusive, and can
            /// use used when no commands are pending.  The data is returned in the
            /// identity.
            /// </summary>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult requestContactDetails()
            {
            if (getState() != LocatorCommState.Ready)
            {
                // Don't allow since our state machine is busy
                return LocatorResult.Busy;
            }

            return getContactDetails();
            }

            #endregion

            #region Communication helper methods

            private LocatorResult getContactDetails()
            {
            string commandStr = "rxyz";
            byte[] sendBytes = new byte[commandStr.Length];
            for (int i = 0; i < commandStr.Length; i++)
            {
                sendBytes[i] = Convert.ToByte(commandStr[i]);
            }
            setNextState(LocatorCommState.WaitingForReplyContactDetails);
            commEnding = LocatorExpectedEnding.NumChars;
            expectedNumberOfCharacters = 30;
            flushReceiveBuffer();
            if (channel.writeToChannel(sendBytes))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }

            private LocatorResult getCommonDetails()
            {
            string commandStr = "Common";
            byte[] sendBytes = new byte[commandStr.Length];
            for (int i = 0; i < commandStr.Length; i++)
            {
                sendBytes[i] = Convert.ToByte(commandStr[i]);
            }
            setNextState(LocatorCommState.WaitingForReplyCommonDetails);
            commEnding = LocatorExpectedEnding.CRorLF;
            expectedNumberOfCharacters = 0;
            flushReceiveBuffer();
            if (channel.writeToChannel(sendBytes))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }


            private LocatorResult sendExit()
            {
            string commandStr = "Exit";
            byte[] sendBytes = new byte[commandStr.Length];
            for (int i = 0; i < commandStr.Length; i++)
            {
                sendBytes[i] = Convert.ToByte(commandStr[i]);
            }
            if (channel.writeToChannel(sendBytes))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }


            private LocatorResult sendMain()
            {
            string commandStr = "Main";
            byte[] sendBytes = new byte[commandStr.Length];
            for (int i = 0; i < commandStr.Length; i++)
            {
                sendBytes[i] = Convert.ToByte(commandStr[i]);
            }
            if (channel.writeToChannel(sendBytes))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }

            private LocatorResult sendIndex(int fileNumber)
            {
            string commandStr;
            if (fourCharFileNumbers)
                commandStr = string.Format("Index{0:0000}{0:0000}",fileNumber);
            else
                commandStr = string.Format("Index{0:000}{0:000}", fileNumber);

            byte[] sendBytes = new byte[commandStr.Length];
            for (int i = 0; i < commandStr.Length; i++)
            {
                sendBytes[i] = Convert.ToByte(commandStr[i]);
            }
            flushReceiveBuffer();
            if (channel.writeToChannel(sendBytes))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }

            #endregion

            #region File listing methods

            public override LocatorResult enterDownloadMode()
            {
            string commandStr = "ExitlogFile";
            byte[] sendBytes = new byte[commandStr.Length];
            for (int i = 0; i < commandStr.Length; i++)
            {
                sendBytes[i] = Convert.ToByte(commandStr[i]);
            }
            setNextState(LocatorCommState.WaitingForReplyFileList);
            commEnding = LocatorExpectedEnding.NumChars;
            expectedNumberOfCharacters = (fourCharFileNumbers)?18:15;
            // Reset progress stuff
            status.filesDownloaded = 0;
            status.downloadComplete = false;
            flushReceiveBuffer();
            if (channel.writeToChannel(sendBytes))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }

            #endregion

            #region File download methods

            /// <summary>
            /// This method sends an index request.  Can only be used
            /// once in download mode.
            /// </summary>
            /// <param name="fileNumber">The number of the file to
            /// download details about.</param>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult getFileDetails(int fileNumber)
            {
            string commandStr;
            if (fourCharFileNumbers)
                commandStr = string.Format("Index{0:0000}{0:0000}", fileNumber);
            else
                commandStr = string.Format("Index{0:000}{0:000}", fileNumber);

            byte[] sendBytes = new byte[commandStr.Length];
            for (int i = 0; i < commandStr.Length; i++)
            {
                sendBytes[i] = Convert.ToByte(commandStr[i]);
            }
            flushReceiveBuffer();
            if (channel.writeToChannel(sendBytes))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }

            /// <summary>
            /// This sets the basepath for downloaded files.
            /// </summary>
            /// <param name="destinationPath">The destination path.
            /// Should be terminated "\".</param>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult setFileDestination(string destinationPath)
            {
            logFileDestinationFolder = destinationPath;
            return LocatorResult.Success;
            }
            /// <summary>
            /// This sets the list separator used in CSV files.
            /// </summary>
            /// <param name="sep">The list separator.</param>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult setListSeparator(string sep)
            {
            listSeparator = sep;
            return LocatorResult.Success;
            }
            /// <summary>
            /// This sets the username string to be written un the 'Transferred by'
            /// field.
            /// </summary>
            /// <param name="username">The user name.</param>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult setTransferredByName(string username)
            {
            transferredByUserName = username;
            return LocatorResult.Success;
            }
            /// <summary>
            /// This method downloads the complete file list.
            /// </summary>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult getAllFiles()
            {
            if (getState() != LocatorCommState.DownloadReady)
            {
                // Don't allow since our state machine is busy
                return LocatorResult.Busy;
            }

            string commandStr = "All";
            byte[] sendBytes = new byte[commandStr.Length];
            for (int i = 0; i < commandStr.Length; i++)
            {
                sendBytes[i] = Convert.ToByte(commandStr[i]);
            }
            // Telling Locator to return all files of both types

            filesExpected = newFileEnd - newFileStart + 1 + ((oldFileEnd > 0) ? oldFileEnd - oldFileStart + 1 : 0);
            filesCount = 0;

            setNextState(LocatorCommState.WaitingForReplyFileDetails);
            commEnding = LocatorExpectedEnding.CRorLF;

            flushReceiveBuffer();

            if (channel.writeToChannel(sendBytes))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }


            /// <summary>
            /// This method downloads a range of files.  The start and end points are 
            /// inclusive.
            /// </summary>
            /// <param name="start">The start of the range.</param>
            /// <param name="end">The end of the range.</param>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult getRangeOfFiles(int start, int end)
            {
            if (getState() != LocatorCommState.DownloadReady)
            {
                // Don't allow since our state machine is busy
                return LocatorResult.Busy;
            }

            string commandStr;
            if (fourCharFileNumbers)
                commandStr = string.Format("Index{0:0000}{1:0000}", start, end);
            else
                commandStr = string.Format("Index{0:000}{1:000}", start, end);

            byte[] sendBytes = new byte[commandStr.Length];
            for (int i = 0; i < commandStr.Length; i++)
            {
                sendBytes[i] = Convert.ToByte(commandStr[i]);
            }

            filesExpected = end - start + 1;
            filesCount = 0;

            setNextState(LocatorCommState.WaitingForReplyFileDetails);
            commEnding = LocatorExpectedEnding.CRorLF;

            flushReceiveBuffer();

            if (channel.writeToChannel(sendBytes))
                return LocatorResult.Success;
            else
                return LocatorResult.Failure;
            }


            /// <summary>
            /// Once download mode has been entered this method provides a way
            /// for the downloadMode to be aborted.
            /// </summary>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult abortDownload()
            {
            LocatorResult answer = sendExit();
            setNextState(LocatorCommState.Ready);
            commEnding = LocatorExpectedEnding.CRorLF;
            expectedNumberOfCharacters = 0;

            // Send update
            status.filesDownloaded = filesCount;
            status.downloadComplete = true;

            filesExpected = 0;
            filesCount = 0;
            fileLinesExpected = 0;
            fileLinesCount = 0;
            return answer;
            }

            /// <summary>
            /// Disconnect from the locator.  The locator takes a while 
            /// (over 10 seconds) to connect after disconnecting, so
            /// this disconnection session needs to be for a specific purpose.
            /// </summary>
            /// <returns>Success/Busy.  Busy means that the comms channel is in use.</returns>
            public override LocatorResult disconnect()
            {
            LocatorResult answer = sendExit();
            setNextState(LocatorCommState.WaitingForDeviceType);
            commEnding = LocatorExpectedEnding.CRorLF;
            expectedNumberOfCharacters = 0;

            filesExpected = 0;
            filesCount = 0;
            fileLinesExpected = 0;
            fileLinesCount = 0;
            deviceType = "";
            return answer;
            }

            /// <summary>
            /// Method to find the file range for a given date.
            /// If the date falls in a gap, the file returned to the listener
            /// is the file with just before that date.
            /// </summary>
            /// <param name="searchDateTime"></param>
            /// <returns></returns>
            public override LocatorResult getFileRangeForDate(DateTime searchDateTime)
            {
            if (getState() != LocatorCommState.DownloadReady)
            {
                // Don't allow since our state machine is busy
                return LocatorResult.Busy;
            }

            dateSearchFileList.newFileStart = 0;
            dateSearchFileList.newFileEnd = 0;
            dateSearchFileList.oldFileStart = 0;
            dateSearchFileList.oldFileEnd = 0;

            currentSearchDate = searchDateTime.Date;

            searchStage = 0;
            setNextState(LocatorCommState.DateSearch);
            commEnding = LocatorExpectedEnding.CRorLF;
            return LocatorResult.Success;
            }

            #endregion
            #endregion
            #region internal methods

            /// <summary>
            /// This method pulls any new data that has been written to the channel
            /// from the comms port and puts it in the receiveBuffer.
            /// </summary>
            public override void getReceiveDataFromChannel()
            {
            byte[] recBuf;
            channel.readFromChannel(out recBuf);
            if (receiveInputPointer + recBuf.Length >= RECEIVE_BUFFER_SIZE)
            {
                // This should never happen.  If it does just reset to the
                // earliest point
                receiveInputPointer = 0;
            }
            System.Buffer.BlockCopy(recBuf, 0, receiveBuffer, receiveInputPointer, recBuf.Length);
            receiveInputPointer += recBuf.Length;
            }

            /// <summary>
            /// Convenience method to scan the receive buffer to see if a complete
            /// message has been received.  Looks for CR or NumChars - depending on settings.
            /// </summary>
            private string getReceivedMessage()
            {
            for (int i = 0; i < receiveInputPointer; i++)
            {
                if ((commEnding == LocatorExpectedEnding.CR && receiveBuffer[i] == 13) ||
                (commEnding == LocatorExpectedEnding.LF && receiveBuffer[i] == 10) ||
                (commEnding == LocatorExpectedEnding.CRorLF &&
                (receiveBuffer[i] == 13 || receiveBuffer[i] == 10)) ||
                    (commEnding == LocatorExpectedEnding.NumChars &&
                    i >= expectedNumberOfCharacters - 1))
                {
                    // We have found a CR.  All of the received data up to this point
                    // needs to be processed...
                    int length = i + 1;
                    byte[] msg = new byte[length];

                    System.Buffer.BlockCopy(receiveBuffer, 0, msg, 0, length);
                    // Adjust the buffer to remove extracted data
                    int newLength = receiveInputPointer - length;
                    System.Buffer.BlockCopy(receiveBuffer, length, receiveBuffer, 0, newLength);
                    receiveInputPointer = newLength;
                    // Return the extracted data as a string
                    System.Text.Encoding enc = System.Text.Encoding.ASCII;
                    string str = enc.GetString(msg);

                    return str;
                }
            }
            // If no full message is available, all we can do is return
            // a blank string.
            return "";
            }
            /// <summary>
            /// Enum containing the different strings received from the locator
            /// </summary>
            private enum iSeriesContinuousMessageType
            {
            Invalid, BT1, BT2
            };


            private iSeriesContinuousMessageType getContinuousStringType(string str)
            {
            // Every continuous string must be at least 61 characters, so the fixed-offset reads
            // below (up to index 61 for the DP-first layout) stay in range; anything shorter is
            // treated as not a continuous message.
            if (str.Length < 61)
                return iSeriesContinuousMessageType.Invalid;
            // BT2 looks like this: "DPW 650 SN591556 SW3.2 Rtc 04/03/2008 15:55:00 GD4  00 0 FX"
            if (str[56] == 'D' && str[57] == 'P')
                return iSeriesContinuousMessageType.BT1;
            // BT1 looks like this: "FX0650SW03.31 Rtc 06/03/08 16:34:54  Battery 3V FDlogFile       SN591556"
            if (str[0] == 'D' && str[1] == 'P' && str.Length >= 62)
                return iSeriesContinuousMessageType.BT2;
            return iSeriesContinuousMessageType.Invalid;
            }

            /// <summary>
            /// Process the locator's response to a continuous transmit request.
            /// Looks like this:
            /// "DPW 650 SN591556 SW3.2 Rtc 04/03/2008 15:55:00 GD4  00 0 FX"
            /// </summary>
            /// <param name="str">The string (with line terminator) that was received.</param>
            /// <returns>Boolean indicating request string seen.</returns>
            private bool processContinuousString(string str)
            {
            string rtcDate = "";
            string rtcTime = "";
            string rtcVoltage = "";
            string cvs = "";
            string batteryLevel = "";
            string mode = "";
            string ssi = "0";
            string uom = "";
            string depth = "";
            string deviceModel = "";

            // Which type of string is this?
            iSeriesContinuousMessageType msgType = getContinuousStringType(str);
            if (msgType == iSeriesContinuousMessageType.Invalid)
                return false;

            if (msgType == iSeriesContinuousMessageType.BT1)
            {
                serialNumber = str.Substring(7, 6);
                deviceModel = str.Substring(2, 3);
                swVersion = str.Substring(15, 4);
                rtcDate = str.Substring(28, 8);
                rtcTime = str.Substring(21, 5);
                rtcVoltage = str.Substring(38, 2);
                cvs = str.Substring(42, 1);
                batteryLevel = str.Substring(45, 1);
                mode = str.Substring(48, 1);
                ssi = str.Substring(51, 2);
                uom = str.Substring(55, 1);
                depth = str.Substring(58, 3);
            }

            if (msgType == iSeriesContinuousMessageType.BT2)
            {
                serialNumber = str.Substring(23, 6);
                deviceModel = str.Substring(18, 3);
                swVersion = str.Substring(41, 4);
                rtcDate = str.Substring(47, 8);
                rtcTime = str.Substring(57, 5);
                rtcVoltage = str.Substring(31, 2);
                cvs = str.Substring(38, 1);
                batteryLevel = str.Substring(35, 1);
                mode = str.Substring(11, 1);
                ssi = str.Substring(14, 2);
                uom = str.Substring(8, 1);
                depth = str.Substring(2, 4);
            }

            // The device type is taken from the continuous string only when nothing has set it
            // yet. Once processCommonDetailsString has stored a model name, later continuous
            // strings do not overwrite it; disconnect clears it so the next connection reads it
            // again.
            if (deviceType == null || deviceType == "")
            {
                deviceType = deviceModel;
            }

            // See if the device is in four char mode
            fourCharFileNumbers = (deviceType.Substring(0, 1) == "7");

            // Store RTC time
            currentRtcDate = rtcDate;
            currentRtcTime = rtcTime;

            identity.serialNumber = serialNumber;
            identity.modelType = deviceType;
            identity.firmwareVersion = swVersion;
            // Convert this into format DD/MM/YYYY hh:mm:ss for consistency with eLoc
            string dateAndTimeString = rtcDate + " " + rtcTime;
            // The date here is "dd/MM/yy" (two-digit year) and withSeconds is false, so only day,
            // month, year, hour and minute are parsed. For example, "06/03/08 16:34" gives 6 March
            // 2008 at 16:34:00.
            identity.dateAndTime = convertLocatorDateTimeString(dateAndTimeString, false);
            int temp;
            // TryParse sets the out value to 0 on failure, so a blank or garbled field becomes 0
            // rather than keeping the previous reading.
            int.TryParse(rtcVoltage, out temp);
            identity.calDueMonths = temp;
            bool boolResult;
            // bool.TryParse accepts only "True" or "False" text. A one-character field such as "0"
            // or "1" fails and gives false.
            bool.TryParse(cvs, out boolResult);
            identity.estOk = boolResult;
            int.TryParse(batteryLevel, out temp);
            identity.batteryLevel = temp;
            identity.mode = mode;
            int.TryParse(ssi, out temp);
            identity.ssi = temp;
            identity.uom = uom;
            int.TryParse(depth, out temp);
            identity.depth = temp;

            return true;
            }

            /// <summary>
            /// This method processes a string that contains the file list.  It should be
            /// called when in the WaitForReplyFileList state.  The fileList object is populated
            /// and locatorReceivedFileList is called to tell the calling program to
            /// access it.
            /// </summary>
            /// <param name="str">The string to process.</param>
            /// <returns>Boolean, true if there was a file list in the string.</returns>
            private bool processFileListString(string str)
            {
            // if in four char mode, string must be 18 or more
            // if not, string must be at least 15
            if ((fourCharFileNumbers && str.Length < 18) || (!fourCharFileNumbers && str.Length < 15))
                return false;

            if (str.Substring(0, 4) != "File")
            {
                // This request for a file list should always produce a valid file list...
                return false;
            }

            // In four-digit mode the new-file end is at offset 4 and the old range at offsets 9
            // and 13. In three-digit mode the new-file end is at 4 and the old range at 8 and 11.
            // New files are always numbered from 1. A field that fails to parse leaves its range
            // value at 0, which the date search then reads as "no files of that kind".
            if (fourCharFileNumbers)
            {
                int.TryParse(str.Substring(9, 4), out oldFileStart);
                int.TryParse(str.Substring(13, 4), out oldFileEnd);
                newFileStart = 1;
                int.TryParse(str.Substring(4, 4), out newFileEnd);
            }
            else
            {
                // Old file range
                int.TryParse(str.Substring(8, 3), out oldFileStart);
                int.TryParse(str.Substring(11, 3), out oldFileEnd);
                // New file range
                newFileStart = 1;
                int.TryParse(str.Substring(4, 3), out newFileEnd);
            }

            FileList fileList = new FileList();
            fileList.oldFileStart = oldFileStart;
            fileList.oldFileEnd = oldFileEnd;
            fileList.newFileStart = newFileStart;
            fileList.newFileEnd = newFileEnd;
            fileList.source = FileList.Source.LocatorFileList;
            if (ReceivedFileListEventHandler != null)
            {
                ReceivedFileListEventHandler(fileList);
            }

            return true;
            }

            /// <summary>
            /// This method processes the string returned in response to get the file details.
            /// The string starts with "Head" and holds the file number, the file start
            /// address, the file length and the file date.
            /// </summary>
            /// <param name="str">The string to process.</param>
            /// <returns>Boolean, true if there was a file header in the string.</returns>
            private bool processFileDetailString(string str)
            {
            try
            {
                commsDebugLog("Entered processFileDetailsString():" + System.Environment.NewLine);


                iSeriesContinuousMessageType msgType = getContinuousStringType(str);

                // A continuous-transmit string arriving here means the locator has left download
                // mode, so the whole download is abandoned instead of waiting for a header.
                if (msgType != iSeriesContinuousMessageType.Invalid)
                {
                    // It is a continuous transmit message.  We should abort
                    this.abortDownload();
                    return false;
                }

                if (str.Length < 35)
                    return false;
                if (str.Substring(0, 4) != "Head")
                {
                    return false;
                }
                int temp;
                int temp1;
                int temp2;
                // Calculate fileNumber
                int.TryParse(str.Substring(4, 3), out temp);
                int.TryParse(str.Substring(7, 3), out temp1);
                int fileNumber = 256 * temp1 + temp;

                // Get fileStartAddress
                int.TryParse(str.Substring(11, 3), out temp);
                int.TryParse(str.Substring(14, 3), out temp1);
                int fileStartAddress = 256 * temp1 + temp;

                // Get fileLength
                int.TryParse(str.Substring(18, 3), out temp);
                int.TryParse(str.Substring(21, 3), out temp1);
                int.TryParse(str.Substring(24, 3), out temp2);
                // The length is three bytes, low byte first. For example, "016" "039" "000" gives
                // 0 * 65536 + 39 * 256 + 16 = 10000. This count is the number of T lines expected
                // for the file.
                int fileLength = (65536 * temp2) + (256 * temp1) + temp;

                // Get fileDateString
                string fileDateString = str.Substring(28, 6);

                logFile.transferredBy = transferredByUserName;
                try
                {
                    // The connect time is parsed as dd/MM/yyyy HH:mm:ss using en-GB rules. If no
                    // connection has been recorded yet, the parse fails and the default DateTime
                    // is stored.
                    logFile.transferDateTime = DateTime.Parse(connectPcDate + " " + connectPcTime, ukCulture.DateTimeFormat);
                }
                catch
                {
                    logFile.transferDateTime = new DateTime();
                }
                try
                {
                    // The RTC date captured at connect has a two-digit year. What DateTime.Parse
                    // makes of it follows the en-GB calendar's two-digit-year rule, not the +2000
                    // used elsewhere in this class.
                    logFile.rtcDateTime = DateTime.Parse(connectRtcDate + " " + connectRtcTime, ukCulture.DateTimeFormat);
                }
                catch
                {
                    logFile.rtcDateTime = new DateTime();
                }

                logFile.fileIndex = fileNumber;
                logFile.fileStartAddress = fileStartAddress;
                logFile.fileLength = fileLength;
                logFile.serialNumber = serialNumber;
                logFile.userID = locatorUserName;
                logFile.firmwareVersion = swVersion;
                logFile.model = deviceType;
                logFile.fileDateString = fileDateString;

                // The previous file's lines are dropped here, so each CSV holds only the lines
                // received after this header.
                logFile.lines.Clear();
                fileLinesExpected = fileLength;
                fileLinesCount = 0;

                return true;
            }
            catch (Exception exc)
            {
                commsDebugLog("Error processFileDetailsString():" + System.Environment.NewLine +
                            "Message: " + System.Environment.NewLine +
                            exc.Message + System.Environment.NewLine +
                            "InnerException:" + System.Environment.NewLine +
                            exc.InnerException);

                return false;
            }

            }

            /// <summary>
            /// This method processes the string returned during a date search
            /// to provide the date contained in the locator.
            /// </summary>
            /// <param name="str">The string to process.</param>
            /// <returns>Boolean, true if there was a file header in the string.</returns>
            private bool processDateSearchFileDetailString(string str)
            {

            // Check if received string is old BT1 or new BT2 format
            // and abort if so.
            iSeriesContinuousMessageType msgType = getContinuousStringType(str);
            // The length is checked before the type because a string shorter than 34 characters
            // cannot be a header, and Substring below would throw on it.
            if (str.Length < 34)
                return false;
            else if (msgType != iSeriesContinuousMessageType.Invalid)
            {
                // It is a continuous transmit message.  We should abort
                this.abortDownload();
                return false;
            }
            else if (str.Substring(0, 4) != "Head")
            {
                return false;
            }
            else
            {
                int fileDay = 1;
                int fileMonth = 1;
                int fileYear = 0;
                try
                {
                    // Get fileDateString
                    string fileDateString = str.Substring(28, 6);
                    fileDay = int.Parse(fileDateString.Substring(0, 2));
                    fileMonth = int.Parse(fileDateString.Substring(2, 2));
                    // The file date is DDMMYY and the year is taken as 20YY. For example, "150309"
                    // gives 15 March 2009.
                    fileYear = int.Parse(fileDateString.Substring(4, 2)) + 2000;
                }
                catch
                {
                    return false;
                }
                try
                {
                    // An impossible day or month, such as an unset date, makes DateTime throw. The
                    // whole download mode is then aborted, which also ends the date search.
                    currentSearchFileDate = new DateTime(fileYear, fileMonth, fileDay);
                }
                catch
                {
                    // This happens if the date in the file is 60510 or 60610 (no date)
                    // etc.
                    this.abortDownload();
                    return false;
                }
                return true;
            }
            }

            /// <summary>
            /// This method processes the string returned in the response to a read contact details.
            /// The string is laid out like this:
            ///  >i at 0, followed by the user name (6 chars)
            ///  >m at 8, followed by the user contact (6 chars)
            ///  >p at 16, followed by the user telephone (13 chars)
            /// </summary>
            /// <param name="str">The string to process.</param>
            /// <returns>Boolean, true if there were contact details in the string.</returns>
            private bool processContactDetailsString(string str)
            {
            // The reply has a fixed length of 30, which is the exact count requested in
            // getContactDetails. Markers are expected at offsets 0 ('i'), 8 ('m') and 16 ('p').
            if (str.Length < 30)
                return false;
            if (str.Substring(0, 1) != "i" ||
                str.Substring(8, 1) != "m" ||
                str.Substring(16, 1) != "p")
            {
                return false;
            }
            locatorUserName = str.Substring(1, 6);
            identity.userName = locatorUserName;
            identity.contactName = str.Substring(9, 6);
            // Only 13 telephone characters are read back, although setTelephone sends 14 padded
            // characters.
            identity.contactTelephone = str.Substring(17, 13);

            return true;
            }

            /// <summary>
            /// Processes the string containing common device details
            /// to determine device type.
            /// </summary>
            /// <param name="str">The string to process.</param>
            /// <returns>Boolean, true if there were common details in the string.</returns>
            private bool processCommonDetailsString(string str)
            {
            try
            {
                commsDebugLog("Entered processCommonDetailString()" + System.Environment.NewLine);

                if (str.Length < 23)
                    return false;
                if (str.Substring(0, 2) != "SN")
                {
                    return false;
                }

                int modelId = -1;
                string model = "";
                try
                {
                    // The model digit is at offset 15. A non-digit keeps modelId at -1, which
                    // falls to the default case, so deviceType becomes an empty string.
                    modelId = int.Parse(str.Substring(15, 1));
                }
                catch
                {
                    // Keep with the default
                }

                switch (modelId)
                {
                    case 0:
                        model = "600";
                        break;
                    case 1:
                        model = "650";
                        break;
                    case 2:
                        model = "600xf";
                        break;
                    case 3:
                        model = "650xf";
                        break;
                    case 4:
                        model = "700";
                        break;
                    case 5:
                        model = "750";
                        break;
                    case 6:
                        model = "700xf";
                        break;
                    case 7:
                        model = "750xf";
                        break;
                    default:
                        // Keep with the default
                        break;
                }

                // This overwrites the type taken from the continuous string and is used by
                // processContinuousString and as the model name in saved files.
                deviceType = model;
                identity.modelType = model;

                return true;
            }
            catch (Exception exc)
            {
                commsDebugLog("Error processCommonDetailsString():" + System.Environment.NewLine +
                    "Message: " + System.Environment.NewLine +
                    exc.Message + System.Environment.NewLine +
                    "InnerException:" + System.Environment.NewLine +
                    exc.InnerException);
                return false;
            }
            }

            /// <summary>
            /// This method decodes the single character mode diagnostic
            /// codes returned in the eloc continuous message
            /// into a string.
            /// </summary>
            /// <param name="mode">The message character.</param>
            /// <returns>The mode.</returns>
            private string getModeName(string mode)
            {
            string result = "";
            switch (mode)
            {
                case "0":
                    result = "Power";
                    break;
                case "1":
                    result = "Radio";
                    break;
                case "2":
                    result = "8KHz";
                    break;
                case "3":
                    result = "33KHz";
                    break;
                case "4":
                    result = "Auto";
                    break;
                case "5":
                    result = "512Hz";
                    break;
                case "6":
                    result = "640Hz";
                    break;
                case "A":
                    result = "Power";
                    break;
                case "B":
                    result = "Radio";
                    break;
                case "C":
                    result = "8KHz";
                    break;
                case "D":
                    result = "33KHz";
                    break;
                case "E":
                    result = "Auto";
                    break;
                case "F":
                    result = "512Hz";
                    break;
                case "G":
                    result = "640Hz";
                    break;
                default:
                    result = mode;
                    break;
            }
            return result;
            }

            /// <summary>
            /// This method decodes the model id number 
            /// into a string.
            /// </summary>
            /// <param name="modelId">The model id character.</param>
            /// <returns>The model name.</returns>
            private string getModelName(string modelId)
            {
            string result = "";
            switch (modelId)
            {
                case "0":
                    result = "600";
                    break;
                case "1":
                    result = "650";
                    break;
                case "2":
                    result = "600xf";
                    break;
                case "3":
                    result = "650xf";
                    break;
                case "4":
                    result = "700";
                    break;
                case "5":
                    result = "750";
                    break;
                case "6":
                    result = "700xf";
                    break;
                case "7":
                    result = "750xf";
                    break;
                default:
                    result = modelId;
                    break;
            }
            return result;
            }

            /// <summary>
            /// This method processes the strings that contain the line samples.
            /// It should be called when in the WaitForReplyFileContents state.
            /// </summary>
            /// <param name="str">The string to process.</param>
            /// <returns>Boolean, true if there was a file line in the string.</returns>
            private bool processFileContentString(string str)
            {
            string dateString = "";
            string timeString = "";
            string calString = "";
            string estString = "";
            string batteryString = "";
            string modeString = "";
            string signalString = "";
            string hazardString = "";
            string unitString = "";
            string lineSondeString = "";
            string depthString = "";
            const int POS_TS = 1;
            const int LEN_TS = 8;
            const int POS_BEG = 19;
            const int POS_EN = 22;
            const int POS_RD = 24;
            const int POS_DRT = 26;
            const int POS_SIG = 28;
            const int LEN_SIG = 2;
            const int POS_HZ = 31;
            const int POS_UD = 32;
            const int POS_LS = 33;
            const int POS_DEP = 35;
            const int LEN_DEP = 3;
            // These may be blank if there is a sensor error, so set accordingly
            string latString = "";
            string lonString = "";
            const int POS_LAT = 38;
            const int LEN_LAT = 10;
            const int POS_LON = 48;
            const int LEN_LON = 11;

            // Fields run up to offset 38. Latitude and longitude are read only when the line
            // reaches 59 characters (offset 48 plus 11).
            if (str.Length < 38)
                return false;

            if (str.Substring(0, 1) != "T")
            {
                return false;
            }
            try
            {
                dateString = str.Substring(POS_TS, LEN_TS);
                // The date occupies offsets 1 to 8 and the time offsets 10 to 17. They are joined
                // as "time date" and parsed with en-GB rules, so a malformed pair gives the
                // default DateTime rather than rejecting the line.
                timeString = str.Substring(10, 8);
                calString = str.Substring(POS_BEG, 2);
                estString = str.Substring(POS_EN, 1);
                batteryString = str.Substring(POS_RD, 1);
                modeString = str.Substring(POS_DRT, 1);
                signalString = str.Substring(POS_SIG, LEN_SIG);
                hazardString = str.Substring(POS_HZ, 1);
                unitString = str.Substring(POS_UD, 1);
                lineSondeString = str.Substring(POS_LS, 1);
                depthString = str.Substring(POS_DEP, LEN_DEP);
            }
            catch
            {
            }
            try
            {
                // Put these into an iSeriesFileLine just to convert the NMEA data
                IseriesFileLine isFileLine = new IseriesFileLine();

                // Convert this into format DD/MM/YYYY hh:mm:ss for consistency with eLoc
                string logDate = timeString + " " + dateString;
                try
                {
                    isFileLine.logDateTime = DateTime.Parse(logDate, ukCulture.DateTimeFormat);
                }
                catch
                {
                    isFileLine.logDateTime = new DateTime();
                }

                int intResult;
                int.TryParse(calString, out intResult);
                isFileLine.calDueMonths = intResult;
                isFileLine.estPerformed = estString;
                // Only codes 2, 6 and 7 mean the test was performed. Any other value, including
                // blank, is recorded as "No".
                switch (estString)
                {
                    case "0":
                        isFileLine.estPerformed = "No";
                        break;
                    case "2":
                        isFileLine.estPerformed = "Yes/";
                        break;
                    case "6":
                        isFileLine.estPerformed = "Yes/ERR";
                        break;
                    case "7":
                        isFileLine.estPerformed = "Yes/PAS";
                        break;
                    default:
                        isFileLine.estPerformed = "No";
                        break;
                }
                int.TryParse(batteryString, out intResult);
                isFileLine.batteryLevel = intResult;

                isFileLine.mode = modeString;
                int.TryParse(signalString, out intResult);
                isFileLine.signal = intResult;
                if (hazardString.ToLower() == "1")
                    isFileLine.hazard = true;
                else
                    isFileLine.hazard = false;
                isFileLine.unit = unitString;
                isFileLine.lineOrSonde = lineSondeString;

                try
                {
                    // double.Parse uses the current thread culture here, unlike the invariant
                    // culture used for the coordinates. A blank depth (sensor error) is stored as
                    // null.
                    isFileLine.depth = double.Parse(depthString);
                }
                catch
                {
                    isFileLine.depth = null;
                }
                if (str.Length >= (POS_LON + LEN_LON))
                {
                    latString = str.Substring(POS_LAT, LEN_LAT);
                    lonString = str.Substring(POS_LON, LEN_LON);
                    double dLat;
                    // Coordinates are parsed with the invariant culture so the '.' decimal point
                    // works whatever the PC locale is. A failed parse gives 0, which is then
                    // converted as if it were a real position.
                    double.TryParse(latString, NumberStyles.Any, CultureInfo.InvariantCulture, out dLat);
                    isFileLine.latitude = CalbeRel.LocatorUtils.LocatorFunctions.nmeaTodegrees(dLat);
                    double dLon;
                    double.TryParse(lonString, NumberStyles.Any, CultureInfo.InvariantCulture, out dLon);
                    isFileLine.longitude = CalbeRel.LocatorUtils.LocatorFunctions.nmeaTodegrees(dLon);
                }
                else
                {
                    isFileLine.latitude = null;
                    isFileLine.longitude = null;
                }
                logFile.lines.Add(isFileLine);
                // Every stored line counts toward fileLinesExpected. The file is considered
                // complete only when this count reaches the header's length.
                fileLinesCount++;
            }
            catch
            {
                return false;
            }
            return true;
            }
            #endregion
            #region public inherited method to execute state machine

            /// <summary>
            /// This is called periodically by the host. Each tick processes at most one received
            /// message, then publishes progress as percentages: 50 of 200 lines gives 25.
            /// </summary>
            public override void clock()
            {
            // Run the state machine
            scanStateMachine();

            // Calculate progress
            status.fileDownloadProgress = (fileLinesExpected != 0) ?
            ((double)fileLinesCount * 100 / fileLinesExpected) : 0;
            status.overallDownloadProgress = (filesExpected != 0) ?
            ((double)filesCount * 100 / filesExpected) : 0;

            if (CommsStatusEventHandler != null)
            {
                CommsStatusEventHandler(status);
            }
            }

            #endregion

            #region Utility methods

            public void SetCulture(CultureInfo culture)
            {
            this.culture = culture;
            }

            /// <summary>
            /// The expected layout is "dd/MM/yy HH:mm[:ss]" with fixed offsets, and the year is
            /// taken as 20yy. Any parse or range failure returns the default DateTime instead of
            /// throwing.
            /// </summary>
            private DateTime convertLocatorDateTimeString(string strDateTime, bool withSeconds)
            {
            DateTime result = new DateTime();
            try
            {
                int day = int.Parse(strDateTime.Substring(0, 2));
                int month = int.Parse(strDateTime.Substring(3, 2));
                int year = int.Parse(strDateTime.Substring(6, 2)) + 2000;
                int hour = int.Parse(strDateTime.Substring(9, 2));
                int minute = int.Parse(strDateTime.Substring(12, 2));
                int second;
                if (!withSeconds)
                    second = 0;
                else
                    second = int.Parse(strDateTime.Substring(15, 2));
                result = new DateTime(year, month, day, hour, minute, second);
            }
            catch
            {
                // Result stays as the default DateTime
            }

            return result;
            }

            #endregion
            #region internal state machine helper methods
            /// <summary>
            /// Override the base method to take account of state changes.  This will update
            /// the commStatus structure with the overall state and sub-state.
            /// </summary>
            /// <param name="nextState">The state to enter.</param>
            protected override void setNextState(LocatorCommState nextState)
            {
            base.setNextState(nextState);
            switch (nextState)
            {
                case LocatorCommState.WaitingForDeviceType:
                    status.mode = LocatorCommsMode.NotConnected;
                    break;
                case LocatorCommState.WaitingForReplyContactDetails:
                    status.mode = LocatorCommsMode.Connecting;
                    break;
                case LocatorCommState.Ready:
                    status.mode = LocatorCommsMode.Connected;
                    break;
                case LocatorCommState.WaitingForReplyFileList:
                    status.mode = LocatorCommsMode.Searching;
                    break;
                case LocatorCommState.DownloadReady:
                    status.mode = LocatorCommsMode.InDownloadMode;
                    break;
                case LocatorCommState.WaitingForReplyFileDetails:
                    status.mode = LocatorCommsMode.RetrievingFiles;
                    break;
                case LocatorCommState.WaitingForReplyFileContent:
                    status.mode = LocatorCommsMode.RetrievingFiles;
                    break;
                case LocatorCommState.DateSearch:
                    status.mode = LocatorCommsMode.Searching;
                    break;
                case LocatorCommState.WaitingForReplyDateSearchFileDetails:
                    status.mode = LocatorCommsMode.Searching;
                    break;
                default:
                    break;
            }
            }
            /// <summary>
            /// The state machine itself...
            /// Note that in each state this state machine only
            /// looks for complete messages of the expected type.
            /// Hence it is not really necessary to parse error
            /// or general purpose messages received.  If the
            /// message received is the expected type it is
            /// processed, if not, nothing is done.  The result of
            /// this is that when locatorReadyToReceive is true,
            /// the most recently used command in any event handler
            /// procedure is the one that was executed, regardless
            /// of the state it was entered in at the time.
            ///
            /// This is only a problem for programmers...
            ///
            /// If no event happened in a certain state that causes
            /// the state to change (just a communication message
            /// received) a call to the handler routine must be 
            /// still be made (if it is set up) to ensure that lock-ups
            /// cannot occur.
            /// </summary>
            private void scanStateMachine()
            {
            // For date search
            int nextIndex = 0;
            bool abort = false;
            bool isHeader = false;            

            // Get message from channel each time...
            string str = getReceivedMessage();

            switch (getState())
            {
                case LocatorCommState.WaitingForDeviceType:
                    if (isStateEntry())
                    {
                        commsDebugLog("In state WaitingForDeviceType");
                    }

                    if (processContinuousString(str))
                    {
                        // The PC and RTC times at first contact are recorded once per connection
                        // and stamped into every file downloaded afterwards.
                        connectPcDate = DateTime.Now.ToString("dd/MM/yyyy");
                        connectPcTime = DateTime.Now.ToString("HH:mm:ss");
                        connectRtcDate = currentRtcDate;
                        connectRtcTime = currentRtcTime;

                        // Get contact details
                        getContactDetails();
                    }

                    break;

                case LocatorCommState.WaitingForReplyContactDetails:
                    if (isStateEntry())
                    {
                        commsDebugLog("In state WaitingForReplyContactDetails");
                    }

                        // On timeout the request is resent, but the current message is still tried
                        // below, so a late reply that arrives on the same tick is accepted.
                        if (isTimedOut())
                        {
                            commsDebugLog("Timeout in WaitingForReplyContactDetails");
                            // Retry...
                            getContactDetails();
                        }
                        if (!processContactDetailsString(str))
                            return;

                        // Success - move on
                        setNextState(LocatorCommState.Ready);

                        // Keep an eye out for anything...
                        commEnding = LocatorExpectedEnding.CRorLF;
                        expectedNumberOfCharacters = 0;
                    break;

                case LocatorCommState.Ready:
                    if (isStateEntry())
                    {
                        commsDebugLog("In state Ready");
                    }

                    if (!processContinuousString(str))
                    {
                        return;
                    }

                    // Update identity profile event handler
                    if (ReceivedIdentityEventHandler != null)
                        ReceivedIdentityEventHandler(identity);
                    break;

                case LocatorCommState.WaitingForReplyFileList:
                    if (isStateEntry())
                    {
                        commsDebugLog("In state WaitingForReplyFileList");
                    }

                    // A valid file-list reply leads directly to a "Common" request. DownloadReady
                    // is reached only after the model digit has been read, so file numbering and
                    // file names use the right model.
                    if (!processFileListString(str))
                        return;

                    // Success - move on
                    getCommonDetails();
                    break;

                case LocatorCommState.WaitingForReplyCommonDetails:
                    if (isStateEntry())
                    {
                        commsDebugLog("In state WaitingForReplyCommonDetails");
                    }

                    if (isTimedOut())
                    {
                        commsDebugLog("Timeout in WaitingForReplyCommonDetails");
                        // Retry...
                        getCommonDetails();
                    }
                    if (!processCommonDetailsString(str))
                        return;

                    // Success - move on
                    setNextState(LocatorCommState.DownloadReady);
                    break;

                case LocatorCommState.DownloadReady:
                    if (isStateEntry())
                    {
                        commsDebugLog("In state DownloadReady");
                    }

                    break;

                case LocatorCommState.WaitingForReplyFileDetails:
                    if (isStateEntry())
                    {
                        commsDebugLog("In state WaitingForReplyFileDetails");
                    }

                    if (!processFileDetailString(str))
                        return;

                    // Success - move on

                    // Send a main to start the transfer of the contents of this file
                    sendMain();

                    // We are expecting to receive the file...
                    setNextState(LocatorCommState.WaitingForReplyFileContent);
                    commEnding = LocatorExpectedEnding.CRorLF;
                    expectedNumberOfCharacters = 0;
                    break;

                case LocatorCommState.WaitingForReplyFileContent:
                    if (isStateEntry())
                    {
                        commsDebugLog("In state WaitingForReplyFileContent");
                    }


                    if (isTimedOut())
                    {
                        string timeoutString = string.Format("Timeout in WaitingForReplyFileContent (Serial:{0} File:{1})",
                            logFile.serialNumber,logFile.fileIndex);

                        commsDebugLog(timeoutString);
                        abort = true;
                    }

                    // Check for header message, which indicates that the locator has hung...
                    if (str.Length >= 4 && str.Substring(0,4) == "Head")
                    {
                        string headerString = string.Format("Head received in WaitingForReplyFileContent (Serial:{0} File:{1})",
                        logFile.serialNumber, logFile.fileIndex);

                        commsDebugLog(headerString);
                        abort = true;
                        isHeader = true;
                    }
                    
                    if(!abort)
                    {
                        if (!processFileContentString(str))
                            return;
                        // Reset on success to cater for slow lodgers
                        resetTimeOutTimer();
                        if (fileLinesCount < fileLinesExpected)
                            return;
                    }

                    // We either got the entire file or we timed out
                    // On timeout we still save whatever we received...


                    // Success - move on once we have done something with this file...
                    // Build a filename
                    string dir = string.Format(@"{0}{1}\", logFileDestinationFolder, logFile.serialNumber);
                    DirectoryInfo directory = Directory.CreateDirectory(dir);

                    // File number format depends on the model...
                    string fno;
                    if (fourCharFileNumbers)
                    {
                        fno = logFile.fileIndex.ToString("0000");
                    }
                    else
                    {
                        fno = logFile.fileIndex.ToString("000");
                    }
                    // Build filename string
                    string filename = string.Format(@"{0}sn{1:000000}_f{2}_{3}.CSV", dir, logFile.serialNumber, fno, logFile.fileDateString);

                    // Save the file
                    try
                    {
                        // If the file exists, delete it
                        if (File.Exists(filename))
                        {
                            // Saved files are marked read-only, so the flag must be cleared before
                            // an earlier download of the same file can be deleted and rewritten.
                            File.SetAttributes(filename, File.GetAttributes(filename) & ~FileAttributes.ReadOnly);
                            File.Delete(filename);
                        }
                        if (ImportLegacyCSV)
                        {
                            logFile.writeCsvFile(filename, listSeparator);
                        }
                        else
                        {
                            logFile.writeCsvFileUsingCulture(filename, culture);
                        }
                        File.SetAttributes(filename, File.GetAttributes(filename) | FileAttributes.ReadOnly);
                    }
                    catch
                    {
                        // A file that could not be saved is counted but not reported as received.
                        filename = null;
                    }

                    // Update file counter
                    filesCount++;

                    // Tell the world...
                    if (ReceivedFileEventHandler != null && filename != null)
                    {
                        ReceivedFileEventHandler(filename);
                    }
                    
                    // If this was from a received header, we need to return
                    // to the state that it processed...
                    if (isHeader)
                    {
                        if (!processFileDetailString(str))
                            return;

                        // Success - move on

                        // Send a main to start the transfer of the contents of this file
                        sendMain();

                        // We are expecting to receive the file...
                        setNextState(LocatorCommState.WaitingForReplyFileContent);
                        commEnding = LocatorExpectedEnding.CRorLF;
                        expectedNumberOfCharacters = 0;
                        break;
                
                    }
                    
                    // Return to the ready state once the expected files are all in, else wait for the next file
                    setNextState(filesCount >= filesExpected ? LocatorCommState.DownloadReady : LocatorCommState.WaitingForReplyFileDetails);
                    commEnding = LocatorExpectedEnding.CRorLF;
                    break;

                case LocatorCommState.DateSearch:
                    if (isStateEntry())
                    {
                        commsDebugLog("In state DateSearch");
                    }


                    switch (searchStage)
                    {
                        case 0:
                            // Always do the new ones first...
                            // They are the most likely to be wanted...    
                            // Check to see whether any new files are present
                            // If not, move on to old ones
                            if (newFileStart <= 0 || newFileEnd <= 0)
                            {
                                searchStage = 4;
                            }
                            else
                            {
                                dateSearcher.Reinitialise(newFileStart, newFileEnd, BinaryDateSearch.SearchType.FirstOfBlock);
                                searchStage = 1;
                                searchDone = false;

                            }
                            break;
                        case 1: // Doing newest only - first file
                            // Once the search has returned a result, the search
                            // stage will have been updated to jump to the next
                            // stage or to the end...
                            if (searchDone)
                            {
                                // Move on
                                searchStage = 2;
                            }
                            else
                            {
                                // The search routine has not yet come up with an answer...
                                nextIndex = dateSearcher.GetCurrentPosition();
                                // Each probe asks for one file header (the same number as start
                                // and end). The reply is handled in
                                // WaitingForReplyDateSearchFileDetails, which returns here with
                                // searchDone set once BinaryDateSearch gives a result.
                                sendIndex(nextIndex);
                                setNextState(LocatorCommState.WaitingForReplyDateSearchFileDetails);
                                commEnding = LocatorExpectedEnding.CRorLF;
                            }
                            break;
                        case 2: // Doing newest only - last file
                            dateSearcher.Reinitialise(newFileStart, newFileEnd, BinaryDateSearch.SearchType.LastOfBlock);
                            // Move to next sate
                            searchStage = 3;
                            searchDone = false;
                            break;
                        case 3:
                            if (searchDone)
                            {
                                // Move on
                                searchStage = 4;
                            }
                            else
                            {
                                // The search routine has not yet come up with an answer...
                                nextIndex = dateSearcher.GetCurrentPosition();
                                sendIndex(nextIndex);
                                setNextState(LocatorCommState.WaitingForReplyDateSearchFileDetails);
                                commEnding = LocatorExpectedEnding.CRorLF;
                            }
                            break;
                        case 4:
                            // Check to see whether any old files are present
                            // If not, move on to finish
                            if (oldFileStart <= 0 || oldFileEnd <= 0)
                            {
                                searchStage = 8;
                            }
                            else
                            {
                                dateSearcher.Reinitialise(oldFileStart, oldFileEnd, BinaryDateSearch.SearchType.FirstOfBlock);
                                searchStage = 5;
                                searchDone = false;

                            }
                            break;
                        case 5: // Doing old only - first file
                            // Once the search has returned a result, the search
                            // stage will have been updated to jump to the next
                            // stage or to the end...
                            if (searchDone)
                            {
                                // Move on
                                searchStage = 6;
                            }
                            else
                            {
                                // The search routine has not yet come up with an answer...
                                nextIndex = dateSearcher.GetCurrentPosition();
                                sendIndex(nextIndex);
                                setNextState(LocatorCommState.WaitingForReplyDateSearchFileDetails);
                                commEnding = LocatorExpectedEnding.CRorLF;
                            }
                            break;
                        case 6: // Doing old only - last file
                            dateSearcher.Reinitialise(oldFileStart, oldFileEnd, BinaryDateSearch.SearchType.LastOfBlock);
                            // Move to next sate
                            searchStage = 7;
                            searchDone = false;
                            break;
                        case 7:
                            if (searchDone)
                            {
                                // Move on
                                searchStage = 8;
                            }
                            else
                            {
                                // The search routine has not yet come up with an answer...
                                nextIndex = dateSearcher.GetCurrentPosition();
                                sendIndex(nextIndex);
                                setNextState(LocatorCommState.WaitingForReplyDateSearchFileDetails);
                                commEnding = LocatorExpectedEnding.CRorLF;
                            }
                            break;
                        case 8:
                            // Send the file list back as the result of the date search...
                            dateSearchFileList.source = FileList.Source.DateSearchFileList;
                            // Negative results from the search are reported as 0, the same value
                            // used for "no files in this block".
                            if (dateSearchFileList.newFileStart < 0) dateSearchFileList.newFileStart = 0;
                            if (dateSearchFileList.newFileEnd < 0) dateSearchFileList.newFileEnd = 0;
                            if (dateSearchFileList.oldFileStart < 0) dateSearchFileList.oldFileStart = 0;
                            if (dateSearchFileList.oldFileEnd < 0) dateSearchFileList.oldFileEnd = 0;
                            if (ReceivedFileListEventHandler != null)
                            {
                                ReceivedFileListEventHandler(dateSearchFileList);
                            }
                            
                            // Get back into a sensible state
                            setNextState(LocatorCommState.DownloadReady);
                            commEnding = LocatorExpectedEnding.CRorLF;
                            break;
                        default:
                            break;
                    }

                    break;

                case LocatorCommState.WaitingForReplyDateSearchFileDetails:
                    if (isStateEntry())
                    {
                        commsDebugLog("In state WaitingForReplyDateSearchFileDetails");
                    }


                    if (!processDateSearchFileDetailString(str))
                        return;

                    // Success - move on...
                    int searchResult = dateSearcher.SearchCurrent(currentSearchDate, currentSearchFileDate);
                    if (searchResult == BinaryDateSearch.STILL_LOOKING)
                    {
                        // Need to search some more - ie. more info needed...
                        // Go back to searching state
                        setNextState(LocatorCommState.DateSearch);
                        commEnding = LocatorExpectedEnding.CRorLF;
                    }
                    else
                    {
                        // Found our answer...
                        if (searchStage == 1)
                            dateSearchFileList.newFileStart = searchResult;
                        if (searchStage == 3)
                            dateSearchFileList.newFileEnd = searchResult;
                        if (searchStage == 5)
                            dateSearchFileList.oldFileStart = searchResult;
                        if (searchStage == 7)
                            dateSearchFileList.oldFileEnd = searchResult;

                        // Tell the process to move on...
                        searchDone = true;

                        // Go back to searching state
                        setNextState(LocatorCommState.DateSearch);
                        commEnding = LocatorExpectedEnding.CRorLF;
                    }
                    break;

                default:
                    break;
            }
            }
            #endregion
        }
        #endregion
}
