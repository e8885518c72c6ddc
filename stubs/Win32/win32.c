/* Stand-in for the kernel32 and ws2_32 entry points that Quavono.Framework.WinApi and the
 * PerfMon classes declare, for Mono on Linux (mapped by <dllmap> in each assembly's .dll.config).
 *
 * A socket handle is its POSIX file descriptor (non-blocking), a completion port a pointer to a
 * queue guarded by a mutex and counted by a semaphore. An overlapped call (WSARecv, WSASend, AcceptEx,
 * ConnectEx, DisconnectEx) queues its work on the socket (reads and writes each in call order),
 * tries it at once, and returns failure with last error 997 (ERROR_IO_PENDING); one thread polls
 * the sockets for the rest. A finished operation writes its status (0 or a Winsock error) into the
 * OVERLAPPED's Internal and its byte count into InternalHigh, and posts the OVERLAPPED to the port
 * the socket was registered with. Errors are left in errno, which Mono reads for SetLastError, and
 * kept for WSAGetLastError.
 * Windows sockaddr bytes (SocketAddress.Serialize: 16-bit family 2 = IPv4, 23 = IPv6, then port and
 * address as POSIX lays them out) are translated to and from POSIX. bind and listen keep Windows'
 * signatures in ws2_32.c.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <semaphore.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <netinet/in.h>
#include <sys/socket.h>
#include <sys/syscall.h>
#include <sys/uio.h>

#define ERROR_INVALID_HANDLE 6
#define WAIT_IO_COMPLETION 192
#define WAIT_TIMEOUT 258
#define ERROR_OPERATION_ABORTED 995
#define ERROR_IO_INCOMPLETE 996
#define ERROR_IO_PENDING 997
#define STATUS_PENDING 0x103
#define WSAEINVAL 10022
#define WSAENOTSOCK 10038
#define INFINITE 0xFFFFFFFFu
#define SIO_GET_EXTENSION_FUNCTION_POINTER 0xC8000006u

int QueryPerformanceCounter(int64_t *value)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	*value = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
	return 1;
}
int QueryPerformanceFrequency(int64_t *value)
{
	*value = 1000000000;
	return 1;
}

typedef struct { volatile uintptr_t Internal, InternalHigh; uint32_t Offset, OffsetHigh; void *hEvent; } OVERLAPPED;
typedef struct { uint32_t len; char *buf; } WSABUF;

struct packet { uint32_t bytes; uintptr_t key; OVERLAPPED *ov; struct packet *next; };
/* The semaphore counts the packets; unlike a condition variable, a signal interrupts its wait. */
struct port { pthread_mutex_t m; sem_t count; struct packet *head, *tail; };

enum { OP_RECV, OP_ACCEPT, OP_SEND, OP_CONNECT, OP_DISCONNECT };
struct op {
	int kind, started, acceptfd, rdl, lal, ral;
	OVERLAPPED *ov;
	struct iovec *iov;
	int niov;
	size_t done;
	unsigned char *buf;
	struct sockaddr_storage addr;
	socklen_t addrlen;
	struct op *next;
};
/* in: receives and accepts; out: sends, connects and disconnects; each served in call order. */
struct sock { int fd; struct port *port; uintptr_t key; struct op *in, *out; };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct sock **socks;
static int nsocks;
static int wake[2];
static pthread_once_t poller_once = PTHREAD_ONCE_INIT;

/* The last error: errno for Mono's SetLastError, and a copy that WSAGetLastError returns (Mono
 * keeps no last error for calls through delegates, such as the extension functions). */
static __thread int last_error;

static void fail(int error)
{
	last_error = errno = error;
}

static int wsa_error(int e)
{
	switch (e) {
	case EACCES: return 10013;
	case EMFILE: return 10024;
	case EAGAIN: return 10035;
	case EALREADY: return 10037;
	case ENOTSOCK: case EBADF: return WSAENOTSOCK;
	case EAFNOSUPPORT: return 10047;
	case EADDRINUSE: return 10048;
	case EADDRNOTAVAIL: return 10049;
	case ENETUNREACH: return 10051;
	case ECONNABORTED: return 10053;
	case ECONNRESET: case EPIPE: return 10054;
	case ENOBUFS: return 10055;
	case EISCONN: return 10056;
	case ENOTCONN: return 10057;
	case ETIMEDOUT: return 10060;
	case ECONNREFUSED: return 10061;
	case EHOSTUNREACH: return 10065;
	default: return WSAEINVAL;
	}
}

