using System.IO;

namespace Copyer
{
    /// <summary>
    /// A public delegate passed to one of the static
    /// FileUtilies.CopyFile methods
    /// </summary>
    /// <param name="source">The source file path.</param>
    /// <param name="destination">The destination file path.</param>
    /// <param name="state">The optional state object passed to the CopyFile methods</param>
    /// <param name="totalFileSize">Total size of the file in bytes</param>
    /// <param name="totalBytesTransferred">Total bytes transferred.</param>
    /// <returns>
    /// Returns a user decidable IOCopyActionResult. Could be
    /// usefull to support pausable copy routines.
    /// </returns>
    public delegate CopyFileCallbackAction CopyFileCallback(
                FileInfo source,
                FileInfo destination,
                object state,
                long totalFileSize,
                long totalBytesTransferred
                );

    /// <summary>
    /// Tells the callback-handler or passOn callback implementer if or if not
    /// the currently processed file will be aborted or notified again
    /// </summary>
    public enum CopyFileCallbackAction
    {
        /// <summary>
        /// Continues the file copy procedure.
        /// </summary>
        Continue = 0,
        /// <summary>
        /// Cancels the file copy operation and deletes the partially copied file.
        /// </summary>
        Cancel = 1,
        /// <summary>
        /// Stops the file copy operation. The partially copied file is kept.
        /// </summary>
        Stop = 2,
        /// <summary>
        /// Continues the file copy procedure, or notreceive another OnFileCallback message
        /// whenever a chunk has been copied.
        /// </summary>
        Quiet = 0x00000003
    }

}
