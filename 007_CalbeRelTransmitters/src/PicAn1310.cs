using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;

namespace CalbeRel.Transmitters
{
    /// <summary>
    /// Public methods run on the caller's thread, while the state methods run on workerThread; the
    /// two sides meet in plain fields such as state and transTransferFirmware, and in
    /// receiveBuffer, which mutexReply guards.
    /// </summary>
    public class PicAn1310
    {
        // worker thread to execute the communications state machine
        Thread workerThread;

        /// <summary>
        /// Idle is the first member and so the default value of the state field, which means a new
        /// instance starts idle. The declared order is not the run order; the run order comes from
        /// the setNextState calls in each state method.
        /// </summary>
        public enum CommsState
        {
            Idle,
            SyncBaudrate,
            GetBootloaderInfo,
            GetDeviceId,
            VerifyFlashMemory,
            ReadFlashCrcs,              // not currently used
            EraseFlashMemory,
            CreateWritePlan,
            WriteFlashMemory,
            WriteConfigFuses,
            RunAppFirmware
        };

        // The protocol uses an escape character to deal 
        // with framing the messages.
        public const byte STX = 0x0F;
        /// <summary>
        /// Inside a frame, each STX, ETX or DLE byte is sent as DLE followed by the byte, so only a
        /// bare ETX ends a frame. addCommandCharacter adds these escapes and getUnescapedReply
        /// removes them.
        /// </summary>
        public const byte ETX = 0x04;
        public const byte DLE = 0x05;

        // Function pointer type for transmitting a block of data
        public delegate void DataOutputDelegate(byte[] data);

        // Function pointer instance (to be called when transmitting a block of data)
        public DataOutputDelegate DataOutputEventHandler;

        // Function pointer for sending feedback messages
        public delegate void FeedbackDelegate(Feedback evt);
        /// <summary>
        /// Every call to this handler comes from a state method, so it always runs on the worker
        /// thread and never on the thread that started the transfer.
        /// </summary>
        public FeedbackDelegate FeedbackEventHandler;

        // Helpers to send feedback
        private void sendFeedbackMessage(string msg, Feedback.Type type)
        {
            // Plain messages always carry a progress of 0; only sendFeedbackProgress sets a
            // percentage.
            Feedback feedback = new Feedback();
            feedback.type = type; 
            feedback.message = msg; 
            feedback.progressPercent = 0;
            // With no handler attached, the feedback is built and then dropped, and the state
            // machine goes on the same way.
            if (FeedbackEventHandler != null)
            {
                FeedbackEventHandler(feedback);
            }
        }
        /// <summary>
        /// Sends a Progress-type feedback whose percentage the callers work out as (index + 1) /
        /// count * 100, then send 100 once the list is done.
        /// </summary>
        private void sendFeedbackProgress(string msg, int prog)
        {
            Feedback feedback = new Feedback();
            feedback.type = Feedback.Type.Progress;
            feedback.message = msg; 
            feedback.progressPercent = prog;
            if (FeedbackEventHandler != null)
            {
                FeedbackEventHandler(feedback);
            }
        }

        public List<Setting> kvList;
        private int demoCount = 0;

        //
        // State transition driving members
        //
        private bool transferFinished = false;        // set by state machine

        //
        // Multithreaded receive buffer
        //
        private byte[] stx = { STX };
        /// <summary>
        /// Filled by dataInputCallback on whatever thread delivers input, and read and cleared by
        /// the worker; each access except the size check in dataInputCallback takes mutexReply
        /// first.
        /// </summary>
        private List<byte> receiveBuffer = new List<byte>();
        /// <summary>
        /// Once the buffer holds more than this many bytes, the next input chunk clears it instead
        /// of being appended.
        /// </summary>
        private int MAX_MSG_LEN = 2048;

        //
        // Firmware update control 
        //
        private bool transTransferFirmware = false;         // set by main thread
        /// <summary>
        /// Replaced by the HexFile passed to transferFirmware; verification and config writing walk
        /// its lines, and the write plan is built from it.
        /// </summary>
        private HexFile firmwareFile = new HexFile();
        private int currentVerifyIndex = 0;
        private int currentConfigIndex = 0;
        /// <summary>
        /// Rebuilt from scratch by state_CreateWritePlan on each transfer; each of its lines is one
        /// write block, padded with 0xFF.
        /// </summary>
        private HexFile writePlan = new HexFile();
        private int currentWritePlanIndex = 0;
        /// <summary>
        /// Filled by createErasePlan when the device ID is recognised, and walked in list order by
        /// state_EraseFlashMemory using currentErasePlanIndex.
        /// </summary>
        private List<ErasePlanLine> erasePlan = new List<ErasePlanLine>();
        private int currentErasePlanIndex = 0;
        /// <summary>
        /// Copied from transferFirmware; when false, state_WriteConfigFuses passes straight on to
        /// RunAppFirmware.
        /// </summary>
        private bool writeConfigFuses = false;

        //
        // Handle processing of received chars
        //
        private Mutex mutexReply = new Mutex();

        //
        // State machine variables
        //
        private CommsState state;
        /// <summary>
        /// True tells the current state method to run its entry block once. setNextState sets it
        /// again even when the next state is the same one, which is how each retry and each new
        /// plan line gets a fresh send.
        /// </summary>
        private bool stateEntry = true;
        /// <summary>
        /// Restarted on every state change, and read only by isTimedOut; the reply timeouts in the
        /// helpers use stxTimer.
        /// </summary>
        private Stopwatch replyTimeoutTimer = new Stopwatch();
        /// <summary>
        /// One limit serves both the STX wait and the command-reply wait, and setReplyTimeout
        /// changes it for both.
        /// </summary>
        private long replyTimeoutMsec = 3000;   // 3s default timeout
        /// <summary>
        /// Raised on each state entry and cleared only when setNextState moves to a different
        /// state, so repeated entries into the same state after failures count up. Trace: entries
        /// 1, 2 and 3 each make an attempt; on entry 4 the count is 4, which is above 3, so the
        /// state calls abort(). States that advance to their own next plan line set it back to 0 by
        /// hand.
        /// </summary>
        private int retryCount = 0;
        /// <summary>
        /// Overwritten by saveDeviceDetails: 32 bytes for the 4480 match and 64 for the 4680 match.
        /// state_CreateWritePlan sizes every plan line with it.
        /// </summary>
        private int writeBlockSize = 32;
        private int eraseBlockSize = 64;
        /// <summary>
        /// Replaced by the start address plus the byte count that state_GetBootloaderInfo reads;
        /// verification skips hex lines below it.
        /// </summary>
        private long startOfProgAddress = 0x300;            // This is the point after the bootloader 
        /// <summary>
        /// Set per device by saveDeviceDetails.
        /// </summary>
        private long endOfCodeMemAddress = 0x3FFF;          // Maximum address in program memory to be erased
        private int listCounter = 0;
        /// <summary>
        /// Latches a successful STX sync for the current entry, so later passes go on to the
        /// command even after stateHelper_SendCommand has cleared the buffer.
        /// </summary>
        private bool gotStxReply = false;
        /// <summary>
        /// Both flags are reset in each entry block, so each attempt sends its STX and its command
        /// exactly once and then only polls.
        /// </summary>
        private bool stxPending = false;
        private bool replyPending = false;
        /// <summary>
        /// Shared by both helpers, so it is restarted when the STX goes out and again when the
        /// command goes out, and each timeout counts from the latest send.
        /// </summary>
        private Stopwatch stxTimer = new Stopwatch();

