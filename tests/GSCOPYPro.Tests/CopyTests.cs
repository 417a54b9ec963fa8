/*
 * Checks copying, mirroring, logging and option handling end to end by running the built program
 * through GSCOPYProRunner on a fresh temporary tree, then asserting on its printed totals and on
 * the files left in dst. Each test owns its runner, so its folder is removed on dispose.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Copyer.Tests
{
    public class CopyTests
    {
        // src: f1.txt ... fN.txt, and sub/s.txt
        static GSCOPYProRunner WithTree(int files = 7)
        {
            // The caller owns the returned runner and must dispose it; with the default of 7 the
            // tree holds 8 files, 7 at the top and 1 in sub.
            var gscopy = new GSCOPYProRunner();
            for (int i = 1; i <= files; i++)
                gscopy.Write("src/f" + i + ".txt", "file " + i);
            gscopy.Write("src/sub/s.txt", "in sub");
            return gscopy;
        }

        [Fact]
        public void CopyAllCopiesFiveFilesOfEachFolderAndReplacesThemNextTime()
        {
            using (var gscopy = WithTree())
            {
                string output = gscopy.Run("src dst /COPYALL");
                Assert.Contains("Finished copying successfully.", output);
                Assert.Matches("▐\r?\n", output); // the bar, then the message on the line below
                // Six is the 5 top-level files plus sub/s.txt, though src has 7 at the top.
                Assert.Contains("Total files copied: 6", output);
                var copied = Directory.GetFiles(gscopy.PathOf("dst"));
                Assert.Equal(5, copied.Length);
                foreach (string file in copied)
                    Assert.Equal(File.ReadAllText(gscopy.PathOf("src/" + Path.GetFileName(file))), File.ReadAllText(file));
                Assert.Equal("in sub", File.ReadAllText(gscopy.PathOf("dst/sub/s.txt")));

                // A file found only in dst must survive a /COPYALL run that also writes a log.
                gscopy.Write("dst/keep.txt", "only in dst");
                output = gscopy.Run("src dst /COPYALL /LOG:mirror.log");
                Assert.Contains("Copy replace:", output);
                Assert.Contains("Total files copied: 6", output);
                Assert.True(File.Exists(gscopy.PathOf("dst/keep.txt")));
            }
        }

        [Fact]
        public void LogIsWrittenAppendedAndRestartedWhenTooLong()
        {
            using (var gscopy = WithTree())
            {
                string log = gscopy.PathOf("run.log");
                gscopy.Run("src dst /COPYALL /LOG:run.log");
                string first = File.ReadAllText(log);
                Assert.Contains("=== Start Command", first);
                Assert.Contains("Copy new: ", first);

                gscopy.Run("src dst /COPYALL /LOG:run.log /LOGAPP");
                // Appending keeps the first run's log intact as the prefix.
                Assert.StartsWith(first, File.ReadAllText(log));
                Assert.Contains("Copy replace: ", File.ReadAllText(log));

                gscopy.Run("src dst /COPYALL /LOG:run.log");
                // Without /LOGAPP the log is overwritten, so only this run's header remains.
                Assert.Single(File.ReadAllLines(log), line => line.Contains("=== Start Command"));

                // A 2000-character log exceeds the /LOGLEN:1 limit, so even with /LOGAPP the old
                // text must be dropped and a new log started.
                File.WriteAllText(log, new string('x', 2000));
                gscopy.Run("src dst /COPYALL /LOG:run.log /LOGAPP /LOGLEN:1");
                Assert.DoesNotContain("xxxx", File.ReadAllText(log));
                Assert.Contains("=== Start Command", File.ReadAllText(log));
            }
        }

        [Theory]
        [InlineData("/COPYALL /XF:txt", "!!! XF These options are disabled")]
        [InlineData("/MOVE", "!!! MOVE These options are disabled")]
        [InlineData("/DIR", "!!! DIR These options are disabled")]
        public void TrialRefusesOptionsAndCopiesNothing(string options, string message)
        {
            using (var gscopy = WithTree())
            {
                // Each refused option prints its own message and no copying starts, so dst is
                // never created.
                Assert.Contains(message, gscopy.Run("src dst " + options));
                Assert.False(Directory.Exists(gscopy.PathOf("dst")));
            }
        }

        [Fact]
        public void OpenFileCopyIsNotSupportedHereAndFilesAreStillCopied()
        {
            using (var gscopy = WithTree())
            {
                string output = gscopy.Run("src dst /COPYALL /FL");
                Assert.Contains("Volume Shadow Copy not supported on this O/S.", output);
                Assert.Contains("Total files copied: 6", output);
            }
        }

        [Fact]
        public void SecurityCopyStillCopiesFilesAndLogsThePlatformError()
        {
            using (var gscopy = WithTree())
            {
                // The platform error from /SEC goes to the log while the copy goes on to all 6
                // files.
                string output = gscopy.Run("src dst /COPYALL /SEC /LOG:run.log");
                Assert.Contains("Total files copied: 6", output);
                Assert.Equal("in sub", File.ReadAllText(gscopy.PathOf("dst/sub/s.txt")));
                Assert.Contains("Error: Operation is not supported on this platform.", File.ReadAllText(gscopy.PathOf("run.log")));
            }
        }

        [Fact]
        public void MirrorSkipsUnchangedFilesAndDeletesWhatTheSourceNoLongerHas()
        {
            using (var gscopy = WithTree(3))
            {
                // Adds a second subfolder, so the tree holds 5 files: f1 to f3, sub/s.txt and
                // gone/g.txt.
                gscopy.Write("src/gone/g.txt", "gone");
                Assert.Contains("Total files copied: 5", gscopy.Run("src dst /MIR"));
                // A second mirror of an unchanged tree copies nothing and skips all 5.
                string output = gscopy.Run("src dst /MIR");
                Assert.Contains("Total files copied: 0", output);
                Assert.Contains("Total files Skipped: 5", output);

                File.Delete(gscopy.PathOf("src/f1.txt"));
                Directory.Delete(gscopy.PathOf("src/gone"), true);
                gscopy.Write("dst/sub/stray.txt", "stray");
                output = gscopy.Run("src dst /MIR");
                // Three deletions: dst/f1.txt, dst/gone/g.txt and the stray file; the one folder
                // removed is gone.
                Assert.Contains("Total files Delete: 3", output);
                Assert.Contains("Total Dir Delete: 1", output);
                Assert.False(File.Exists(gscopy.PathOf("dst/f1.txt")));
                Assert.False(File.Exists(gscopy.PathOf("dst/sub/stray.txt")));
                Assert.False(Directory.Exists(gscopy.PathOf("dst/gone")));
                Assert.True(File.Exists(gscopy.PathOf("dst/sub/s.txt")));
            }
        }

        [Fact]
        public void ChangedOnlyCopyReplacesFilesWhoseLengthOrTimeChanged()
        {
            using (var gscopy = WithTree(3))
            {
                gscopy.Run("src dst /COPYALL");
                // Only f2 grows, so /CH:L replaces it and skips the other 3 of the 4 files.
                gscopy.Write("src/f2.txt", "file 2, longer");
                string output = gscopy.Run("src dst /COPYALL /CH:L");
                Assert.Contains("Copy replace: src/f2.txt", output);
                Assert.Contains("Total files copied: 1", output);
                Assert.Contains("Total files Skipped: 3", output);

                // 'file 9' has the same length as 'file 3', so only the older write time set next
                // marks it as changed for /CH:T.
                gscopy.Write("src/f3.txt", "file 9");
                File.SetLastWriteTime(gscopy.PathOf("src/f3.txt"), new System.DateTime(2021, 1, 1));
                output = gscopy.Run("src dst /COPYALL /CH:T");
                Assert.Contains("Copy replace: src/f3.txt", output);
                Assert.Contains("Total files copied: 1", output);
                // The new content shows the file was really copied, not just counted.
                Assert.Equal("file 9", File.ReadAllText(gscopy.PathOf("dst/f3.txt")));
            }
        }
    }
}
