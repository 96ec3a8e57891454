/*
 * Holds bootloader, firmware and DSP version strings as an immutable value. Equality and the hash
 * code use only Firmware and DSP, so two values that differ only in Bootloader compare equal.
 */
namespace Selmedex.DataModels
{
    public struct SoftwareVersions
    {
        public SoftwareVersions(string bootloader, string firmware, string dsp)
        {
            Bootloader = bootloader;
            Firmware = firmware;
            DSP = dsp;
        }
        public string Bootloader { get; }
        public string Firmware { get; }
        public string DSP { get; }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;
            var other = (SoftwareVersions)obj;
            return Firmware == other.Firmware && DSP == other.DSP;
        }
        public override int GetHashCode()
        {
            return Firmware.GetHashCode() ^ DSP.GetHashCode();
        }
    }
}
