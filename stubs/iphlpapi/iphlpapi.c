/* Stand-in for Windows' iphlpapi.dll on Linux: only SendARP, which ModelCheckUtility calls through
   DllImport("iphlpapi.dll"). The build makes it libiphlpapi.dll.so beside the program. The MAC comes
   from the kernel's neighbour table (/proc/net/arp) or, for an address of this machine, from its
   interface (/sys/class/net/IF/address); else a Windows error code and length 0. */
#include <arpa/inet.h>
#include <ifaddrs.h>
#include <netinet/in.h>
#include <stdio.h>
#include <string.h>

#define NO_ERROR 0
#define ERROR_BAD_NET_NAME 67
#define ATF_COM 0x02 /* a complete entry of /proc/net/arp */

static int parse_mac(const char *text, unsigned char *mac)
{
    return sscanf(text, "%hhx:%hhx:%hhx:%hhx:%hhx:%hhx", &mac[0], &mac[1], &mac[2], &mac[3], &mac[4], &mac[5]) == 6;
}

static int from_neighbour_table(const char *ip, unsigned char *mac)
{
    char line[256], address[64], hardware[64];
    unsigned int flags;
    int found = 0;
    FILE *file = fopen("/proc/net/arp", "r");
    if (file == NULL)
        return 0;
    if (fgets(line, sizeof line, file) != NULL) /* the heading */
        while (!found && fgets(line, sizeof line, file) != NULL)
            if (sscanf(line, "%63s %*s %x %63s", address, &flags, hardware) == 3 && strcmp(address, ip) == 0 && (flags & ATF_COM))
                found = parse_mac(hardware, mac);
    fclose(file);
    return found;
}

static int from_interface(in_addr_t ip, unsigned char *mac)
{
    struct ifaddrs *interfaces, *item;
    char path[300], text[64];
    int found = 0;
    if (getifaddrs(&interfaces) != 0)
        return 0;
    for (item = interfaces; item != NULL && !found; item = item->ifa_next)
        if (item->ifa_addr != NULL && item->ifa_addr->sa_family == AF_INET
            && ((struct sockaddr_in *)item->ifa_addr)->sin_addr.s_addr == ip)
        {
            FILE *file;
            snprintf(path, sizeof path, "/sys/class/net/%s/address", item->ifa_name);
            file = fopen(path, "r");
            if (file != NULL)
            {
                found = fgets(text, sizeof text, file) != NULL && parse_mac(text, mac);
                fclose(file);
            }
        }
    freeifaddrs(interfaces);
    return found;
}

/* DestIP and SrcIP in network byte order, as Windows' IPAddr; SrcIP is not needed here */
int SendARP(in_addr_t DestIP, in_addr_t SrcIP, unsigned char *pMacAddr, int *PhyAddrLen)
{
    struct in_addr address;
    (void)SrcIP;
    address.s_addr = DestIP;
    if (from_neighbour_table(inet_ntoa(address), pMacAddr) || from_interface(DestIP, pMacAddr))
    {
        *PhyAddrLen = 6;
        return NO_ERROR;
    }
    *PhyAddrLen = 0;
    return ERROR_BAD_NET_NAME;
}
