/* Stands in for wininet.dll's InternetGetConnectedState, through which the client engine (Tools.IsNetworkAvailable) and
   Tvsukernel's /CM PENDINGTASK ask whether the machine is on a network; Mono has no wininet. Built as libwininet.so, which
   Mono loads for "wininet" and "wininet.dll" from beside the assemblies (Tvsu.Client's build copies it there, as stubs/mpr's).
   Like the original it returns nonzero, with the LAN flag, when a network interface other than loopback is up, and zero
   otherwise. */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>
#include <stdint.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(uint32_t *flags, uint32_t reserved)
{
    struct ifaddrs *list, *i;
    int connected = 0;
    (void)reserved;
    if (getifaddrs(&list) == 0) {
        for (i = list; i != NULL; i = i->ifa_next)
            if ((i->ifa_flags & IFF_UP) && !(i->ifa_flags & IFF_LOOPBACK))
                connected = 1;
        freeifaddrs(list);
    }
    if (flags != NULL)
        *flags = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected;
}
