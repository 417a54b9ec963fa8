/*
 * Gives each test a private temporary folder and runs the built executable there, returning what
 * it printed to the terminal; Write and PathOf work relative to that folder, and Dispose deletes
 * it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Copyer.Tests
{
    // Runs the built program as its users do: under Mono, in a terminal (script gives it one),
    // with standard input closed, in a folder of its own.
    public class GSCOPYProRunner : IDisposable
    {
        /// <summary>
        /// Resolved from the test output directory up to the program's Debug build, which must
        /// exist before tests run.
        /// </summary>
        static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../../src/bin/Debug/net48/GSCOPYPro.exe"));

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "gscopypro-" + Guid.NewGuid().ToString("N"));

        public GSCOPYProRunner()
        {
            Directory.CreateDirectory(Folder);
        }

        public string PathOf(string relative)
        {
            return Path.Combine(Folder, relative);
        }

        public void Write(string relative, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(relative)));
            File.WriteAllText(PathOf(relative), content);
        }

        public string Run(string args)
        {
            var psi = new ProcessStartInfo("script")
            {
                WorkingDirectory = Folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            psi.ArgumentList.Add("-qec");
            // Arguments are pasted unquoted into a shell command, so the shell splits them and
            // strips quotes such as those around 'd*st'; the fixed size keeps output independent
            // of the host terminal.
            psi.ArgumentList.Add("stty cols 200 rows 50; mono " + Exe + " " + args);
            psi.ArgumentList.Add("/dev/null");
            psi.Environment["TERM"] = "xterm";
            using (var process = Process.Start(psi))
            {
                process.StandardInput.Close();
                // Reading to the end before WaitForExit keeps a full output pipe from blocking the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