        //
        // State Machine Methods
        //
        private void threadFunction()
        {
            // The shared field is copied once per pass so the switch sees one stable value, even
            // if abort() changes the field from another thread during the pass.
            CommsState state;       // Local state variable
            while (true)
            {
                
                // Sleep(0) only gives up the rest of the time slice; the loop has no other wait,
                // so it keeps polling for as long as the object lives.
                Thread.Sleep(0);     // Wait for any events other processes to complete
                state = this.state;
                switch (state)
                {
                    //
                    // First wait for a trigger to start sending commands
                    //
                    case CommsState.Idle:
                        // The flag is cleared before the state moves on, so a single
                        // transferFirmware call starts exactly one run.
                        if (transTransferFirmware == true)
                        {
                            transTransferFirmware = false;
                            retryCount = 0;
                            gotStxReply = false;
                            // Leaving Idle resets retryCount inside setNextState, so the first
                            // SyncBaudrate entry counts as attempt 1.
                            setNextState(CommsState.SyncBaudrate);
                        }
                        break;

                    //
                    // Now run through the states to sync the baudrate and read firmware info from the pic
                    //
                    case CommsState.SyncBaudrate:
                        state_SyncBaudrate();
                        break;

                    case CommsState.GetBootloaderInfo:
                        state_GetBootloaderInfo();
                        break;

                    case CommsState.GetDeviceId:
                        state_GetDeviceID();
                        break;

                    case CommsState.VerifyFlashMemory:
                        state_VerifyFlashMemory();
                        break;

                    case CommsState.ReadFlashCrcs:
                        state_ReadFlashCrcs();
                        break;


                    //
                    // Next erase the flash memory in order to prepare it for writing
                    //
                    case CommsState.EraseFlashMemory:
                        state_EraseFlashMemory();
                        break;


                    //
                    // Need to create a write plan based on the firmware file (as there can be holes)
                    //
                    case CommsState.CreateWritePlan:
                        state_CreateWritePlan();
                        break;


                    //
                    // Now write the firmware into the flash memory
                    //
                    case CommsState.WriteFlashMemory:
                        state_WriteFlashMemory();
                        break;

                    
                   
                    //
                    // State where config fuses are written
                    //
                    case CommsState.WriteConfigFuses:
                        state_WriteConfigFuses();
                        break;

                    //
                    // *** Now run the firmware
                    //
                    case CommsState.RunAppFirmware:
                        state_RunAppFirmware();
                        break;

                   
                }       // switch (state)
            }       // while(true)
        }



        private enum StateHelperResult
        {
            InProgress,
            Success,
            Failure
        }

        /// <summary>
        /// Sends one STX on the first call of an attempt, then polls the buffer for an STX byte on
        /// each later call. It returns InProgress until one arrives, or Failure once stxTimer
        /// passes replyTimeoutMsec.
        /// </summary>
        private StateHelperResult stateHelper_SyncStx()
        {
            if (stxPending == false)
            {
                // Clearing first means an STX left over from earlier traffic cannot count as the
                // reply to this send.
                clearReceiveBuffer();       // Clean out receive buffer first
                transmitMessage(stx);       // Send stx (replies to this are used to sync the baudrate)
                stxPending = true;
                stxTimer.Restart();
            }
            if (stxPending == true)
            {
                mutexReply.WaitOne();
                // Any STX anywhere in the buffer counts as the reply; its position and the bytes
                // around it are not checked.
                bool replyReceived = receiveBuffer.Contains(PicAn1310.STX);
                mutexReply.ReleaseMutex();
                if (replyReceived == true)
                {
                    return StateHelperResult.Success;
                }
                if (stxTimer.ElapsedMilliseconds > replyTimeoutMsec)
                {
                    return StateHelperResult.Failure;
                }
            }
            return StateHelperResult.InProgress;
        }

        /// <summary>
        /// Sends cmd once per attempt, then polls until the buffer ends a frame with an unescaped
        /// ETX, or until the timeout on stxTimer runs out. The reply stays in receiveBuffer for
        /// getUnescapedReply to read.
        /// </summary>
        private StateHelperResult stateHelper_SendCommand(byte[] cmd)
        {
            if (replyPending == false)
            {
                clearReceiveBuffer();       // Clean out receive buffer first
                transmitMessage(cmd);       // Send the command
                replyPending = true;
                stxTimer.Restart();
            }
            if (replyPending == true)
            {
                mutexReply.WaitOne();
                bool replyReceived = false;

                // Search for unescaped ETX character in the receive buffer
                int i = receiveBuffer.LastIndexOf(PicAn1310.ETX);
                // Checks only the last ETX. Example: a buffer ending 05 04 holds an escaped data
                // ETX and is still waiting, while one ending 05 05 04 holds an escaped DLE
                // followed by a real ETX and counts as a reply. An ETX at index 0 has no byte
                // before it and is not accepted.
                if ((i > 0) && (receiveBuffer[i - 1] != PicAn1310.DLE))
                {
                    // It wasn't escaped, so the Etx was a good one
                    replyReceived = true;
                }
                // Need to handle the case where the previous character is escaped, but it is a DLE character!
                else if ((i > 1) && (receiveBuffer[i - 1] == PicAn1310.DLE) && (receiveBuffer[i - 2] == PicAn1310.DLE))
                {
                    // It wasn't escaped, so the Etx was a good one
                    replyReceived = true;
                }
                mutexReply.ReleaseMutex();
                if (replyReceived == true)
                {
                    return StateHelperResult.Success;
                }
                if (stxTimer.ElapsedMilliseconds > replyTimeoutMsec)
                {
                    return StateHelperResult.Failure;
                }
            }
            return StateHelperResult.InProgress;
        }


        /// <summary>
        /// Returns a copy of the whole buffer with escapes removed. Each DLE is dropped and the
        /// byte after it is kept as data, so 05 04 05 05 becomes 04 05. Framing bytes that were not
        /// escaped, such as the final ETX, stay in the result.
        /// </summary>
        private List<byte> getUnescapedReply()
        {
            List<byte> responseBytes = new List<byte>();

            mutexReply.WaitOne();
            for (int x = 0; x < receiveBuffer.Count; x++)
            {
                if (receiveBuffer[x] == PicAn1310.DLE)
                    x++;
                // A DLE in the last position has no byte after it, so it is dropped and the loop
                // ends, which keeps the index inside the list.
                if (x >= (receiveBuffer.Count))
                    break;
                responseBytes.Add(receiveBuffer[x]);
            }
            mutexReply.ReleaseMutex();

            return responseBytes;
        }

        /// <summary>
        /// The first contact with the device; it only needs an STX echoed back before moving on to
        /// GetBootloaderInfo.
        /// </summary>
        private void state_SyncBaudrate()
        {
            if (stateEntry)
            {
                sendFeedbackMessage(">> state_SyncBaudrate", Feedback.Type.Debug);
                retryCount++;
                stxPending = false;
                stateEntry = false;     // only run entry code the first time
            }
            // Checked after the entry block, so the fourth entry aborts before sending anything.
            if (retryCount > 3)
            {
                sendFeedbackMessage("Too many retries in state_SyncBaudrate", Feedback.Type.Error);
                abort();
            }
            else
            {
                StateHelperResult result = stateHelper_SyncStx();

                if (result == StateHelperResult.Success)
                {
                    sendFeedbackMessage("Sync'ed", Feedback.Type.Information);
                    setNextState(CommsState.GetBootloaderInfo);
                }
                if (result == StateHelperResult.Failure)
                {
                    // Setting the same state again re-arms the entry block, so the next pass sends
                    // a new STX and counts one more retry.
                    setNextState(CommsState.SyncBaudrate);
                }
            }
        }

