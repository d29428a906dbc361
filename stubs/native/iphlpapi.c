/*
 * Stand-in for the Windows IP Helper library (iphlpapi.dll) functions that Win32.IPHelper
 * P/Invokes: GetIpNetTable, CreateIpNetEntry, GetBestInterface, GetIpForwardTable,
 * CreateIpForwardEntry and DeleteIpForwardEntry, with the Windows struct layouts
 * (MIB_IPNETROW/MIB_IPNETTABLE, MIB_IPFORWARDROW/MIB_IPFORWARDTABLE) and error codes.
 *
 * The ARP and route tables are kept in a text file instead of the machine's tables, so nothing
 * on the machine changes and whoever runs the program can read what it set. The file is named by
 * the environment variable DRABERIA_IPHLPAPI_FILE; without it, $TMPDIR/draberia-iphlpapi.txt
 * (/tmp when TMPDIR is unset). One line per row:
 *   arp <ifindex> <ip> <mac> <type>
 *   route <dest> <mask> <policy> <nexthop> <ifindex> <type> <proto> <age> <nexthopAS> <metric1..5>
 * Addresses are written dotted, numbers in decimal. Each call locks the file while it works.
 *
 * Build: gcc -shared -fPIC -o stubs/native/libiphlpapi.so stubs/native/iphlpapi.c
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <fcntl.h>
#include <unistd.h>
#include <sys/file.h>
#include <arpa/inet.h>
#include <net/if.h>
#include <ifaddrs.h>

typedef uint32_t DWORD;
typedef int BOOL;

#define NO_ERROR 0
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_DATA 232
#define ERROR_NOT_FOUND 1168
#define ERROR_NETWORK_UNREACHABLE 1231
#define ERROR_OBJECT_ALREADY_EXISTS 5010

#define MAXLEN_PHYSADDR 8
#define MAX_ROWS 512

typedef struct
{
    DWORD dwIndex;
    DWORD dwPhysAddrLen;
    unsigned char bPhysAddr[MAXLEN_PHYSADDR];
    DWORD dwAddr;
    DWORD dwType;
} MIB_IPNETROW;

typedef struct
{
    DWORD dwNumEntries;
    MIB_IPNETROW table[1];
} MIB_IPNETTABLE;

typedef struct
{
    DWORD dwForwardDest;
    DWORD dwForwardMask;
    DWORD dwForwardPolicy;
    DWORD dwForwardNextHop;
    DWORD dwForwardIfIndex;
    DWORD dwForwardType;
    DWORD dwForwardProto;
    DWORD dwForwardAge;
    DWORD dwForwardNextHopAS;
    DWORD dwForwardMetric1;
    DWORD dwForwardMetric2;
    DWORD dwForwardMetric3;
    DWORD dwForwardMetric4;
    DWORD dwForwardMetric5;
} MIB_IPFORWARDROW;

typedef struct
{
    DWORD dwNumEntries;
    MIB_IPFORWARDROW table[1];
} MIB_IPFORWARDTABLE;

static const char *mTypeNames[] = { "", "other", "invalid", "dynamic", "static" };

typedef struct
{
    int fd;
    int arpCount;
    MIB_IPNETROW arp[MAX_ROWS];
    int routeCount;
    MIB_IPFORWARDROW route[MAX_ROWS];
} Tables;

static void TablesPath(char *path, size_t size)
{
    const char *file = getenv("DRABERIA_IPHLPAPI_FILE");
    const char *tmp = getenv("TMPDIR");
    if (file != NULL && file[0] != '\0')
    {
        snprintf(path, size, "%s", file);
    }
    else
    {
        snprintf(path, size, "%s/draberia-iphlpapi.txt", (tmp != NULL && tmp[0] != '\0') ? tmp : "/tmp");
    }
}

static DWORD ParseAddr(const char *text)
{
    struct in_addr addr;
    if (inet_pton(AF_INET, text, &addr) != 1)
    {
        return 0;
    }
    return addr.s_addr;
}

static const char *FormatAddr(DWORD addr, char *buffer)
{
    struct in_addr in;
    in.s_addr = addr;
    return inet_ntop(AF_INET, &in, buffer, INET_ADDRSTRLEN);
}

/* Opens and locks the file and reads both tables; returns 0 when the file cannot be opened. */
static int OpenTables(Tables *tables)
{
    char path[4096];
    char line[512];
    FILE *file;
    int fd;

    TablesPath(path, sizeof(path));
    fd = open(path, O_RDWR | O_CREAT, 0666);
    if (fd < 0)
    {
        return 0;
    }
    flock(fd, LOCK_EX);
    tables->fd = fd;
    tables->arpCount = 0;
    tables->routeCount = 0;

    file = fdopen(dup(fd), "r");
    while (file != NULL && fgets(line, sizeof(line), file) != NULL)
    {
        char a[64], b[64], c[64], d[64];
        unsigned int index;
        if (sscanf(line, "arp %u %63s %63s %63s", &index, a, b, c) == 4 && tables->arpCount < MAX_ROWS)
        {
            MIB_IPNETROW *row = &tables->arp[tables->arpCount++];
            unsigned int byte;
            char *p = b;
            int type;
            memset(row, 0, sizeof(*row));
            row->dwIndex = index;
            row->dwAddr = ParseAddr(a);
            while (row->dwPhysAddrLen < MAXLEN_PHYSADDR && sscanf(p, "%2x", &byte) == 1)
            {
                row->bPhysAddr[row->dwPhysAddrLen++] = (unsigned char)byte;
                p += 2;
                if (*p != '-')
                {
                    break;
                }
                p++;
            }
            for (type = 1; type <= 4; type++)
            {
                if (strcmp(c, mTypeNames[type]) == 0)
                {
                    row->dwType = type;
                }
            }
        }
        else if (tables->routeCount < MAX_ROWS)
        {
            MIB_IPFORWARDROW r;
            if (sscanf(line, "route %63s %63s %u %63s %u %u %u %u %u %u %u %u %u %u", a, b, &r.dwForwardPolicy, d,
                       &r.dwForwardIfIndex, &r.dwForwardType, &r.dwForwardProto, &r.dwForwardAge,
                       &r.dwForwardNextHopAS, &r.dwForwardMetric1, &r.dwForwardMetric2, &r.dwForwardMetric3,
                       &r.dwForwardMetric4, &r.dwForwardMetric5) == 14)
            {
                r.dwForwardDest = ParseAddr(a);
                r.dwForwardMask = ParseAddr(b);
                r.dwForwardNextHop = ParseAddr(d);
                tables->route[tables->routeCount++] = r;
            }
        }
    }
    if (file != NULL)
    {
        fclose(file);
    }
    return 1;
}

