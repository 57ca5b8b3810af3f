/* Stand-in for the two kernel32.dll functions the installer calls, for Mono on Linux:
 * Installer.exe.config maps kernel32.dll to libkernel32.so, built from this file. */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <string.h>
#include <sys/file.h>
#include <unistd.h>

typedef struct {
    uint32_t dwOemId;
    uint32_t dwPageSize;
    uintptr_t lpMinimumApplicationAddress;
    uintptr_t lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors;
    uint32_t dwProcessorType;
    uint32_t dwAllocationGranularity;
    uint16_t wProcessorLevel;
    uint16_t wProcessorRevision;
} SYSTEM_INFO;

/* Only the processor type is filled in, from the machine this library is built for. */
int GetSystemInfo(SYSTEM_INFO *info)
{
    memset(info, 0, sizeof *info);
#if defined(__x86_64__)
    info->dwProcessorType = 8664;
#elif defined(__i386__)
    info->dwProcessorType = 586;
#endif
    return 1;
}

/* \\.\NAME opens the file NAME in the current folder, read-write. A missing file leaves the
 * last error 2. Share mode 0 asks for sole use: while another process holds an flock on the
 * file, the last error is 5 (access denied). */
intptr_t CreateFile(const char *name, int access, int share, void *security, int disposition,
                    int flags, void *templateFile)
{
    if (strncmp(name, "\\\\.\\", 4) == 0)
        name += 4;
    int fd = open(name, O_RDWR);
    if (fd < 0)
        return -1;
    if (share == 0 && flock(fd, LOCK_EX | LOCK_NB) != 0) {
        close(fd);
        errno = 5;
        return -1;
    }
    return fd;
}
