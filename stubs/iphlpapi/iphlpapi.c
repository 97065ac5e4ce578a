/* Stand-in for the Windows iphlpapi.dll: SendARP, answered from this machine's ARP table
 * (/proc/net/arp, or the file of the same form named by the environment variable
 * IPHLPAPI_ARP_TABLE). Built by 003's project as libiphlpapi.so. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <arpa/inet.h>

#define NO_ERROR 0
#define ERROR_BAD_NET_NAME 67
#define ERROR_INVALID_PARAMETER 87
#define ERROR_BUFFER_OVERFLOW 111
#define ATF_COM 0x2 /* the entry is complete: its hardware address is known */

/* DestIP and SrcIP are IPv4 addresses in network byte order; SrcIP is not used. */
int SendARP(unsigned int destIP, unsigned int srcIP, unsigned char *pMacAddr, unsigned int *phyAddrLen)
{
	const char *path = getenv("IPHLPAPI_ARP_TABLE");
	struct in_addr dest;
	char line[256], ip[64], hw[64], wanted[INET_ADDRSTRLEN];
	unsigned int type, flags, mac[6];
	FILE *table;
	int i;

	(void)srcIP;
	if (pMacAddr == NULL || phyAddrLen == NULL)
		return ERROR_INVALID_PARAMETER;
	if (*phyAddrLen < 6)
		return ERROR_BUFFER_OVERFLOW;

	dest.s_addr = destIP;
	inet_ntop(AF_INET, &dest, wanted, sizeof wanted);

	table = fopen(path != NULL ? path : "/proc/net/arp", "r");
	if (table == NULL)
		return ERROR_BAD_NET_NAME;
	/* The first line is the heading: IP address, HW type, Flags, HW address, Mask, Device. */
	while (fgets(line, sizeof line, table) != NULL)
	{
		if (sscanf(line, "%63s %x %x %63s", ip, &type, &flags, hw) == 4
			&& strcmp(ip, wanted) == 0 && (flags & ATF_COM)
			&& sscanf(hw, "%x:%x:%x:%x:%x:%x", &mac[0], &mac[1], &mac[2], &mac[3], &mac[4], &mac[5]) == 6)
		{
			for (i = 0; i < 6; i++)
				pMacAddr[i] = (unsigned char)mac[i];
			*phyAddrLen = 6;
			fclose(table);
			return NO_ERROR;
		}
	}
	fclose(table);
	return ERROR_BAD_NET_NAME;
}