/* Writes both tables back when save is set, then unlocks and closes the file. */
static void CloseTables(Tables *tables, int save)
{
    if (save)
    {
        FILE *file;
        int i;
        ftruncate(tables->fd, 0);
        lseek(tables->fd, 0, SEEK_SET);
        file = fdopen(dup(tables->fd), "w");
        for (i = 0; file != NULL && i < tables->arpCount; i++)
        {
            MIB_IPNETROW *row = &tables->arp[i];
            char addr[INET_ADDRSTRLEN];
            DWORD j;
            fprintf(file, "arp %u %s ", row->dwIndex, FormatAddr(row->dwAddr, addr));
            for (j = 0; j < row->dwPhysAddrLen; j++)
            {
                fprintf(file, j == 0 ? "%02x" : "-%02x", row->bPhysAddr[j]);
            }
            fprintf(file, " %s\n", (row->dwType >= 1 && row->dwType <= 4) ? mTypeNames[row->dwType] : "other");
        }
        for (i = 0; file != NULL && i < tables->routeCount; i++)
        {
            MIB_IPFORWARDROW *r = &tables->route[i];
            char dest[INET_ADDRSTRLEN], mask[INET_ADDRSTRLEN], hop[INET_ADDRSTRLEN];
            fprintf(file, "route %s %s %u %s %u %u %u %u %u %u %u %u %u %u\n", FormatAddr(r->dwForwardDest, dest),
                    FormatAddr(r->dwForwardMask, mask), r->dwForwardPolicy, FormatAddr(r->dwForwardNextHop, hop),
                    r->dwForwardIfIndex, r->dwForwardType, r->dwForwardProto, r->dwForwardAge,
                    r->dwForwardNextHopAS, r->dwForwardMetric1, r->dwForwardMetric2, r->dwForwardMetric3,
                    r->dwForwardMetric4, r->dwForwardMetric5);
        }
        if (file != NULL)
        {
            fclose(file);
        }
    }
    flock(tables->fd, LOCK_UN);
    close(tables->fd);
}

