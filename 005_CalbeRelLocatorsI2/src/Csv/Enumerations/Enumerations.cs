/*
 * Most of these enums are stored as one byte in the binary log and session records. The log entry
 * and session classes cast each value to byte when packing and cast the raw byte back when
 * unpacking. None of the members after the first has an explicit value, so a member's wire code is
 * its position counting from 0.
 */
namespace CalbeRel.Locators.I2.Csv.Enumerations
{
    /// <summary>
    /// Codes 0 to 4, stored at byte 31 of a log entry record.
    /// </summary>
    public enum HealthCheckStatus
    {
        TEST_NOT_PERFORMED = 0,
        TEST_IN_PROGRESS, //1
        TEST_PASSED, //2
        TEST_FAILED, //3
        TEST_CANNOT_CONTINUE, //4
    };

    /// <summary>
    /// Stored at byte 33 of a log entry; inserting a member anywhere but the end shifts the code of
    /// every later member and misreads existing records.
    /// </summary>
    public enum HazardStatus
    {
        HAZARD_ZONE_ON_ALARM_OFF,
        HAZARD_ZONE_ZERO_POINT_THREE_ALARM_ON,
        HAZARD_ZONE_ZERO_POINT_FIVE_ALARM_ON,
        HAZARD_ZONE_OFF,
    };

    /// <summary>
    /// Stored at byte 34 of a log entry record.
    /// </summary>
    public enum SwingAlertStatus
    {
        SWING_ALERT_ON_ALARM_OFF,
        SWING_ALERT_ON_ALARM_ON,
        SWING_ALERT_OFF,
    };

    public enum DefaultUnits
    {
        IMPERIAL,
        METRIC,
    };

    public enum DepthDetectionTypeMode
    {
        LINE,
        SONDE,
    };

    /// <summary>
    /// Codes run from 0 to 39. The session record keeps its zone as a plain int key into its own
    /// table of display strings, not as this enum.
    /// </summary>
    public enum UTCTimeOffset
    {
        UTC_Timezone_0,
        UTC_Timezone_1,
        UTC_Timezone_2,
        UTC_Timezone_3,
        UTC_Timezone_4,
        UTC_Timezone_5,
        UTC_Timezone_6,
        UTC_Timezone_7,
        UTC_Timezone_8,
        UTC_Timezone_9,
        UTC_Timezone_10,
        UTC_Timezone_11,
        UTC_Timezone_12,
        UTC_Timezone_13,
        UTC_Timezone_14,
        UTC_Timezone_15,
        UTC_Timezone_16,
        UTC_Timezone_17,
        UTC_Timezone_18,
        UTC_Timezone_19,
        UTC_Timezone_20,
        UTC_Timezone_21,
        UTC_Timezone_22,
        UTC_Timezone_23,
        UTC_Timezone_24,
        UTC_Timezone_25,
        UTC_Timezone_26,
        UTC_Timezone_27,
        UTC_Timezone_28,
        UTC_Timezone_29,
        UTC_Timezone_30,
        UTC_Timezone_31,
        UTC_Timezone_32,
        UTC_Timezone_33,
        UTC_Timezone_34,
        UTC_Timezone_35,
        UTC_Timezone_36,
        UTC_Timezone_37,
        UTC_Timezone_38,
        UTC_Timezone_39,
    };

    /// <summary>
    /// Stored at byte 35 of a log entry record.
    /// </summary>
    public enum DetectionMode
    {
        POWER = 0,
        RADIO,
        PASSIVE_AUTO,
        TX_AUTO,
        TX_MANUAL,
        SONDE,
        USER_DEFINED,
    };

    /// <summary>
    /// Stored at byte 36 of a log entry; NO_DETECTION is 0, so an all-zero record reads back as no
    /// detection.
    /// </summary>
    public enum DetectionFrequency
    {
        NO_DETECTION = 0,
        POWER,
        RADIO,
        FIVE_ONE_TWO_HERTZ,
        SIX_FOUR_ZERO_HERTZ,
        EIGHT_KILOHERTZ,
        THIRTY_THREE_KILOHERTZ,
        ONE_THREE_ONE_KILOHERTZ,
        COMBINED_THIRTY_THREE_KILOHERTZ_STRONGEST,
        COMBINED_ONE_THREE_ONE_KILOHERTZ_STRONGEST,
    };

    public enum OverloadProtectionStatus
    {
        OFF,
        ON,
    };

    /// <summary>
    /// Stored at byte 49, the last field written in a log entry record.
    /// </summary>
    public enum DepthStatus
    {
        OK = 0,
        NOT_RECORDED,
        LESS_THAN_MINIMUM_DEPTH,
        GREATER_THAN_MAXIMUM_DEPTH,
        SIGNAL_TOO_LOW,
        SIGNAL_TOO_HIGH,
    };

    public enum GPSStatus
    {
        NOT_AVAILABLE,
        FAULT_DETECTED,
        AVAILABLE,
    };

    /// <summary>
    /// Stored at byte 486 of a session record.
    /// </summary>
    public enum MaintenanceScheduler
    {
        OFF,
        ON,
    };

    public enum TriggerReleaseStatus
    {
        OFF,
        ON
    };

    /// <summary>
    /// Same numbering as HealthCheckStatus, but stored separately at byte 47 of a log entry record.
    /// </summary>
    public enum CalibrationTestStatus
    {
        TEST_NOT_PERFORMED,
        TEST_IN_PROGRESS,
        TEST_PASSED,
        TEST_FAILED,
        TEST_CANNOT_CONTINUE
    };

    /// <summary>
    /// Stored at byte 48 of a log entry record.
    /// </summary>
    public enum BluetoothCommunicationMode
    {
        BT_STREAM_OFF,
        BT_STANDARD,
        BT_STREAM_BT1,
        BT_STREAM_BT2,
        BT_CUSTOM
    };
}
