/* Stand-in for Windows' wininet.dll, built into libwininet.so beside Galralia.exe: the two calls that RunMainClass makes. */
#include <ifaddrs.h>
#include <net/if.h>
#include <unistd.h>

#define INTERNET_CONNECTION_LAN 0x02

/* Online while a network interface other than loopback is up and running. */
int InternetGetConnectedState(int *description, int reserved)
{
	struct ifaddrs *all, *i;
	int connected = 0;

	*description = 0;
	if (getifaddrs(&all) != 0)
		return 0;
	for (i = all; i != NULL; i = i->ifa_next)
		if ((i->ifa_flags & (IFF_UP | IFF_RUNNING)) == (IFF_UP | IFF_RUNNING) && !(i->ifa_flags & IFF_LOOPBACK))
			connected = 1;
	freeifaddrs(all);
	if (connected)
		*description = INTERNET_CONNECTION_LAN;
	return connected;
}

/* The stand-in server is a folder (serverUrl): a program's URL can be reached while its file can be read. */
int InternetCheckConnection(const char *url, int flags, int reserved)
{
	return access(url, R_OK) == 0;
}