static int CompareArp(const void *left, const void *right)
{
    uint32_t l = ntohl(((const MIB_IPNETROW *)left)->dwAddr);
    uint32_t r = ntohl(((const MIB_IPNETROW *)right)->dwAddr);
    return (l > r) - (l < r);
}

static int CompareRoute(const void *left, const void *right)
{
    uint32_t l = ntohl(((const MIB_IPFORWARDROW *)left)->dwForwardDest);
    uint32_t r = ntohl(((const MIB_IPFORWARDROW *)right)->dwForwardDest);
    return (l > r) - (l < r);
}

/* Answers a Get...Table call from rows read from the file: the row count, then the rows (sorted when
   bOrder is set), or the size needed when the caller's buffer is missing or too small. */
static DWORD CopyTable(DWORD *pTable, DWORD *pdwSize, void *rows, int count, size_t rowSize, BOOL bOrder,
                       int (*compare)(const void *, const void *))
{
    DWORD needed;

    if (count == 0)
    {
        return ERROR_NO_DATA;
    }
    needed = sizeof(DWORD) + count * rowSize;
    if (pTable == NULL || *pdwSize < needed)
    {
        *pdwSize = needed;
        return ERROR_INSUFFICIENT_BUFFER;
    }
    if (bOrder)
    {
        qsort(rows, count, rowSize, compare);
    }
    pTable[0] = count;
    memcpy(pTable + 1, rows, count * rowSize);
    return NO_ERROR;
}

