namespace CalbeRel.Transmitters
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Text;
    using System.Diagnostics;
    using global::Transmitters.Interface;

    /// <summary>
    /// encapsulates protocol defined by the T2.  Not as simple as M5 locator
    /// </summary>
    public class T2Transmitter : global::Transmitters.Interface.IT2Transmitter
    {
        /// <summary>
        /// state machine states for transmitter comms
        /// </summary>
        public enum CommsState
        {
            Idle,
            Enquiry,
            GetSettings,
            SetSettings,
            Commit,
            Logon,
            SelfTest,
            Exit,
            SetUserInfo,
            GetUserInfo,
        }

        public enum StateHelperResult
        {
            InProgress,
            Success,
            Failure,
        }

        Thread workerThread;
        public const byte CR = 0x0d;
        private List<byte> receiveBuffer = new List<byte>();
        private int MAX_MSG_LEN = 2048;

        private CommsState state = CommsState.Idle;
        private bool stateEntry = true;
        Stopwatch replyTimeoutTimer = new Stopwatch();
        // PRESETS FOR TIMEOUTS - IN MSEC
        private long PRESET_NORMAL_TO_MSEC = 10000;
        private long PRESET_SELFTEST_TO_MSEC = 30000;
        private long PRESET_ENQUIRY_TO_MSEC = 10000;
        // CURRENT TIMEOUTS
        private long replyTimeoutMsec = 10;

        private int retryCount = 0;
        private bool replyPending = false;
        long maxRetries = DEFAULT_RETRIES;

        // event transitions
        bool transEnquiry = false;
        bool transGetSettings = false;
        bool transSetSettings = false;
        bool transCommit = false;
        bool transLogon = false;
        bool transSelfTest = false;
        bool transExit = false;
        bool transSetUserInfo = false;
        bool transGetUserInfo = false;

        // used to lock when messing with replyReceived
        System.Threading.Mutex mutexReply = new System.Threading.Mutex();

        private const double NORMAL_TIMEOUT_SEC = 10;
        private const double SELFTEST_TIMEOUT_SEC = 30;
        private const double ENQUIRY_TIMEOUT_SEC = 10;
        private const int DEFAULT_RETRIES = 3;

        private int writeBlockSize = 32;

        private int currentMsgId = 0;

        // pointer, used for settings exchange
        private int listCounter = 0;

        // commands from user
        private int logonLevel = 0;
        private String userInfo = "";
        private int userInfoNumber = 0;
        public List<Transmitters.Setting> kvList;

        // events
        public delegate void DataOutputDelegate(byte[] data);
        /// <summary>
        /// Handlers are invoked on the worker thread. dataInputCallback may be called from another
        /// thread.
        /// </summary>
        public delegate void FeedbackDelegate(Feedback evt);
        public delegate void CommandResponseDelegate(T2MessageResponse response);

        public DataOutputDelegate DataOutputEventHandler = null;
        public FeedbackDelegate FeedbackEventHandler = null;
        public CommandResponseDelegate CommandResponseEventHandler = null;

        private bool stopThread = true;


        public T2Transmitter(bool startThread = true)
        {
            if (startThread)
            {
                StartThread();
            }
        }

        /// <summary>
        /// create new thread under which all method calls will be serialized
        /// </summary>
        public void StartThread()
        {
            // stopThread doubles as the "not running" flag, so a second call while running does
            // nothing; a stopped worker is waited for before the new one starts.
            if (stopThread)
            {
                if (workerThread != null)
                {
                    workerThread.Join();
                }
                stopThread = false;
                workerThread = new Thread(threadFunction);
                workerThread.IsBackground = true;
                workerThread.Start();
            }
        }

        public void StopThread()
        {
            stopThread = true;
        }

        private void sendFeedbackMessage(String msg, Feedback.Type type)
        {
            Feedback evt = new Feedback();
            evt.type = type;
            evt.message = msg;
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
            evt.progressPercent = prog;
            if (FeedbackEventHandler != null)
            {
                FeedbackEventHandler(evt);
            }
        }

        /// <summary>
        /// signal to the state machien that a Enquiry sequence is required
        /// This should only be allowed to be called from the idle state.
        /// </summary>
        public bool sendEnquiry()
        {
            if (getCurrentState() != CommsState.Idle)
            {
                return false;
            }
            transEnquiry = true;
            return true;
        }

        /// <summary>
        /// signal to the state machine that a commut sequence is required.
        /// This should only be allowed to be called from the idle state.
        /// </summary>
        /// <returns>returns false if this method is called when not in Idle state</returns>
        public bool sendCommit()
        {
            if (getCurrentState() != CommsState.Idle)
            {
                return false;
            }
            transCommit = true;
            return true;
        }

        public bool sendLogon(int level)
        {
            if (getCurrentState() != CommsState.Idle)
            {
                return false;
            }
            logonLevel = level;
            transLogon = true;
            return true;
        }

        public bool performSelfTest()
        {
            if (getCurrentState() != CommsState.Idle)
            {
                return false;
            }
            transSelfTest = true;
            return true;
        }

        public bool sendExit()
        {
            if (getCurrentState() != CommsState.Idle)
            {
                return false;
            }
            transExit = true;
            return true;
        }

        /// <summary>
        /// The list is kept by reference. Its values are filled in as replies arrive, and the same
        /// list comes back in the response.
        /// </summary>
        public bool getSettings(List<Setting> settings)
        {
            if (getCurrentState() != CommsState.Idle)
            {
                return false;
            }
            kvList = settings;
            listCounter = 0;
            transGetSettings = true;
            return true;
        }

        public bool setSettings(List<Setting> settings)
        {
            if (getCurrentState() != CommsState.Idle)
            {
                return false;
            }
            kvList = settings;
            listCounter = 0;
            transSetSettings = true;
            return true;
        }

        public bool setUserInfo(String data)
        {
            if (getCurrentState() != CommsState.Idle)
            {
                return false;
            }
            userInfo = data;
            transSetUserInfo = true;
            return true;
        }

        public bool getUserInfo(int index)
        {
            if (getCurrentState() != CommsState.Idle)
            {
                return false;
            }
            userInfoNumber = index;
            transGetUserInfo = true;
            return true;
        }


        /// <summary>
        /// aborts current command sequence, jumps back into Idle state.
        /// </summary>
        public void abort()
        {
            setNextState(CommsState.Idle);
        }

        /// <summary>
        /// calculates the 8-bit checksum of a string
        /// </summary>
        /// <param name="msg">string to be checksummed</param>
        /// <param name="chk01">returns byte result</param>
        public bool calcChecksum(String msg, ref byte chk01)
        {
            int msglen = msg.Length;
            // Calculate 8-bit checksum. This is the sum of all
            // characters in the buffer
            chk01 = 0;
            foreach (var c in msg)
            {
                byte b = (byte)c;
                chk01 += b;
            }
            return true;
        }

        /// <summary>
        /// Use this method to send a message through the datalink layer of the application
        /// </summary>
        /// <param name="msg"></param>
        private void transmitMessage(byte[] msg)
        {
            if (DataOutputEventHandler != null)
            {
                DataOutputEventHandler(msg);
            }
        }

        private void clearReceiveBuffer()
        {
            // lock before reading
            mutexReply.WaitOne();
            receiveBuffer.Clear();
            mutexReply.ReleaseMutex();
        }

        /// <summary>
        /// To be registered with the koala communications object.  this method is called asynchronously with 
        /// the reception of a potential packet.
        /// </summary>
        public void dataInputCallback(byte[] msg)
        {
            // The length is read without the mutex. Once the buffer has grown past 2048 bytes, the
            // incoming chunk is discarded along with the buffer rather than appended.
            if (receiveBuffer.Count > MAX_MSG_LEN)
            {
                // never going to receive a message this long, so clear buffer
                clearReceiveBuffer();
            }
            else
            {
                // lock before reading
                mutexReply.WaitOne();
                receiveBuffer.AddRange(msg);
                mutexReply.ReleaseMutex();
            }
        }

        /// <summary>
        /// main state machine thread
        /// </summary>
        void threadFunction()
        {
            // Single worker thread. Public calls only set trans flags, and each state's work runs
            // here, so all exchanges are serialized. Thread.Sleep(0) yields without delay, so this
            // loop busy-polls.
            while (!stopThread)
            {
                Thread.Sleep(0);
                //---------------------------------------------------------------
                // handle events that can initiate a sequence
                // This means those that do nothing but listen for user events,
                // and choose a state based on user input
                //---------------------------------------------------------------
                switch (state)
                {
                    // idle can go to other states.  Idle is entered at the end of a sequence once clean up has completed
                    case CommsState.Idle:
                        // If several flags are set at once, the last matching setNextState wins,
                        // and the others are cleared.
                        if (transEnquiry)
                        {
                            transEnquiry = false;
                            setNextState(CommsState.Enquiry);
                        }
                        if (transGetSettings)
                        {
                            transGetSettings = false;
                            setNextState(CommsState.GetSettings);
                        }
                        if (transSetSettings)
                        {
                            transSetSettings = false;
                            setNextState(CommsState.SetSettings);
                        }
                        if (transCommit)
                        {
                            transCommit = false;
                            setNextState(CommsState.Commit);
                        }
                        if (transLogon)
                        {
                            transLogon = false;
                            setNextState(CommsState.Logon);
                        }
                        if (transSelfTest)
                        {
                            transSelfTest = false;
                            setNextState(CommsState.SelfTest);
                        }
                        if (transExit)
                        {
                            transExit = false;
                            setNextState(CommsState.Exit);
                        }
                        if (transSetUserInfo)
                        {
                            transSetUserInfo = false;
                            setNextState(CommsState.SetUserInfo);
                        }
                        if (transGetUserInfo)
                        {
                            transGetUserInfo = false;
                            setNextState(CommsState.GetUserInfo);
                        }
                        // ignore other transitions in this state
                        break;

                    case CommsState.Enquiry:
                        state_Enquiry();
                        break;

                    case CommsState.GetSettings:
                        state_GetSettings();
                        break;

                    case CommsState.SetSettings:
                        state_SetSettings();
                        break;

                    case CommsState.Commit:
                        state_Commit();
                        break;

                    case CommsState.Logon:
                        state_Logon();
                        break;

                    case CommsState.SelfTest:
                        state_SelfTest();
                        break;

                    case CommsState.Exit:
                        state_Exit();
                        break;

                    case CommsState.SetUserInfo:
                        state_SetUserInfo();
                        break;

                    case CommsState.GetUserInfo:
                        state_GetUserInfo();
                        break;
                }
            }
        }

        /// <summary>
        /// Expected layout: the first four characters are the decimal total length, and the last
        /// two are the hex checksum. For example, "0009ABC" plus the checksum is 9 characters, and
        /// the first four characters must read 0009. If TryParse fails, len stays 0 and the check
        /// fails.
        /// </summary>
        bool isValidReply(String msg)
        {
            // validate reply message
            if (msg.Length < 5)
            {
                // invalid
                return false;
            }

            // check length
            int len = 0;
            String slen = msg.Substring(0, 4);
            int.TryParse(slen, out len);
            if (len != msg.Length)
            {
                sendFeedbackMessage("length doesn't match", Feedback.Type.Error);
                return false;
            }

            // check checksum
            byte chk01 = 0;
            // The sum covers every character except the two checksum digits and wraps modulo 256.
            // For example, 'A'(65)+'B'(66)+'C'(67)=198, which is "C6". The comparison ignores the
            // case of the received digits.
            for (int i = 0; i < msg.Length - 2; i++)
            {
                chk01 += (byte)msg[i];
            }
            slen = msg.Substring(msg.Length - 2);
            if (slen.ToUpper() != chk01.ToString("X2"))
            {
                sendFeedbackMessage("checksum fail " + slen.ToUpper() + "---" + chk01.ToString("X2"), Feedback.Type.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared send/receive step for every state, called on each pass of the worker loop. The
        /// first call (replyPending false) clears the buffer, transmits cmd and restarts the timer.
        /// Later calls ignore cmd, which is why callers may pass an empty array once a reply is
        /// pending. It reports Success as soon as any CR is buffered, without checking which
        /// message it ends.
        /// </summary>
        private StateHelperResult stateHelper_SendCommand(byte[] cmd)
        {
            // send command if not seending already
            if (!replyPending)
            {
                // clear the reply buffer so that when we monitor it for new data, we don't get old data
                clearReceiveBuffer();
                // reset some flags
                replyPending = true;
                transmitMessage(cmd);
                // start monitoring of timeout.
                replyTimeoutTimer.Restart();
            }

            // if reply is pending, get it!  This has to be separate to transmit so that 
            // handling of <ESC>'s and <ACK>'s is handled seperately
            if (replyPending)
            {
                mutexReply.WaitOne();
                // Only the presence of a CR terminator is checked here. Framing and validation are
                // left to getReply and parseMessageString.
                bool found = (receiveBuffer.Contains(CR));
                mutexReply.ReleaseMutex();

                // search receive buffer for CR
                if (found)
                {
                    return StateHelperResult.Success;
                }
                else if (replyTimeoutTimer.ElapsedMilliseconds > replyTimeoutMsec)
                {
                    // fail with timeout
                    return StateHelperResult.Failure;
                }
            }

            return StateHelperResult.InProgress;
        }

        /// <summary>
        /// Removes everything up to the first CR and returns it, without the CR, as text. Bytes
        /// after the CR are kept for the next exchange. If no CR is buffered, the buffer is
        /// untouched and an empty string comes back.
        /// </summary>
        private String getReply()
        {
            String result = "";

            // we have a reply, extract it
            mutexReply.WaitOne();
            // extract first message
            List<byte> pkt = new List<byte>();
            // create new receive buffer with remnant bytes
            List<byte> newReceiveBuffer = new List<byte>();
            // keep the packet
            bool keeping = false;
            if (receiveBuffer.Contains(CR))
            {
                // search for crlf
                foreach (byte b in receiveBuffer)
                {
                    // Every CR after the first is dropped rather than kept, so a second complete
                    // reply left in the buffer loses its terminator.
                    if (b == CR)
                    {
                        keeping = true;
                    }
                    else if (!keeping)
                    {
                        pkt.Add(b);
                    }
                    else
                    {
                        newReceiveBuffer.Add(b);
                    }
                }
                // leftover characters get passed to next state
                receiveBuffer = newReceiveBuffer;
            }
            mutexReply.ReleaseMutex();

            result = Encoding.UTF8.GetString(pkt.ToArray());

            return result;
        }

        /// <summary>
        /// Message ids cycle through 1..999 and wrap back to 1. For example, 999 becomes 1, as does
        /// any value pushed out of range by overflow.
        /// </summary>
        int getMsgId()
        {
            currentMsgId++;
            if (currentMsgId < 1 || currentMsgId > 999)
            {
                currentMsgId = 1;
            }
            return currentMsgId;
        }

        private void state_Enquiry()
        {
            // initialise state, runs once
            if (stateEntry)
            {
                // The longer enquiry timeout must be set on entry, because setNextState just put
                // back the normal value.
                setReplyTimeout(PRESET_ENQUIRY_TO_MSEC);
                // Entry increments retryCount on first entry as well, so a fresh state starts at
                // 1. With maxRetries 3, that allows three attempts before the hard error.
                retryCount++;
                replyPending = false;
                stateEntry = false;
            }

            //------------------------
            // check constraints like timeout
            //------------------------
            if (retryCount > maxRetries)
            {
                // hard error
                sendFeedbackMessage("Too many retries in state_Enquiry", Feedback.Type.Error);
                // exit the sequence to idle state
                abort();
                return;
            }

            //------------------------
            // main body, runs repeatedly
            //-----------------------
            byte[] cmd = new byte[] { };
            // construct ENQ message
            if (!replyPending)
            {
                T2Message msg = new T2Message(this.getMsgId(), (int)T2Message.StationType.Common, "ENQ");
                String str = msg.getMessageString();
                cmd = Encoding.UTF8.GetBytes(str);
            }

            StateHelperResult res = stateHelper_SendCommand(cmd);

            //-----------------------
            // process output from helper
            //-----------------------
            if (res == StateHelperResult.Success)
            {
                String str = getReply();

                // validate reply message
                T2Message msg = new T2Message();
                T2Message.ErrorType err = msg.parseMessageString(str);

                if (err == T2Message.ErrorType.Ok)
                {
                    // create list
                    List<Transmitters.Setting> kvList = new List<Transmitters.Setting>();

                    String pay = msg.getPayload();
                    String[] arr = pay.Split(new char[] { '/' });
                    // must be minimum 5 elements FROM SPECIFICATION, but transmitter returns too many elements
                    if (arr.Length >= 5)
                    {
                        kvList.Add(new Setting("ModelRange", arr[0]));
                        kvList.Add(new Setting("Serial", arr[1]));
                        kvList.Add(new Setting("FwVer", arr[2]));
                        kvList.Add(new Setting("Model", arr[3]));
                        kvList.Add(new Setting("ProtocolVer", arr[4]));
                    }
                    // fire data event
                    T2MessageResponse response = new T2MessageResponse();
                    response.data = kvList;
                    response.dataType = T2MessageResponse.Type.keyValueList;
                    response.msgType = MessageTracker.MessageType.Enquiry;

                    fireObjectEvent(response);
                }
                else
                {
                    // An empty reply gives no error feedback, but the sequence still returns to
                    // Idle.
                    if (str != String.Empty)
                    {
                        sendFeedbackMessage("Error <" + err + "> in state_Enquiry " + str, Feedback.Type.Error);
                    }
                }

                // next state
                // complete sequence, return to idle
                setNextState(CommsState.Idle);
            }

            if (res == StateHelperResult.Failure)
            {
                // Re-entering the same state keeps retryCount, so this resends with one retry used
                // up.
                setNextState(CommsState.Enquiry);
                sendFeedbackMessage("Timeout in state_Enquiry", Feedback.Type.Error);
            }
        }

        private void state_GetSettings()
        {
            // initialise state, runs once
            if (stateEntry)
            {
                retryCount++;
                replyPending = false;
                stateEntry = false;
                // pointer allows us to return before all settings are known
                // this allows UI to update step by step without loops
                if (listCounter >= kvList.Count)
                {
                    T2MessageResponse response = new T2MessageResponse();
                    response.data = kvList;
                    response.dataType = T2MessageResponse.Type.keyValueList;
                    response.msgType = MessageTracker.MessageType.GetSettings;
                    fireObjectEvent(response);

                    // next state
                    // complete sequence, return to idle
                    setNextState(CommsState.Idle);

                    return;
                }
            }

            //------------------------
            // check constraints like timeout
            //------------------------
            if (retryCount > maxRetries)
            {
                // hard error
                sendFeedbackMessage("Too many retries in state_GetSettings", Feedback.Type.Error);
                // exit the sequence to idle state
                abort();
                return;
            }

            //------------------------
            // main body, runs repeatedly
            //-----------------------
            byte[] cmd = new byte[] { };
            // construct GETPAR message
            if (!replyPending)
            {
                T2Message msg = new T2Message(this.getMsgId(), (int)T2Message.StationType.Common, "GETPAR");
                // The caller's kvList must stay unchanged while this sequence runs, since its
                // entries are indexed and written in place.
                msg.setPayload(kvList[listCounter].key);

                String str = msg.getMessageString();
                cmd = Encoding.UTF8.GetBytes(str);
            }

            StateHelperResult res = stateHelper_SendCommand(cmd);

            //-----------------------
            // process output from helper
            //-----------------------
            if (res == StateHelperResult.Success)
            {
                String str = getReply();

                // validate reply message
                T2Message msg = new T2Message();
                T2Message.ErrorType err = msg.parseMessageString(str);

                if (err == T2Message.ErrorType.Ok)
                {
                    // process
                    String[] arr = msg.getPayload().Split(new char[] { '/' });
                    if (arr.Length >= 2)
                    {
                        // The reply payload is key/value. Only the second field is stored, into
                        // the caller's own Setting object.
                        kvList[listCounter].value = arr[1];
                    }
                    else
                    {
                        sendFeedbackMessage("GETPAR: invalid payload" + msg.getPayload(), Feedback.Type.Error);
                    }
                }
                else
                {
                    sendFeedbackMessage("Error <" + err + "> in state_GetSettings " + str, Feedback.Type.Error);
                }

                // next state
                listCounter = listCounter + 1;
                // Reset after each good exchange so that the retry limit applies per setting, not
                // per sequence.
                retryCount = 0; // successful communication, reset retries
                setNextState(CommsState.GetSettings);
            }

            if (res == StateHelperResult.Failure)
            {
                setNextState(CommsState.GetSettings);
                sendFeedbackMessage("Timeout in state_GetSettings", Feedback.Type.Error);
            }
        }

        private void state_SetSettings()
        {
            // initialise state, runs once
            if (stateEntry)
            {
                retryCount++;
                replyPending = false;
                stateEntry = false;
				// Same walk as GetSettings. The response echoes the caller's list once every entry
				// has been sent.
				if (listCounter >= kvList.Count)
				{
					T2MessageResponse response = new T2MessageResponse();
					response.data = kvList;
					response.dataType = T2MessageResponse.Type.keyValueList;
					response.msgType = MessageTracker.MessageType.SetSettings;
					fireObjectEvent(response);

					// next state
					// complete sequence, return to idle
					setNextState(CommsState.Idle);

					return;
				}
			}

            //------------------------
            // check constraints like timeout
            //------------------------
            if (retryCount > maxRetries)
            {
                // hard error
                sendFeedbackMessage("Too many retries in state_SetSettings", Feedback.Type.Error);
                // exit the sequence to idle state
                abort();
                return;
            }

            //------------------------
            // main body, runs repeatedly
            //-----------------------
            byte[] cmd = new byte[] { };
            // construct SETPAR message
            if (!replyPending)
            {

                T2Message msg = new T2Message(this.getMsgId(), (int)T2Message.StationType.Common, "SETPAR");

                // Payload is key/value, joined with '/', for the entry at listCounter.
                msg.setPayload(kvList[listCounter].key + "/" + kvList[listCounter].value);
                String str = msg.getMessageString();
                cmd = Encoding.UTF8.GetBytes(str);
            }
            StateHelperResult res = stateHelper_SendCommand(cmd);

            //-----------------------
            // process output from helper
            //-----------------------
            if (res == StateHelperResult.Success)
            {
                String str = getReply();

                // validate reply message
                T2Message msg = new T2Message();
                T2Message.ErrorType err = msg.parseMessageString(str);

                if (err == T2Message.ErrorType.Ok)
                {
                    // process
                }
                else
                {
                    sendFeedbackMessage("Error <" + err + "> in state_SetSettings " + str, Feedback.Type.Error);
                }

                // next state
                listCounter = listCounter + 1;
                retryCount = 0; // successful communication, reset retries
                setNextState(CommsState.SetSettings);
            }

            if (res == StateHelperResult.Failure)
            {
                setNextState(CommsState.SetSettings);
                sendFeedbackMessage("Timeout in state_SetSettings", Feedback.Type.Error);
            }
        }

        private void state_Commit()
        {
            // initialise state, runs once
            if (stateEntry)
            {
                retryCount++;
                replyPending = false;
                stateEntry = false;
            }

            //------------------------
            // check constraints like timeout
            //------------------------
            if (retryCount > maxRetries)
            {
                // hard error
                sendFeedbackMessage("Too many retries in state_Commit", Feedback.Type.Error);
                // exit the sequence to idle state
                abort();
                return;
            }

            //------------------------
            // main body, runs repeatedly
            //-----------------------
            byte[] cmd = new byte[] { };
            // construct COMMIT message
            if (!replyPending)
            {
                T2Message msg = new T2Message(this.getMsgId(), (int)T2Message.StationType.Common, "COMMIT");
                String str = msg.getMessageString();
                cmd = Encoding.UTF8.GetBytes(str);
            }

            StateHelperResult res = stateHelper_SendCommand(cmd);

            //-----------------------
            // process output from helper
            //-----------------------
            if (res == StateHelperResult.Success)
            {
                String str = getReply();

                // validate reply message
                T2Message msg = new T2Message();
                T2Message.ErrorType err = msg.parseMessageString(str);

                if (err == T2Message.ErrorType.Ok)
                {
                    sendFeedbackMessage("COMMIT_OK", Feedback.Type.Control);
                }
                else
                {
                    sendFeedbackMessage("Error <" + err + "> in state_Commit " + str, Feedback.Type.Error);
                }

                // next state
                // complete sequence, return to idle
                setNextState(CommsState.Idle);
            }

            if (res == StateHelperResult.Failure)
            {
                setNextState(CommsState.Commit);
                sendFeedbackMessage("Timeout in state_Commit", Feedback.Type.Error);
            }
        }

        private void state_Logon()
        {
            // initialise state, runs once
            if (stateEntry)
            {
                retryCount++;
                replyPending = false;
                stateEntry = false;
            }

            //------------------------
            // check constraints like timeout
            //------------------------
            if (retryCount > maxRetries)
            {
                // hard error
                sendFeedbackMessage("Too many retries in state_Logon", Feedback.Type.Error);
                // exit the sequence to idle state
                abort();
                return;
            }

            //------------------------
            // main body, runs repeatedly
            //-----------------------
            byte[] cmd = new byte[] { };
            // construct LOGON message
            if (!replyPending)
            {
                T2Message msg = new T2Message(this.getMsgId(), (int)T2Message.StationType.Common, "LOGON");

                msg.setPayload(logonLevel.ToString());
                String str = msg.getMessageString();
                cmd = Encoding.UTF8.GetBytes(str);
            }
            StateHelperResult res = stateHelper_SendCommand(cmd);

            //-----------------------
            // process output from helper
            //-----------------------
            if (res == StateHelperResult.Success)
            {
                String str = getReply();

                // validate reply message
                T2Message msg = new T2Message();
                T2Message.ErrorType err = msg.parseMessageString(str);

                if (err == T2Message.ErrorType.Ok)
                {
                    // process
                }
                else
                {
                    sendFeedbackMessage("Error <" + err + "> in state_Logon " + str, Feedback.Type.Error);
                }

                // next state
                // complete sequence, return to idle
                setNextState(CommsState.Idle);
            }

            if (res == StateHelperResult.Failure)
            {
                setNextState(CommsState.Logon);
                sendFeedbackMessage("Timeout in state_Logon", Feedback.Type.Error);
            }
        }

        private void state_SelfTest()
        {
            // initialise state, runs once
            if (stateEntry)
            {
                setReplyTimeout(PRESET_SELFTEST_TO_MSEC);
                // Self-test allows a single attempt. A second entry after a timeout gives
                // retryCount 2, which is over 1 and aborts.
                setMaxRetries(1);
                retryCount++;
                replyPending = false;
                stateEntry = false;
            }

            //------------------------
            // check constraints like timeout
            //------------------------
            if (retryCount > maxRetries)
            {
                // hard error
                sendFeedbackMessage("Too many retries in state_SelfTest", Feedback.Type.Error);
                // exit the sequence to idle state
                abort();
                return;
            }

            //------------------------
            // main body, runs repeatedly
            //-----------------------
            byte[] cmd = new byte[] { };
            // construct SELFTEST message
            if (!replyPending)
            {
                T2Message msg = new T2Message(this.getMsgId(), (int)T2Message.StationType.Common, "SELFTEST");
                String str = msg.getMessageString();
                cmd = Encoding.UTF8.GetBytes(str);
            }

            StateHelperResult res = stateHelper_SendCommand(cmd);

            //-----------------------
            // process output from helper
            //-----------------------
            if (res == StateHelperResult.Success)
            {
                String str = getReply();

                // validate reply message
                T2Message msg = new T2Message();
                T2Message.ErrorType err = msg.parseMessageString(str);

                if (err == T2Message.ErrorType.Ok)
                {
                    // create list
                    List<Transmitters.Setting> kvList = new List<Transmitters.Setting>();

                    String pay = msg.getPayload();
                    String[] arr = pay.Split(new char[] { '/' });
                    // Self-test results need at least four '/'-separated fields. Otherwise an
                    // empty list is sent out.
                    if (arr.Length >= 4)
                    {
                        kvList.Add(new Setting("LED", arr[0]));
                        kvList.Add(new Setting("Induction8k", arr[1]));
                        kvList.Add(new Setting("Induction33k", arr[2]));
                        kvList.Add(new Setting("ConnectionCircuit", arr[3]));
                    }

                    // fire data event
                    T2MessageResponse response = new T2MessageResponse();
                    response.data = kvList;
                    response.dataType = T2MessageResponse.Type.keyValueList;
                    response.msgType = MessageTracker.MessageType.SelfTest;

                    fireObjectEvent(response);
                }
                else
                {
                    sendFeedbackMessage("Error <" + err + "> in state_SelfTest " + str, Feedback.Type.Error);
                }

                // next state
                // complete sequence, return to idle
                setNextState(CommsState.Idle);
            }

            if (res == StateHelperResult.Failure)
            {
                setNextState(CommsState.SelfTest);
                sendFeedbackMessage("Timeout in state_SelfTest", Feedback.Type.Error);
            }
        }

        private void state_Exit()
        {
            // initialise state, runs once
            if (stateEntry)
            {
                retryCount++;
                replyPending = false;
                stateEntry = false;
            }

            //------------------------
            // check constraints like timeout
            //------------------------
            if (retryCount > maxRetries)
            {
                // hard error
                sendFeedbackMessage("Too many retries in state_Exit", Feedback.Type.Error);
                // exit the sequence to idle state
                abort();
                return;
            }

            //------------------------
            // main body, runs repeatedly
            //-----------------------
            byte[] cmd = new byte[] { };
            // construct EXIT message
            if (!replyPending)
            {
                T2Message msg = new T2Message(this.getMsgId(), (int)T2Message.StationType.Common, "EXIT");
                String str = msg.getMessageString();
                cmd = Encoding.UTF8.GetBytes(str);
            }

            StateHelperResult res = stateHelper_SendCommand(cmd);

            //-----------------------
            // process output from helper
            //-----------------------
            if (res == StateHelperResult.Success)
            {
                String str = getReply();

                // validate reply message
                T2Message msg = new T2Message();
                T2Message.ErrorType err = msg.parseMessageString(str);

                if (err == T2Message.ErrorType.Ok)
                {
                    // process
                }
                else
                {
                    sendFeedbackMessage("Error <" + err + "> in state_Exit " + str, Feedback.Type.Error);
                }

                // next state
                // complete sequence, return to idle
                setNextState(CommsState.Idle);
            }

            if (res == StateHelperResult.Failure)
            {
                setNextState(CommsState.Exit);
                sendFeedbackMessage("Timeout in state_Exit", Feedback.Type.Error);
            }
        }

        private void state_SetUserInfo()
        {
            // initialise state, runs once
            if (stateEntry)
            {
                retryCount++;
                replyPending = false;
                stateEntry = false;
            }

            //------------------------
            // check constraints like timeout
            //------------------------
            if (retryCount > maxRetries)
            {
                // hard error
                sendFeedbackMessage("Too many retries in state_SetUserInfo", Feedback.Type.Error);
                // exit the sequence to idle state
                abort();
                return;
            }

            //------------------------
            // main body, runs repeatedly
            //-----------------------
            byte[] cmd = new byte[] { };
            // construct SETINFO message
            if (!replyPending)
            {
                T2Message msg = new T2Message(this.getMsgId(), (int)T2Message.StationType.Common, "SETINFO");
                msg.setPayload(userInfo);
                String str = msg.getMessageString();
                cmd = Encoding.UTF8.GetBytes(str);
            }
            StateHelperResult res = stateHelper_SendCommand(cmd);

            //-----------------------
            // process output from helper
            //-----------------------
            if (res == StateHelperResult.Success)
            {
                String str = getReply();

                // validate reply message
                T2Message msg = new T2Message();
                T2Message.ErrorType err = msg.parseMessageString(str);

                if (err == T2Message.ErrorType.Ok)
                {
                    // process
                }
                else
                {
                    sendFeedbackMessage("Error <" + err + "> in state_SetUserInfo " + str, Feedback.Type.Error);
                }

                // next state
                // complete sequence, return to idle
                setNextState(CommsState.Idle);
            }

            if (res == StateHelperResult.Failure)
            {
                setNextState(CommsState.SetUserInfo);
                sendFeedbackMessage("Timeout in state_SetUserInfo", Feedback.Type.Error);
            }
        }

        private void state_GetUserInfo()
        {
            // initialise state, runs once
            if (stateEntry)
            {
                retryCount++;
                replyPending = false;
                stateEntry = false;
            }

            //------------------------
            // check constraints like timeout
            //------------------------
            if (retryCount > maxRetries)
            {
                // hard error
                sendFeedbackMessage("Too many retries in state_GetUserInfo", Feedback.Type.Error);
                // exit the sequence to idle state
                abort();
                return;
            }

            //------------------------
            // main body, runs repeatedly
            //-----------------------
            byte[] cmd = new byte[] { };
            // construct GETINFO message
            if (!replyPending)
            {
                T2Message msg = new T2Message(this.getMsgId(), (int)T2Message.StationType.Common, "GETINFO");

                msg.setPayload(userInfoNumber.ToString());
                String str = msg.getMessageString();
                cmd = Encoding.UTF8.GetBytes(str);
            }
            StateHelperResult res = stateHelper_SendCommand(cmd);

            //-----------------------
            // process output from helper
            //-----------------------
            if (res == StateHelperResult.Success)
            {
                String str = getReply();

                // validate reply message
                T2Message msg = new T2Message();
                T2Message.ErrorType err = msg.parseMessageString(str);

                // The raw payload goes out as text, with no splitting.
                if (err == T2Message.ErrorType.Ok)
                {
                    // process
                    string pay = msg.getPayload();
                    //fire data event
                    T2MessageResponse response = new T2MessageResponse();
                    response.data = pay;
                    response.dataType = T2MessageResponse.Type.text;
                    response.msgType = MessageTracker.MessageType.GetUserInfo;

                    fireObjectEvent(response);
                }
                else
                {
                    sendFeedbackMessage("Error <" + err + "> in state_GetUserInfo " + str, Feedback.Type.Error);
                }

                // next state
                // complete sequence, return to idle
                setNextState(CommsState.Idle);
            }

            if (res == StateHelperResult.Failure)
            {
                setNextState(CommsState.GetUserInfo);
                sendFeedbackMessage("Timeout in state_GetUserInfo", Feedback.Type.Error);
            }
        }

        /// <summary>
        /// Moving to a different state zeroes retryCount. Re-entering the same state keeps it, so
        /// each timeout counts toward maxRetries. Every call also resets the timeout, the retry
        /// limit and the timer to their normal values. States with other presets reapply them on
        /// entry, so this must run before their stateEntry block.
        /// </summary>
        protected virtual void setNextState(CommsState nextState)
        {
            // reset retry count when moving into a new state
            if (state != nextState)
            {
                retryCount = 0;
            }
            state = nextState;
            stateEntry = true;
            // Normal presets are restored here. Because of that, the SelfTest and Enquiry
            // overrides last only until the next transition.
            setReplyTimeout(PRESET_NORMAL_TO_MSEC);
            replyTimeoutTimer.Restart();
            setMaxRetries(DEFAULT_RETRIES);
        }

        public CommsState getCurrentState()
        {
            return state;
        }

        public String getCurrentStateString()
        {
            return state.ToString();
        }

        /// <summary>
        /// sets timeouts
        /// if no arguments, the default constants are used
        /// </summary>
        /// <param name="normalSeconds"></param>
        /// <param name="selfTestSeconds"></param>
        /// <param name="enquirySeconds"></param>
        public void setTimeouts(double normalSeconds = NORMAL_TIMEOUT_SEC, double selfTestSeconds = SELFTEST_TIMEOUT_SEC, double enquirySeconds = ENQUIRY_TIMEOUT_SEC)
        {
            PRESET_NORMAL_TO_MSEC = (long)(normalSeconds * 1000);
            PRESET_SELFTEST_TO_MSEC = (long)(selfTestSeconds * 1000);
            PRESET_ENQUIRY_TO_MSEC = (long)(enquirySeconds * 1000);
        }

        private void setReplyTimeout(long msec)
        {
            replyTimeoutMsec = msec;
        }

        private void setMaxRetries(int maximumRetries)
        {
            maxRetries = maximumRetries;
        }

        /// <summary>
        /// Reads the same timer and limit that stateHelper_SendCommand uses.
        /// </summary>
        protected bool isTimedOut()
        {
            if (replyTimeoutTimer.ElapsedMilliseconds > replyTimeoutMsec)
                return true;
            return false;
        }

        protected void resetTimeOutTimer()
        {
            replyTimeoutTimer.Restart();
        }

        private void fireObjectEvent(T2MessageResponse response)
        {
            // Generate Event if handler attached
            if (CommandResponseEventHandler != null)
            {
                CommandResponseEventHandler(response);
            }
        }

        public void ResetEventHandlers()
        {
            DataOutputEventHandler = null;
            FeedbackEventHandler = null;
            CommandResponseEventHandler = null;
        }

        /// <summary>
        /// These subscribe alongside existing handlers. ResetEventHandlers is the way to remove
        /// them all.
        /// </summary>
        public void AddDataOutputEventHandler(Action<byte[]> dataInputCallback)
        {
            DataOutputEventHandler += dataInputCallback.Invoke;
        }

        public void AddCommandResponseEventHandler(Action<T2MessageResponse> locatorCommandResponseEvent)
        {
            CommandResponseEventHandler += locatorCommandResponseEvent.Invoke;
        }

        public void AddFeedBackEventHandler(Action<Feedback> locatorEvent)
        {
            FeedbackEventHandler += locatorEvent.Invoke;
        }
    }
}
