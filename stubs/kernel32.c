/* Stand-in for Windows' kernel32, which this machine lacks: only GetDiskFreeSpaceEx, which the
 * patcher calls through DllImport("kernel32"). Built by gcc into libkernel32.so beside each
 * program that loads SymeDor, where Mono finds it. A '\' in the path is read as '/'. */
#include <stdint.h>
#include <string.h>
#include <sys/statvfs.h>

int GetDiskFreeSpaceEx(const char *directory, uint64_t *freeBytesAvailable,
                       uint64_t *totalNumberOfBytes, uint64_t *totalNumberOfFreeBytes)
{
    char path[4096];
    struct statvfs fs;
    size_t i;

    strncpy(path, directory, sizeof path - 1);
    path[sizeof path - 1] = '\0';
    for (i = 0; path[i] != '\0'; i++)
        if (path[i] == '\\')
            path[i] = '/';
    if (statvfs(path, &fs) != 0)
        return 0;
    *freeBytesAvailable = (uint64_t)fs.f_bavail * fs.f_frsize;
    *totalNumberOfBytes = (uint64_t)fs.f_blocks * fs.f_frsize;
    *totalNumberOfFreeBytes = (uint64_t)fs.f_bfree * fs.f_frsize;
    return 1;
}
