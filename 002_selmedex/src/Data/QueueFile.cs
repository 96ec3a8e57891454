/*
 * Stores one queued import as a small text file in a directory that is set once through the static
 * SetPath and shared by every instance. Write emits an IMPORT= line and a RETRY= line, and Read
 * parses them back into the same two properties.
 */
using System;
using System.IO;

namespace Selmedex.Data
{
    class QueueFile
    {
        static string queuePath = string.Empty;
        /// <summary>
        /// The shared counter gives each file name a five-digit prefix, and the GUID after it keeps
        /// the names distinct.
        /// </summary>
        static int order = 0;
        public static void SetPath(string path)
        {
            queuePath = path;
        }
        public QueueFile()
        {
            this.FileNameToQueue = string.Empty;
            this.RetryCount = 0;
        }
        public string FileNameToQueue { get; set; }
        public int RetryCount { get; set; }
        public void Write()
        {
            try
            {
                string fileName = Path.Combine(queuePath,
                                               order.ToString("00000") + "_" + Guid.NewGuid().ToString() + ".txt");
                order++;
                // After 99999 the counter wraps to 0, so the prefix runs from 00000 through 99999.
                if (order > 99999)
                {
                    order = 0;
                }
                
                System.IO.StreamWriter queueFile = new System.IO.StreamWriter(fileName);
                queueFile.WriteLine("IMPORT=" + this.FileNameToQueue);
                queueFile.WriteLine("RETRY=" + this.RetryCount);
                queueFile.Close();
            }
            catch { }
        }
        /// <summary>
        /// Returns false when the file is missing or unreadable, has fewer than two lines, or has a
        /// wrong prefix. A line shorter than its prefix makes Substring throw, and the outer catch
        /// turns that into false as well. A RETRY value that is not an int becomes 0 and the method
        /// still returns true.
        /// </summary>
        public bool Read(string queueFileName)
        {
            try
            {
                string fileName = Path.Combine(queuePath, queueFileName);
                System.IO.StreamReader queueFile = new System.IO.StreamReader(fileName);
                this.FileNameToQueue = string.Empty;
                this.RetryCount = 0;
                string importLine = queueFile.ReadLine();
                string retryLine = queueFile.ReadLine();
                queueFile.Close();
                if (importLine == null || retryLine == null)
                {
                    return false;
                }
                if (importLine.Substring(0, 7) != "IMPORT=")
                {
                    return false;
                }
                this.FileNameToQueue = importLine.Substring(7);
                if (retryLine.Substring(0, 6) != "RETRY=")
                {
                    return false;
                }
                try
                {
                    this.RetryCount = int.Parse(retryLine.Substring(6));
                }
                catch
                {
                    this.RetryCount = 0;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
