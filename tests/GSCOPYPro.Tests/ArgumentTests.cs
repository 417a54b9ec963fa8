/*
 * Runs the program with malformed or incomplete command lines and checks the usage text or error
 * message it prints, and that a rejected run leaves no destination folder.
 */
using Xunit;

namespace Copyer.Tests
{
    public class ArgumentTests
    {
        [Fact]
        public void HelpIsPrintedWithoutArgumentsOrForQuestionMark()
        {
            using (var gscopy = new GSCOPYProRunner())
            {
                Assert.Contains("Simple Usage :: GSCOPYPro source destination options", gscopy.Run(""));
                Assert.Contains("/XF:ext1,.. :: Exclude extencion files", gscopy.Run("src dst /?"));
                // Source and destination without options still count as asking for help.
                Assert.Contains("Simple Usage", gscopy.Run("src dst"));
            }
        }

        [Fact]
        public void WrongArgumentsAreReported()
        {
            using (var gscopy = new GSCOPYProRunner())
            {
                // Gives src a file, so the run with none as source is the only one whose source is
                // missing.
                gscopy.Write("src/a.txt", "a");
                Assert.Contains("Error in global parameters!", gscopy.Run("src dst /COPYALL /MIR"));
                Assert.Contains("Error in parameter extra", gscopy.Run("src dst /COPYALL extra"));
                Assert.Contains("Error in parameter LOGLEN!", gscopy.Run("src dst /COPYALL /LOGLEN:x"));
                Assert.Contains("Error Source = Destination!", gscopy.Run("src src /COPYALL"));
                Assert.Contains("Error Source not exists!", gscopy.Run("none dst /COPYALL"));
                Assert.Contains("Error in path Source or Destination!", gscopy.Run("src 'd*st' /COPYALL"));
                // None of the six rejected runs above may create dst.
                Assert.False(System.IO.Directory.Exists(gscopy.PathOf("dst")));
            }
        }
    }
}
