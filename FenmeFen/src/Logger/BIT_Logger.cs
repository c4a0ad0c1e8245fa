/*
 * Writes text lines to one file whose path is shared across the process. flush empties the file
 * and Log appends a message plus a newline; each creates the file if it does not exist.
 */
using System;
using System.IO;

namespace FenmeFen.Logger
{
    class BIT_Logger
    {
        private static string __log_file_path = @"c:\MileStoneLog\2016_logs.txt";

        public static string filePath
        {
            get { return __log_file_path; }
            set
            {
                // An empty string leaves the current path in place.
                if (value.Length > 0)
                {
                    __log_file_path = value;
                }
            }
        }

        public static void flush()
        {
            File.WriteAllText(filePath, String.Empty);
        }

        public static void Log(string msg)
        {
            File.AppendAllText(filePath, msg + Environment.NewLine);
        }
    }
}
