/*
 * Stand-in for Windows' kernel32.dll on Linux and other non-Windows systems, built with the
 * program (src/GSCOPYPro.csproj) and mapped to kernel32.dll by src/App.config for Mono.
 * It holds only what GSCOPYPro calls: CopyFileEx, as FileUtilities declares it. It copies the
 * bytes, keeps the source's permission bits and last-write time, calls the progress routine
 * (when there is one) as chunks are copied, and on failure returns FALSE with errno set.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <sys/stat.h>
#include <unistd.h>

#define COPY_FILE_FAIL_IF_EXISTS 0x00000001
#define PROGRESS_CONTINUE 0
#define PROGRESS_QUIET 3
#define CALLBACK_CHUNK_FINISHED 0
#define CALLBACK_STREAM_SWITCH 1

typedef int (*CopyProgressRoutine)(int64_t totalFileSize, int64_t totalBytesTransferred,
                                   int64_t streamSize, int64_t streamBytesTransferred,
                                   int streamNumber, int callbackReason,
                                   void *sourceFile, void *destinationFile, void *data);

/* Calls the routine; FALSE, with errno ECANCELED, when the copy is to stop.
 * Once the routine answers PROGRESS_QUIET it is not called again. */
static int progress(CopyProgressRoutine *routine, int64_t total, int64_t done, int reason, void *data, int *cancel)
{
    int answer = PROGRESS_CONTINUE;
    if (*routine != NULL)
        answer = (*routine)(total, done, total, done, 1, reason, NULL, NULL, data);
    if (answer == PROGRESS_QUIET)
        *routine = NULL;
    if ((cancel != NULL && *cancel) || (answer != PROGRESS_CONTINUE && answer != PROGRESS_QUIET))
    {
        errno = ECANCELED;
        return 0;
    }
    return 1;
}

static int copy_bytes(int in, int out, int64_t total, CopyProgressRoutine routine, void *data, int *cancel)
{
    char buffer[65536];
    int64_t done = 0;
    ssize_t n, written, w;

    if (!progress(&routine, total, 0, CALLBACK_STREAM_SWITCH, data, cancel))
        return 0;
    while ((n = read(in, buffer, sizeof buffer)) > 0)
    {
        for (written = 0; written < n; written += w)
            if ((w = write(out, buffer + written, n - written)) < 0)
                return 0;
        done += n;
        if (!progress(&routine, total, done, CALLBACK_CHUNK_FINISHED, data, cancel))
            return 0;
    }
    return n == 0;
}

int CopyFileEx(const char *lpExistingFileName, const char *lpNewFileName,
               CopyProgressRoutine lpProgressRoutine, void *lpData, int *pbCancel, int dwCopyFlags)
{
    struct stat st;
    int flags = O_WRONLY | O_CREAT | O_TRUNC | ((dwCopyFlags & COPY_FILE_FAIL_IF_EXISTS) ? O_EXCL : 0);
    int in = open(lpExistingFileName, O_RDONLY), out = -1, ok = 0, error;

    if (in >= 0 && fstat(in, &st) == 0)
        out = open(lpNewFileName, flags, st.st_mode & 07777);
    if (out >= 0)
    {
        struct timespec times[2] = { st.st_atim, st.st_mtim };
        ok = copy_bytes(in, out, st.st_size, lpProgressRoutine, lpData, pbCancel)
            && fchmod(out, st.st_mode & 07777) == 0 && futimens(out, times) == 0;
        ok = close(out) == 0 && ok;
    }
    error = errno;
    if (in >= 0)
        close(in);
    if (out >= 0 && !ok)
        unlink(lpNewFileName);
    errno = error;
    return ok;
}
