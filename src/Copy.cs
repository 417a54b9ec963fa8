/*
 * Reads a source folder, a destination folder and slash options from the command line, checks
 * them, and then drives CopyProcess to copy or mirror the tree and prints a summary. Main rebuilds
 * the arguments from the raw command line. It splits first on double quotes, so quoted paths with
 * spaces stay whole, and then on spaces. It requires exactly one of /COPYALL, /MIR, /MOVE or /DIR.
 * Options are read in separate passes into the static fields, because /LOGAPP and /LOGLEN must be
 * known before Logger.CreateLog opens the log. After the copy, the counters that CopyProcess keeps
 * in static fields are read back for the console and log summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using vShadow;

namespace Copyer
{
    class Program
    {
        /// <summary>
        /// Set only when a /LOG: option has opened a log. Every later Logger call is gated on it.
        /// </summary>
        static bool p_log = false;
        /// <summary>
        /// Set by /SEC. It is passed to CopyAll, and for /MIR it also chooses the "SLTA" flags over
        /// "LTA".
        /// </summary>
        static bool p_sec = false;
        /// <summary>
        /// Log size taken from /LOGLEN:n. It stays 0 when the option is absent and is handed to
        /// Logger.CreateLog.
        /// </summary>
        static int p_sizelog = 0;
        /// <summary>
        /// Text after "/XF:". When it is not empty, no copy runs at all.
        /// </summary>
        static string XF = "";
        /// <summary>
        /// Text after "/CH:". It is passed to CopyAll only for /COPYALL, because /MIR uses its own
        /// fixed flags.
        /// </summary>
        static string CH = "";
        /// <summary>
        /// Set by /LOGAPP. It must be read before the log is created, which is why a separate pass
        /// reads it first.
        /// </summary>
        static bool p_logapp = false;

        [STAThread]
        static void Main(string[] args)
        {

            
            // With no arguments at all, only the help text is printed.
            if (args.Length == 0)
            {
                PrintHelpNew();
            }
            else
            {
                if (args.Length > 0)
                {
                    // "/?" anywhere in the arguments shows help and stops, before any parsing.
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (args[i] == "/?")
                        {
                            PrintHelpNew();
                            return;
                        }
                    }
                }
                // The raw command line is used instead of args so that quote positions are kept.
                // The program path is cut off first, then everything before the next space.
                string[] argsl = Environment.GetCommandLineArgs();
                string str = Environment.CommandLine.Substring(argsl[0].Length);
                str = str.Substring(str.IndexOf(' '));
                List<string> strs = new List<string>();
                // Splitting on '"' makes each quoted path one segment, while a run of unquoted
                // tokens stays together in one segment. For example, "C:\My Src" "D:\Dst" /mir
                // /log:"C:\x y.log" gives four segments: C:\My Src, D:\Dst, /mir /log:, C:\x
                // y.log.
                string[] Pramslist = str.Split(new char[] { '"' });
                for (int i = 0; i < Pramslist.Length;i++)
                {
                    // Empty and blank segments between quotes are dropped, so the segment count
                    // reflects only real content.
                    if (Pramslist[i].Trim().Length>0) strs.Add(Pramslist[i].Trim());
                }


                List<string> strnew = new List<string>();
                // i1 is the index of the first segment still to be split on spaces. The segments
                // before it are copied unchanged as quoted paths into strnew.
                int i1 = 0;

                // The segment count guesses how many paths were quoted. A segment with "/LOG:"
                // after some other text means the quoted item that follows is a log path, not a
                // folder, so fewer leading segments are kept as paths. In the four-segment
                // example, neither strs[0] nor strs[1] contains "/LOG:", so both paths are kept
                // and i1 is 2.
                if (Pramslist.Length > 0)
                { 
                    //0 dir
                    if (strs.Count == 1)
                        i1 = 0;

                    //2 dirs
                    if (strs.Count == 2)
                    {
                        strnew.Add(strs[0]);
                        i1 = 1;
                    }
                    // "/LOG:" inside the first of two segments means both folders were unquoted,
                    // so nothing is taken verbatim.
                    if (strs.Count == 2 && (strs[0].ToUpper().IndexOf("/LOG:") > 0))
                    {
                        strnew.Clear();
                        i1 = 0;
                    }
                    if (strs.Count == 2 && (strs[1].ToUpper().IndexOf("/LOG:") > 0))
                    {
                        strnew.Clear();
                        strnew.Add(strs[0]);
                        i1 = 1;
                    }

                    //3 dirs
                    if (strs.Count == 3)
                    {
                        strnew.Add(strs[0]);
                        strnew.Add(strs[1]);
                        i1 = 2;
                    }
                    // With three segments, "/LOG:" in the first one means no folder was quoted and
                    // all segments are split.
                    if (strs.Count == 3 && strs[0].ToUpper().IndexOf("/LOG:") > 0)
                    {
                        strnew.Clear();
                        i1 = 0;
                    }
                    if (strs.Count == 3 && strs[1].ToUpper().IndexOf("/LOG:") > 0)
                    {
                        strnew.Clear();
                        strnew.Add(strs[0]);
                        i1 = 1;
                    }
                    // Four or more segments start with the two quoted folders unless the second
                    // segment already carries "/LOG:".
                    if (strs.Count > 3)
                    {
                        strnew.Clear();
                        strnew.Add(strs[0]);
                        strnew.Add(strs[1]);
                        i1 = 2;
                    }
                    if (strs.Count > 3 && strs[1].ToUpper().IndexOf("/LOG:") > 0)
                    {
                        strnew.Clear();
                        strnew.Add(strs[0]);
                        i1 = 1;
                    }
                }

                for (int i = i1; i < strs.Count; i++)
                {
                    Pramslist = strs[i].Split(' ');
                    // This matches only a segment whose first "/LOG:" comes after other text and
                    // ends the segment, as in "/mir /log:". That shape means the log path follows
                    // as the next quoted segment.
                    if (strs[i].ToUpper().IndexOf("/LOG:") > 0 && strs[i].ToUpper().IndexOf("/LOG:")==strs[i].Length - "/LOG:".Length)
                    {
                        for (int j = 0; j < Pramslist.Length; j++)
                        {
                            strnew.Add(Pramslist[j].Trim());
                        }
                        // The quoted log path is glued onto the trailing "/log:" token and then
                        // skipped. In the example this yields "/log:C:\x y.log", giving [C:\My
                        // Src, D:\Dst, /mir, /log:C:\x y.log].
                        strnew[strnew.Count - 1] = strnew[strnew.Count - 1] + strs[i + 1];
                        i += 1;
                    }
                    else
                    {
                        for (int j = 0; j < Pramslist.Length; j++)
                        {
                            // In an unquoted run, empty pieces left by repeated spaces are
                            // skipped.
                            if (string.IsNullOrEmpty(Pramslist[j].Trim()) == false) strnew.Add(Pramslist[j].Trim());
                        }
                    }
                    
                }

                strs.Clear();
                strs.AddRange(strnew);

                // At least a source, a destination and one option are required.
                if (strs.Count < 3 )
                {
                    PrintHelpNew();
                    return;
                }
                // InvalidatePath has already printed the reason when it returns true.
                if (InvalidatePath(strs[0], strs[1]))
                {
                    return;
                }
                else
                {
                    int dircontrol = 0;
                    for (int i = 2; i < strs.Count; i++)
                    {
                        // The comparison is exact and case-insensitive, so exactly one main mode
                        // switch must appear. Two modes or none are both rejected.
                        if (strs[i].ToUpper() == "/COPYALL" || strs[i].ToUpper() == "/MIR" || strs[i].ToUpper() == "/MOVE" || strs[i].ToUpper() == "/DIR")
                        {
                            dircontrol++;
                            continue;
                        }
                    }
                    if (dircontrol != 1)
                    {
                        Console.WriteLine("  Error in global parameters!");
                        return;
                    }
                    for (int i = 2; i < strs.Count; i++)
                    {
                        // Every option after the two folders must begin with '/'. A stray unquoted
                        // word, such as part of a path with spaces, is reported here.
                        if (strs[i][0] != '/')
                        { Console.WriteLine("  Error in parameter " + strs[i]); return; }
                    }
                    for (int i = 2; i < strs.Count; i++)
                    {
                        // /LOGAPP is tested before /LOGLEN. Neither contains "/LOG:", so the log
                        // pass below does not pick them up.
                        if (strs[i].ToUpper().IndexOf("/LOGAPP") != -1)
                        {
                            p_logapp = true;
                            continue;
                        }
                        if (strs[i].ToUpper().IndexOf("/LOGLEN") != -1)
                        {
                            try
                            {
                                // The offset 8 skips the seven characters of "/LOGLEN" plus the
                                // colon, so "/loglen:500" gives 500. A non-number ends the run.
                                p_sizelog = Int32.Parse(strs[i].Substring(strs[i].ToUpper().IndexOf("/LOGLEN") + 8));
                            }
                            catch
                            {
                                Console.WriteLine("  Error in parameter LOGLEN!");
                                return;
                            }
                            continue;
                        }
                    }

                    //open log file
                    for (int i = 2; i < strs.Count; i++)
                    {
                        // The log path starts 5 characters after "/LOG:". CreateLog receives the
                        // append flag and size read in the previous pass. If it fails, the program
                        // exits with no copy.
                        if (strs[i].ToUpper().IndexOf("/LOG:") != -1)
                        {
                            p_log = true;
                            if (!(Logger.CreateLog(strs[i].Substring(strs[i].ToUpper().IndexOf("/LOG:") + 5), p_logapp, p_sizelog))) return;
                            Logger.WriteLog("=== Start Command: " + Environment.CommandLine);
                            continue;
                        }
                        if (strs[i].ToUpper().IndexOf("/XF") != -1)
                        {
                            // The offset 4 skips "/XF:". For example, "/xf:tmp,log" stores
                            // "tmp,log".
                            XF = strs[i].Substring(strs[i].ToUpper().IndexOf("/XF") + 4);
                            continue;
                        }
                        if (strs[i].ToUpper().IndexOf("/CH") != -1)
                        {
                            // The offset 4 skips "/CH:", leaving the change flags such as "S" or
                            // "LTA".
                            CH = strs[i].Substring(strs[i].ToUpper().IndexOf("/CH") + 4);
                            continue;
                        }
                        if (strs[i].ToUpper().IndexOf("/SEC") != -1)
                        {
                            p_sec = true;
                            continue;
                        }
                        // /FL sets up the shadow-copy interface once, and the result is stored in
                        // CopyProcess.verWindows before any copy starts.
                        if (strs[i].ToUpper().IndexOf("/FL") != -1)
                        {
                            // vShadow set
                            CopyProcess.verWindows = CopyProcess.InitializeShadowInterface();
                            continue;

                        }
                    }
                    // Any /XF value prints a notice and skips the whole copy and the summary. The
                    // log, if one was opened, is not closed on this path.
                    if (XF.Length > 0)
                    {
                        Console.WriteLine("!!! XF These options are disabled since you are using a trial version.");
                    }
                    else
                    {
                        Console.WriteLine("!!!   Please note that the trial version will copy only 5 files from every folder. Full version is not restricted to any limits.");
                        Console.WriteLine("Press any key for continue...");
                        // Console.Read blocks until input arrives, so the run pauses after the
                        // notice.
                        Console.Read();
                        // The start time is taken after the pause, so waiting for the key is not
                        // counted in the elapsed time.
                        DateTime dt1 = DateTime.Now;
                        for (int i = 2; i < strs.Count; i++)
                        {
                            if (strs[i].ToUpper() == "/COPYALL")
                            {
                                // CountFileInDir fills CopyProcess.countFile through the ref
                                // argument. step is the integer percent per file, for example 100
                                // / 40 = 2. With more than 100 files it becomes 0, and with zero
                                // files it is left unchanged.
                                CopyProcess.CountFileInDir(strs[0], ref CopyProcess.countFile);
                                if (CopyProcess.countFile != 0) CopyProcess.step = 100 / CopyProcess.countFile;
                                CopyProcess.CopyAll(strs[0], strs[1], p_log, XF, p_sec, CH);
                            }
                            if (strs[i].ToUpper() == "/MIR")
                            {
                                CopyProcess.CountFileInDir(strs[0], ref CopyProcess.countFile);
                                if (CopyProcess.countFile != 0) CopyProcess.step = 100 / CopyProcess.countFile;
                                // Mirror ignores /CH and always compares length, write time and
                                // attributes, adding ACLs only with /SEC.
                                if (p_sec) CopyProcess.CopyAll(strs[0], strs[1], p_log, XF, p_sec, "SLTA");
                                else CopyProcess.CopyAll(strs[0], strs[1], p_log, XF, p_sec, "LTA");
                                // After copying, SyncAll brings the destination back in line with
                                // the source. The source root is passed twice, as the current
                                // folder and as the root.
                                CopyProcess.SyncAll(strs[0], strs[1], strs[0], p_log);
                            }
                            // This is a substring test, so any option whose text contains MOVE or
                            // DIR anywhere ends the run here. That can include a log path. It
                            // returns without the summary and without closing the log.
                            if (strs[i].ToUpper().IndexOf("MOVE") != -1)
                            {
                                Console.WriteLine("!!! MOVE These options are disabled since you are using a trial version.");
                                return;
                            }
                            if (strs[i].ToUpper().IndexOf("DIR") != -1)
                            {
                                Console.WriteLine("!!! DIR These options are disabled since you are using a trial version.");
                                return;

                            }
                        }
                        Console.WriteLine();
                        DateTime dt2 = DateTime.Now;
                        TimeSpan tm = dt2 - dt1;
                        Console.WriteLine("Copy started at: " + dt1.ToLongTimeString());
                        Console.WriteLine("Copy finsihed at: " + dt2.ToLongTimeString());
                        Console.WriteLine("Total directory count: " + CopyProcess.totalDir.ToString());
                        Console.WriteLine("Total files processed: " + CopyProcess.allFiles);
                        Console.WriteLine("Total files copied: " + CopyProcess.copyFiles);
                        Console.WriteLine("Total files Skipped: " + CopyProcess.skipFiles);
                        Console.WriteLine("Total files Delete: " + CopyProcess.delFiles);
                        Console.WriteLine("Total Dir Delete: " + CopyProcess.delFolders);
                        Console.WriteLine("Total errors: " + CopyProcess.errorFiles);
                        Console.WriteLine("Total copied: " + ConvertBytesToShow(CopyProcess.bytesAll));
                        // Dropping the last 4 characters cuts the seven-digit fraction to
                        // milliseconds. For example, "00:01:23.4567890" becomes "00:01:23.456".
                        Console.WriteLine("Elapsed time: " + tm.ToString().Substring(0, tm.ToString().Length - 4));

                        if (p_log)
                        {
                            Logger.WriteLog("Copy started at: " + dt1.ToLongTimeString());
                            Logger.WriteLog("Copy finsihed at: " + dt2.ToLongTimeString());
                            Logger.WriteLog("Total directory count: " + CopyProcess.totalDir.ToString());
                            Logger.WriteLog("Total files processed: " + CopyProcess.allFiles);
                            Logger.WriteLog("Total files copied: " + CopyProcess.copyFiles);
                            Logger.WriteLog("Total files Skipped: " + CopyProcess.skipFiles);
                            Logger.WriteLog("Total files Delete: " + CopyProcess.delFiles);
                            Logger.WriteLog("Total Dir Delete: " + CopyProcess.delFolders);
                            Logger.WriteLog("Total errors: " + CopyProcess.errorFiles);
                            Logger.WriteLog("Total copied: " + ConvertBytesToShow(CopyProcess.bytesAll));
                            Logger.WriteLog("Elapsed time: " + tm.ToString().Substring(0, tm.ToString().Length - 4));

                        }

                        // The log is closed only on this normal path, after the summary has been
                        // written to it.
                        if (p_log) Logger.CloseLog();
                        Console.WriteLine("Done!!!");
                    }
                }
                
            }
        }

        /// <summary>
        /// Prints the banner and the usage text for all options. It has no other effect.
        /// </summary>
        private static void PrintHelpNew()
        {
            InsertConsoleLine('=');
            Console.WriteLine("   Programm GSCOPYPro v. 5.1.2   >------ TRIAL VERSION ---------<");
            InsertConsoleLine('=');
            Console.WriteLine();
            Console.WriteLine("GSCOPY offers different options to copy or move files. Refer to the reference below that ");
            Console.WriteLine();
            Console.WriteLine("Please note you are currently running a trial version of GSCOPYPro. Trial version will only copy 5 files from every directory it proceeds. The full version however does not have any limitation.");
            Console.WriteLine();
            Console.WriteLine("Simple Usage :: GSCOPYPro source destination options");
            Console.WriteLine();
            Console.WriteLine("      source :: Source Directory (drive:\\path or \\\\server\\share\\path or \\\\192.168.0.5\\share)");
            Console.WriteLine(" destination :: Destination Dir (drive:\\path or \\\\server\\share\\path or \\\\192.168.0.5\\share)");
            Console.WriteLine();
            Console.WriteLine(":: ");
            Console.WriteLine(":: Copy Options:");
            Console.WriteLine(":: ");
            Console.WriteLine("/COPYALL :: Copy all files and folders from source to destination (overwrite exisiting in destination).");
            Console.WriteLine("If you want to copy security permissions \"ACL\", include /sec");
            Console.WriteLine("Example:  gscopy c:\\source c:\\target /copyall /sec");
            Console.WriteLine("Please note: /COPYALL will recopy all the files from source to desitnation everytime it is run.");
            Console.WriteLine("If you want to copy only what has been changed, add the parameter /CH:  \"refer to the /CH: parameter below for more details\"");
            Console.WriteLine();
            Console.WriteLine("/MIR :: Mirror target to the source. Note, if a file is deleted from the source, it will be deleted from the target.");
            Console.WriteLine("If you want to copy security permissions \"ACL\" then include /sec");
            Console.WriteLine("Example:  gscopy c:\\source c:\\target /mir /sec");
            Console.WriteLine();
            Console.WriteLine("/MOVE :: Move files and dirs (delete from source after copying)    PLEASE NOTE THIS FEATURE IS DISABLED IN TRIAL VERSION.");
            Console.WriteLine("If you want to copy security permissions \"ACL\" then include /sec");
            Console.WriteLine("Example:  gscopy c:\\source c:\\target /move /sec");
            Console.WriteLine();
            Console.WriteLine("/DIR :: Copy directory tree structure only.    PLEASE NOTE THIS FEATURE IS DISABLED IN TRIAL VERSION.");
            Console.WriteLine("Please note: Subsequent runs will not overwrite folders or files in the destination, it will only add newly created directories from source to the destination.");
            Console.WriteLine("If you want to copy security permissions \"ACL\" then include /sec");
            Console.WriteLine("Example:  gscopy c:\\source c:\\target /dir /sec");
            Console.WriteLine();
            Console.WriteLine(":: ");
            Console.WriteLine(":: Attributes:");
            Console.WriteLine(":: ");
            Console.WriteLine("/sec :: Copy files and dirs with security. Copies all the NTFS security permissions including inheritance blocking and advanced ACL settings.");
            Console.WriteLine("Example: GSCOPYPro c:\\source c:\\destination /mir /sec");
            Console.WriteLine();
            Console.WriteLine("/FL :: Copy locked and open files. In order for the open file copy to work properly, the source has to be on the local computer. ");
            Console.WriteLine("Example: GSCOPYPro c:\\source c:\\destination /mir /fl");
            Console.WriteLine();
            Console.WriteLine("/CH:S,L,,T,A:: Copy only changed files [S-ACL, L-Length, T-LastWriteTime, A-Attributes]");
            Console.WriteLine("Example: GSCOPYPro c:\\source c:\\destination /copyall /ch:S  \"This will copy only files that have permissions changed\"");
            Console.WriteLine();
            Console.WriteLine("/LOG:file :: Output status to LOG file (rewrite if the file exist)");
            Console.WriteLine("Example: GSCOPYPro c:\\source c:\\destination /mir /log:c:\\logfile.log   \"Subsequent runs will overwirte this file unless used with /logapp\"");
            Console.WriteLine();
            Console.WriteLine("/LOGAPP :: For append to LOG file");
            Console.WriteLine("Example: GSCOPYPro c:\\source c:\\destination /mir /log:c:\\logfile.log /logapp   \"Subsequent runs will append to the log file\"");
            Console.WriteLine();
            Console.WriteLine("/LOGLEN :: Length file LOG in KB (sample: /LOGLEN:500)");
            Console.WriteLine("Exame: GSCOPYPro c:\\source c:\\destination /mir /log:c:\\logfile.log /loglen:500   \"if the log reaches 500KB the log file will overwrite itself - This can be used in the event you are \t performing a big backup job and concerned the log will run fill up the drive it resides on\"");
            Console.WriteLine();
            Console.WriteLine("/XF:ext1,.. :: Exclude extencion files");
            Console.WriteLine("Example: GSCOPYPro c:\\source c:\\destination /copyall /xf:tmp,log,dat   \"this will copy all files except for files that end with any of the extensions specified.\"");
        }

        /// <summary>
        /// Builds a string of c repeated once per console column and writes it without a newline,
        /// so the separator spans the window width.
        /// </summary>
        private static void InsertConsoleLine(char c)
        {
            string s = "";
            for (int i = 0; i < Console.WindowWidth; i++)
                s += c;
            Console.Write(s);
        }
        /// <summary>
        /// Returns true when the pair must be rejected, after printing why. Destination characters
        /// are checked against the platform's invalid path characters plus '*' and '?', but only
        /// when the source exists. Equality is a case-insensitive string comparison, so "C:\A" and
        /// "c:\a" clash but "C:\A\" and "C:\A" do not. A missing source is reported last.
        /// </summary>
        private static bool InvalidatePath(string dirFrom, string dirTo)
        {
            char[] arrInvalidChars = new char[Path.GetInvalidPathChars().Length + 2];
            Path.GetInvalidPathChars().CopyTo(arrInvalidChars, 0);
            arrInvalidChars[arrInvalidChars.Length - 2] = '*';
            arrInvalidChars[arrInvalidChars.Length - 1] = '?';
            if (Directory.Exists(dirFrom) && dirTo.IndexOfAny(arrInvalidChars) != -1)
            {
                Console.WriteLine("   Error in path Source or Destination!");
                return true;
            }
            if (dirFrom.ToUpper() == dirTo.ToUpper())

            {
                Console.WriteLine("   Error Source = Destination!");
                return true;
            }
            if (Directory.Exists(dirFrom) == false)
            {
                Console.WriteLine("   Error Source not exists!");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts bytes to MB by dividing by 1024 twice. Values above 1000 MB are shown in GB.
        /// For example, 524,288,000 bytes gives "500.00MB", and 2,147,483,648 bytes gives 2048 MB,
        /// shown as "2.00GB".
        /// </summary>
        private static string ConvertBytesToShow(long bytes)
        {
            double a = bytes / 1024f / 1024f;
            if (a > 1000)
                return string.Format("{0:0.00}GB", a / 1024);
            return string.Format("{0:0.00}MB", a);
        }
    }
}
