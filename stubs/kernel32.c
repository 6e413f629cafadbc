/*
 * Stand-in for kernel32.dll and psapi.dll, for Boost Facile under Mono on Linux: the three calls
 * that Outils.cs makes, answered from /proc. The build makes it into libkernel32.so next to the
 * program, and App.config maps kernel32.dll and psapi.dll to it everywhere but on Windows.
 */
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

typedef struct {
    uint32_t dwLength, dwMemoryLoad;
    uint64_t ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile,
             ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

/* Physical memory from /proc/meminfo: total and available bytes, dwMemoryLoad = used %. */
int GlobalMemoryStatusEx(MEMORYSTATUSEX *m)
{
    FILE *f = fopen("/proc/meminfo", "r");
    char ligne[256];
    unsigned long long ko, total = 0, dispo = 0;
    if (!f) return 0;
    while (fgets(ligne, sizeof ligne, f)) {
        if (sscanf(ligne, "MemTotal: %llu kB", &ko) == 1) total = ko * 1024;
        else if (sscanf(ligne, "MemAvailable: %llu kB", &ko) == 1) dispo = ko * 1024;
    }
    fclose(f);
    if (total == 0) return 0;
    m->ullTotalPhys = total;
    m->ullAvailPhys = dispo;
    m->dwMemoryLoad = (uint32_t)((total - dispo) * 100 / total);
    return 1;
}

/* Times since boot from the first line of /proc/stat, in 100 ns units; as on Windows, the kernel
   time includes the idle time. */
int GetSystemTimes(int64_t *repos, int64_t *noyau, int64_t *utilisateur)
{
    FILE *f = fopen("/proc/stat", "r");
    unsigned long long u, n, s, i, w, irq, sirq;
    int64_t unite = 10000000 / sysconf(_SC_CLK_TCK);
    int lus;
    if (!f) return 0;
    lus = fscanf(f, "cpu %llu %llu %llu %llu %llu %llu %llu", &u, &n, &s, &i, &w, &irq, &sirq);
    fclose(f);
    if (lus != 7) return 0;
    *repos = (int64_t)(i + w) * unite;
    *noyau = (int64_t)(s + irq + sirq + i + w) * unite;
    *utilisateur = (int64_t)(u + n) * unite;
    return 1;
}

/* Nothing to trim from a process handle here. */
int EmptyWorkingSet(void *processus)
{
    (void)processus;
    return 1;
}
