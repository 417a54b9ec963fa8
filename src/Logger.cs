/*
 * Keeps one shared log writer in static fields. CreateLog opens or recreates the file and stores
 * its name and size limit. WriteLog appends timestamped lines and, on every hundredth record,
 * recreates the file if it has grown past the limit. CloseLog ends the log. CreateLog must succeed
 * first, since the other methods use the writer it sets.
 */
using System;
using System.IO;

namespace Copyer
{
    class Logger
    {
        private static StreamWriter swLog;
        /// <summary>
        /// Starts at 1 and rises once per written record, so the size check runs at records 100,
        /// 200 and so on.
        /// </summary>
        private static int countRecord = 1;

        private static string fileNameGlob = "";
        private static int fileSizeGlob = 0;

        public static bool CreateLog(string fileName, bool append, int filesize)
        {
            try
            {
                fileNameGlob = fileName;
                fileSizeGlob = filesize;

                // In append mode an existing file is kept unless a positive limit is exceeded. For
                // example, a 50,000-byte file with a limit of 40 gives 50 > 40, so it is
                // recreated.
                if (File.Exists(fileName) && append)
                {
                    FileInfo fl = new FileInfo(fileName);
                    if (fl.Length / 1000 > filesize && filesize > 0)
                        swLog = File.CreateText(fileName);
                    else swLog = File.AppendText(fileName);
                }
                else
                    swLog = File.CreateText(fileName);
                swLog.WriteLine("----------------------------------------------------------");
                swLog.WriteLine("LOG FILE STARTED AT: " + DateTime.Now);
                swLog.Flush();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                return false;
            }
        }

        public static void WriteLog(string message)
        {
            // Any failure while writing is swallowed without a message, including one from a
            // writer that CreateLog never set.
            try
            {
                // A limit of zero or less turns off the periodic size check.
                if (countRecord % 100 == 0 && fileSizeGlob > 0)
                {
                    FileInfo fl = new FileInfo(fileNameGlob);
                    if ((fl.Length / 1024) > fileSizeGlob)
                    {
                        swLog.Close();
                        swLog = File.CreateText(fileNameGlob);
                    }
                }

                swLog.WriteLine("[" + DateTime.Now + "]: " + message);
                swLog.Flush();
                countRecord++;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// There is no guard here, so a call before CreateLog has succeeded throws.
        /// </summary>
        public static void CloseLog()
        {
            swLog.WriteLine();
            swLog.Flush();
            swLog.Close();
        }
    }
}
