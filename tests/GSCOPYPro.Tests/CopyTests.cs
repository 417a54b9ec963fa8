using System.IO;
using System.Linq;
using Xunit;

namespace Copyer.Tests
{
    public class CopyTests
    {
        // src: f1.txt ... f7.txt, and sub/s.txt
        static GSCOPYProRunner WithTree()
        {
            var gscopy = new GSCOPYProRunner();
            for (int i = 1; i <= 7; i++)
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
                Assert.Contains("Total files copied: 6", output);
                var copied = Directory.GetFiles(gscopy.PathOf("dst"));
                Assert.Equal(5, copied.Length);
                foreach (string file in copied)
                    Assert.Equal(File.ReadAllText(gscopy.PathOf("src/" + Path.GetFileName(file))), File.ReadAllText(file));
                Assert.Equal("in sub", File.ReadAllText(gscopy.PathOf("dst/sub/s.txt")));

                output = gscopy.Run("src dst /COPYALL");
                Assert.Contains("Copy replace:", output);
                Assert.Contains("Total files copied: 6", output);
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
                Assert.StartsWith(first, File.ReadAllText(log));
                Assert.Contains("Copy replace: ", File.ReadAllText(log));

                gscopy.Run("src dst /COPYALL /LOG:run.log");
                Assert.Single(File.ReadAllLines(log), line => line.Contains("=== Start Command"));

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
                string output = gscopy.Run("src dst /COPYALL /SEC /LOG:run.log");
                Assert.Contains("Total files copied: 6", output);
                Assert.Equal("in sub", File.ReadAllText(gscopy.PathOf("dst/sub/s.txt")));
                Assert.Contains("Error: Operation is not supported on this platform.", File.ReadAllText(gscopy.PathOf("run.log")));
            }
        }
    }
}