static socklen_t to_posix(const unsigned char *win, int len, struct sockaddr_storage *sa)
{
	int family = len >= 2 ? win[0] | win[1] << 8 : 0;
	socklen_t n = family == 2 ? sizeof(struct sockaddr_in) : family == 23 ? sizeof(struct sockaddr_in6) : 0;
	memset(sa, 0, sizeof *sa);
	memcpy(sa, win, len < (int)n ? len : (int)n);
	sa->ss_family = family == 2 ? AF_INET : AF_INET6;
	return n;
}

/* An address in the AcceptEx buffer: its length (4 bytes), then the Windows sockaddr. */
static void put_addr(unsigned char *dst, int room, struct sockaddr_storage *sa)
{
	int32_t n = sa->ss_family == AF_INET6 ? sizeof(struct sockaddr_in6) : sizeof(struct sockaddr_in);
	if (room < 4 + n)
		n = 0;
	memcpy(dst, &n, 4);
	memcpy(dst + 4, sa, n);
	if (n)
		dst[4] = sa->ss_family == AF_INET6 ? 23 : 2, dst[5] = 0;
}

static void get_addr(unsigned char *src, int room, unsigned char **addr, int *len)
{
	int32_t n;
	memcpy(&n, src, 4);
	*addr = src + 4;
	*len = n < 0 || n > room - 4 ? 0 : n;
}

static struct sock *sock_of(uintptr_t handle)
{
	return handle < (uintptr_t)nsocks ? socks[handle] : NULL;
}

static struct port *new_port(void)
{
	struct port *p = calloc(1, sizeof *p);
	pthread_mutex_init(&p->m, NULL);
	sem_init(&p->count, 0, 0);
	return p;
}

static void post(struct port *p, uint32_t bytes, uintptr_t key, OVERLAPPED *ov)
{
	struct packet *k = malloc(sizeof *k);
	k->bytes = bytes, k->key = key, k->ov = ov, k->next = NULL;
	pthread_mutex_lock(&p->m);
	if (p->tail)
		p->tail->next = k;
	else
		p->head = k;
	p->tail = k;
	pthread_mutex_unlock(&p->m);
	sem_post(&p->count);
}

/* Ends the first operation of one of the socket's queues; always returns 1. */
static int finish(struct sock *s, struct op *o, uintptr_t status, size_t bytes)
{
	struct op **queue = o->kind < OP_SEND ? &s->in : &s->out;
	*queue = o->next;
	o->ov->InternalHigh = bytes;
	o->ov->Internal = status;
	if (s->port)
		post(s->port, (uint32_t)bytes, s->key, o->ov);
	free(o->iov);
	free(o);
	return 1;
}

/* Tries the operation on the non-blocking socket: 1 when it ended, 0 when it must wait. */
static int try_op(struct sock *s, struct op *o)
{
	struct msghdr m = { 0 };
	ssize_t n;
	switch (o->kind) {
	case OP_RECV:
		m.msg_iov = o->iov, m.msg_iovlen = o->niov;
		n = recvmsg(s->fd, &m, MSG_DONTWAIT);
		if (n >= 0)
			return finish(s, o, 0, n);
		break;
	case OP_SEND:
		while (o->started < o->niov && o->iov[o->started].iov_len == 0)
			o->started++;
		if (o->started == o->niov)
			return finish(s, o, 0, o->done);
		m.msg_iov = o->iov + o->started, m.msg_iovlen = o->niov - o->started;
		n = sendmsg(s->fd, &m, MSG_DONTWAIT | MSG_NOSIGNAL);
		if (n < 0)
			break;
		for (o->done += n; n > 0;) {
			struct iovec *v = o->iov + o->started;
			size_t step = (size_t)n < v->iov_len ? (size_t)n : v->iov_len;
			v->iov_base = (char *)v->iov_base + step, v->iov_len -= step, n -= step;
			if (v->iov_len == 0)
				o->started++;
		}
		return try_op(s, o);
	case OP_ACCEPT: {
		struct sockaddr_storage local, remote;
		socklen_t ll = sizeof local, rl = sizeof remote;
		struct sock *a = sock_of(o->acceptfd);
		int fd = accept4(s->fd, (struct sockaddr *)&remote, &rl, SOCK_NONBLOCK | SOCK_CLOEXEC);
		if (fd < 0) {
			if (errno == ECONNABORTED)
				return 0;
			break;
		}
		/* The connection takes over the descriptor of the socket the caller made for it. */
		if (!a || dup3(fd, a->fd, O_CLOEXEC) < 0) {
			close(fd);
			errno = ENOTSOCK;
			break;
		}
		close(fd);
		getsockname(a->fd, (struct sockaddr *)&local, &ll);
		put_addr(o->buf + o->rdl, o->lal, &local);
		put_addr(o->buf + o->rdl + o->lal, o->ral, &remote);
		return finish(s, o, 0, 0);
	}
	case OP_CONNECT:
		/* Asked again, connect tells whether the connection is made (EISCONN), pending or failed. */
		if (connect(s->fd, (struct sockaddr *)&o->addr, o->addrlen) == 0 || (o->started && errno == EISCONN))
			return finish(s, o, 0, 0);
		o->started = 1;
		if (errno == EINPROGRESS)
			return 0;
		break;
	case OP_DISCONNECT:
		shutdown(s->fd, SHUT_RDWR);
		return finish(s, o, 0, 0);
	}
	if (errno == EAGAIN || errno == EWOULDBLOCK || errno == EINTR || errno == EALREADY)
		return 0;
	return finish(s, o, wsa_error(errno), o->done);
}

