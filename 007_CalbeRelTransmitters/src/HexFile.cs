using System;
using System.Collections.Generic;
using System.IO;

namespace CalbeRel.Transmitters
{
    public class HexFile
    {
        // Reads a file containing hex file lines and turns them into a collection of hex file lines.
        public bool readFile(string fileName)
        {
            string line = "";
            int lineNum = 0;

            // Holds the latest extended-address byte and applies to every following data line
            // until the next ExAddr record.
            byte extAddress = 0;

            try
            {
                using (TextReader tr = new StreamReader(fileName))
                while (true)
                {
                    line = tr.ReadLine();
                    lineNum++;

                    if (line == null)
                    {
                        break;
                    }

                    HexFileLine hexLine = new HexFileLine();
                    bool isValid = hexLine.processLine(line);

                    if (!isValid)
                    {
                        Console.WriteLine("  Error at line " + lineNum);
                        return false;
                    }

                    // Set the extended address for the next line to be process.
                    if (hexLine.type == HexFileLine.LineType.ExAddr)
                    {
                        // Only the second data byte is kept; data[0] is not used.
                        extAddress = hexLine.data[1];
                    }

                    // Apply the address to the data reads
                    if (hexLine.type == HexFileLine.LineType.Data)
                    {
                        // Non-data lines keep extAddress at zero.
                        hexLine.extAddress = extAddress;
                    }
                    lines.Add(hexLine);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("  Error at line " + lineNum);
                Console.WriteLine("  " + ex.Message);
                return false;
            }

            return true;
        }

        public List<HexFileLine> lines = new List<HexFileLine>();
    }
}