DWORD GetIpNetTable(MIB_IPNETTABLE *pIpNetTable, DWORD *pdwSize, BOOL bOrder)
{
    Tables tables;

    if (pdwSize == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if (!OpenTables(&tables))
    {
        return ERROR_ACCESS_DENIED;
    }
    CloseTables(&tables, 0);
    return CopyTable((DWORD *)pIpNetTable, pdwSize, tables.arp, tables.arpCount, sizeof(MIB_IPNETROW), bOrder, CompareArp);
}

/* Adds the row; a row for the same interface and address is replaced. */
DWORD CreateIpNetEntry(MIB_IPNETROW *pArpEntry)
{
    Tables tables;
    char name[IF_NAMESIZE];
    int i;

    if (pArpEntry == NULL || pArpEntry->dwPhysAddrLen > MAXLEN_PHYSADDR || pArpEntry->dwType < 1 ||
        pArpEntry->dwType > 4 || if_indextoname(pArpEntry->dwIndex, name) == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if (!OpenTables(&tables))
    {
        return ERROR_ACCESS_DENIED;
    }
    for (i = 0; i < tables.arpCount; i++)
    {
        if (tables.arp[i].dwIndex == pArpEntry->dwIndex && tables.arp[i].dwAddr == pArpEntry->dwAddr)
        {
            break;
        }
    }
    if (i == MAX_ROWS)
    {
        CloseTables(&tables, 0);
        return ERROR_INSUFFICIENT_BUFFER;
    }
    tables.arp[i] = *pArpEntry;
    if (i == tables.arpCount)
    {
        tables.arpCount++;
    }
    CloseTables(&tables, 1);
    return NO_ERROR;
}

/* The interface whose own subnet holds the address (longest mask first), else the interface of
   the best matching row of the route table in the file. */
DWORD GetBestInterface(DWORD dwDestAddr, DWORD *pdwBestIfIndex)
{
    Tables tables;
    struct ifaddrs *list, *entry;
    uint32_t dest = ntohl(dwDestAddr);
    uint32_t bestMask = 0;
    int found = 0;
    int i;

    if (pdwBestIfIndex == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if (getifaddrs(&list) == 0)
    {
        for (entry = list; entry != NULL; entry = entry->ifa_next)
        {
            if (entry->ifa_addr != NULL && entry->ifa_netmask != NULL && entry->ifa_addr->sa_family == AF_INET)
            {
                uint32_t addr = ntohl(((struct sockaddr_in *)entry->ifa_addr)->sin_addr.s_addr);
                uint32_t mask = ntohl(((struct sockaddr_in *)entry->ifa_netmask)->sin_addr.s_addr);
                if ((addr & mask) == (dest & mask) && (!found || mask > bestMask))
                {
                    *pdwBestIfIndex = if_nametoindex(entry->ifa_name);
                    bestMask = mask;
                    found = 1;
                }
            }
        }
        freeifaddrs(list);
    }
    if (found)
    {
        return NO_ERROR;
    }
    if (!OpenTables(&tables))
    {
        return ERROR_ACCESS_DENIED;
    }
    CloseTables(&tables, 0);
    for (i = 0; i < tables.routeCount; i++)
    {
        uint32_t mask = ntohl(tables.route[i].dwForwardMask);
        if ((ntohl(tables.route[i].dwForwardDest) & mask) == (dest & mask) && (!found || mask > bestMask))
        {
            *pdwBestIfIndex = tables.route[i].dwForwardIfIndex;
            bestMask = mask;
            found = 1;
        }
    }
    return found ? NO_ERROR : ERROR_NETWORK_UNREACHABLE;
}

DWORD GetIpForwardTable(MIB_IPFORWARDTABLE *pIpForwardTable, DWORD *pdwSize, BOOL bOrder)
{
    Tables tables;

    if (pdwSize == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if (!OpenTables(&tables))
    {
        return ERROR_ACCESS_DENIED;
    }
    CloseTables(&tables, 0);
    return CopyTable((DWORD *)pIpForwardTable, pdwSize, tables.route, tables.routeCount, sizeof(MIB_IPFORWARDROW), bOrder,
                     CompareRoute);
}

/* A route is the same route when destination, mask, next hop and interface match. */
static int FindRoute(Tables *tables, const MIB_IPFORWARDROW *pRoute)
{
    int i;
    for (i = 0; i < tables->routeCount; i++)
    {
        if (tables->route[i].dwForwardDest == pRoute->dwForwardDest &&
            tables->route[i].dwForwardMask == pRoute->dwForwardMask &&
            tables->route[i].dwForwardNextHop == pRoute->dwForwardNextHop &&
            tables->route[i].dwForwardIfIndex == pRoute->dwForwardIfIndex)
        {
            return i;
        }
    }
    return -1;
}

DWORD CreateIpForwardEntry(MIB_IPFORWARDROW *pRoute)
{
    Tables tables;
    char name[IF_NAMESIZE];

    if (pRoute == NULL || if_indextoname(pRoute->dwForwardIfIndex, name) == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if (!OpenTables(&tables))
    {
        return ERROR_ACCESS_DENIED;
    }
    if (FindRoute(&tables, pRoute) >= 0)
    {
        CloseTables(&tables, 0);
        return ERROR_OBJECT_ALREADY_EXISTS;
    }
    if (tables.routeCount == MAX_ROWS)
    {
        CloseTables(&tables, 0);
        return ERROR_INSUFFICIENT_BUFFER;
    }
    tables.route[tables.routeCount++] = *pRoute;
    CloseTables(&tables, 1);
    return NO_ERROR;
}

DWORD DeleteIpForwardEntry(MIB_IPFORWARDROW *pRoute)
{
    Tables tables;
    int i;

    if (pRoute == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if (!OpenTables(&tables))
    {
        return ERROR_ACCESS_DENIED;
    }
    i = FindRoute(&tables, pRoute);
    if (i < 0)
    {
        CloseTables(&tables, 0);
        return ERROR_NOT_FOUND;
    }
    memmove(&tables.route[i], &tables.route[i + 1], (tables.routeCount - i - 1) * sizeof(MIB_IPFORWARDROW));
    tables.routeCount--;
    CloseTables(&tables, 1);
    return NO_ERROR;
}