static void run(struct sock *s)
{
	while (s->in && try_op(s, s->in))
		;
	while (s->out && try_op(s, s->out))
		;
}

static void *poller(void *arg)
{
	struct pollfd *fds = NULL;
	char drain[64];
	for (;;) {
		int n = 1, i;
		pthread_mutex_lock(&lock);
		fds = realloc(fds, (nsocks + 1) * sizeof *fds);
		fds[0].fd = wake[0], fds[0].events = POLLIN;
		for (i = 0; i < nsocks; i++)
			if (socks[i] && (socks[i]->in || socks[i]->out)) {
				fds[n].fd = i;
				fds[n++].events = (socks[i]->in ? POLLIN : 0) | (socks[i]->out ? POLLOUT : 0);
			}
		pthread_mutex_unlock(&lock);
		poll(fds, n, -1);
		while (read(wake[0], drain, sizeof drain) > 0)
			;
		pthread_mutex_lock(&lock);
		for (i = 1; i < n; i++)
			if (fds[i].revents && sock_of(fds[i].fd))
				run(sock_of(fds[i].fd));
		pthread_mutex_unlock(&lock);
	}
	return arg;
}

static void start_poller(void)
{
	pthread_t thread;
	pipe2(wake, O_NONBLOCK | O_CLOEXEC);
	pthread_create(&thread, NULL, poller, NULL);
	pthread_detach(thread);
}

/* Queues an overlapped operation, tries it, and reports it pending. */
static int enqueue(uintptr_t handle, struct op *o)
{
	struct sock *s;
	struct op **queue;
	pthread_once(&poller_once, start_poller);
	pthread_mutex_lock(&lock);
	if (!(s = sock_of(handle))) {
		pthread_mutex_unlock(&lock);
		free(o->iov);
		free(o);
		fail(WSAENOTSOCK);
		return -1;
	}
	o->ov->Internal = STATUS_PENDING;
	o->ov->InternalHigh = 0;
	for (queue = o->kind < OP_SEND ? &s->in : &s->out; *queue; queue = &(*queue)->next)
		;
	*queue = o;
	run(s);
	(void)!write(wake[1], "", 1);
	pthread_mutex_unlock(&lock);
	fail(ERROR_IO_PENDING);
	return -1;
}

static struct op *new_op(int kind, OVERLAPPED *ov)
{
	struct op *o = calloc(1, sizeof *o);
	o->kind = kind;
	o->ov = ov;
	return o;
}

static struct op *buffers_op(int kind, WSABUF *buffers, uint32_t count, OVERLAPPED *ov)
{
	struct op *o = new_op(kind, ov);
	uint32_t i;
	o->iov = calloc(count ? count : 1, sizeof *o->iov);
	o->niov = count;
	for (i = 0; i < count; i++)
		o->iov[i].iov_base = buffers[i].buf, o->iov[i].iov_len = buffers[i].len;
	return o;
}

void *CreateIoCompletionPort(uintptr_t file, void *existing, uintptr_t key, uint32_t threads)
{
	struct port *p = existing ? existing : new_port();
	struct sock *s;
	if (file == (uintptr_t)-1)
		return p;
	pthread_mutex_lock(&lock);
	if ((s = sock_of(file)))
		s->port = p, s->key = key;
	pthread_mutex_unlock(&lock);
	if (!s)
		fail(ERROR_INVALID_HANDLE);
	return s ? p : NULL;
}

