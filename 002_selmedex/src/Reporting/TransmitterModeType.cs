namespace Selmedex.Reporting
{
    /// <summary>
    /// The modes of an I-series incident timeline, in the order of the report's mode pie.
    /// </summary>
    public enum TransmitterModeType
    {
        NONE,
        Power,
        Radio,
        Auto,
        TxBootMode33k,
        TxBootMode8k,
        TxCrossIn,
        TxCrossOut
    }
}
