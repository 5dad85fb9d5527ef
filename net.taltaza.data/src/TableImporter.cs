using System;
using System.IO;

namespace net.taltaza.data
{
    /// <summary>
    /// Learns the column types of CSV text read from a stream.
    /// </summary>
    class TableImporter
    {

        /// <summary>
        /// Reads the header line and learns the column types from the remaining lines.
        /// </summary>
        /// <param name="s">a stream - the only assumption we make is that header line is first</param>
        /// <returns>the learned stream info</returns>
        public static CSVStreamInfo LearnFile(Stream s)
        {
        
          // linenum counts data lines only; the header counts as line 1, so a failing line is
          // reported as linenum + 1.
          int linenum = 0;
          CSVStreamInfo res;
          using (StreamReader sr = new StreamReader(s))
          {
            // read header
            res = new CSVStreamInfo(sr.ReadLine());

            while (!sr.EndOfStream)
            {
                linenum++;

                try
                {
                    // Only the two mismatch and type errors are rewrapped with the line number;
                    // any other exception passes through unchanged.
                    res.LearnColTypes(sr.ReadLine());
                }
                catch (ColMismatchException cme)
                {
                    // The line number is the position in the file, so data line 1 is reported as
                    // LINE 2.
                    throw new Exception("LINE " + (linenum + 1) + ": " + cme.Message);
                }
                catch (UnknownTypeException ute)
                {
                    throw new Exception("LINE " + (linenum + 1) + ": " + ute.Message);
                }
            }

          }
          return res;
        }

    }
}
