using System;

namespace LocatorsI2
{
    /// <summary>
    /// A bean of class member information for XML serialization.
    /// </summary>
    [Serializable]
    public class HelmholtzRatio
    {
        /// <summary>Nominal frequency.</summary>
        public string Frequency { get; set; }

        /// <summary>Switch position (1-N).</summary>
        public int SwitchPosition { get; set; }

        /// <summary>Ratio.</summary>
        public float Ratio { get; set; }

        /// <summary>Create item.</summary>
        public HelmholtzRatio(string frequency, int switchPosition, float ratio)
        {
            // The parameterless constructor below is still needed, because XmlSerializer uses it
            // when it rebuilds rows from the file.
            Frequency = frequency;
            SwitchPosition = switchPosition;
            Ratio = ratio;
        }

        /// <summary>Trivial constructor.</summary>
        public HelmholtzRatio()
        {
        }
    }
}
