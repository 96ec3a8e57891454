namespace CalbeRel.Locators.I2
{
    ///<summary>Captures the aerial state categorically for the UI.</summary>
    public class AerialState
    {
        /// <summary>Signal level in the bottom aerial, normalized to a specific frequency.</summary>
        public double bottom = 0.0;

        /// <summary>Signal level in the top aerial, normalized to a specific frequency.</summary>
        public double top = 0.0;

        /// <summary>Ratio between the two aerials.</summary>
        public double ratio = 0.0;

        /// <summary>Ratio at current_location.</summary>
        public double ratioFromLoc = 0.0;

        /// <summary>Depth form current_location.</summary>
        public double depthFromLoc = 0.0;
    }
}
