/* Stands in for Inshper.dll, the vendor's native installer of the tvtdrv.sys device driver that IA -install/-uninstall call
   (IA itself writes the driver's service key, HKLM\SYSTEM\CurrentControlSet\Services\tvthper, ImagePath System32\drivers\tvtdrv.sys).
   The machine's Windows folder is $SystemRoot: InstallSysDriver puts a stand-in driver image at
   $SystemRoot/System32/drivers/tvtdrv.sys, RemoveSysDriver deletes it. Built as libInshper.so, which Mono loads for "Inshper.dll". */
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <unistd.h>

static const char *drivers_dir(char *buf, size_t len)
{
    const char *root = getenv("SystemRoot");
    if (root == NULL || *root == '\0' || snprintf(buf, len, "%s/System32/drivers", root) >= (int)len)
        return NULL;
    return buf;
}

void InstallSysDriver(void)
{
    char dir[4096], path[4200];
    FILE *f;
    if (drivers_dir(dir, sizeof dir) == NULL)
        return;
    snprintf(path, sizeof path, "%s/System32", getenv("SystemRoot"));
    mkdir(path, 0755);
    mkdir(dir, 0755);
    snprintf(path, sizeof path, "%s/tvtdrv.sys", dir);
    f = fopen(path, "w");
    if (f != NULL) {
        fputs("tvtdrv.sys (stand-in driver image)\n", f);
        fclose(f);
    }
}

void RemoveSysDriver(void)
{
    char dir[4096], path[4200];
    if (drivers_dir(dir, sizeof dir) == NULL)
        return;
    snprintf(path, sizeof path, "%s/tvtdrv.sys", dir);
    unlink(path);
}
