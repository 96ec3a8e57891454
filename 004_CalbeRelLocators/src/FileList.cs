using System;

namespace CalbeRel.Locators
{
   /// <summary>
   /// Plain holder with no checks: nothing keeps a start at or below its end or within the file
   /// count. An unset index stays 0, and an unset source stays LocatorFileList, the enum's zero
   /// value.
   /// </summary>
   public class FileList
    {
        /// <summary>Index of the old file a user begins to work with during comparison.</summary>
        public int oldFileStart { get; set; }

        /// <summary>Index of the old file a user ends working with during comparison.</summary>
        public int oldFileEnd { get; set; }

        /// <summary>Index of the new file a user begins to work with during comparison.</summary>
        public int newFileStart { get; set; }

        /// <summary>Index of the new file a user ends working with during comparison.</summary>
        public int newFileEnd { get; set; }
       
        /// <summary>Enum for the source of the file list.</summary>
        public enum Source { LocatorFileList, DateSearchFileList };

        /// <summary>The source of the file list.</summary>
        public Source source { get; set; }
    }
}