int GetQueuedCompletionStatus(void *port, uint32_t *bytes, uintptr_t *key, OVERLAPPED **ov, uint32_t ms)
{
	struct port *p = port;
	struct packet *k;
	struct timespec until;
	clock_gettime(CLOCK_MONOTONIC, &until);
	until.tv_sec += ms / 1000;
	until.tv_nsec += (long)(ms % 1000) * 1000000;
	if (until.tv_nsec >= 1000000000)
		until.tv_sec++, until.tv_nsec -= 1000000000;
	/* Interrupted by a signal (as Mono does to stop a thread), the wait ends like an alertable one. */
	if ((ms == INFINITE ? sem_wait(&p->count) : sem_clockwait(&p->count, CLOCK_MONOTONIC, &until)) != 0) {
		*ov = NULL;
		fail(errno == ETIMEDOUT ? WAIT_TIMEOUT : WAIT_IO_COMPLETION);
		return 0;
	}
	pthread_mutex_lock(&p->m);
	k = p->head;
	if (!(p->head = k->next))
		p->tail = NULL;
	pthread_mutex_unlock(&p->m);
	*bytes = k->bytes, *key = k->key, *ov = k->ov;
	free(k);
	if (*ov && (*ov)->Internal) {
		fail((int)(*ov)->Internal);
		return 0;
	}
	return 1;
}

int PostQueuedCompletionStatus(void *port, uint32_t bytes, uintptr_t key, OVERLAPPED *ov)
{
	post(port, bytes, key, ov);
	return 1;
}

/* Closes a socket; its pending operations end with ERROR_OPERATION_ABORTED. */
int CloseHandle(uintptr_t handle)
{
	struct sock *s;
	pthread_mutex_lock(&lock);
	if ((s = sock_of(handle))) {
		while (s->in)
			finish(s, s->in, ERROR_OPERATION_ABORTED, 0);
		while (s->out)
			finish(s, s->out, ERROR_OPERATION_ABORTED, 0);
		socks[handle] = NULL;
		close(s->fd);
		free(s);
	}
	pthread_mutex_unlock(&lock);
	if (!s)
		fail(ERROR_INVALID_HANDLE);
	return s != NULL;
}

static struct op **find_op(struct op **queue, OVERLAPPED *ov)
{
	while (*queue && (*queue)->ov != ov)
		queue = &(*queue)->next;
	return *queue ? queue : NULL;
}

/* Ends the socket's pending operation of that OVERLAPPED with ERROR_OPERATION_ABORTED; fails with
 * ERROR_NOT_FOUND (1168) when there is none. */
int CancelIoEx(uintptr_t handle, OVERLAPPED *ov)
{
	struct sock *s;
	struct op **queue = NULL, **at = NULL, *o;
	pthread_mutex_lock(&lock);
	if ((s = sock_of(handle)) && !(at = find_op(queue = &s->in, ov)))
		at = find_op(queue = &s->out, ov);
	if (at) {
		/* finish ends the first operation of a queue */
		o = *at;
		*at = o->next;
		o->next = *queue;
		*queue = o;
		finish(s, o, ERROR_OPERATION_ABORTED, o->done);
	}
	pthread_mutex_unlock(&lock);
	if (!at)
		fail(1168);
	return at != NULL;
}

int WSAGetLastError(void)
{
	return last_error;
}

void WSASetLastError(int error)
{
	fail(error);
}

int WSAStartup(uint16_t version, void *data)
{
	return 0;
}

uintptr_t WSASocketW(int family, int type, int protocol, void *info, uint32_t group, uint32_t flags)
{
	int fd = socket(family == 23 ? AF_INET6 : family, type | SOCK_NONBLOCK | SOCK_CLOEXEC, protocol), one = 1;
	if (fd < 0) {
		fail(wsa_error(errno));
		return (uintptr_t)-1;
	}
	/* Windows binds a listening port again while old connections on it wait (TIME_WAIT). */
	setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
	pthread_mutex_lock(&lock);
	if (fd >= nsocks) {
		int size = fd + 64;
		socks = realloc(socks, size * sizeof *socks);
		memset(socks + nsocks, 0, (size - nsocks) * sizeof *socks);
		nsocks = size;
	}
	socks[fd] = calloc(1, sizeof **socks);
	socks[fd]->fd = fd;
	pthread_mutex_unlock(&lock);
	return fd;
}

/* The POSIX work behind bind and listen (ws2_32.c), called by number: the library's own
 * exports carry those names. */
int stub_bind(uintptr_t s, const unsigned char *name, int namelen)
{
	struct sockaddr_storage sa;
	socklen_t n = to_posix(name, namelen, &sa);
	if (n && syscall(SYS_bind, (int)s, &sa, n) == 0)
		return 0;
	fail(n ? wsa_error(errno) : WSAEINVAL);
	return -1;
}

