using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.ComponentModel;


namespace Copyer
{
    /// <summary>
    /// A wrapper to the Windows CopyFileEx function and
    /// utility class for copying files with copy progress information.
    /// When no callback delegate is specified the static Copy methods
    /// will behave simmilar to (and probably is) the safest choice to 
    /// copy unmanaged files.
    /// </summary>
    public class FileUtilities
    {
        #region class CopyProgressData
        /// <summary>
        /// This class keeps references to the actual callback-delegate passed
        /// to the <see cref="CopyFile(FileInfo,FileInfo,CopyFileOptions,CopyFileCallback,object)"/>
        /// and the corresponding state-object.
        /// </summary>
        class CopyProgressData
        {
            //--- fields
            FileInfo _source = null;
            /// <summary>
            /// Adapts the nine-argument native callback to the five-argument CopyFileCallback,
            /// keeping the FileInfo objects and the state.
            /// </summary>
            FileInfo _destination = null;
            CopyFileCallback _callback = null;
            object _state = null;

            //-- ctor
            /// <summary>
            /// Used to store infos about the callback-delegate with the source and
            /// destination files
            /// </summary>
            /// <param name="source"></param>
            /// <param name="destination"></param>
            /// <param name="callback"></param>
            /// <param name="state"></param>
            public CopyProgressData(
                 FileInfo source, FileInfo destination,
                 CopyFileCallback callback, object state
                 )
            {
                _source = source;
                _destination = destination;
                _callback = callback;
                _state = state;
            }

            /// <summary>
            /// The internal callback routine passed to the "CopyFileEx"
            /// win32 api.
            /// </summary>
            /// <param name="totalFileSize"></param>
            /// <param name="totalBytesTransferred"></param>
            /// <param name="streamSize"></param>
            /// <param name="streamBytesTransferred"></param>
            /// <param name="streamNumber"></param>
            /// <param name="callbackReason"></param>
            /// <param name="sourceFile"></param>
            /// <param name="destinationFile"></param>
            /// <returns></returns>
            public int CallbackHandler(
                long totalFileSize, long totalBytesTransferred,
                long streamSize, long streamBytesTransferred,
                int streamNumber, int callbackReason,
                IntPtr sourceFile, IntPtr destinationFile,
                IntPtr data)
            {
                // The stream and reason arguments are dropped. The delegate's result is cast to
                // int as-is, so its values must match the codes CopyFileEx expects.
                return (int)_callback(
                     _source, _destination, _state,
                     totalFileSize, totalBytesTransferred
                     );
            }
        }
        #endregion

        #region Interop stuff
        /// <summary>
        /// Signature of the native progress routine. The argument order must match what CopyFileEx
        /// passes.
        /// </summary>
        private delegate int CopyProgressRoutine(
                                    long totalFileSize,
                                    long totalBytesTransferred,
                                    long streamSize,
                                    long streamBytesTransferred,
                                    int streamNumber,
                                    int callbackReason,
                                    IntPtr sourceFile,
                                    IntPtr destinationFile,
                                    IntPtr data
                                    );

