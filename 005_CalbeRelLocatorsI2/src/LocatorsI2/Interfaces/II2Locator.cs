/*
 * Declares the operations a caller uses to drive an I2 locator. They cover handler registration
 * for data, command responses, feedback and calibration results; enquiry, log-in and log-out;
 * configuration and inventory settings; calibration; log sessions, entries and files; and file
 * transfer. Setting refers to the transmitter namespace's type through the alias.
 */
using CalbeRel.Locators.I2;
using System;
using System.Collections.Generic;
using Setting = CalbeRel.Transmitters.Setting;

namespace LocatorsI2.Interfaces {
    public interface II2Locator {
        // File Transfer
        bool writeFile(List<FileTransferPair> files);

        // Setup
        void setReplyTimeout(long v);
        void SetHandlersToNull();
        /// <summary>
        /// Takes the same four callback types that AddDataOutputEventHandler,
        /// AddCommandResponseEventHandler, AddFeedBackEventHandler and
        /// AddCalibrationResultsEventHandler take one at a time.
        /// </summary>
        void SetupHandlers(Action<byte[]> dataInputCallback, Action<I2MessageResponse> locatorCommandResponseEvent, Action<Feedback> locatorEvent, Action<string, CalibrationConstants> locatorCalResultsEvent);
        void AddDataOutputEventHandler(Action<byte[]> dataInputCallback);
        void AddCommandResponseEventHandler(Action<I2MessageResponse> locatorCommandResponseEvent);
        void AddFeedBackEventHandler(Action<Feedback> locatorEvent);
        void AddCalibrationResultsEventHandler(Action<string, CalibrationConstants> locatorCalResultsEvent);
        void AddCalibrationCheckResultsEventHandler(Action<CalibrationCheckResults> locatorCalResultsEvent);
        void AddCalibrationReadingEventHandler(Action<AerialState> calibrationreadingEvent);
        void AddCalibrationCheckReadingEventHandler(Action<AerialState, CalibrationState> calibrationCheckReading);
        void AddCalibrationVerificationResultsEventHandler(Action<CalibrationVerificationResults> locatorCalVerificationResultsEvent);
        /// <summary>
        /// Has the same byte[] signature as the Action&lt;byte[]&gt; handlers, so it can be passed
        /// as a method group wherever one of those is expected.
        /// </summary>
        void dataInputCallback(byte[] data);

        // Communication
        bool enquiry();
        bool logOut();
        bool logIn(string user, string pwd);

        // Parameter Config
        bool setConfig(List<Setting> settings);
        bool getConfig(List<Setting> settings);

        // Inventory definition
        bool getInventory(List<Setting> inventoryChunk);
        bool getLogSpan();

        // Calibration
        void setCalibrationConstants(CalibrationConstants constants);

        bool commitInventory();

        bool setInventory(List<Setting> settings);

        void abort();

        void getCalibrationConstants();

        void startCal();

        void startCalCheck();

        bool putInSetMode();

        bool putInNormalOperationMode();

        void StartThread();

        void StopThread();

        void enableCalibrationLogging(string Id);

        // Log
        bool getLogSessions(DateTime start, DateTime end);
        bool getNextLogSession();
        bool finalizeLogQuery();

        void startCalVerify();

        void setFactoryCalVerificationValues();

        void stopCalVerification();

        void enterLogDownloadMode();

        void exitLogDownloadMode();

        void getRangeOfFiles(uint startDate, uint endDate);

        void getAllFiles();

        bool openQueryForSession(string sessionID);

        bool getNextLogEntry();

        bool Reboot(); //Addition for LD v1.2.18

        bool GetLastCalVerificationDate(); //Addition for LD V1.2.26
		
        bool GetFaultCodes(); //Addition for LD V1.2.34

        bool SetCustomBluetoothString(string format); //Addition for LD V1.2.37

        /// <summary>
        /// Takes the zone as a string, while SessionID stores it as an int key into a table of
        /// display strings and converts between the two with SetTimeZone.
        /// </summary>
        bool SetUTCTimeZone(string timeZone); // Addition for LD V1.2.41

        void quitToIdle();
    }
}