        /// <summary>
        /// Syncs with STX and then sends the info request, which it parses to set
        /// startOfProgAddress. Failures at either step return here and count as retries.
        /// </summary>
        private void state_GetBootloaderInfo()
        {
            if (stateEntry)
            {
                sendFeedbackMessage(">> state_GetBootloaderInfo", Feedback.Type.Information);
                retryCount++;
                stxPending = false;
                replyPending = false;
                gotStxReply = false;
                stateEntry = false;     // only run entry code the first time
            }
            if (retryCount > 3)
            {
                sendFeedbackMessage("Too many retries in state_GetBootloaderInfo", Feedback.Type.Error);
                abort();
            }
            else
            {
                StateHelperResult result;

                //
                // First need to get an Stx (otherwise the command seems to be malformed, which in the case of the
                //  SET_BAUD_RATE command can mean that the processor doesn't catch framing errors correctly and 
                //  therefore stops communicating
                //
                result = stateHelper_SyncStx();

                if (result == StateHelperResult.Success)
                {
                    gotStxReply = true;
                }
                if (result == StateHelperResult.Failure)
                {
                    setNextState(CommsState.GetBootloaderInfo);
                    sendFeedbackMessage("Timeout waiting for stx in state_GetBootloaderInfo", Feedback.Type.Error);
                }

                // Until the sync has succeeded, this pass ends here, so the command is never sent
                // to a device that has not echoed STX.
                if (gotStxReply == false)
                {
                    return;
                }
                // Do next command
                byte[] command = { 0x00, 0x00, 0x00, PicAn1310.ETX };
                // This request goes out as raw bytes with no escaping and no CRC, unlike the
                // commands built with addCommandCharacter.
                result = stateHelper_SendCommand(command);

                if (result == StateHelperResult.Success)
                {
                    List<byte> responseBytes = getUnescapedReply();

                    // All three fields used below lie within the first 9 bytes, but 12 are
                    // required. When fewer arrive, startOfProgAddress keeps its earlier value and
                    // the machine still goes on to GetDeviceId.
                    if (responseBytes.Count >= 12)
                    {
                        // Print out the bootloader version
                        string bootLoaderVersion = responseBytes[2] + "." + responseBytes[3];
                        sendFeedbackMessage("Firmware version: " + bootLoaderVersion, Feedback.Type.Information);

                        // Print out the number of bootloader bytes
                        int bootloader_bytes = ((int)responseBytes[1] << 8) + (int)responseBytes[0];
                        sendFeedbackMessage("Number of boot bytes: " + bootloader_bytes + " (" + String.Format("{0:x4}", bootloader_bytes) + " hex)", Feedback.Type.Information);

                        // Print out the bootloader start address
                        long bootloader_addr = ((long)responseBytes[8] << 16) + ((long)responseBytes[7] << 8) + (long)responseBytes[6];
                        sendFeedbackMessage("Boot start address: " + bootloader_addr + " (" + String.Format("{0:x8}", bootloader_addr) + " hex)", Feedback.Type.Information);
                        // Both values are little-endian in the reply. Example: bytes 0 and 1 of
                        // 0x00 and 0x03 give 0x0300 = 768 boot bytes; with a start address of 0,
                        // programming then starts at 0x300.
                        startOfProgAddress = bootloader_addr + bootloader_bytes;
                    }
                    else
                    {
                        sendFeedbackMessage("Not enough bytes received in state_GetBootloaderInfo", Feedback.Type.Error);
                    }

                    setNextState(CommsState.GetDeviceId);
                }
                if (result == StateHelperResult.Failure)
                {
                    setNextState(CommsState.GetBootloaderInfo);
                    sendFeedbackMessage("Timeout waiting for etx in state_GetBootloaderInfo", Feedback.Type.Error);
                }
            }
        }

        /// <summary>
        /// Picks the device by masking id1 and matching id2, then sets the block sizes and
        /// code-memory end and builds the erase plan. It returns false for any other ID, and the
        /// caller then aborts.
        /// </summary>
        private bool saveDeviceDetails(byte id1, byte id2)
        {
            // Only the masked bits of id1 are tested, so any id1 with bits 0xA0 set matches this
            // branch, whatever its other bits are.
            if ((id2 == 0x1A) && ((id1 & 0xA0) == 0xA0))
            {
                sendFeedbackMessage("Device = PIC18F4480 (DevID1=" + id1.ToString("x2") + ", DevID2=" + id2.ToString("x2") + ")", Feedback.Type.Information);
                writeBlockSize = 32;
                eraseBlockSize = 64;
                endOfCodeMemAddress = 0x3FFF;
                // createErasePlan ignores the sizes set here, so both supported devices get the
                // same four-line plan.
                createErasePlan();
                return true;
            }
            else if ((id2 == 0x0E) && ((id1 & 0x80) == 0x80))
            {
                sendFeedbackMessage("Device = PIC18F4680 (DevID1=" + id1.ToString("x2") + ", DevID2=" + id2.ToString("x2") + ")", Feedback.Type.Information);
                writeBlockSize = 64;
                eraseBlockSize = 64;
                endOfCodeMemAddress = 0xFFFF;
                createErasePlan();
                return true;        // For the 48k device, the erase was a three page erase
            }
            else
            {
                sendFeedbackMessage("Device = Unsupported (DevID1=" + id1.ToString("x2") + ", DevID2=" + id2.ToString("x2") + ")", Feedback.Type.Information);
                return false;
            }
        }

