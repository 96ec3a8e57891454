namespace Selmedex.Reporting
{
    /// <summary>
    /// I-series timeline mode codes, numbered as the I-series incident-period pie: None, Power,
    /// Radio, Auto, then the transmitter frequencies 33kHz, 8kHz, 640Hz and 512Hz.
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
