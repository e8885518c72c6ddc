/* Stand-in for ws2_32's bind and listen with Windows' signatures (SOCKET handle, Windows sockaddr
 * bytes, int length), apart from win32.c because the POSIX headers declare these names too. */
#include <stdint.h>

int stub_bind(uintptr_t s, const unsigned char *name, int namelen);
int stub_listen(uintptr_t s, int backlog);

int bind(uintptr_t s, const unsigned char *name, int namelen)
{
	return stub_bind(s, name, namelen);
}

int listen(uintptr_t s, int backlog)
{
	return stub_listen(s, backlog);
}