int stub_listen(uintptr_t s, int backlog)
{
	if (syscall(SYS_listen, (int)s, backlog) == 0)
		return 0;
	fail(wsa_error(errno));
	return -1;
}

int WSARecv(uintptr_t s, WSABUF *buffers, uint32_t count, uint32_t *received, uint32_t *flags, OVERLAPPED *ov, void *routine)
{
	return enqueue(s, buffers_op(OP_RECV, buffers, count, ov));
}

int WSASend(uintptr_t s, WSABUF *buffers, uint32_t count, uint32_t *sent, uint32_t flags, OVERLAPPED *ov, void *routine)
{
	return enqueue(s, buffers_op(OP_SEND, buffers, count, ov));
}

int WSAGetOverlappedResult(uintptr_t s, OVERLAPPED *ov, uint32_t *transferred, int wait, uint32_t *flags)
{
	while (ov->Internal == STATUS_PENDING) {
		if (!wait) {
			fail(ERROR_IO_INCOMPLETE);
			return 0;
		}
		usleep(1000);
	}
	*transferred = (uint32_t)ov->InternalHigh;
	*flags = 0;
	if (ov->Internal) {
		fail((int)ov->Internal);
		return 0;
	}
	return 1;
}

/* Mswsock's extension functions, handed out by WSAIoctl. */
static int AcceptEx(uintptr_t listener, uintptr_t accepted, unsigned char *buffer, uint32_t rdl, uint32_t lal, uint32_t ral, uint32_t *received, OVERLAPPED *ov)
{
	struct op *o = new_op(OP_ACCEPT, ov);
	o->acceptfd = (int)accepted, o->buf = buffer, o->rdl = rdl, o->lal = lal, o->ral = ral;
	return enqueue(listener, o) == 0;
}

static void GetAcceptExSockaddrs(unsigned char *buffer, uint32_t rdl, uint32_t lal, uint32_t ral, unsigned char **local, int *llen, unsigned char **remote, int *rlen)
{
	get_addr(buffer + rdl, lal, local, llen);
	get_addr(buffer + rdl + lal, ral, remote, rlen);
}

static int ConnectEx(uintptr_t s, const unsigned char *name, int namelen, void *send, uint32_t sendlen, uint32_t *sent, OVERLAPPED *ov)
{
	struct op *o = new_op(OP_CONNECT, ov);
	if (!(o->addrlen = to_posix(name, namelen, &o->addr))) {
		free(o);
		fail(WSAEINVAL);
		return 0;
	}
	return enqueue(s, o) == 0;
}

static int DisconnectEx(uintptr_t s, OVERLAPPED *ov, uint32_t flags, uint32_t reserved)
{
	return enqueue(s, new_op(OP_DISCONNECT, ov)) == 0;
}

static const struct { unsigned char guid[16]; void *function; } extensions[] = {
	{ { 0xf1, 0x7d, 0x36, 0xb5, 0xac, 0xcb, 0xcf, 0x11, 0x95, 0xca, 0x00, 0x80, 0x5f, 0x48, 0xa1, 0x92 }, AcceptEx },
	{ { 0xf2, 0x7d, 0x36, 0xb5, 0xac, 0xcb, 0xcf, 0x11, 0x95, 0xca, 0x00, 0x80, 0x5f, 0x48, 0xa1, 0x92 }, GetAcceptExSockaddrs },
	{ { 0xb9, 0x07, 0xa2, 0x25, 0xf3, 0xdd, 0x60, 0x46, 0x8e, 0xe9, 0x76, 0xe5, 0x8c, 0x74, 0x06, 0x3e }, ConnectEx },
	{ { 0x11, 0x2e, 0xda, 0x7f, 0x30, 0x86, 0x6f, 0x43, 0xa0, 0x31, 0xf5, 0x36, 0xa6, 0xee, 0xc1, 0x57 }, DisconnectEx },
};

int WSAIoctl(uintptr_t s, uint32_t code, void *in, uint32_t inlen, void *out, uint32_t outlen, uint32_t *returned, OVERLAPPED *ov, void *routine)
{
	size_t i;
	for (i = 0; code == SIO_GET_EXTENSION_FUNCTION_POINTER && inlen >= 16 && outlen >= sizeof(void *) && i < sizeof extensions / sizeof *extensions; i++)
		if (memcmp(in, extensions[i].guid, 16) == 0) {
			memcpy(out, &extensions[i].function, sizeof(void *));
			*returned = sizeof(void *);
			return 0;
		}
	fail(WSAEINVAL);
	return -1;
}
