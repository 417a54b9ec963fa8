/*
 * Copies a source folder tree into a destination tree, can mirror ACLs and folder attributes, and
 * prunes destination entries whose source no longer exists. CopyAll walks source folders
 * recursively and hands each file to CheckStateFile. CheckStateFile uses the changeFiles letters
 * to decide whether to copy, replace or skip, then copies through FileUtilities.CopyFile with
 * Callback drawing progress. SyncAll walks the destination tree instead and deletes what the
 * source lacks, using CountFileInDir and DeleteDir. All counters are public static fields shared
 * by every call and nothing here resets them, so totals accumulate across runs. A copy that fails
 * on a locked or busy file can be retried through an external helper whose base name
 * InitializeShadowInterface supplies and verWindows holds.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using vShadow;


namespace Copyer
{
    class CopyProcess
    {
        // static - общие для всех
        public static double procent = 0;
        public static int countFile = 0;
        public static double step = 0;
        public static int allFiles = 0;
        /// <summary>
        /// Incremented by CheckStateFile for each successful copy, including copies finished by the
        /// external helper whose output lacks "Error".
        /// </summary>
        public static int copyFiles = 0;
        /// <summary>
        /// Counts existing destination files that CheckStateFile left untouched because none of the
        /// selected change tests found a difference.
        /// </summary>
        public static int skipFiles = 0;
        /// <summary>
        /// SyncAll adds one for each pruned file and, for a removed folder, the file count
        /// CountFileInDir took before the deletion.
        /// </summary>
        public static int delFiles = 0;
        public static int delFolders = 0;
        /// <summary>
        /// Incremented on each failed copy, and in CopyAll whenever listing a folder's files or
        /// subfolders throws.
        /// </summary>
        public static int errorFiles = 0;
        /// <summary>
        /// Incremented on every CopyAll entry, so it equals 1 only for the very first folder.
        /// CopyAll uses this to skip ACL and attribute copying for that top folder.
        /// </summary>
        public static int totalDir = 0;

        /// <summary>
        /// Sums the source lengths of successful copies, taken from the FileInfo read before the
        /// copy started.
        /// </summary>
        public static long bytesAll = 0;

        /// <summary>
        /// Helper base name. When it is empty, the locked-file fallback is off, because both
        /// fallback branches test its length first.
        /// </summary>
        public static string verWindows = "";

        /// <summary>
        /// Limits how many files per folder CopyAll looks at. With 5, a folder of 8 files has its
        /// first 5 enumerated entries considered and the other 3 ignored. Files with excluded
        /// extensions still use up places, because t grows for every file.
        /// </summary>
        public static int copyCountTrial = 5; //копировать только первые 5 файлов в каждой папке

        //Процедуры для работы с файлами и папками

        public static void CopyAll(string FromDir, string ToDir, bool log, string extFiles, bool sec, string changeFiles)
        {
            // Counted before anything else so that the totalDir>1 tests below see 1 only for the
            // first folder ever passed in.
            totalDir++; //папка
            try
            {
                // The target is created only when it is absent, and CreateDirectory also builds
                // missing parents. On failure the whole subtree is abandoned, since nothing can be
                // written below a folder that does not exist.
                if (!Directory.Exists(ToDir))
                {
                    Directory.CreateDirectory(ToDir); // Создаем каталог назначения,
                    if (log) Logger.WriteLog("Copy dir: " + FromDir + " to " + ToDir);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                if (log) Logger.WriteLog("Error: " + ex.Message + " - " + ToDir);
                return;
            }

            // Разрешения для сетевых папок
            if (sec && totalDir>1) CheckStateSecurityDir(FromDir, ToDir, log);

            // Копировать атрибуты только для папки из GUI, но не для вложенных
            if (totalDir>1) CopyDirAttribute(FromDir, ToDir);

            // Копируем все файлы
            int t; string f;
            try
            {
                // t restarts in every folder, so the trial limit applies per folder and not across
                // the whole tree.
                t = 0;
                foreach (string folderFile in Directory.GetFiles(FromDir))
                {
                    f = folderFile;
                    if (t < copyCountTrial)
                    {
                        // CheckExtFiles returns true for excluded extensions. Only non-excluded
                        // files are copied and counted in allFiles.
                        if (!CheckExtFiles(f, extFiles))
                        {
                            string destfile = ToDir + Path.DirectorySeparatorChar + Path.GetFileName(f);
                            // changeFiles is uppercased so CheckStateFile can test for the letters
                            // S, L, T and A whatever case the caller used.
                            CheckStateFile(f, destfile, log, changeFiles.ToUpper());
                            // ACLs are copied after the content so that destfile exists for
                            // GetAccessControl. This also runs when CheckStateFile skipped the
                            // file.
                            if (sec) CheckStateSecurityFiles(f, destfile, log);
                            allFiles++;
                        }
                    }
                    t++;
                }
            }
            catch (Exception ex)
            {
                // A listing failure here ends the file loop for this folder, but the subfolder
                // pass below still runs.
                errorFiles++;
                Console.WriteLine("Error: " + ex.Message);
                if (log) Logger.WriteLog("Error: " + ex.Message);
            }

            // Копируем вложенные папки
            try
            {
                // Each subfolder is mirrored under the same name. A failure listing the subfolders
                // skips all of them for this folder.
                foreach (string d in Directory.GetDirectories(FromDir))
                {
                    CopyAll(d, ToDir + Path.DirectorySeparatorChar + Path.GetFileName(d), log, extFiles, sec, changeFiles);
                }
            }
            catch (Exception ex)
            {
                errorFiles++;
                Console.WriteLine("Error: " + ex.Message);
                if (log) Logger.WriteLog("Error: " + ex.Message);
            }
        }

        // Синхронизация 2х папок
        public static void SyncAll(string FromDir, string ToDir, string sampleFromDir, bool log)
        {
            // Удалить
            if (FromDir != sampleFromDir) // только для вложенных папок
            {
                // FromDir is the source counterpart of a destination folder; if it is gone, the
                // whole destination folder goes. Files are counted first so delFiles covers them.
                // For example, a removed folder with 3 files of its own and 2 in a child adds 1 to
                // delFolders and 5 to delFiles.
                if (!Directory.Exists(FromDir)) // удалить папку
                {
                    try
                    {
                        int countAll = 0;
                        CountFileInDir(ToDir, ref countAll);
                        // DeleteDir clears read-only flags and removes the contents first, so the
                        // recursive Directory.Delete does not stop on read-only files.
                        DeleteDir(ToDir, log);
                        Directory.Delete(ToDir, true);
                        delFolders++;
                        delFiles += countAll;
                        if (log) Logger.WriteLog("Delete dir - " + ToDir);
                    }
                    catch (Exception ex)
                    {
                        if (log) Logger.WriteLog("Error: " + ex.Message);
                    }
                }
                else  // удалить файлы
                {
                    // Проверка всех файлов в папке, существуют ли они в исходнике
                    try
                    {
                        // A destination file is kept only if a file of the same name exists in the
                        // source folder. Read-only is cleared first because File.Delete refuses
                        // read-only files.
                        foreach (string strFileIn in Directory.GetFiles(ToDir))
                        {
                            string destfile = FromDir + Path.DirectorySeparatorChar + Path.GetFileName(strFileIn);
                            if (!File.Exists(destfile))
                            {
                                FileInfo fi = new FileInfo(strFileIn);
                                fi.IsReadOnly = false;
                                File.Delete(strFileIn);
                                delFiles++;
                                if (log) Logger.WriteLog("Delete file - " + strFileIn);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (log) Logger.WriteLog("Error: " + ex.Message);
                    }
                }
            }
            else   // удалить файлы в первой папке
            {
                // Проверка всех файлов в папке, существуют ли они в исходнике
                try
                {
                    // Same prune for the root pair. The root branch does not test whether the
                    // source exists, so the starting destination folder itself is never deleted.
                    foreach (string strFileIn in Directory.GetFiles(ToDir))
                    {
                        string destfile = FromDir + Path.DirectorySeparatorChar + Path.GetFileName(strFileIn);
                        if (!File.Exists(destfile))
                        {
                            FileInfo fi = new FileInfo(strFileIn);
                            fi.IsReadOnly = false;
                            File.Delete(strFileIn);
                            delFiles++;
                            if (log) Logger.WriteLog("Delete file - " + strFileIn);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (log) Logger.WriteLog("Error: " + ex.Message);
                }
            }

            // Проверка вложенных папок на синхронизацию
            try
            {
                // This test is needed because ToDir may just have been deleted above. Recursion
                // follows destination subfolders only, so folders that exist only in the source
                // are never visited by the sync.
                if (Directory.Exists(ToDir))
                {
                    foreach (string d in Directory.GetDirectories(ToDir))
                    {
                        // sampleFromDir is passed unchanged, so only the top-level call takes the
                        // root branch.
                        SyncAll(FromDir + Path.DirectorySeparatorChar + Path.GetFileName(d), d, sampleFromDir, log);
                    }
                }
            }
            catch (Exception ex)
            {
                if (log) Logger.WriteLog("Error: " + ex.Message);
            }
        }

        // Проверка расширения файла по списку исключений
        private static bool CheckExtFiles(string fileName, string extFiles)
        {
            // A null or empty list excludes nothing.
            if (string.IsNullOrEmpty(extFiles)) return false;

            // The list holds comma-separated extensions without dots, such as "tmp,bak". Entries
            // are not trimmed, so "tmp, bak" compares against ". bak".
            string[] exts = extFiles.Split(',');

            for (int i = 0; i < exts.Length; i++)
            {
                // Only the last extension is compared, case-insensitively. For "a.TAR.gz" and the
                // list "GZ", both sides become ".GZ" and the file is excluded.
                if (Path.GetExtension(fileName).ToUpper() == ("." + exts[i]).ToUpper()) return true;
            }

            return false;
        }

        // Количество файлов в папке для их удаления
        public static void CountFileInDir(string FromDir, ref int countFile)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(FromDir);

                // Only each folder's own files are added before recursing, so every file in the
                // tree is counted once.
                if (di.Exists)
                {
                    countFile += di.GetFiles("*.*", SearchOption.TopDirectoryOnly).Length;
                }

                foreach (string d in Directory.GetDirectories(FromDir))
                {
                    CountFileInDir(d, ref countFile);
                }
            }
            catch (Exception)
            {
                // A failure stops further counting but keeps what was already added, since
                // countFile is passed by ref.
                return;
            }
        }

        // Копирование или обновление файла
        private static void CheckStateFile(string fileIn, string fileOut, bool log, string changeFiles)
        {
            // changeState chooses between copying and skipping. An empty changeFiles copies every
            // file. Otherwise a missing destination is copied at once, and an existing one is
            // replaced only if a test selected by a letter finds a difference.
            bool changeState = false; // true - если нужно менять

            FileInfo fi = new FileInfo(fileIn);
            FileInfo fo = new FileInfo(fileOut);
            // если разрешены замены
            try
            {
                if (!string.IsNullOrEmpty(changeFiles))
                {
                    // A new file is copied here and the method returns, so the comparisons below
                    // only run for files that already exist at the destination.
                    if (!fo.Exists) // новый файл
                    {
                        Console.WriteLine("Copy new: " + fileIn + " -> " + fileOut);
                        try
                        {
                            // Options None lets CopyFileEx overwrite the destination. The fifth
                            // argument is the callback state object, which Callback does not read.
                            FileUtilities.CopyFile(new FileInfo(fileIn), new FileInfo(fileOut), CopyFileOptions.None, new CopyFileCallback(Callback), CopyFileOptions.COPY_FILE_NO_BUFFERING);
                            Console.WriteLine(Environment.NewLine + "Finished copying successfully.");
                            if (log) Logger.WriteLog("Copy new: " + fileIn + " to " + fileOut);
                            copyFiles++;
                            bytesAll += fi.Length;
                        }
                        catch (Exception e)
                        {
                            // Only messages containing LOCK, USE or ЗАНЯТ, and only when a helper
                            // name is set, take the fallback. The helper gets the quoted source
                            // folder, destination folder and file name. Success is judged solely
                            // by "Error" being absent from its output.
                            if (verWindows.Length > 0 && (e.Message.ToUpper().IndexOf("LOCK") != -1 || e.Message.ToUpper().IndexOf("USE") != -1 || e.Message.ToUpper().IndexOf("ЗАНЯТ") != -1))
                            {
                                string stdOut = "";
                                ExecuteProcess(verWindows + ".dll", "\"" + fi.DirectoryName + "\" \"" + fo.DirectoryName + "\" \"" + fi.Name + "\"", Environment.CurrentDirectory, 0, out stdOut);
                                Console.WriteLine(stdOut);
                                if (log) Logger.WriteLog(stdOut);
                                if (stdOut.IndexOf("Error") == -1) { copyFiles++; bytesAll += fi.Length; }
                            }
                            else
                            {
                                Console.WriteLine("Error: " + e.Message);
                                if (log) Logger.WriteLog("Error: " + e.Message + " - Copy file " + fileIn + " to " + fileOut);
                                errorFiles++;
                                return;
                            }
                        }
                        // Returns after the fallback too, so a new file never reaches the skip
                        // counter.
                        return;
                    }

                    // проверка атрибутов 

                    // без учета атрибутов для правильного сравнения разрешений из папки назначения c добавлением В и E атрибутов, размера и даты изменения, аттрибутов  
                    if ((changeFiles.IndexOf('S') != -1 && !EqualSecurity(File.GetAccessControl(fileIn), File.GetAccessControl(fileOut)))
                        || (fi.Length != fo.Length && changeFiles.IndexOf('L') != -1)
                        || (fi.LastWriteTime != fo.LastWriteTime  && changeFiles.IndexOf('T') != -1) 
                        ||( fi.Attributes != fo.Attributes  && changeFiles.IndexOf('A') != -1))
                    {
                        // For example, "LT" with equal lengths but a different source write time
                        // sets this. A difference in attributes alone would not, because A is
                        // absent.
                        changeState = true;
                    }
                }
                else
                {
                    // An empty change list means every existing file is overwritten.
                    changeState = true;
                }

                if (changeState)
                {
                    if (fo.Exists) // если файл существует, то нужно выставить параметры
                    {
                        // The old copy's read-only flag and other attributes are cleared so that
                        // CopyFileEx can overwrite it.
                        fo.IsReadOnly = false;
                        fo.Attributes = new FileAttributes(); // сброс атрибутов
                        Console.WriteLine("Copy replace: " + fileIn + " -> " + fileOut);
                        if (log) Logger.WriteLog("Copy replace: " + fileIn + " to " + fileOut);
                    }
                    else
                    {
                        Console.WriteLine("Copy new: " + fileIn + " -> " + fileOut);
                        if (log) Logger.WriteLog("Copy new: " + fileIn + " to " + fileOut);
                    }

                    try
                    {
                        FileUtilities.CopyFile(new FileInfo(fileIn), new FileInfo(fileOut), CopyFileOptions.None, new CopyFileCallback(Callback), CopyFileOptions.COPY_FILE_NO_BUFFERING);
                        Console.WriteLine(Environment.NewLine + "Finished copying successfully.");
                        copyFiles++;
                        bytesAll += fi.Length;
                    }
                    catch (Exception e)
                    {
                        // Same locked-file fallback as for new files, but here the helper output
                        // goes only to the console.
                        if (verWindows.Length > 0 && (e.Message.ToUpper().IndexOf("LOCK") != -1 || e.Message.ToUpper().IndexOf("USE") != -1 || e.Message.ToUpper().IndexOf("ЗАНЯТ") != -1))
                        {
                            Console.WriteLine(e.Message + ". Invoking open file agent.");
                            string stdOut = "";
                            ExecuteProcess(verWindows + ".dll", "\"" + fi.DirectoryName + "\" \"" + fo.DirectoryName + "\" \"" + fi.Name + "\"", Environment.CurrentDirectory, 0, out stdOut);
                            Console.WriteLine(stdOut);
                            if (stdOut.IndexOf("Error") == -1) { copyFiles++; bytesAll += fi.Length; }
                        }
                        else
                        {
                            Console.WriteLine("Error: " + e.Message);
                            if (log) Logger.WriteLog("Error: " + e.Message + " - Copy file " + fileIn + " to " + fileOut);
                            errorFiles++;
                            return;
                        }
                    }
                
                }
                else
                {
                    // Reached only for existing destinations where no selected test found a
                    // difference.
                    Console.WriteLine("Skipped: " + fileIn);
                    if (log) Logger.WriteLog("Skipped: " + fileIn);
                    skipFiles++;
                }
            }
            catch (Exception e)
            {
                // Catches failures from the comparisons, such as GetAccessControl on a file that
                // cannot be read, and counts them as errors.
                Console.WriteLine("Error: " + e.Message);
                if (log) Logger.WriteLog("Error: " + e.Message + " - Copy file " + fileIn + " to " + fileOut);
                errorFiles++;
            }
        }

        // установка разрешений для сетевых папок
        private static void CheckStateSecurityFiles(string fileIn, string fileOut, bool log)
        {
            try
            {
                // Both descriptors are read up front. fileSecOut is then edited in memory and
                // written back after every single change.
                FileSecurity fileSecIn = File.GetAccessControl(fileIn); // данные для копирования разрешений
                FileSecurity fileSecOut = File.GetAccessControl(fileOut); // данные для приемника

                // удаляем все ACL
                foreach (FileSystemAccessRule rule in fileSecOut.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    fileSecOut.RemoveAccessRule(rule);
                    // Writing inside the loop applies each removal at once, so a failure midway
                    // keeps the removals already made.
                    File.SetAccessControl(fileOut, fileSecOut);
                }

                // записываем ACL
                foreach (FileSystemAccessRule rule in fileSecIn.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    // Adds every rule that GetAccessRules(true, true, ...) returns for the source,
                    // both explicit and inherited.
                    fileSecOut.AddAccessRule(rule);
                    File.SetAccessControl(fileOut, fileSecOut);
                }

            }
            catch (Exception e)
            {
                if (log) Logger.WriteLog("Error: " + e.Message + " - " + fileOut);
            }
        }

        // установка разрешений для сетевых папок
        private static void CheckStateSecurityDir(string dirIn, string dirOut, bool log)
        {
            try
            {
                DirectorySecurity dirSecIn = Directory.GetAccessControl(dirIn); // данные для копирования разрешений
                DirectorySecurity dirSecOut = Directory.GetAccessControl(dirOut); // данные для приемника

                // The source's inheritance-protection state is copied before the rules are
                // replaced.
                dirSecOut.SetAccessRuleProtection(dirSecIn.AreAccessRulesProtected, dirSecIn.AreAccessRulesCanonical);

                // удаляем все ACL
                foreach (FileSystemAccessRule rule in dirSecOut.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    dirSecOut.RemoveAccessRule(rule);
                    Directory.SetAccessControl(dirOut, dirSecOut);
                }

                // записываем ACL
                foreach (FileSystemAccessRule rule in dirSecIn.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    dirSecOut.AddAccessRule(rule);
                    Directory.SetAccessControl(dirOut, dirSecOut);
                }

            }
            catch (Exception e)
            {
                if (log) Logger.WriteLog("Error: " + e.Message + " - " + dirOut);
            }
        }

        // delete all file and dir in the folder
        public static void DeleteDir(string dirIn, bool log)
        {
            // For each file, read-only is cleared and the attributes are set to Normal before
            // deletion. A failure on one file is reported and the rest continue.
            foreach (string folderFile in Directory.GetFiles(dirIn))
            {
                try
                {
                    FileInfo fi = new FileInfo(folderFile);
                    fi.IsReadOnly = false;
                    File.SetAttributes(folderFile, FileAttributes.Normal);
                    File.Delete(folderFile);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                    if (log) Logger.WriteLog("Error: " + ex.Message);
                }
            }

            // Удаляем вложенные папки
            try
            {
                foreach (string d in Directory.GetDirectories(dirIn))
                {
                    // Children are emptied first so the recursive Directory.Delete meets no
                    // read-only files. dirIn itself is not removed; the caller deletes it.
                    DeleteDir(d, log);
                    Directory.Delete(d, true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                if (log) Logger.WriteLog("Error: " + ex.Message);
            }
        }

        // delete information in the folders
        public static void DeleteDir2(string FromDir, bool log, string extFiles)
        {
            foreach (string folderFile in Directory.GetFiles(FromDir))
            {
                try
                {
                    // Files with excluded extensions are kept, which keeps their folders
                    // non-empty.
                    if (!CheckExtFiles(folderFile, extFiles))
                    {
                        FileInfo fi = new FileInfo(folderFile);
                        fi.IsReadOnly = false;
                        File.SetAttributes(folderFile, FileAttributes.Normal);
                        File.Delete(folderFile);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                    if (log) Logger.WriteLog("Error: " + ex.Message);
                }
            }
                
            // Удаляем вложенные папки
            try
            {
                foreach (string d in Directory.GetDirectories(FromDir))
                {
                    DeleteDir2(d, log, extFiles);
                     // A subfolder is removed only when nothing is left in it. A folder holding
                     // one excluded .bak file survives with that file.
                     if (Directory.GetFileSystemEntries(d).Length == 0) Directory.Delete(d, true);
                }
            }
            catch (Exception ex)
            {
                if (log) Logger.WriteLog("Error: " + ex.Message);
            }
        }

        // Сравнение правил доступа файлов
        private static bool EqualRule(FileSystemAccessRule ruleIn, FileSystemAccessRule ruleOut)
        {
            // Rules match on allow or deny type, rights and account. Inheritance and propagation
            // flags are not compared.
            if (ruleIn.AccessControlType != ruleOut.AccessControlType) return false;
            if (ruleIn.FileSystemRights != ruleOut.FileSystemRights) return false;
            // IdentityReference overloads !=, so the account values are compared rather than the
            // object references.
            if (ruleIn.IdentityReference != ruleOut.IdentityReference) return false;

            return true;
        }

        // Сравнение разрешений
        private static bool EqualSecurity(FileSecurity fileSecIn, FileSecurity fileSecOut)
        {
            // Файл назначения { если ACL вдруг разные, то будет неэффективный повтороный перенос }
            foreach (FileSystemAccessRule ruleIn in fileSecIn.GetAccessRules(true, true, typeof(NTAccount)))
            {
                // The check runs one way only: each source rule needs a match among the
                // destination rules, so extra destination rules still count as equal. Source
                // {Users:Read} against destination {Users:Read, Admins:Full} returns true;
                // swapped, it returns false.
                bool find = false;
                // Destination rules are fetched again for every source rule, so the cost grows
                // with the product of both rule counts.
                foreach (FileSystemAccessRule ruleOut in fileSecOut.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    if (EqualRule(ruleIn, ruleOut))
                    {
                        find = true;
                        break;
                    }
                }

                if (!find) return false; // правила не совпадают
            }

            return true;
        }

        // Процедуры для работы с разрешениями

        /// <summary>
        /// Adds a new rule to the end the file's DACL.
        /// </summary>
        /// <param name="fileName">File to assign rule to.</param>
        /// <param name="account">The account the rule applies to.</param>
        /// <param name="rights">The rights the rule gives it's account.</param>
        /// <param name="controlType">Specifies access or restrictions.</param>
        public static void AddFileSecurity(string fileName, string account, FileSystemRights rights, AccessControlType controlType)
        {
            // The rule is merged into the current DACL, then the whole descriptor is written back.
            FileSecurity fSecurity = File.GetAccessControl(fileName);
            fSecurity.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));
            File.SetAccessControl(fileName, fSecurity);
        }

        /// <summary>
        /// Removes an existing rule from a file's DACL.
        /// </summary>
        /// <param name="fileName">File to remove rule from.</param>
        /// <param name="account">The account the rule applies to.</param>
        /// <param name="rights">The rights the rule gives it's account.</param>
        /// <param name="controlType">Specifies access or restrictions.</param>
        public static void RemoveFileSecurity(string fileName, string account, FileSystemRights rights, AccessControlType controlType)
        {
            // Removes entries matching the given account, type and rights. The descriptor is
            // written back even if nothing matched.
            FileSecurity fSecurity = File.GetAccessControl(fileName);
            fSecurity.RemoveAccessRule(new FileSystemAccessRule(account, rights, controlType));
            File.SetAccessControl(fileName, fSecurity);
        }

        // Процедура для отображения процесса
        static CopyFileCallbackAction Callback(FileInfo src, FileInfo dst, object state, long totalFileSize, long totalBytesTransferred)
        {

            double percent;

            // A zero-length file reports 100%, so the division never sees zero. Otherwise the
            // percentage is computed in long arithmetic and only then stored as double, so it is
            // truncated: 1 of 3 bytes gives 33.
            if (totalFileSize == 0) percent = 100;
            else percent = (totalBytesTransferred * 100) / totalFileSize;

            string txt = "Progress " + percent + "%";
            ProgressBar.RenderConsoleProgress((int)percent, '▐', ConsoleColor.Gray, txt);

            // Always Continue, so the progress display never stops or cancels a copy.
            return CopyFileCallbackAction.Continue;
        }

        // Инициализация программы на основании данных системы
        public static string InitializeShadowInterface()
        {
            // Returns a helper base name chosen from the NT version and bitness. It returns an
            // empty string when nothing matches, which is the value that turns off the locked-file
            // fallback through verWindows.
            bool platform = Environment.OSVersion.Platform == PlatformID.Win32NT;
            if (!platform)
                Console.WriteLine("Volume Shadow Copy not supported on this O/S.");
            else
            {
                SystemInfo ShadowSystemInfo = new SystemInfo();
                // 5.1 selects the xp pair of names. 5.2 and every 6.x select the other pair.
                // Majors 3 and 4, version 5.0, and any major above 6 end with the empty string.
                switch (Environment.OSVersion.Version.Major)
                {
                    case 3: // NT 3.51 and earlier
                        Console.WriteLine("Volume Shadow Copy not supported on this O/S.");
                        break;

                    case 4: // NT 4.0
                        Console.WriteLine("Volume Shadow Copy not supported on this O/S.");
                        break;

                    case 5: // 2000, XP, 2003
                        switch (Environment.OSVersion.Version.Minor)
                        {
                            case 0: // 2000
                                Console.WriteLine("Volume Shadow Copy not supported on this O/S.");
                                break;

                            case 1: // XP
                                if (ShadowSystemInfo.Is64Bit)
                                {
                                    return "copyxp64";
                                }
                                else
                                {
                                    return "copyxp32";
                                }

                            case 2: // 2003
                                if (ShadowSystemInfo.Is64Bit)
                                {
                                    return "copy2k864";
                                }
                                else
                                {
                                    return "copy2k832";
                                }
                        }
                        // Reached for 5.0 and for minor versions above 2.
                        break;

                    case 6: // Vista or 2008 or 7

                        if (ShadowSystemInfo.Is64Bit)
                        {
                            return "copy2k864";
                        }
                        else
                        {
                            return "copy2k832";
                        }
                }
            }
            return "";
        }

        // Копирование атрибутов папки
        private static void CopyDirAttribute(string dirFrom, string dirTo)
        {
            DirectoryInfo from = new DirectoryInfo(dirFrom);
            DirectoryInfo to = new DirectoryInfo(dirTo);
            // Assigns the whole attribute set, including hidden, read-only or system, from the
            // source folder to the destination folder.
            to.Attributes = from.Attributes;
        }

        public static int ExecuteProcess(string cmd, string cmdParams, string workingDirectory, int timeout, out string stdOutput)
        {
            Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = cmd;
            process.StartInfo.Arguments = cmdParams;
            process.StartInfo.WorkingDirectory = workingDirectory;
            // The shell is off so that standard output can be redirected.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            process.StartInfo.CreateNoWindow = true;
            process.Start();

            // All output is read before WaitForExit, so the child cannot block on a full output
            // pipe while this process waits for it.
            stdOutput = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // CheckStateFile ignores this exit code and judges the helper's result only from its
            // output text.
            return process.ExitCode;
        }
    }
}