        /// <summary>
        /// SetLastError lets Win32Exception read the failure code right after the call.
        /// CharSet.Auto selects the Unicode entry point on NT.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true,
            CharSet = CharSet.Auto)]
        [SuppressUnmanagedCodeSecurity]
        static extern bool CopyFileEx(
            string lpExistingFileName, string lpNewFileName,
            CopyProgressRoutine lpProgressRoutine, IntPtr lpData,
            ref bool pbCancel, int dwCopyFlags
            );
        #endregion

        #region methods

        /// <summary>
        /// Copys file from source to destination without providing a
        /// callback function.
        /// </summary>
        /// <param name="source">The file to be copied.</param>
        /// <param name="destination">The destination file</param>
        public static void CopyFile(FileInfo source, FileInfo destination)
        {
            // The overloads chain to the five-argument version. Without a callback no progress
            // routine is passed.
            CopyFile(source, destination, CopyFileOptions.None);
        }

        /// <summary>
        /// Copys file from source to destination without providing a
        /// callback function.
        /// </summary>
        /// <param name="source">The file to be copied.</param>
        /// <param name="destination">The destination file</param>
        /// <param name="options">Specifies how to copy the file.</param>
        public static void CopyFile(
            FileInfo source, FileInfo destination, CopyFileOptions options)
        {
            // The null callback gives CopyFileEx no progress routine.
            CopyFile(source, destination, options, null);
        }

        /// <summary>
        /// Copys file from source to destination without providing a
        /// callback function.
        /// </summary>
        /// <param name="source">The file to be copied.</param>
        /// <param name="destination">The destination file</param>
        /// <param name="options">Specifies how to copy the file.</param>
        /// <param name="callback">The CopyFileCallback delegate.</param>
        public static void CopyFile(
            FileInfo source, FileInfo destination,
            CopyFileOptions options, CopyFileCallback callback)
        {
            // The null state reaches the callback when one is given.
            CopyFile(source, destination, options, callback, null);
        }

        /// <summary>
        /// A file copy method using the unmanaged win32 "CopyFileEx"
        /// Performance should be nearly the same on a "SMB or Netbios"
        /// local network stream and better switching the CopyFileOptions
        /// .COPY_FILE_NO_BUFFERING option on.
        /// </summary>
        /// <param name="source">The file to be copied.</param>
        /// <param name="destination">The destination file</param>
        /// <param name="options">Specifies how to copy the file.</param>
        /// <param name="callback">The CopyFileCallback delegate.</param>
        /// <param name="state">
        /// The state object passed on to the callback delegate.
        /// </param>
        public static void CopyFile(
            FileInfo source, FileInfo destination,
            CopyFileOptions options, CopyFileCallback callback, object state)
        {
            // Checks run before any native call, so bad input throws without touching the disk.
            if (source == null) throw new ArgumentNullException("source");
            if (destination == null) throw new ArgumentNullException("destination");
            // Rejects any bit outside All (0x100B). A value of 0x4 throws here.
            if ((options & ~CopyFileOptions.All) != 0)
                throw new ArgumentOutOfRangeException("options");

            // demand right stuff
            new FileIOPermission(FileIOPermissionAccess.Read,
                source.FullName).Demand();
            // FullName resolves relative paths against the current directory. The same full paths
            // go to the native call.
            new FileIOPermission(FileIOPermissionAccess.Write,
                destination.FullName).Demand();

            // initialize callback-routine
            CopyProgressRoutine cpr = (callback == null) ?
                null
                :
                new CopyProgressRoutine(
                     new CopyProgressData(
                     source, destination,
                     callback, state
                     ).CallbackHandler
                );

            // call and check CopyFileEx
            Boolean cancelFlag = false;
            // cpr is a call argument, so the delegate stays alive while CopyFileEx runs.
            // cancelFlag is never set, so only the callback's return value can stop the copy.
            if (!CopyFileEx(
                source.FullName, destination.FullName,
                cpr, IntPtr.Zero, ref cancelFlag, (int)options
                ))
            {
                // Must run right after the failed call so the last error is still intact. Only the
                // message text survives; CheckStateFile matches on that text.
                throw new IOException(new Win32Exception().Message);
            }
        }
        #endregion
    }

    #region enum CopyFileOptions
    /// <summary>
    /// The options that can be passed to CopyFileEx.
    /// </summary>
    [Flags]
    public enum CopyFileOptions
    {
        /// <summary>
        /// Values are passed unchanged as the native dwCopyFlags, so they must equal the Win32
        /// constants.
        /// </summary>
        None = 0x00000000,
        FailIfDestinationExists = 0x00000001,
        Restartable = 0x00000002,
        AllowDecryptedDestination = 0x00000008,
        COPY_FILE_NO_BUFFERING = 0x00001000,
        /// <summary>
        /// Union of every defined flag. CopyFile uses it to reject unknown bits.
        /// </summary>
        All = None | FailIfDestinationExists
        | Restartable | AllowDecryptedDestination | COPY_FILE_NO_BUFFERING
    }
    #endregion
}
