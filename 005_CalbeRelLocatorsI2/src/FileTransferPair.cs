namespace CalbeRel.Locators.I2
{
    /// <summary>Denotes a source and destination for files to be copied or encrypted.</summary>
    public class FileTransferPair
    {
        /// <summary>Path to source file.</summary>
        public string source = "";

        /// <summary>Path to destination file.</summary>
        public string destination = "";

        /// <summary>Trivial constructor.</summary>
        public FileTransferPair()
        {
        }

        /// <summary>Initiates the source and destination properties to Src and Dest respectively.</summary>
        public FileTransferPair(string src, string dest)
        {
            // No check is made on either path, so null or empty values are kept as given.
            source = src;
            destination = dest;
        }
    }
}
