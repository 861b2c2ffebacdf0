/* Stand-in for the one kernel32 call the app makes (GlobalMemoryStatusEx), so its RAM probe reads
   this machine's real memory on Linux. Built as libkernel32.dll.so beside the host and the tests. */
#include <stdint.h>
#include <unistd.h>

typedef struct {
    uint32_t dwLength;
    uint32_t dwMemoryLoad;
    uint64_t ullTotalPhys;
    uint64_t ullAvailPhys;
    uint64_t ullTotalPageFile;
    uint64_t ullAvailPageFile;
    uint64_t ullTotalVirtual;
    uint64_t ullAvailVirtual;
    uint64_t ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

int GlobalMemoryStatusEx(MEMORYSTATUSEX *status)
{
    long page = sysconf(_SC_PAGESIZE);
    long pages = sysconf(_SC_PHYS_PAGES);
    long avail = sysconf(_SC_AVPHYS_PAGES);
    if (status == 0 || page <= 0 || pages <= 0)
        return 0;
    status->ullTotalPhys = (uint64_t)page * (uint64_t)pages;
    status->ullAvailPhys = avail > 0 ? (uint64_t)page * (uint64_t)avail : 0;
    status->dwMemoryLoad = (uint32_t)(100 - status->ullAvailPhys * 100 / status->ullTotalPhys);
    status->ullTotalPageFile = status->ullTotalPhys;
    status->ullAvailPageFile = status->ullAvailPhys;
    status->ullTotalVirtual = status->ullTotalPhys;
    status->ullAvailVirtual = status->ullAvailPhys;
    status->ullAvailExtendedVirtual = 0;
    return 1;
}
