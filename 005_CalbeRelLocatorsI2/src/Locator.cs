/*
 * Drives an I2 locator over a byte channel. The public command methods only build JSON requests
 * and queue a Sequence. A single background worker thread takes the sequences one at a time,
 * frames each request and hands the bytes to DataOutputEventHandler. It then polls receiveBuffer,
 * which dataInputCallback fills from the serial side under mutexReply. Replies are matched by
 * message id and turned into I2MessageResponse, Feedback or calibration events. File writes switch
 * to a binary packet exchange with one acknowledgement per packet, and calibration verification
 * repeats VerifyNext until the locator reports Done; abort empties the queue and makes the running
 * sequence give up at its next wait.
 */
namespace CalbeRel.Locators.I2
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using CalbeRel.Locators.I2.Csv;
    using global::LocatorsI2.Interfaces;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Setting = CalbeRel.Transmitters.Setting;

    /// <summary>
    /// Encapsulates the protocol of the I2 locator. Every frame is
    /// STX LLLL,SESSION,MSGID,PROTO,001,STATUS,PAYLOAD,CC ETX with a JSON payload; protocol 002
    /// switches the locator into binary file transfer until the end packet.
    /// </summary>
    public class Locator : II2Locator
    {
        /// <summary>
        /// command sequences of the locator; one runs at a time on the worker thread
        /// </summary>
        public enum CommsState
        {
            /// <summary>
            /// The state between sequences; getCurrentState reports it whenever the worker thread
            /// is not running one.
            /// </summary>
            Idle,
            Logon,
            Logoff,
            Enquiry,
            GetInventory,
            SetInventory,
            CommitInventory,
            GetConfig,
            SetConfig,
            GetLogSpan,
            OpenSessionQuery,
            NextSession,
            OpenSession,
            NextEntry,
            FinalizeQuery,
            GetCalRecords,
            GetFaultCodes,
            SetTimeZone,
            SetBluetoothString,
            SetMode,
            Reboot,
            FileWrite,
            CalVerify,
            SetFactoryCalValues,
            Calibrate,
            CalCheck,
            GetCalConstants,
            SetCalConstants,
            CalLogging,
        }

        public enum StateHelperResult
        {
            InProgress,
            Success,
            Failure,
        }

        /// <summary>
        /// One queued command sequence: the JSON requests it sends in turn and what the replies
        /// fill in.
        /// </summary>
        private class Sequence
        {
            /// <summary>
            /// Picks the handler in threadFunction, where FileWrite and CalVerify have their own,
            /// and the branch of state_Command that builds the response.
            /// </summary>
            public CommsState state;
            /// <summary>
            /// For settings sequences this holds one request per Setting in list order, so request
            /// i pairs with settings[i]; CalVerify uses only the first entry and FileWrite none.
            /// </summary>
            public List<string> requests = new List<string>();
            /// <summary>
            /// Null except for settings sequences; a Get sequence writes each reply value back into
            /// these same objects.
            /// </summary>
            public List<Setting> settings;
            /// <summary>
            /// Set only by writeFile; each pair gives a source path on disk and a destination name
            /// on the locator.
            /// </summary>
            public List<FileTransferPair> files;
        }

        /// <summary>
        /// One reply frame taken apart.
        /// </summary>
        private class Reply
        {
            /// <summary>
            /// These defaults stay when a frame has fewer than six comma fields, so such a frame
            /// reads as message id 0 and never matches a sent id, since getMsgId starts at 1.
            /// </summary>
            public string session = "";
            public int messageId = 0;
            public int status = 0;
            public string payload = "";
        }

        /// <summary>
        /// Frame delimiters; getReply searches the byte buffer for them, and wrapMessage puts them
        /// around every request.
        /// </summary>
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        /// <summary>
        /// Fourth header field of a frame; state_FileWrite sends its Write header with 002, and all
        /// other requests go with 001.
        /// </summary>
        private const string PROTOCOL_COMMAND = "001";
        private const string PROTOCOL_FILE = "002";
        /// <summary>
        /// Opcodes form the first two bytes of every binary packet built by sendPacket.
        /// </summary>
        private const UInt16 OP_WRITE_REQUEST = 2;
        private const UInt16 OP_DATA = 3;
        private const UInt16 OP_ACK = 4;
        private const UInt16 OP_END = 6;
        /// <summary>
        /// An acknowledgement is read as six bytes, opcode in bytes 0-1 and block number in bytes
        /// 4-5; bytes 2-3 are not checked.
        /// </summary>
        private const int ACK_LENGTH = 6;
        private const int DEFAULT_RETRIES = 3;
        /// <summary>
        /// Largest number of data bytes in one OP_DATA packet; a 10000-byte file goes as blocks of
        /// 4096, 4096 and 1808 bytes, numbered 1 to 3.
        /// </summary>
        private int writeBlockSize = 4096;
        /// <summary>
        /// dataInputCallback clears the buffer when it already holds more than this many bytes
        /// before adding new data.
        /// </summary>
        private int MAX_MSG_LEN = 65536;

        Thread workerThread;
        private string name;
        /// <summary>
        /// Five-digit session field put into every frame; 00000 until a Logon reply carries a
        /// Session, and again after Logoff.
        /// </summary>
        private string session = "00000";
        /// <summary>
        /// Shared between the serial callback thread and the worker thread; every access goes
        /// through mutexReply.
        /// </summary>
        private List<byte> receiveBuffer = new List<byte>();
        // used to lock when messing with receiveBuffer
        System.Threading.Mutex mutexReply = new System.Threading.Mutex();
        /// <summary>
        /// Also serves as the lock object for queueSequence, abort and threadFunction, which
        /// changes abortSequence under it too.
        /// </summary>
        private Queue<Sequence> sequences = new Queue<Sequence>();
        /// <summary>
        /// Written only by the worker thread: the running sequence's state, or Idle.
        /// </summary>
        private CommsState state = CommsState.Idle;
        Stopwatch replyTimeoutTimer = new Stopwatch();
        /// <summary>
        /// Wait per attempt in sendCommand and sendPacket; with three retries at this value a
        /// silent locator holds a request for about 30 seconds before it fails.
        /// </summary>
        private long replyTimeoutMsec = 10000;
        long maxRetries = DEFAULT_RETRIES;
        /// <summary>
        /// Incremented by getMsgId before each request, so the first id sent is 1.
        /// </summary>
        private int currentMsgId = 0;
        /// <summary>
        /// Set by abort and cleared when the worker takes the next sequence, so an abort reaches
        /// only the sequence running at that moment.
        /// </summary>
        private bool abortSequence = false;
        /// <summary>
        /// Checked only between VerifyNext phases in state_CalVerify; startCalVerify clears it.
        /// </summary>
        private bool stopCalVerify = false;
        /// <summary>
        /// Starts true so that the first StartThread creates the worker; StopThread sets it, and
        /// each waiting loop sees it at its next check.
        /// </summary>
        private bool stopThread = true;

        // events
        public delegate void DataOutputDelegate(byte[] data);
        public delegate void FeedbackDelegate(Feedback evt);
        public delegate void CommandResponseDelegate(I2MessageResponse response);

        /// <summary>
        /// Receives each outgoing frame or packet as raw bytes; with no handler attached,
        /// transmitMessage sends nothing and the wait then runs into its timeout.
        /// </summary>
        public DataOutputDelegate DataOutputEventHandler = null;
        public FeedbackDelegate FeedbackEventHandler = null;
        public CommandResponseDelegate CommandResponseEventHandler = null;
        public Action<string, CalibrationConstants> CalibrationResultsEventHandler = null;
        public Action<CalibrationCheckResults> CalibrationCheckResultsEventHandler = null;
        public Action<AerialState> CalibrationReadingEventHandler = null;
        public Action<AerialState, CalibrationState> CalibrationCheckReadingEventHandler = null;
        public Action<CalibrationVerificationResults> CalibrationVerificationResultsEventHandler = null;

        /// <summary>
        /// replyTimeoutMs sets the wait per attempt; with startThread false, no queued sequence
        /// runs until StartThread is called.
        /// </summary>
        public Locator(string name, long replyTimeoutMs, bool startThread = true)
        {
            this.name = name;
            setReplyTimeout(replyTimeoutMs);
            if (startThread)
            {
                StartThread();
            }
        }

        /// <summary>
        /// create new thread under which all command sequences will be serialized
        /// </summary>
        public void StartThread()
        {
            // Does nothing while a worker is running, so repeated calls never start a second
            // thread.
            if (stopThread)
            {
                // a stopped thread leaves its sequence at the next check; wait for it to end
                if (workerThread != null)
                {
                    workerThread.Join();
                }
                // Cleared before the new thread starts so that its while loop runs.
                stopThread = false;
                workerThread = new Thread(threadFunction);
                // A background thread does not keep the process alive when the application exits.
                workerThread.IsBackground = true;
                workerThread.Start();
            }
        }

        public void StopThread()
        {
            // Does not wait for the worker; the next StartThread joins it before starting a new
            // one.
            stopThread = true;
        }

        public void setReplyTimeout(long v)
        {
            replyTimeoutMsec = v;
        }

        public CommsState getCurrentState()
        {
            return state;
        }

        //-----------------------------------------------------------------
        // Handlers
        //-----------------------------------------------------------------

        public void SetupHandlers(Action<byte[]> dataInputCallback, Action<I2MessageResponse> locatorCommandResponseEvent, Action<Feedback> locatorEvent, Action<string, CalibrationConstants> locatorCalResultsEvent)
        {
            // The first argument is attached as the output handler, so it is what receives the
            // bytes this class transmits.
            AddDataOutputEventHandler(dataInputCallback);
            AddCommandResponseEventHandler(locatorCommandResponseEvent);
            AddFeedBackEventHandler(locatorEvent);
            AddCalibrationResultsEventHandler(locatorCalResultsEvent);
        }

        public void SetHandlersToNull()
        {
            // Also drops the handlers added by the calibration Add methods, so no frames go out
            // and no events are raised until new handlers are added.
            DataOutputEventHandler = null;
            FeedbackEventHandler = null;
            CommandResponseEventHandler = null;
            CalibrationResultsEventHandler = null;
            CalibrationCheckResultsEventHandler = null;
            CalibrationReadingEventHandler = null;
            CalibrationCheckReadingEventHandler = null;
            CalibrationVerificationResultsEventHandler = null;
        }

        /// <summary>
        /// These subscribe alongside existing handlers. SetHandlersToNull is the way to remove
        /// them all.
        /// </summary>
        public void AddDataOutputEventHandler(Action<byte[]> dataInputCallback)
        {
            // Adding the same callback twice makes it run twice for each frame.
            DataOutputEventHandler += dataInputCallback.Invoke;
        }

        public void AddCommandResponseEventHandler(Action<I2MessageResponse> locatorCommandResponseEvent)
        {
            CommandResponseEventHandler += locatorCommandResponseEvent.Invoke;
        }

        public void AddFeedBackEventHandler(Action<Feedback> locatorEvent)
        {
            FeedbackEventHandler += locatorEvent.Invoke;
        }

        public void AddCalibrationResultsEventHandler(Action<string, CalibrationConstants> locatorCalResultsEvent)
        {
            CalibrationResultsEventHandler += locatorCalResultsEvent;
        }

        public void AddCalibrationCheckResultsEventHandler(Action<CalibrationCheckResults> locatorCalResultsEvent)
        {
            CalibrationCheckResultsEventHandler += locatorCalResultsEvent;
        }

        public void AddCalibrationReadingEventHandler(Action<AerialState> calibrationreadingEvent)
        {
            CalibrationReadingEventHandler += calibrationreadingEvent;
        }

        public void AddCalibrationCheckReadingEventHandler(Action<AerialState, CalibrationState> calibrationCheckReading)
        {
            CalibrationCheckReadingEventHandler += calibrationCheckReading;
        }

        public void AddCalibrationVerificationResultsEventHandler(Action<CalibrationVerificationResults> locatorCalVerificationResultsEvent)
        {
            CalibrationVerificationResultsEventHandler += locatorCalVerificationResultsEvent;
        }

        /// <summary>
        /// To be registered with the serial channel. Called asynchronously with whatever part of
        /// a reply has arrived; frames are reassembled by the worker thread.
        /// </summary>
        public void dataInputCallback(byte[] data)
        {
            // Blocks while the worker thread holds the buffer; a Mutex belongs to the thread that
            // took it, so the release must happen on this same thread.
            mutexReply.WaitOne();
            // never going to receive a message this long, so clear buffer
            if (receiveBuffer.Count > MAX_MSG_LEN)
            {
                // This also drops any partial frame already buffered; the pending request then
                // times out and is sent again.
                receiveBuffer.Clear();
            }
            receiveBuffer.AddRange(data);
            mutexReply.ReleaseMutex();
        }

        //-----------------------------------------------------------------
        // Commands: each queues a sequence for the worker thread and returns
        //-----------------------------------------------------------------

        public bool enquiry()
        {
            // These methods return what queueSequence returns, which is always true, so true means
            // queued, not answered.
            return queueSequence(CommsState.Enquiry, "{\"Mod\":\"Sys\",\"Cmd\":\"Enq\"}");
        }

        public bool logOut()
        {
            return queueSequence(CommsState.Logoff, "{\"Mod\":\"Sys\",\"Cmd\":\"Logoff\"}");
        }

        public bool logIn(string user, string pwd)
        {
            JObject request = new JObject();
            request["Mod"] = "Sys";
            request["Cmd"] = "Logon";
            request["User"] = user;
            request["Pwd"] = pwd;
            // Formatting.None keeps the JSON on one line, and JObject escapes quotes in the user
            // name and password.
            return queueSequence(CommsState.Logon, request.ToString(Formatting.None));
        }

        /// <summary>
        /// The list is kept by reference. Its values are filled in as replies arrive, one item per
        /// message, and the same list comes back in the response.
        /// </summary>
        public bool getConfig(List<Setting> settings)
        {
            // Example: a list with one Setting whose key is Volume sends
            // {"Mod":"Cfg","Cmd":"Get","Item":"Volume"} and, after the reply, holds that key's
            // value as text.
            return queueSettings(CommsState.GetConfig, "Cfg", "Get", settings);
        }

        /// <summary>
        /// One item per message: the locator applies one key of each Set.
        /// </summary>
        public bool setConfig(List<Setting> settings)
        {
            return queueSettings(CommsState.SetConfig, "Cfg", "Set", settings);
        }

        public bool getInventory(List<Setting> inventoryChunk)
        {
            return queueSettings(CommsState.GetInventory, "Inv", "Get", inventoryChunk);
        }

        public bool setInventory(List<Setting> settings)
        {
            return queueSettings(CommsState.SetInventory, "Inv", "Set", settings);
        }

        public bool commitInventory()
        {
            return queueSequence(CommsState.CommitInventory, "{\"Mod\":\"Inv\",\"Cmd\":\"Flush\"}");
        }

        public bool putInSetMode()
        {
            // SetMode 1 and 0 share one CommsState with no response type, so either outcome
            // arrives as a Notice feedback.
            return queueSequence(CommsState.SetMode, "{\"Mod\":\"Inv\",\"Cmd\":\"Set\",\"SetMode\":1}");
        }

        public bool putInNormalOperationMode()
        {
            return queueSequence(CommsState.SetMode, "{\"Mod\":\"Inv\",\"Cmd\":\"Set\",\"SetMode\":0}");
        }

        /// <summary>
        /// The dates logged come back as StartDate and EndDate settings in sortable form.
        /// </summary>
        public bool getLogSpan()
        {
            return queueSequence(CommsState.GetLogSpan, "{\"Mod\":\"Log\",\"Cmd\":\"GetDatesLogged\"}");
        }

        public void enterLogDownloadMode()
        {
            // Queues the same request as getLogSpan and discards its result flag.
            getLogSpan();
        }

        public void exitLogDownloadMode()
        {
            finalizeLogQuery();
        }

        public bool getLogSessions(DateTime start, DateTime end)
        {
            // convertToUnix turns a date before 1970 into 0; the result is always true, and the
            // query outcome arrives later as an Integer response.
            getRangeOfFiles(UnixTime.convertToUnix(start), UnixTime.convertToUnix(end));
            return true;
        }

        public void getRangeOfFiles(uint startDate, uint endDate)
        {
            // The reply status comes back as an Integer response; the sessions themselves are then
            // read one by one with getNextLogSession.
            queueSequence(CommsState.OpenSessionQuery, "{\"Mod\":\"Log\",\"Cmd\":\"OpenSessionsByDateRange\",\"DateRange\":{\"StartDate\":"
                + startDate + ",\"EndDate\":" + endDate + "}}");
        }

        public void getAllFiles()
        {
            // 0 to uint.MaxValue covers every date a 32-bit Unix time can hold.
            getRangeOfFiles(0, uint.MaxValue);
        }

        public bool getNextLogSession()
        {
            // Each call fetches one session; its JSON arrives as a Text response with ErrorNumber
            // added, so a nonzero locator status reaches the caller inside the JSON rather than as
            // a Notice.
            return queueSequence(CommsState.NextSession, "{\"Mod\":\"Log\",\"Cmd\":\"NextSessionByDateRange\"}");
        }

        public bool openQueryForSession(string sessionID)
        {
            JObject request = new JObject();
            request["Mod"] = "Log";
            request["Cmd"] = "OpenLogsBySession";
            request["SessionId"] = sessionID;
            return queueSequence(CommsState.OpenSession, request.ToString(Formatting.None));
        }

        public bool getNextLogEntry()
        {
            return queueSequence(CommsState.NextEntry, "{\"Mod\":\"Log\",\"Cmd\":\"NextLogEntry\"}");
        }

        public bool finalizeLogQuery()
        {
            return queueSequence(CommsState.FinalizeQuery, "{\"Mod\":\"Log\",\"Cmd\":\"Finalize\"}");
        }

        public bool GetFaultCodes()
        {
            return queueSequence(CommsState.GetFaultCodes, "{\"Mod\":\"Log\",\"Cmd\":\"GetFaultCodes\"}");
        }

        public bool GetLastCalVerificationDate()
        {
            // The reply comes back as a Json response holding every top-level key of the payload,
            // Mod included.
            return queueSequence(CommsState.GetCalRecords, "{\"Mod\":\"Cal\",\"Cmd\":\"GetCalRecords\"}");
        }

        /// <summary>
        /// The locator holds the zone as its index in SessionID.UTCTimeZones; an unknown label is
        /// refused.
        /// </summary>
        public bool SetUTCTimeZone(string timeZone)
        {
            // A new SessionID is built on each call only to read its table; the first entry whose
            // label matches exactly sends its key as TimeZone.
            foreach (KeyValuePair<int, string> zone in new SessionID().UTCTimeZones)
            {
                if (zone.Value == timeZone)
                {
                    return queueSequence(CommsState.SetTimeZone, "{\"Mod\":\"Inv\",\"Cmd\":\"Set\",\"TimeZone\":" + zone.Key + "}");
                }
            }
            // An unmatched label queues nothing; among the bool commands, this is the only path
            // that returns false.
            return false;
        }

        public bool SetCustomBluetoothString(string format)
        {
            JObject request = new JObject();
            request["Mod"] = "Cfg";
            request["Cmd"] = "Set";
            // JObject escapes quotes and backslashes in the format string, which plain
            // concatenation would not.
            request["CustBTString"] = format;
            return queueSequence(CommsState.SetBluetoothString, request.ToString(Formatting.None));
        }

        public bool Reboot()
        {
            return queueSequence(CommsState.Reboot, "{\"Mod\":\"Sys\",\"Cmd\":\"Reboot\"}");
        }

        /// <summary>
        /// Files go one after another over protocol 002; Progress "FILEWRITE_PROG" reports the
        /// bytes sent of all files and Complete "FILEWRITE_FIN" the end of the last.
        /// </summary>
        public bool writeFile(List<FileTransferPair> files)
        {
            // No requests are added here; state_FileWrite builds its own headers from seq.files.
            Sequence seq = new Sequence();
            seq.state = CommsState.FileWrite;
            seq.files = files;
            return queueSequence(seq);
        }

        /// <summary>
        /// Phases are read one by one until the locator names the last one "Done"; the results
        /// event fires after each.
        /// </summary>
        public void startCalVerify()
        {
            // Cleared when the sequence is queued, so a stop asked for before this call does not
            // reach the new run.
            stopCalVerify = false;
            queueSequence(CommsState.CalVerify, "{\"Mod\":\"Cal\",\"Cmd\":\"VerifyStart\"}");
        }

        public void stopCalVerification()
        {
            // Takes effect before the next VerifyNext; the worker then sends VerifyStop and ends
            // the sequence.
            stopCalVerify = true;
        }

        public void setFactoryCalVerificationValues()
        {
            // This command and the calibration commands below have no response type, so apart from
            // the constants and check results, their outcome arrives as a Notice feedback.
            queueSequence(CommsState.SetFactoryCalValues, "{\"Mod\":\"Cal\",\"Cmd\":\"VerifySetFactory\"}");
        }

        public void startCal()
        {
            // Calibrate reports through CalibrationResultsEventHandler with the state name as its
            // first argument, and only when the reply has Constants.
            queueSequence(CommsState.Calibrate, "{\"Mod\":\"Cal\",\"Cmd\":\"Start\"}");
        }

        public void startCalCheck()
        {
            // The reply's Results object goes to CalibrationCheckResultsEventHandler; without it,
            // nothing is reported.
            queueSequence(CommsState.CalCheck, "{\"Mod\":\"Cal\",\"Cmd\":\"Check\"}");
        }

        public void getCalibrationConstants()
        {
            queueSequence(CommsState.GetCalConstants, "{\"Mod\":\"Cal\",\"Cmd\":\"GetConstants\"}");
        }

        public void setCalibrationConstants(CalibrationConstants constants)
        {
            // Json.NET serializes the constants, and the resulting text is spliced in as the value
            // of Constants.
            queueSequence(CommsState.SetCalConstants, "{\"Mod\":\"Cal\",\"Cmd\":\"SetConstants\",\"Constants\":" + JsonConvert.SerializeObject(constants) + "}");
        }

        public void enableCalibrationLogging(string Id)
        {
            JObject request = new JObject();
            request["Mod"] = "Cal";
            request["Cmd"] = "Logging";
            request["Id"] = Id;
            queueSequence(CommsState.CalLogging, request.ToString(Formatting.None));
        }

        /// <summary>
        /// aborts the current command sequence and drops the queued ones.
        /// </summary>
        public void abort()
        {
            // Under the queue lock the worker cannot be between Dequeue and clearing
            // abortSequence; if no sequence runs, the flag is cleared at the next dequeue, so
            // later commands are unaffected.
            lock (sequences)
            {
                sequences.Clear();
                abortSequence = true;
            }
        }

        public void quitToIdle()
        {
            // Same as abort; the state shows Idle once the running sequence returns.
            abort();
        }

        //-----------------------------------------------------------------
        // Queue
        //-----------------------------------------------------------------

        private bool queueSequence(CommsState seqState, string request)
        {
            Sequence seq = new Sequence();
            seq.state = seqState;
            seq.requests.Add(request);
            return queueSequence(seq);
        }

        /// <summary>
        /// Values that read as numbers, true/false or JSON objects go bare, everything else as a
        /// JSON string.
        /// </summary>
        private bool queueSettings(CommsState seqState, string module, string cmd, List<Setting> settings)
        {
            Sequence seq = new Sequence();
            seq.state = seqState;
            seq.settings = settings;
            foreach (Setting s in settings)
            {
                JObject request = new JObject();
                request["Mod"] = module;
                request["Cmd"] = cmd;
                // Get sends only the key as Item; Set sends the key with its value, so a setting
                // Volume with value "5" becomes {"Mod":"Cfg","Cmd":"Set","Volume":5}.
                if (cmd == "Get")
                {
                    request["Item"] = s.key;
                }
                else
                {
                    request[s.key] = toJsonValue(s.value);
                }
                seq.requests.Add(request.ToString(Formatting.None));
            }
            return queueSequence(seq);
        }

        private bool queueSequence(Sequence seq)
        {
            lock (sequences)
            {
                // Sequences run in the order they were queued.
                sequences.Enqueue(seq);
            }
            return true;
        }

        private static JToken toJsonValue(string value)
        {
            long number;
            // A null value is parsed as empty text, but only for the checks below.
            string text = (value ?? "").Trim();
            // Any text that long.TryParse accepts goes as a number, so "007" is sent as 7, while
            // "1.5" stays a string.
            if (long.TryParse(text, out number))
            {
                return new JValue(number);
            }
            // Only lower-case true and false count; "True" is sent as a string.
            if (text == "true" || text == "false")
            {
                return new JValue(text == "true");
            }
            if (text.StartsWith("{") || text.StartsWith("["))
            {
                // Text that starts like JSON but fails to parse falls through and is sent as a
                // string.
                try
                {
                    return JToken.Parse(text);
                }
                catch (JsonException)
                {
                }
            }
            // Falls back to the untrimmed original, so a string keeps its spaces and a null value
            // becomes JSON null.
            return new JValue(value);
        }

        private static string fromJsonValue(JToken token)
        {
            if (token == null)
            {
                return "";
            }
            // Strings come back without quotes and other tokens as compact JSON, so 5 becomes "5"
            // and true becomes "true".
            return (token.Type == JTokenType.String) ? (string)token : token.ToString(Formatting.None);
        }

        //-----------------------------------------------------------------
        // Worker thread
        //-----------------------------------------------------------------

        /// <summary>
        /// main thread: runs one queued sequence at a time
        /// </summary>
        void threadFunction()
        {
            // While the queue is empty, the loop polls it about once a millisecond.
            while (!stopThread)
            {
                Sequence seq = null;
                lock (sequences)
                {
                    if (sequences.Count > 0)
                    {
                        seq = sequences.Dequeue();
                        abortSequence = false;
                    }
                }

                if (seq == null)
                {
                    Thread.Sleep(1);
                    continue;
                }

                // Set before the handler runs and reset to Idle after it, even when the handler
                // throws.
                state = seq.state;
                try
                {
                    if (seq.state == CommsState.FileWrite)
                    {
                        state_FileWrite(seq);
                    }
                    else if (seq.state == CommsState.CalVerify)
                    {
                        state_CalVerify(seq);
                    }
                    else
                    {
                        state_Command(seq);
                    }
                }
                catch (Exception e)
                {
                    // Any exception, such as a missing source file in FileWrite, becomes an Error
                    // feedback, and the loop goes on with the next sequence.
                    sendFeedbackMessage("Error <" + e.Message + "> in state_" + seq.state, Feedback.Type.Error);
                }
                state = CommsState.Idle;
            }
        }

        /// <summary>
        /// Sends each request of the sequence in turn and answers with one response. A status
        /// other than 0 ends the sequence with a Notice (logs: the status goes into the JSON as
        /// ErrorNumber instead).
        /// </summary>
        private void state_Command(Sequence seq)
        {
            List<Reply> replies = new List<Reply>();
            for (int i = 0; i < seq.requests.Count; i++)
            {
                Reply reply = sendCommand(seq.requests[i], PROTOCOL_COMMAND, seq.state);
                // Null means all retries timed out, or the sequence was aborted or stopped; it
                // then ends with no response event.
                if (reply == null)
                {
                    return;
                }
                replies.Add(reply);
                // Log queries go on so their status reaches the caller in the JSON; any other
                // sequence ends at its first failing item, and later settings are not sent.
                if (reply.status != 0 && !isLogQuery(seq.state))
                {
                    sendFeedbackMessage(name + " " + seq.state + ": " + Errors.getErrorString(reply.status), Feedback.Type.Error);
                    fireResponse(seq.state, I2MessageResponse.Type.Notice, Errors.getErrorString(reply.status));
                    return;
                }
                // Set replies carry no values to copy; for Get, the reply to request i fills
                // settings[i] from the payload key of the same name, or "" when that key is
                // absent.
                if (seq.settings != null && seq.state != CommsState.SetConfig && seq.state != CommsState.SetInventory)
                {
                    JObject obj = parsePayload(reply.payload);
                    seq.settings[i].value = fromJsonValue(obj[seq.settings[i].key]);
                }
            }

            // Single-request sequences take their result from this reply; settings sequences use
            // seq.settings instead.
            Reply last = replies[replies.Count - 1];
            switch (seq.state)
            {
                case CommsState.Logon:
                    JToken newSession = parsePayload(last.payload)["Session"];
                    if (newSession != null)
                    {
                        // The session number is padded to five digits, so 42 becomes 00042 and
                        // goes into every later frame.
                        session = ((int)newSession).ToString("D5");
                    }
                    fireResponse(seq.state, I2MessageResponse.Type.Notice, Errors.getErrorString(last.status));
                    break;

                case CommsState.Logoff:
                    session = "00000";
                    fireResponse(seq.state, I2MessageResponse.Type.Notice, Errors.getErrorString(last.status));
                    break;

                case CommsState.Enquiry:
                    // Each payload key except Mod becomes a Setting with its value as text.
                    List<Setting> enq = new List<Setting>();
                    foreach (KeyValuePair<string, JToken> item in parsePayload(last.payload))
                    {
                        if (item.Key != "Mod")
                        {
                            enq.Add(new Setting(item.Key, fromJsonValue(item.Value)));
                        }
                    }
                    fireResponse(seq.state, I2MessageResponse.Type.Settings, enq);
                    break;

                case CommsState.GetInventory:
                case CommsState.SetInventory:
                case CommsState.GetConfig:
                case CommsState.SetConfig:
                    // The caller's own list comes back, with values filled in for Get and
                    // unchanged for Set.
                    fireResponse(seq.state, I2MessageResponse.Type.Settings, seq.settings);
                    break;

                case CommsState.GetLogSpan:
                    List<Setting> span = new List<Setting>();
                    JToken dates = parsePayload(last.payload)["GetDatesLogged"];
                    if (dates != null)
                    {
                        // Unix seconds become sortable text, so 0 becomes 1970-01-01T00:00:00; a
                        // reply without GetDatesLogged gives an empty list.
                        span.Add(new Setting("StartDate", UnixTime.convertFromUnix((uint)dates["StartDate"]).ToString("s")));
                        span.Add(new Setting("EndDate", UnixTime.convertFromUnix((uint)dates["EndDate"]).ToString("s")));
                    }
                    fireResponse(seq.state, I2MessageResponse.Type.Settings, span);
                    break;

                case CommsState.OpenSessionQuery:
                    // Only the status number is reported, 0 when the query opened.
                    fireResponse(seq.state, I2MessageResponse.Type.Integer, last.status);
                    break;

                case CommsState.NextSession:
                case CommsState.OpenSession:
                case CommsState.NextEntry:
                case CommsState.FinalizeQuery:
                    JObject log = parsePayload(last.payload);
                    // Replaces any ErrorNumber the payload carried with the status field of the
                    // frame.
                    log["ErrorNumber"] = last.status;
                    fireResponse(seq.state, I2MessageResponse.Type.Text, log.ToString(Formatting.None));
                    break;

                case CommsState.GetCalRecords:
                case CommsState.GetFaultCodes:
                    fireResponse(seq.state, I2MessageResponse.Type.Json, parsePayload(last.payload).ToObject<Dictionary<string, JToken>>());
                    break;

                case CommsState.SetTimeZone:
                    fireResponse(seq.state, I2MessageResponse.Type.Notice, Errors.getErrorString(last.status));
                    break;

                case CommsState.Calibrate:
                case CommsState.GetCalConstants:
                    JToken constants = parsePayload(last.payload)["Constants"];
                    // Nothing is reported when Constants is absent or no handler is attached.
                    if (constants != null && CalibrationResultsEventHandler != null)
                    {
                        CalibrationResultsEventHandler(seq.state.ToString(), constants.ToObject<CalibrationConstants>());
                    }
                    break;

                case CommsState.CalCheck:
                    JToken results = parsePayload(last.payload)["Results"];
                    if (results != null && CalibrationCheckResultsEventHandler != null)
                    {
                        CalibrationCheckResultsEventHandler(results.ToObject<CalibrationCheckResults>());
                    }
                    break;

                default:
                    // Covers CommitInventory, SetMode, SetBluetoothString, Reboot,
                    // SetFactoryCalValues, SetCalConstants and CalLogging, none of which has a
                    // response type, so each ends as a Notice feedback.
                    fireResponse(seq.state, I2MessageResponse.Type.Notice, Errors.getErrorString(last.status));
                    break;
            }
        }

        private static bool isLogQuery(CommsState seqState)
        {
            // These five states let state_Command go on past a nonzero status.
            return seqState == CommsState.OpenSessionQuery || seqState == CommsState.NextSession || seqState == CommsState.OpenSession
                || seqState == CommsState.NextEntry || seqState == CommsState.FinalizeQuery;
        }

        /// <summary>
        /// Reads the peripherals and factory values, then each phase until "Done" or
        /// stopCalVerification.
        /// </summary>
        private void state_CalVerify(Sequence seq)
        {
            // One results object grows through the run, and every event passes this same instance
            // with more phases added.
            CalibrationVerificationResults results = new CalibrationVerificationResults();
            Reply reply = sendCommand(seq.requests[0], PROTOCOL_COMMAND, seq.state);
            if (reply == null || !checkStatus(reply, seq.state))
            {
                return;
            }
            JObject start = parsePayload(reply.payload);
            if (start["Peripherals"] != null)
            {
                foreach (KeyValuePair<string, JToken> p in (JObject)start["Peripherals"])
                {
                    results.Peripherals[p.Key] = fromJsonValue(p.Value);
                }
            }
            if (start["FactoryValues"] != null)
            {
                foreach (JToken f in start["FactoryValues"])
                {
                    // Factory entries keep the order the locator sent them in.
                    results.FactoryValues.Add(new CalibrationVerificationFactoryValues((string)f["Freq"], (float)f["NullBottom"], (float)f["NullTop"], (float)f["TxBottom"], (float)f["TxTop"]));
                }
            }
            // First event, carrying peripherals and factory levels but no phases yet.
            fireCalVerificationResults(results);

            string phaseName = "";
            while (phaseName != "Done")
            {
                // Checked before each VerifyNext; VerifyStop is sent, its reply is ignored, and no
                // further event follows.
                if (stopCalVerify || abortSequence)
                {
                    sendCommand("{\"Mod\":\"Cal\",\"Cmd\":\"VerifyStop\"}", PROTOCOL_COMMAND, seq.state);
                    return;
                }
                reply = sendCommand("{\"Mod\":\"Cal\",\"Cmd\":\"VerifyNext\"}", PROTOCOL_COMMAND, seq.state);
                if (reply == null || !checkStatus(reply, seq.state))
                {
                    return;
                }
                JObject phase = parsePayload(reply.payload);
                // A missing Phase reads as empty, so the loop ends only on the exact text Done.
                phaseName = (string)phase["Phase"] ?? "";
                // Missing fields default to empty text or 0.0; the Done entry is added and
                // reported like any other phase.
                CalibrationVerificationReading reading = new CalibrationVerificationReading((string)phase["Freq"] ?? "", (double?)phase["Top"] ?? 0.0, (double?)phase["Bottom"] ?? 0.0, (string)phase["Outcome"] ?? "");
                results.Phases.Add(new CalibrationVerificationPhase(phaseName, reading));
                fireCalVerificationResults(results);
            }
        }

        private bool checkStatus(Reply reply, CommsState seqState)
        {
            if (reply.status != 0)
            {
                sendFeedbackMessage(name + " " + seqState + ": " + Errors.getErrorString(reply.status), Feedback.Type.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Protocol 002: a framed header, then per file a write request, data blocks each
        /// acknowledged with its block number, and the end packet.
        /// </summary>
        private void state_FileWrite(Sequence seq)
        {
            // All files are read before anything is sent, so total counts every byte and progress
            // runs over all files together.
            long total = 0;
            long sent = 0;
            List<byte[]> contents = new List<byte[]>();
            foreach (FileTransferPair pair in seq.files)
            {
                byte[] content = File.ReadAllBytes(pair.source);
                contents.Add(content);
                total += content.Length;
            }

            for (int f = 0; f < seq.files.Count; f++)
            {
                byte[] content = contents[f];
                JObject header = new JObject();
                header["Mod"] = "File";
                header["Cmd"] = "Write";
                header["Name"] = seq.files[f].destination;
                header["Size"] = content.Length;
                // The header goes as a framed protocol 002 message and must be answered with
                // status 0 before any binary packet for that file.
                Reply reply = sendCommand(header.ToString(Formatting.None), PROTOCOL_FILE, seq.state);
                if (reply == null || !checkStatus(reply, seq.state))
                {
                    return;
                }

                // Code page 28591, ISO-8859-1, gives one byte per character up to 255.
                byte[] nameBytes = Encoding.GetEncoding(28591).GetBytes(seq.files[f].destination);
                byte[] wrq = new byte[4 + nameBytes.Length];
                // Write request payload: the 4-byte file size, then the name bytes with no
                // terminator.
                BitConverter.GetBytes((uint)content.Length).CopyTo(wrq, 0);
                nameBytes.CopyTo(wrq, 4);
                // The write request is acknowledged as block 0.
                if (!sendPacket(OP_WRITE_REQUEST, wrq, 0))
                {
                    return;
                }

                UInt16 block = 0;
                for (int offset = 0; offset < content.Length; offset += writeBlockSize)
                {
                    int size = Math.Min(writeBlockSize, content.Length - offset);
                    // Blocks are numbered from 1, and each must be acknowledged with its own
                    // number.
                    block++;
                    byte[] data = new byte[2 + size];
                    BitConverter.GetBytes(block).CopyTo(data, 0);
                    Array.Copy(content, offset, data, 2, size);
                    if (!sendPacket(OP_DATA, data, block))
                    {
                        return;
                    }
                    sent += size;
                    // Percent of all bytes, so 4096 of 10000 sent gives 40; Math.Max keeps the
                    // divisor at least 1 when every file is empty.
                    sendFeedbackProgress("FILEWRITE_PROG", (int)((sent * 100) / Math.Max(total, 1)));
                }

                // The end packet carries no data and is acknowledged as block 0.
                if (!sendPacket(OP_END, new byte[0], 0))
                {
                    return;
                }
            }
            // Reached only when every file finished; any earlier return ends without this
            // completion event.
            sendFeedbackMessage("FILEWRITE_FIN", Feedback.Type.Complete);
        }

        //-----------------------------------------------------------------
        // Framing
        //-----------------------------------------------------------------

        /// <summary>
        /// Message ids cycle through 1..999 and wrap back to 1.
        /// </summary>
        int getMsgId()
        {
            currentMsgId++;
            // Catches both the step past 999 and a value that overflowed to negative.
            if (currentMsgId < 1 || currentMsgId > 999)
            {
                currentMsgId = 1;
            }
            return currentMsgId;
        }

        /// <summary>
        /// The length counts everything between STX and ETX; the checksum is the 8-bit sum of the
        /// characters from the length up to the comma before it.
        /// </summary>
        public static string wrapMessage(string body)
        {
            // A 20-character body gives length 0028: four digits, a comma, the body, a comma and
            // two checksum digits.
            string msg = (body.Length + 8).ToString("D4") + "," + body;
            byte chk01 = 0;
            foreach (char c in msg)
            {
                // Byte addition wraps modulo 256 in the default unchecked context, and each char
                // is cut to its low byte.
                chk01 += (byte)c;
            }
            // The checksum goes as two upper-case hex digits.
            return (char)STX + msg + "," + chk01.ToString("X2") + (char)ETX;
        }

        /// <summary>
        /// Checks length and checksum of the text between STX and ETX and takes the header fields
        /// apart; null when it is not a valid frame.
        /// </summary>
        private Reply parseReply(string msg)
        {
            int len = 0;
            // len must equal the length of the text between STX and ETX, as wrapMessage counts it.
            if (msg.Length < 8 || !int.TryParse(msg.Substring(0, 4), out len) || len != msg.Length)
            {
                sendFeedbackMessage("length doesn't match " + msg, Feedback.Type.Error);
                return null;
            }
            byte chk01 = 0;
            // Sums all but the last three characters, which are the comma and the two checksum
            // digits.
            for (int i = 0; i < msg.Length - 3; i++)
            {
                chk01 += (byte)msg[i];
            }
            // ToUpper lets a lower-case hex checksum from the locator match.
            if (msg.Substring(msg.Length - 2).ToUpper() != chk01.ToString("X2"))
            {
                sendFeedbackMessage("checksum fail " + msg, Feedback.Type.Error);
                return null;
            }

            // At most seven parts, so commas inside the JSON stay in fields[6]; the fields are
            // length, session, id, protocol, 001, status and payload.
            string[] fields = msg.Substring(0, msg.Length - 3).Split(new char[] { ',' }, 7);
            Reply reply = new Reply();
            if (fields.Length < 6)
            {
                return reply;
            }
            reply.session = fields[1];
            int.TryParse(fields[2], out reply.messageId);
            int.TryParse(fields[5], out reply.status);
            reply.payload = (fields.Length > 6) ? fields[6] : "";
            return reply;
        }

        private JObject parsePayload(string payload)
        {
            try
            {
                // An empty or non-object payload gives an empty JObject, so indexing it returns
                // null instead of throwing.
                if (payload.Trim().StartsWith("{"))
                {
                    return JObject.Parse(payload);
                }
            }
            catch (JsonException)
            {
                sendFeedbackMessage("invalid payload " + payload, Feedback.Type.Error);
            }
            return new JObject();
        }

        /// <summary>
        /// Sends one framed request and waits for the reply carrying its message id; a timeout
        /// resends it with a new id, up to maxRetries times.
        /// </summary>
        private Reply sendCommand(string payload, string protocol, CommsState seqState)
        {
            for (int retry = 0; retry < maxRetries; retry++)
            {
                int msgId = getMsgId();
                // The request status field is always 000; each retry gets a new id, so a late
                // reply to an earlier attempt is ignored.
                string frame = wrapMessage(session + "," + msgId.ToString("D3") + "," + protocol + ",001,000," + payload);
                // Clearing before sending drops leftovers from earlier exchanges.
                clearReceiveBuffer();
                transmitMessage(Encoding.GetEncoding(28591).GetBytes(frame));
                replyTimeoutTimer.Restart();

                StateHelperResult res = StateHelperResult.InProgress;
                while (res == StateHelperResult.InProgress)
                {
                    string str = getReply();
                    if (str != null)
                    {
                        Reply reply = parseReply(str);
                        // Frames with another id, and invalid ones, are dropped, and the wait goes
                        // on.
                        if (reply != null && reply.messageId == msgId)
                        {
                            return reply;
                        }
                    }
                    else if (abortSequence || stopThread)
                    {
                        return null;
                    }
                    else if (replyTimeoutTimer.ElapsedMilliseconds > replyTimeoutMsec)
                    {
                        res = StateHelperResult.Failure;
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                }
                sendFeedbackMessage("Timeout in state_" + seqState, Feedback.Type.Error);
            }
            // Each timed-out attempt has already been reported; this final message follows once
            // every attempt has failed.
            sendFeedbackMessage("Too many retries in state_" + seqState, Feedback.Type.Error);
            return null;
        }

        /// <summary>
        /// Sends one binary packet (opcode, length, data, all little-endian) and waits for the
        /// acknowledgement of the given block; resent on timeout up to maxRetries times.
        /// </summary>
        private bool sendPacket(UInt16 opCode, byte[] data, UInt16 block)
        {
            byte[] packet = new byte[4 + data.Length];
            // Packet layout: 2-byte opcode, 2-byte data length, then the data.
            BitConverter.GetBytes(opCode).CopyTo(packet, 0);
            BitConverter.GetBytes((UInt16)data.Length).CopyTo(packet, 2);
            data.CopyTo(packet, 4);

            for (int retry = 0; retry < maxRetries; retry++)
            {
                clearReceiveBuffer();
                transmitMessage(packet);
                replyTimeoutTimer.Restart();
                while (replyTimeoutTimer.ElapsedMilliseconds <= replyTimeoutMsec && !abortSequence && !stopThread)
                {
                    byte[] ack = null;
                    mutexReply.WaitOne();
                    if (receiveBuffer.Count >= ACK_LENGTH)
                    {
                        // Exactly six bytes are taken whether or not they form the expected
                        // acknowledgement; a wrong one is reported and the wait goes on without a
                        // resend.
                        ack = receiveBuffer.GetRange(0, ACK_LENGTH).ToArray();
                        receiveBuffer.RemoveRange(0, ACK_LENGTH);
                    }
                    mutexReply.ReleaseMutex();

                    if (ack == null)
                    {
                        Thread.Sleep(1);
                    }
                    else if (BitConverter.ToUInt16(ack, 0) == OP_ACK && BitConverter.ToUInt16(ack, 4) == block)
                    {
                        return true;
                    }
                    else
                    {
                        sendFeedbackMessage("unexpected acknowledgement " + BitConverter.ToString(ack), Feedback.Type.Error);
                    }
                }
                // Abort or stop ends the send at once and does not count as a retry.
                if (abortSequence || stopThread)
                {
                    return false;
                }
                sendFeedbackMessage("Timeout in state_FileWrite", Feedback.Type.Error);
            }
            sendFeedbackMessage("Too many retries in state_FileWrite", Feedback.Type.Error);
            return false;
        }

        /// <summary>
        /// Removes the first STX..ETX frame from the buffer and returns the text between them,
        /// or null when no whole frame is buffered. Bytes before the STX are dropped.
        /// </summary>
        private string getReply()
        {
            string result = null;
            mutexReply.WaitOne();
            // With no STX in the buffer, it is cleared, since none of its bytes can begin a frame.
            int start = receiveBuffer.IndexOf(STX);
            if (start < 0)
            {
                receiveBuffer.Clear();
            }
            else
            {
                // An incomplete frame stays buffered for the next poll.
                int end = receiveBuffer.IndexOf(ETX, start);
                if (end > start)
                {
                    result = Encoding.GetEncoding(28591).GetString(receiveBuffer.GetRange(start + 1, end - start - 1).ToArray());
                    // Removing from index 0 also drops any bytes before the STX.
                    receiveBuffer.RemoveRange(0, end + 1);
                }
            }
            mutexReply.ReleaseMutex();
            return result;
        }

        private void clearReceiveBuffer()
        {
            mutexReply.WaitOne();
            receiveBuffer.Clear();
            mutexReply.ReleaseMutex();
        }

        /// <summary>
        /// Use this method to send a message through the datalink layer of the application
        /// </summary>
        private void transmitMessage(byte[] msg)
        {
            if (DataOutputEventHandler != null)
            {
                // Runs on the calling thread, the worker for every sequence.
                DataOutputEventHandler(msg);
            }
        }

        //-----------------------------------------------------------------
        // Events
        //-----------------------------------------------------------------

        /// <summary>
        /// Sequences with no response type of their own report through feedback only.
        /// </summary>
        private static readonly Dictionary<CommsState, MessageTracker.MessageType> responseTypes = new Dictionary<CommsState, MessageTracker.MessageType>()
        {
            { CommsState.Logon, MessageTracker.MessageType.Login },
            { CommsState.Logoff, MessageTracker.MessageType.Logout },
            { CommsState.Enquiry, MessageTracker.MessageType.Enquiry },
            { CommsState.GetInventory, MessageTracker.MessageType.Get_Inventory },
            { CommsState.SetInventory, MessageTracker.MessageType.Set_Inventory },
            { CommsState.GetConfig, MessageTracker.MessageType.Get_Configuration },
            { CommsState.SetConfig, MessageTracker.MessageType.Set_Configuration },
            { CommsState.GetLogSpan, MessageTracker.MessageType.Get_LogHdr },
            { CommsState.OpenSessionQuery, MessageTracker.MessageType.Request_Log_Sessions },
            { CommsState.NextSession, MessageTracker.MessageType.Request_Next_Log_Session },
            { CommsState.OpenSession, MessageTracker.MessageType.Request_Open_Log_Session },
            { CommsState.NextEntry, MessageTracker.MessageType.Request_Next_Log_Entry },
            { CommsState.FinalizeQuery, MessageTracker.MessageType.Request_Finalize_Log_Query },
            { CommsState.GetCalRecords, MessageTracker.MessageType.GET_CALIBRECORDS },
            { CommsState.GetFaultCodes, MessageTracker.MessageType.GET_FAULT_CODES },
            { CommsState.SetTimeZone, MessageTracker.MessageType.Set_UTC_TimeZone },
        };

        private void fireResponse(CommsState seqState, I2MessageResponse.Type dataType, object data)
        {
            // CommitInventory, SetMode, Reboot and the calibration commands go this way, as text
            // feedback with the data appended.
            if (!responseTypes.ContainsKey(seqState))
            {
                sendFeedbackMessage(name + " " + seqState + ": " + data, Feedback.Type.Notice);
                return;
            }
            I2MessageResponse response = new I2MessageResponse();
            response.data = data;
            response.dataType = dataType;
            response.msgType = responseTypes[seqState];
            if (CommandResponseEventHandler != null)
            {
                // The handler runs on the worker thread.
                CommandResponseEventHandler(response);
            }
        }

        private void fireCalVerificationResults(CalibrationVerificationResults results)
        {
            if (CalibrationVerificationResultsEventHandler != null)
            {
                CalibrationVerificationResultsEventHandler(results);
            }
        }

        private void sendFeedbackMessage(String msg, Feedback.Type type)
        {
            Feedback evt = new Feedback();
            evt.type = type;
            evt.message = msg;
            // Plain messages carry no progress; only sendFeedbackProgress sets a percentage.
            evt.progressPercent = 0;
            if (FeedbackEventHandler != null)
            {
                FeedbackEventHandler(evt);
            }
        }

        private void sendFeedbackProgress(String msg, int prog)
        {
            Feedback evt = new Feedback();
            evt.type = Feedback.Type.Progress;
            evt.message = msg;
            // Set to the percentage that state_FileWrite computes.
            evt.progressPercent = prog;
            if (FeedbackEventHandler != null)
            {
                FeedbackEventHandler(evt);
            }
        }
    }
}