        /// <summary>
        /// Reads the two device ID bytes with the same read command layout as verification, and
        /// chooses the device-specific settings from them.
        /// </summary>
        private void state_GetDeviceID()
        {    
            if (stateEntry)
            {
                sendFeedbackMessage(">> state_GetDeviceID", Feedback.Type.Information);
                retryCount++;
                stxPending = false;
                replyPending = false;
                gotStxReply = false;
                stateEntry = false;     // only run entry code the first time
            }
            
            if (retryCount > 3)
            {
                sendFeedbackMessage("Too many retries in state_GetDeviceID", Feedback.Type.Error);
                abort();
            }
            else
            {
                StateHelperResult result;

                result = stateHelper_SyncStx();

                if (result == StateHelperResult.Success)
                {
                    gotStxReply = true;
                }
                if (result == StateHelperResult.Failure)
                {
                    // An STX timeout here moves to GetBootloaderInfo, where retryCount starts
                    // again from zero, instead of retrying this state.
                    setNextState(CommsState.GetBootloaderInfo);
                    sendFeedbackMessage("Timeout waiting for stx in state_GetDeviceID", Feedback.Type.Error);
                }

                if (gotStxReply == false)
                {
                    return;
                }
                List<byte> outputList = new List<byte>();
                Crc16 crc = new Crc16();
                // The read request is 0x01, then address low FE, high FF and upper 3F, a fill
                // byte, count 2 and a fill byte, so it reads 2 bytes at 0x3FFFFE. The CRC covers
                // those 7 bytes and goes out as low byte then high byte.
                addCommandCharacter(ref outputList, ref crc, true, true, 0x01);
                addCommandCharacter(ref outputList, ref crc, true, true, 0xFE);
                addCommandCharacter(ref outputList, ref crc, true, true, 0xFF);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x3F);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x00);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x02);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x00);
                addCommandCharacter(ref outputList, ref crc, true, false, crc.lsb());
                addCommandCharacter(ref outputList, ref crc, true, false, crc.msb());
                addCommandCharacter(ref outputList, ref crc, false, false, PicAn1310.ETX);

                Byte[] command = outputList.ToArray();
                result = stateHelper_SendCommand(command);
                if (result == StateHelperResult.Success)
                {
                    List<byte> responseBytes = getUnescapedReply();
                    // The first two unescaped reply bytes are taken as the two ID values.
                    if (saveDeviceDetails(responseBytes[0], responseBytes[1]) == true)
                    {
                    }
                    else
                    {
                        abort();
                        return;
                    }

                    setNextState(CommsState.EraseFlashMemory);
                }
                if (result == StateHelperResult.Failure)
                {
                    // Unlike the other states, an etx timeout here aborts at once instead of
                    // retrying.
                    abort();
                    sendFeedbackMessage("Timeout waiting for etx in state_GetDeviceID", Feedback.Type.Error);
                }
            }
        }

        /// <summary>
        /// Sends the read layout with address zero and count 2, logs the reply without its last
        /// three bytes, and moves to EraseFlashMemory on success.
        /// </summary>
        private void state_ReadFlashCrcs()
        {
            if (stateEntry)
            {
                sendFeedbackMessage(">> state_ReadFlashCrcs", Feedback.Type.Information);
                retryCount++;
                stxPending = false;
                replyPending = false;
                gotStxReply = false;
                stateEntry = false;     // only run entry code the first time
            }
            
            if (retryCount > 3)
            {
                sendFeedbackMessage("Too many retries in state_ReadFlashCrcs", Feedback.Type.Error);
                abort();
            }
            else
            {
                StateHelperResult result;

                result = stateHelper_SyncStx();

                if (result == StateHelperResult.Success)
                {
                    gotStxReply = true;
                }
                // The STX timeout re-enters this same state and adds one retry.
                if (result == StateHelperResult.Failure)
                {
                    setNextState(CommsState.ReadFlashCrcs);
                    sendFeedbackMessage("Timeout waiting for stx in state_ReadFlashCrcs", Feedback.Type.Error);
                }

                if (gotStxReply == false)
                {
                    return;
                }

                // Do next command
                List<byte> outputList = new List<byte>();
                Crc16 crc = new Crc16();
                addCommandCharacter(ref outputList, ref crc, true, true, 0x01);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x00);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x00);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x00);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x00);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x02);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x00);
                addCommandCharacter(ref outputList, ref crc, true, false, crc.lsb());
                addCommandCharacter(ref outputList, ref crc, true, false, crc.msb());
                addCommandCharacter(ref outputList, ref crc, false, false, PicAn1310.ETX);

                Byte[] command = outputList.ToArray();

                result = stateHelper_SendCommand(command);

                if (result == StateHelperResult.Success)
                {
                    List<byte> responseBytes = getUnescapedReply();

                    // Print out what we managed to get
                    string printOut = "CRC Bytes read: ";
                    for (int x = 0; x < (responseBytes.Count - 3); x++)
                    {
                        printOut += responseBytes[x].ToString("x2") + " ";
                    }
                    sendFeedbackMessage(printOut, Feedback.Type.Debug);

                    setNextState(CommsState.EraseFlashMemory);
                }
                if (result == StateHelperResult.Failure)
                {
                    setNextState(CommsState.Idle);
                    sendFeedbackMessage("Timeout waiting for etx in state_ReadFlashCrcs", Feedback.Type.Error);
                }
            }
        }

        /// <summary>
        /// Builds four fixed erase commands, each with an address split into upper, high and low
        /// bytes and a page count. They are sent in list order, so the highest address, 0x00FFFF,
        /// goes first.
        /// </summary>
        private void createErasePlan()
        {
            
            erasePlan.Clear();

            // Block 1..255
            ErasePlanLine eraseLine = new ErasePlanLine();
            eraseLine.addressU = 0;
            eraseLine.addressH = 0xFF;
            eraseLine.addressL = 0xFF;
            eraseLine.numPages = 255;
            erasePlan.Add(eraseLine);

            // Block 256..511
            eraseLine = new ErasePlanLine();
            eraseLine.addressU = 0;
            eraseLine.addressH = 0xC0;
            eraseLine.addressL = 0x3F;
            eraseLine.numPages = 255;
            erasePlan.Add(eraseLine);

            // Block 512..767
            eraseLine = new ErasePlanLine();
            eraseLine.addressU = 0;
            eraseLine.addressH = 0x80;
            eraseLine.addressL = 0x7F;
            eraseLine.numPages = 255;
            erasePlan.Add(eraseLine);

            // Block 768..INF
            eraseLine = new ErasePlanLine();
            eraseLine.addressU = 0;
            eraseLine.addressH = 0x40;
            eraseLine.addressL = 0xBF;
            // The last line erases 247 pages, where the first three each erase 255.
            eraseLine.numPages = 255 - 8;
            erasePlan.Add(eraseLine);

        }

        /// <summary>
        /// Sends one erase command per pass through erasePlan, advancing currentErasePlanIndex
        /// after each reply. When the index runs past the end, it reports 100% and moves to
        /// CreateWritePlan.
        /// </summary>
        private void state_EraseFlashMemory()
        {
            if (stateEntry)
            {
                sendFeedbackMessage(">> state_EraseFlashMemory", Feedback.Type.Information);
                retryCount++;
                stxPending = false;
                replyPending = false;
                gotStxReply = false;
                stateEntry = false;     // only run entry code the first time

                // If the erase plan is finished (i.e. index past the end), then go to the write plan stage
                if (currentErasePlanIndex > (erasePlan.Count - 1))
                {
                    // The check sits in the entry block so an empty or finished plan moves on
                    // without sending anything.
                    sendFeedbackProgress("Erased", 100);
                    setNextState(CommsState.CreateWritePlan);
                    return;
                }
            }
            
            if (retryCount > 3)
            {
                sendFeedbackMessage("Too many retries in state_EraseFlashMemory", Feedback.Type.Error);
                abort();
            }
            else
            {
                StateHelperResult result;

                result = stateHelper_SyncStx();

                if (result == StateHelperResult.Success)
                {
                    gotStxReply = true;
                }
                if (result == StateHelperResult.Failure)
                {
                    setNextState(CommsState.EraseFlashMemory);
                    sendFeedbackMessage("Timeout waiting for stx in state_EraseFlashMemory", Feedback.Type.Error);
                }

                if (gotStxReply == false)
                {
                    return;
                }

                // Now calculate crc and number of pages for this plan line
                byte numBytesToCrc0, numBytesToCrc1, numBytesToCrc2, numBytesToCrcPages;
                numBytesToCrc0 = (byte)(endOfCodeMemAddress & 0x000000FF);
                numBytesToCrc1 = (byte)((endOfCodeMemAddress & 0x0000FF00) >> 8);
                numBytesToCrc2 = (byte)((endOfCodeMemAddress & 0x00FF0000) >> 16);
                numBytesToCrcPages = (byte)((endOfCodeMemAddress - startOfProgAddress + 1) / eraseBlockSize);
                long calcCrc = (long)(numBytesToCrc0 + numBytesToCrc1 + numBytesToCrc2 + numBytesToCrcPages);

                // Do next command
                List<byte> outputList = new List<byte>();
                Crc16 crc = new Crc16();
                // The erase command is 0x03, then address low, high and upper from the plan line,
                // a zero byte, and the page count, followed by the CRC and ETX.
                addCommandCharacter(ref outputList, ref crc, true, true, 0x03);
                addCommandCharacter(ref outputList, ref crc, true, true, erasePlan[currentErasePlanIndex].addressL);
                addCommandCharacter(ref outputList, ref crc, true, true, erasePlan[currentErasePlanIndex].addressH);
                addCommandCharacter(ref outputList, ref crc, true, true, erasePlan[currentErasePlanIndex].addressU);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x00);
                addCommandCharacter(ref outputList, ref crc, true, true, erasePlan[currentErasePlanIndex].numPages);
                addCommandCharacter(ref outputList, ref crc, true, false, crc.lsb());
                addCommandCharacter(ref outputList, ref crc, true, false, crc.msb());
                addCommandCharacter(ref outputList, ref crc, false, false, PicAn1310.ETX);

                Byte[] command = outputList.ToArray();

                result = stateHelper_SendCommand(command);
                if (result == StateHelperResult.Success)
                {
                    sendFeedbackMessage("Erased " + currentErasePlanIndex.ToString(), Feedback.Type.Information);
                    // Any framed reply counts as success; its contents are not read.
                    currentErasePlanIndex++;
                    if (currentErasePlanIndex > (erasePlan.Count - 1))
                    {
                        sendFeedbackProgress("Erased", 100);
                        setNextState(CommsState.CreateWritePlan);
                    }
                    else
                    {
                        setNextState(CommsState.EraseFlashMemory);
                        // Moving to the same state does not clear retryCount, so it is cleared
                        // here to give each plan line its own three attempts.
                        retryCount = 0;
                    }
                }
                if (result == StateHelperResult.Failure)
                {
                    setNextState(CommsState.EraseFlashMemory);
                    sendFeedbackMessage("Timeout waiting for etx in state_EraseFlashMemory", Feedback.Type.Error);
                }
            }
        }


        /// <summary>
        /// Runs in a single pass, with no entry block and no device traffic. It rebuilds writePlan
        /// by putting each data line into a write-block-sized, 0xFF-filled line aligned to the
        /// block, and adds a second line when the data crosses a block boundary.
        /// </summary>
        private void state_CreateWritePlan()
        {
            int firmwareLineCount = 0;

            //
            // Work through firmware file looking for data type hex lines suitable for writing
            // 
            // - Series IV devices allow writes from 0x300
            // - Data type hex lines are placed into write-block sized lines
            // - This approach assumes that there are no hex address overlaps, as this eases the
            //  verification
            //

            bool straddlesBlock = false;
            bool printedBootSkippingMessage = false;
            writePlan.lines.Clear();
            foreach (HexFileLine line in firmwareFile.lines)
            {
                firmwareLineCount++;
                straddlesBlock = false;
                // Only handle data lines in this step
                if (line.type == HexFileLine.LineType.Data)
                {
                    // The 16-bit address is address[0] as the high byte and address[1] as the low
                    // byte.
                    ushort hexAddress = (ushort)((line.address[0] << 8) + line.address[1]);
                    // The boot-area cut-off is the fixed 0x300 with extAddress 0, not the
                    // startOfProgAddress read from the device.
                    if ((line.extAddress == 0x00) && (hexAddress < 0x300))
                    {
                        if (printedBootSkippingMessage == false)
                        {
                            sendFeedbackMessage("Hex file contains addresses in the boot area", Feedback.Type.Information);
                            printedBootSkippingMessage = true;
                        }
                        continue;
                    }

                }

                // Each hex data line makes its own plan line or lines, so two hex lines that fall
                // in the same block produce two separate padded lines for it.
                if (line.type == HexFileLine.LineType.Data)
                {
                    // Can place one write block at a time into the write plan
                    HexFileLine planLine = new HexFileLine();
                    planLine.address = new byte[2];
                    planLine.data = new byte[writeBlockSize];
                    planLine.numDataBytes = writeBlockSize;

                    for (int i = 0; i < writeBlockSize; i++)
                    {
                        // Bytes not covered by the hex line stay at 0xFF.
                        planLine.data[i] = 0xFF;
                    }
                    byte outHexAddressH, outHexAddressL;
                    byte lowerBits, upperBits;
                    int possibleDataLength;
                    int residualDataLength;

                    outHexAddressH = line.address[0];
                    outHexAddressL = line.address[1];
                    // Only the low address byte is split, which works because 256 is a whole
                    // multiple of both 32 and 64. Example with a block size of 32 and address
                    // 0x1234: 0x34 = 52, 52 % 32 = 20, so the block starts at low byte 0x20 and
                    // the data starts at offset 20.
                    lowerBits = (byte)(outHexAddressL % writeBlockSize);
                    upperBits = (byte)(outHexAddressL - lowerBits);
                    possibleDataLength = line.numDataBytes;
                    residualDataLength = 0;

                    // Check that the segment doesn't straddle a write block
                    if ((lowerBits + line.numDataBytes) > writeBlockSize)
                    {
                        // Continuing the example with a 16-byte line: 20 + 16 = 36 > 32, so 12
                        // bytes go into this block and the other 4 into the next one.
                        possibleDataLength = writeBlockSize - lowerBits;
                        residualDataLength = line.numDataBytes - possibleDataLength;
                        straddlesBlock = true;
                    }

                    // Now load in the data
                    for (int i = 0; i < (possibleDataLength); i++)
                    {
                        // Data is placed at offset lowerBits, so the plan line always starts on a
                        // block boundary.
                        planLine.data[i + lowerBits] = line.data[i];
                    }

                    planLine.address[0] = outHexAddressH;
                    // The plan line keeps the high byte and the aligned low byte, 0x1220 in the
                    // example, and the extAddress of its source line.
                    planLine.address[1] = upperBits;
                    planLine.extAddress = line.extAddress;

                    // Add the plan line to the list
                    writePlan.lines.Add(planLine);

                    // Now add the split line if needed
                    if (straddlesBlock == true)
                    {
                        HexFileLine splitPlanLine = new HexFileLine();
                        splitPlanLine.address = new byte[2];
                        splitPlanLine.data = new byte[writeBlockSize];
                        splitPlanLine.numDataBytes = writeBlockSize;

                        for (int i = 0; i < writeBlockSize; i++)
                        {
                            splitPlanLine.data[i] = 0xFF;
                        }

                        // Now load in the data
                        for (int i = 0; i < (residualDataLength); i++)
                        {
                            // The leftover bytes start at offset 0 of the next block, so bytes 12
                            // to 15 of the example land at 0x1240.
                            splitPlanLine.data[i] = line.data[i + possibleDataLength];
                        }

                        // Adding the block size to the full 16-bit base carries into the high byte
                        // when needed; in the example 0x1220 + 32 = 0x1240.
                        ushort newAddress = (ushort)((outHexAddressH << 8) + upperBits);
                        newAddress += (ushort)writeBlockSize;

                        splitPlanLine.address[0] = (byte)((newAddress & 0xFF00) >> 8);
                        splitPlanLine.address[1] = (byte)(newAddress & 0x00FF);
                        splitPlanLine.extAddress = line.extAddress;

                        // Add the plan line to the list
                        writePlan.lines.Add(splitPlanLine);
                    }
                }
            }

            // A hex file with nothing left after the boot-area filter ends the transfer with an
            // error, before any write is sent.
            if (writePlan.lines.Count <= 0)
            {
                sendFeedbackMessage("Hex file contains no valid blocks to write", Feedback.Type.Error);
                abort();
            }
            else
                setNextState(CommsState.WriteFlashMemory);
        }

        /// <summary>
        /// Sends one write command per writePlan line, passing over config lines, and moves to
        /// VerifyFlashMemory after the last line.
        /// </summary>
        private void state_WriteFlashMemory()
        {
            if (stateEntry)
            {
                sendFeedbackMessage(">> state_WriteFlashMemory", Feedback.Type.Information);
                retryCount++;
                stxPending = false;
                replyPending = false;
                gotStxReply = false;
                stateEntry = false;     // only run entry code the first time

                // Config file lines are written separately
                if (writePlan.lines[currentWritePlanIndex].extAddress >= 0x30)
                {
                    // Config lines are passed over inside the entry block, one line per loop pass,
                    // with the same end-of-list check as a successful write.
                    currentWritePlanIndex++;
                    if (currentWritePlanIndex > (writePlan.lines.Count - 1))
                    {
                        sendFeedbackProgress("Written", 100);
                        setNextState(CommsState.VerifyFlashMemory);
                    }
                    else
                    {
                        setNextState(CommsState.WriteFlashMemory);
                        retryCount = 0;
                    }
                    return;
                }

            }
            
            if (retryCount > 3)
            {
                sendFeedbackMessage("Too many retries in state_WriteFlashMemory", Feedback.Type.Error);
                abort();
            }
            else
            {

                StateHelperResult result;

                result = stateHelper_SyncStx();

                if (result == StateHelperResult.Success)
                {
                    gotStxReply = true;
                }
                if (result == StateHelperResult.Failure)
                {
                    setNextState(CommsState.WriteFlashMemory);
                    sendFeedbackMessage("Timeout waiting for stx in state_WriteFlashMemory", Feedback.Type.Error);
                }

                if (gotStxReply == false)
                {
                    return;
                }

                // Set the address (LSB and MSB)
                byte addressM, addressH;
                addressH = writePlan.lines[currentWritePlanIndex].address[0];
                addressM = writePlan.lines[currentWritePlanIndex].address[1];

                // Do next command
                List<byte> outputList = new List<byte>();
                Crc16 crc = new Crc16();
                // The write command is 0x04, address low, address high, two zero bytes and a count
                // of 1, followed by the whole write-block data, the CRC and ETX.
                addCommandCharacter(ref outputList, ref crc, true, true, 0x04);
                addCommandCharacter(ref outputList, ref crc, true, true, addressM);
                addCommandCharacter(ref outputList, ref crc, true, true, addressH);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x00);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x00);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x01);

                // Address load is complete, now load in the data
                for (int i = 0; i < writePlan.lines[currentWritePlanIndex].numDataBytes; i++)
                {
                    addCommandCharacter(ref outputList, ref crc, true, true, writePlan.lines[currentWritePlanIndex].data[i]);
                }

                addCommandCharacter(ref outputList, ref crc, true, false, crc.lsb());
                addCommandCharacter(ref outputList, ref crc, true, false, crc.msb());
                addCommandCharacter(ref outputList, ref crc, false, false, PicAn1310.ETX);

                Byte[] command = outputList.ToArray();

                result = stateHelper_SendCommand(command);
                if (result == StateHelperResult.Success)
                {
                    // Example: after line index 4 of 10 succeeds, progress is 100 * 5 / 10 = 50.
                    sendFeedbackProgress("Written", (int)(100.0 * (currentWritePlanIndex + 1) / writePlan.lines.Count));
                    currentWritePlanIndex++;
                    if (currentWritePlanIndex > (writePlan.lines.Count - 1))
                    {
                        sendFeedbackProgress("Written", 100);
                        setNextState(CommsState.VerifyFlashMemory);
                    }
                    else
                    {
                        setNextState(CommsState.WriteFlashMemory);
                        // Cleared by hand because moving to the same state keeps the count; each
                        // plan line gets its own retries.
                        retryCount = 0;
                    }
                }
                if (result == StateHelperResult.Failure)
                {
                    setNextState(CommsState.WriteFlashMemory);
                    sendFeedbackMessage("Timeout waiting for etx in state_WriteFlashMemory", Feedback.Type.Error);
                }
            }
        }
        /// <summary>
        /// Reads back each data line of the original hex file and compares it byte by byte, passing
        /// over non-data lines, config lines and lines below startOfProgAddress.
        /// </summary>
        private void state_VerifyFlashMemory()
        {
            if (stateEntry)
            {
                sendFeedbackMessage(">> state_VerifyFlashMemory", Feedback.Type.Information);
                retryCount++;
                stxPending = false;
                replyPending = false;
                gotStxReply = false;
                stateEntry = false;     // only run entry code the first time

                // Skip any lines that need skipping
                if (firmwareFile.lines[currentVerifyIndex].type != HexFileLine.LineType.Data)
                {
                    // Each passed-over line costs one loop pass: setNextState re-arms the entry
                    // block and the next pass looks at the following line.
                    currentVerifyIndex++;
                    if (currentVerifyIndex > (firmwareFile.lines.Count - 1))
                    {
                        sendFeedbackProgress("Verified", 100);
                        setNextState(CommsState.WriteConfigFuses);
                    }
                    else
                    {
                        setNextState(CommsState.VerifyFlashMemory);
                        retryCount = 0;
                    }
                    return;
                }

                // Skip any lines that need skipping (config area is verified separately)
                if (firmwareFile.lines[currentVerifyIndex].extAddress >= 0x30)
                {
                    currentVerifyIndex++;
                    if (currentVerifyIndex > (firmwareFile.lines.Count - 1))
                    {
                        sendFeedbackProgress("Verified", 100);
                        setNextState(CommsState.WriteConfigFuses);
                    }
                    else
                    {
                        setNextState(CommsState.VerifyFlashMemory);
                        retryCount = 0;
                    }
                    return;
                }

                // The full address joins extAddress, high and low bytes. Example: extAddress 0
                // with bytes 0x01 and 0x00 gives 0x000100, which is below a start of 0x300 and so
                // is passed over.
                long checkAddress = (firmwareFile.lines[currentVerifyIndex].extAddress << 16) + (firmwareFile.lines[currentVerifyIndex].address[0] << 8) + firmwareFile.lines[currentVerifyIndex].address[1];
                if (checkAddress < startOfProgAddress)
                {
                    currentVerifyIndex++;
                    if (currentVerifyIndex > (firmwareFile.lines.Count - 1))
                    {
                        sendFeedbackProgress("Verified", 100);
                        setNextState(CommsState.WriteConfigFuses);
                    }
                    else
                    {
                        setNextState(CommsState.VerifyFlashMemory);
                        retryCount = 0;
                    }
                    return;
                }
            }
            
            if (retryCount > 3)
            {
                sendFeedbackMessage("Too many retries in state_VerifyFlashMemory", Feedback.Type.Error);
                abort();
            }
            else
            {

                StateHelperResult result;

                result = stateHelper_SyncStx();

                if (result == StateHelperResult.Success)
                {
                    gotStxReply = true;
                }
                if (result == StateHelperResult.Failure)
                {
                    setNextState(CommsState.VerifyFlashMemory);
                    sendFeedbackMessage("Timeout waiting for stx in state_VerifyFlashMemory", Feedback.Type.Error);
                }

                if (gotStxReply == false)
                {
                    return;
                }
                // Do next command
                List<byte> outputList = new List<byte>();
                Crc16 crc = new Crc16();
                // Same read layout as GetDeviceId: address low, high and upper, a fill byte, the
                // line's byte count, and a fill byte.
                addCommandCharacter(ref outputList, ref crc, true, true, 0x01);
                addCommandCharacter(ref outputList, ref crc, true, true, firmwareFile.lines[currentVerifyIndex].address[1]);   // M
                addCommandCharacter(ref outputList, ref crc, true, true, firmwareFile.lines[currentVerifyIndex].address[0]);   // H
                addCommandCharacter(ref outputList, ref crc, true, true, firmwareFile.lines[currentVerifyIndex].extAddress);   // U
                addCommandCharacter(ref outputList, ref crc, true, true, 0x00);                                                 // Fill
                // The byte count is cast to a byte, so the request can ask for at most 255 bytes.
                addCommandCharacter(ref outputList, ref crc, true, true, (byte)firmwareFile.lines[currentVerifyIndex].numDataBytes);
                addCommandCharacter(ref outputList, ref crc, true, true, 0x00);                                                 // Fill
                addCommandCharacter(ref outputList, ref crc, true, false, crc.lsb());
                addCommandCharacter(ref outputList, ref crc, true, false, crc.msb());
                addCommandCharacter(ref outputList, ref crc, false, false, PicAn1310.ETX);

                Byte[] command = outputList.ToArray();

                result = stateHelper_SendCommand(command);
                if (result == StateHelperResult.Success)
                {
                    List<byte> responseBytes = getUnescapedReply();

                    // Print out what we managed to get for debugging purposes
                    string printOut = "Bytes read: ";
                    // The last three unescaped bytes are left out of both the log and the
                    // comparison.
                    for (int x = 0; x < (responseBytes.Count - 3); x++)
                    {
                        printOut += responseBytes[x].ToString("x2") + " ";
                    }
                    sendFeedbackMessage(printOut, Feedback.Type.Debug);


                    // Now check they are correct
                    bool validLine = true;
                    // A reply whose data length differs from the hex line counts as a mismatch
                    // without any bytes being compared.
                    if ((responseBytes.Count - 3) == firmwareFile.lines[currentVerifyIndex].numDataBytes)
                    {
                        for (int i = 0; i < (responseBytes.Count - 3); i++)
                        {
                            if (responseBytes[i] != firmwareFile.lines[currentVerifyIndex].data[i])
                            {
                                validLine = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        validLine = false;
                    }

                    // Report any errors
                    if (validLine == false)
                    {
                        sendFeedbackProgress("Verification Failed", (int)(100.0 * (currentVerifyIndex + 1) / firmwareFile.lines.Count));
                        sendFeedbackMessage("Verification Failed at line " + (currentVerifyIndex + 1), Feedback.Type.Error);
                        // Verification failures are reported but never abort; the machine still
                        // goes on to the config fuses and runs the firmware.
                    }

                    // Should be displayed okay
                    sendFeedbackProgress("Verified", (int)(100.0 * (currentVerifyIndex + 1) / firmwareFile.lines.Count));

                    // Either way, move onto next line of hex file
                    currentVerifyIndex++;
                    // Continues line by line until the index passes the last hex line, then moves
                    // to config writing.
                    if (currentVerifyIndex > (firmwareFile.lines.Count - 1))
                    {
                        sendFeedbackProgress("Verified", 100);
                        setNextState(CommsState.WriteConfigFuses);
                    }
                    else
                    {
                        setNextState(CommsState.VerifyFlashMemory);
                        retryCount = 0;
                    }
                }
                if (result == StateHelperResult.Failure)
                {
                    setNextState(CommsState.VerifyFlashMemory);
                    sendFeedbackMessage("Timeout waiting for etx in state_VerifyFlashMemory", Feedback.Type.Error);
                }
            }
        }

        /// <summary>
        /// When config writing was requested, sends each hex line whose extAddress is 0x30 or above
        /// as a config write, in file order, then moves to RunAppFirmware.
        /// </summary>
        private void state_WriteConfigFuses()
        {

            // This test comes before the entry block, so with config writing off the state moves
            // on in a single pass.
            if (writeConfigFuses == false)
            {
                setNextState(CommsState.RunAppFirmware);
            }
            else
            {
                if (stateEntry)
                {
                    sendFeedbackMessage(">> state_WriteConfigFuses", Feedback.Type.Information);
                    retryCount++;
                    stxPending = false;
                    replyPending = false;
                    gotStxReply = false;
                    stateEntry = false;     // only run entry code the first time

                    // This test does not check the line type, so any line with an extAddress of
                    // 0x30 or above, data or not, goes out as a config write.
                    if (firmwareFile.lines[currentConfigIndex].extAddress < 0x30)
                    {
                        currentConfigIndex++;
                        if (currentConfigIndex > (firmwareFile.lines.Count - 1))
                        {
                            sendFeedbackProgress("Config", 100);
                            setNextState(CommsState.RunAppFirmware);
                        }
                        else
                        {
                            setNextState(CommsState.WriteConfigFuses);
                            retryCount = 0;
                        }
                        return;
                    }
                }
                
                if (retryCount > 3)
                {
                    sendFeedbackMessage("Too many retries in state_WriteConfigFuses", Feedback.Type.Error);
                    abort();
                }
                else
                {
                    StateHelperResult result;

                    result = stateHelper_SyncStx();

                    if (result == StateHelperResult.Success)
                    {
                        gotStxReply = true;
                    }
                    if (result == StateHelperResult.Failure)
                    {
                        sendFeedbackMessage("Timeout waiting for stx in state_WriteConfigFuses", Feedback.Type.Error);
                        setNextState(CommsState.WriteConfigFuses);
                    }

                    if (gotStxReply == false)
                    {
                        return;
                    }
                    // Set the address (LSB and MSB)
                    byte addressU, addressM, addressH;
                    addressU = firmwareFile.lines[currentConfigIndex].extAddress;   // Should only be 30 or 31
                    addressH = firmwareFile.lines[currentConfigIndex].address[0];
                    addressM = firmwareFile.lines[currentConfigIndex].address[1];

                    // Do next command
                    List<byte> outputList = new List<byte>();
                    Crc16 crc = new Crc16();
                    // The config command is 0x07, then address low, high and upper, a zero byte
                    // and the byte count, followed by the data, the CRC and ETX.
                    addCommandCharacter(ref outputList, ref crc, true, true, 0x07);
                    addCommandCharacter(ref outputList, ref crc, true, true, addressM);
                    addCommandCharacter(ref outputList, ref crc, true, true, addressH);
                    addCommandCharacter(ref outputList, ref crc, true, true, addressU);
                    addCommandCharacter(ref outputList, ref crc, true, true, 0x00);
                    addCommandCharacter(ref outputList, ref crc, true, true, (byte)firmwareFile.lines[currentConfigIndex].numDataBytes);

                    // Address load is complete, now load in the data
                    for (int i = 0; i < firmwareFile.lines[currentConfigIndex].numDataBytes; i++)
                    {
                        addCommandCharacter(ref outputList, ref crc, true, true, firmwareFile.lines[currentConfigIndex].data[i]);
                    }

                    addCommandCharacter(ref outputList, ref crc, true, false, crc.lsb());
                    addCommandCharacter(ref outputList, ref crc, true, false, crc.msb());
                    addCommandCharacter(ref outputList, ref crc, false, false, PicAn1310.ETX);

                    Byte[] command = outputList.ToArray();

                    result = stateHelper_SendCommand(command);
                    if (result == StateHelperResult.Success)
                    {
                        // Progress counts against every line in the file, including the ones
                        // passed over, so it can jump to 100 at the end.
                        sendFeedbackProgress("Config", (int)(100.0 * (currentConfigIndex + 1) / firmwareFile.lines.Count));
                        currentConfigIndex++;
                        if (currentConfigIndex > (firmwareFile.lines.Count - 1))
                        {
                            sendFeedbackProgress("Config", 100);
                            setNextState(CommsState.RunAppFirmware);
                        }
                        else
                        {
                            setNextState(CommsState.WriteConfigFuses);
                            retryCount = 0;
                        }
                    }
                    if (result == StateHelperResult.Failure)
                    {
                        setNextState(CommsState.WriteConfigFuses);
                        sendFeedbackMessage("Timeout waiting for etx in state_WriteConfigFuses", Feedback.Type.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Syncs once more with STX, sends the run command, reports UPGRADE_COMPLETE and ends the
        /// run, without waiting for a reply.
        /// </summary>
        private void state_RunAppFirmware()
        {
            if (stateEntry)
            {
                sendFeedbackMessage(">> state_RunAppFirmware", Feedback.Type.Information);
                retryCount++;
                stxPending = false;
                replyPending = false;
                gotStxReply = false;
                stateEntry = false;     // only run entry code the first time
            }

            if (retryCount > 3)
            {
                sendFeedbackMessage("Too many retries in state_RunAppFirmware", Feedback.Type.Error);
                abort();
            }
            else
            {
                StateHelperResult result;

                result = stateHelper_SyncStx();

                if (result == StateHelperResult.Success)
                {
                    gotStxReply = true;
                }
                // On STX timeout this re-enters the same state; the else branch covers both
                // Success and InProgress, so an InProgress result returns at the gotStxReply test.
                if (result == StateHelperResult.Failure)
                {
                    setNextState(CommsState.RunAppFirmware);
                    sendFeedbackMessage("Timeout waiting for stx in state_RunAppFirmware", Feedback.Type.Error);
                }
                else
                {
                    if (gotStxReply == false)
                    {
                        return;
                    }
                    // Let the pic run the just programmed application
                    List<byte> outputList = new List<byte>();
                    Crc16 crc = new Crc16();
                    // The run command is just 0x08 with its CRC and ETX.
                    addCommandCharacter(ref outputList, ref crc, true, true, 0x08);
                    addCommandCharacter(ref outputList, ref crc, true, false, crc.lsb());
                    addCommandCharacter(ref outputList, ref crc, true, false, crc.msb());
                    addCommandCharacter(ref outputList, ref crc, false, false, PicAn1310.ETX);

                    Byte[] command = outputList.ToArray();

                    // The first call always transmits, because the entry block cleared
                    // replyPending. abort() then leaves the state at once, so the returned result
                    // is not used.
                    result = stateHelper_SendCommand(command);
                    // UPGRADE_COMPLETE as a Control feedback is what tells a finished run from a
                    // failed one, since isFinished is true in both cases.
                    sendFeedbackMessage("UPGRADE_COMPLETE", Feedback.Type.Control);
                    abort();
                }
            }
        }


        //
        // Helper method for escaping special characters
        //
        private bool addCommandCharacter(ref List<byte> list, ref Crc16 crc, bool escaped, bool updateCrc, byte b)
        {
            // Only these three framing values are escaped, and only when escaped is true. Example:
            // a data byte 0x04 goes out as 05 04. The CRC always gets the raw byte, never the DLE.
            if ((escaped == true) && ((b == PicAn1310.STX) || (b == PicAn1310.ETX) || (b == PicAn1310.DLE)))
            {
                list.Add(PicAn1310.DLE);
                list.Add(b);
            }
            else
            {
                list.Add(b);
            }

            // The CRC bytes themselves are sent escaped but not added, and the closing ETX is
            // neither escaped nor added. The ref on crc lets the caller see the update even if
            // Crc16 is a value type.
            if (updateCrc == true)
            {
                crc.add(b);
            }

            return true;
        }

        //
        // Method to set the next state and reset any per-state variables accordingly
        //
        virtual protected void setNextState(CommsState nextState)
        {
            // retryCount is cleared only on a real change of state, so re-entering the same state
            // keeps counting toward the limit of 3.
            if (state != nextState)
            {
                retryCount = 0;
            }
            state = nextState;
            // Set on every call, including to the same state, so the next pass re-runs the target
            // state's entry block.
            stateEntry = true;
            replyTimeoutTimer.Restart();
        }

        public CommsState getCurrentState()
        {
            return state;
        }

        public string getCurrentStateString()
        {
            return state.ToString();
        }

        /// <summary>
        /// Applies from the next timeout check onward, to the STX wait, the command wait and
        /// isTimedOut alike.
        /// </summary>
        public void setReplyTimeout(long msec)
        {
            replyTimeoutMsec = msec;
        }

        /// <summary>
        /// Measures time since the last setNextState or resetTimeOutTimer.
        /// </summary>
        protected bool isTimedOut()
        {
            if (replyTimeoutTimer.ElapsedMilliseconds > replyTimeoutMsec)
                return true;
            else
                return false;
        }

        protected void resetTimeOutTimer()
        {
            replyTimeoutTimer.Restart();
        }

        //
        // firmware file methods
        //
        public bool transferFirmware(HexFile hex, bool writeConfig)
        {
            // Refuses to start while a run is in progress; once the state is back at Idle, a new
            // transfer can begin.
            if (getCurrentState() != CommsState.Idle)
            {
                return false;
            }
            // The indices and options are set before transTransferFirmware, because setting that
            // flag is what lets the worker thread begin reading them.
            firmwareFile = hex;
            currentWritePlanIndex = 0;
            currentErasePlanIndex = 0;
            currentVerifyIndex = 0;
            currentConfigIndex = 0;
            transferFinished = false;
            writeConfigFuses = writeConfig;
            // startOfProgAddress and the device settings are not reset here; the bootloader info
            // and device ID states set them again during the run.
            transTransferFirmware = true;

            return true;
        }

        /// <summary>
        /// Used both on success and on every retry-limit failure, and callable from outside to stop
        /// a run; it only changes fields, so the worker stops at its next pass.
        /// </summary>
        public void abort()
        {
            setNextState(CommsState.Idle);
            // transferFinished is set by abort() only and cleared when the next transfer starts.
            transferFinished = true;
        }

        //
        // Call this to get the Pic and bootloader to sync the baudrates
        //
        public bool sendStx()
        {
            // Works outside the state machine: it clears the buffer and sends a single STX from
            // the caller's thread, without touching state or retryCount.
            byte[] stx = { PicAn1310.STX };
            clearReceiveBuffer();
            transmitMessage(stx);
            return true;
        }


        //
        // And its corresposing low-level methods
        //
        private void transmitMessage(byte[] msg)
        {
            // With no handler attached, outgoing frames are dropped, but the helpers still wait
            // for replies and time out.
            if (DataOutputEventHandler != null)
            {
                DataOutputEventHandler(msg);
            }
            return;
        }
        /// <summary>
        /// Takes mutexReply so a clear cannot interleave with an append from dataInputCallback or a
        /// read by the worker.
        /// </summary>
        private void clearReceiveBuffer()
        {
            mutexReply.WaitOne();
            receiveBuffer.Clear();
            mutexReply.ReleaseMutex();
        }
        /// <summary>
        /// Called by the owner with each chunk of received bytes, from any thread. Appends take the
        /// mutex so the worker never sees a partly added chunk.
        /// </summary>
        public void dataInputCallback(byte[] msg)
        {
            // Example: with 2049 bytes buffered, the next chunk clears the buffer and is itself
            // dropped; it is not kept after the clear.
            if (receiveBuffer.Count > MAX_MSG_LEN)
            {
                clearReceiveBuffer();
            }
            else
            {
                mutexReply.WaitOne();
                receiveBuffer.AddRange(msg);
                mutexReply.ReleaseMutex();
            }
        }

        /// <summary>
        /// True from abort() until the next transferFirmware call, so it marks both successful and
        /// failed runs.
        /// </summary>
        public bool isFinished()
        {
            if (transferFinished == true)
            {
                return true;
            }
            else return false;
        }

        //
        // Constructor
        //
        public PicAn1310()
        {
            // As a background thread it does not keep the process alive; the loop never exits, so
            // the thread lasts as long as the process.
            workerThread = new Thread(new ThreadStart(threadFunction));
            workerThread.IsBackground = true;
            workerThread.Start();
        }

        //
        // Serial port helper methods
        //
        public static void rebootPic(SerialPortChannel serial, bool intoBootLoader)
        {
            // A static helper that works only on an open port; with a closed port it returns and
            // does nothing.
            if (serial.IsOpen == false)
            {
                return;
            }

            // Each step holds for 50 ms. With intoBootLoader set, break goes on while RTS is high
            // and stays on for 50 ms after RTS drops, so the break overlaps the RTS release.
            // Without it, only the RTS pulse is sent.
            serial.RtsEnable = true;
            Thread.Sleep(50);
            if (intoBootLoader == true)
            {
                serial.BreakState = true;
            }
            serial.RtsEnable = false;
            Thread.Sleep(50);
            serial.BreakState = false;
            Thread.Sleep(50);
        }

    } // PicAn1310

}
