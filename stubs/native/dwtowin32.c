/*
 * Stand-in for the Windows system DLLs (kernel32, user32, gdi32, hhctrl.ocx) that the plug-in and
 * the file monitor stand-in call through DllImport; Mono's dllmap points those DLL names here.
 * Named events are POSIX named semaphores (a flock on a companion file keeps the Windows lifetime:
 * the object lives while some process holds a handle), named pipes are Unix domain sockets
 * (message mode: SOCK_SEQPACKET), failures leave the Win32 error code in errno (Mono's
 * SetLastError reads errno), and an HBITMAP is Mono's GpBitmap (Bitmap.GetHbitmap), handled by
 * libgdiplus.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <semaphore.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/un.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define INVALID_HANDLE ((void *)(intptr_t)-1)
#define MAGIC 0x44575448u

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_BROKEN_PIPE 109
#define ERROR_ALREADY_EXISTS 183
#define ERROR_PIPE_BUSY 231
#define ERROR_NO_DATA 232
#define ERROR_PIPE_CONNECTED 535
#define ERROR_PIPE_LISTENING 536

enum kind { K_EVENT = 1, K_PIPE_SERVER, K_PIPE_CLIENT };

typedef struct handle {
	uint32_t magic;
	int kind;
	struct handle *next;
	/* event */
	sem_t *sem;
	int manual, lockfd, created;
	char semname[256];
	/* pipe */
	int lfd, fd;
	char path[sizeof(((struct sockaddr_un *)0)->sun_path)];
} handle;

static handle *handles;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int fail(int code)
{
	errno = code;
	return 0;
}

static handle *new_handle(int kind)
{
	handle *h = calloc(1, sizeof(handle));
	h->magic = MAGIC;
	h->kind = kind;
	h->lfd = h->fd = h->lockfd = -1;
	pthread_mutex_lock(&lock);
	h->next = handles;
	handles = h;
	pthread_mutex_unlock(&lock);
	return h;
}

/* The handle only if this library made it (so a foreign pointer is never read). */
static handle *find(void *p, int kind)
{
	handle *h;
	pthread_mutex_lock(&lock);
	for (h = handles; h != NULL && h != p; h = h->next)
		;
	pthread_mutex_unlock(&lock);
	return h != NULL && (kind == 0 || h->kind == kind) ? h : NULL;
}

static void unlink_handle(handle *h)
{
	handle **pp;
	pthread_mutex_lock(&lock);
	for (pp = &handles; *pp != NULL; pp = &(*pp)->next) {
		if (*pp == h) {
			*pp = h->next;
			break;
		}
	}
	pthread_mutex_unlock(&lock);
	h->magic = 0;
	free(h);
}

/* UTF-16 (Mono's CharSet.Unicode) to UTF-8, with path and name separators made safe. */
static void utf8(const uint16_t *w, char *out, size_t size, int flatten)
{
	size_t n = 0;
	for (; w != NULL && *w != 0 && n + 5 < size; w++) {
		uint32_t c = *w;
		if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*++w - 0xDC00);
		if (flatten && (c == '\\' || c == '/'))
			c = '_';
		if (c < 0x80) {
			out[n++] = (char)c;
		} else if (c < 0x800) {
			out[n++] = (char)(0xC0 | c >> 6);
			out[n++] = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			out[n++] = (char)(0xE0 | c >> 12);
			out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
			out[n++] = (char)(0x80 | (c & 0x3F));
		} else {
			out[n++] = (char)(0xF0 | c >> 18);
			out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
			out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
			out[n++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[n] = 0;
}

/* ---------------------------------------------------------------- named events */

static void *open_event(const uint16_t *name, int create, int manual, int initial)
{
	char flat[200], lockpath[300];
	handle *h;
	int fd, fresh;
	if (name == NULL || *name == 0) {
		errno = ERROR_INVALID_PARAMETER;
		return NULL;
	}
	utf8(name, flat, sizeof(flat), 1);
	snprintf(lockpath, sizeof(lockpath), "/tmp/dwto-event-%s.lock", flat);
	fd = open(lockpath, O_RDWR | O_CREAT | O_CLOEXEC, 0600);
	if (fd < 0) {
		errno = ERROR_FILE_NOT_FOUND;
		return NULL;
	}
	/* Nobody holds the name: the event no longer exists (its last handle was closed). */
	fresh = flock(fd, LOCK_EX | LOCK_NB) == 0;
	if (fresh && !create) {
		close(fd);
		errno = ERROR_FILE_NOT_FOUND;
		return NULL;
	}
	h = new_handle(K_EVENT);
	snprintf(h->semname, sizeof(h->semname), "/dwto-event-%s", flat);
	if (fresh)
		sem_unlink(h->semname);
	else
		flock(fd, LOCK_SH); /* waits while a creator is still setting the event up */
	h->sem = sem_open(h->semname, O_CREAT, 0600, fresh && initial ? 1 : 0);
	if (fresh)
		flock(fd, LOCK_SH);
	if (h->sem == SEM_FAILED) {
		close(fd);
		unlink_handle(h);
		errno = ERROR_FILE_NOT_FOUND;
		return NULL;
	}
	h->lockfd = fd;
	h->manual = manual;
	h->created = create;
	errno = create && !fresh ? ERROR_ALREADY_EXISTS : 0;
	return h;
}

EXPORT void *CreateEventW(void *attributes, int manualReset, int initialState, const uint16_t *name)
{
	return open_event(name, 1, manualReset, initialState);
}

/* Opened by name only: the opener treats the event as manual-reset (waits leave it set). */
EXPORT void *OpenEventW(uint32_t access, int inherit, const uint16_t *name)
{
	return open_event(name, 0, 1, 0);
}

EXPORT int SetEvent(void *p)
{
	handle *h = find(p, K_EVENT);
	int value = 0;
	if (h == NULL)
		return fail(ERROR_INVALID_HANDLE);
	if (sem_getvalue(h->sem, &value) == 0 && value == 0)
		sem_post(h->sem);
	return 1;
}

/* WAIT_OBJECT_0 (0), WAIT_TIMEOUT (0x102) or WAIT_FAILED. */
EXPORT uint32_t WaitForSingleObject(void *p, uint32_t milliseconds)
{
	handle *h = find(p, K_EVENT);
	struct timespec t;
	int r;
	if (h == NULL) {
		errno = ERROR_INVALID_HANDLE;
		return 0xFFFFFFFFu;
	}
	if (milliseconds == 0xFFFFFFFFu) {
		while ((r = sem_wait(h->sem)) != 0 && errno == EINTR)
			;
	} else {
		clock_gettime(CLOCK_REALTIME, &t);
		t.tv_sec += milliseconds / 1000;
		t.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
		if (t.tv_nsec >= 1000000000L) {
			t.tv_sec++;
			t.tv_nsec -= 1000000000L;
		}
		while ((r = sem_timedwait(h->sem, &t)) != 0 && errno == EINTR)
			;
	}
	if (r != 0)
		return 0x102;
	if (h->manual)
		sem_post(h->sem);
	return 0;
}

/* ---------------------------------------------------------------- named pipes */

/* \\.\pipe\NAME is the socket /tmp/dwto-pipe-NAME. */
static int pipe_path(const uint16_t *name, char *path, size_t size)
{
	static const char prefix[] = "\\\\.\\pipe\\";
	char full[400];
	utf8(name, full, sizeof(full), 0);
	if (strncasecmp(full, prefix, sizeof(prefix) - 1) != 0)
		return 0;
	utf8(name + sizeof(prefix) - 1, full, sizeof(full), 1);
	return snprintf(path, size, "/tmp/dwto-pipe-%s", full) < (int)size;
}

static int connect_to(const char *path, int type)
{
	struct sockaddr_un a = { .sun_family = AF_UNIX };
	int fd = socket(AF_UNIX, type | SOCK_CLOEXEC, 0);
	strcpy(a.sun_path, path);
	if (fd >= 0 && connect(fd, (struct sockaddr *)&a, sizeof(a)) == 0)
		return fd;
	if (fd >= 0)
		close(fd);
	return -1;
}

EXPORT void *CreateNamedPipeW(const uint16_t *name, uint32_t openMode, uint32_t pipeMode,
	uint32_t maxInstances, uint32_t outSize, uint32_t inSize, uint32_t timeout, void *attributes)
{
	struct sockaddr_un a = { .sun_family = AF_UNIX };
	int type = (pipeMode & 4) ? SOCK_SEQPACKET : SOCK_STREAM; /* PIPE_TYPE_MESSAGE */
	handle *h;
	int fd;
	if (!pipe_path(name, a.sun_path, sizeof(a.sun_path))) {
		errno = ERROR_INVALID_PARAMETER;
		return INVALID_HANDLE;
	}
	fd = connect_to(a.sun_path, type);
	if (fd >= 0 || (fd = connect_to(a.sun_path, type == SOCK_STREAM ? SOCK_SEQPACKET : SOCK_STREAM)) >= 0) {
		close(fd); /* another process serves this name */
		errno = ERROR_PIPE_BUSY;
		return INVALID_HANDLE;
	}
	unlink(a.sun_path);
	fd = socket(AF_UNIX, type | SOCK_CLOEXEC, 0);
	if (fd < 0 || bind(fd, (struct sockaddr *)&a, sizeof(a)) != 0 || listen(fd, 1) != 0) {
		if (fd >= 0)
			close(fd);
		errno = ERROR_PIPE_BUSY;
		return INVALID_HANDLE;
	}
	h = new_handle(K_PIPE_SERVER);
	h->lfd = fd;
	strcpy(h->path, a.sun_path);
	errno = 0;
	return h;
}

/* Waits for a client; TRUE, or FALSE with ERROR_PIPE_CONNECTED when one is already there. */
EXPORT int ConnectNamedPipe(void *p, void *overlapped)
{
	handle *h = find(p, K_PIPE_SERVER);
	if (h == NULL)
		return fail(ERROR_INVALID_HANDLE);
	if (h->fd >= 0)
		return fail(ERROR_PIPE_CONNECTED);
	while ((h->fd = accept4(h->lfd, NULL, NULL, SOCK_CLOEXEC)) < 0)
		if (errno != EINTR)
			return fail(ERROR_PIPE_LISTENING);
	return 1;
}

EXPORT int DisconnectNamedPipe(void *p)
{
	handle *h = find(p, K_PIPE_SERVER);
	if (h == NULL)
		return fail(ERROR_INVALID_HANDLE);
	if (h->fd >= 0)
		close(h->fd);
	h->fd = -1;
	return 1;
}

/* Opens the client end of a named pipe (the only kind of file this stand-in opens). */
EXPORT void *CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *attributes,
	uint32_t disposition, uint32_t flags, void *templateFile)
{
	char path[sizeof(((struct sockaddr_un *)0)->sun_path)];
	handle *h;
	int fd;
	if (!pipe_path(name, path, sizeof(path))) {
		errno = ERROR_FILE_NOT_FOUND;
		return INVALID_HANDLE;
	}
	fd = connect_to(path, SOCK_SEQPACKET);
	if (fd < 0)
		fd = connect_to(path, SOCK_STREAM);
	if (fd < 0) {
		errno = ERROR_FILE_NOT_FOUND;
		return INVALID_HANDLE;
	}
	h = new_handle(K_PIPE_CLIENT);
	h->fd = fd;
	errno = 0;
	return h;
}

static int pipe_fd(void *p)
{
	handle *h = find(p, 0);
	if (h == NULL || h->kind == K_EVENT) {
		errno = ERROR_INVALID_HANDLE;
		return -1;
	}
	if (h->fd < 0)
		errno = ERROR_PIPE_LISTENING;
	return h->fd;
}

EXPORT int WriteFile(void *p, const void *buffer, uint32_t count, int32_t *written, void *overlapped)
{
	int fd = pipe_fd(p);
	ssize_t n;
	if (written != NULL)
		*written = 0;
	if (fd < 0)
		return 0;
	while ((n = send(fd, buffer, count, MSG_NOSIGNAL)) < 0 && errno == EINTR)
		;
	if (n < 0)
		return fail(ERROR_NO_DATA);
	if (written != NULL)
		*written = (int32_t)n;
	return 1;
}

/* One message (message mode) or what has arrived (byte mode); FALSE with ERROR_BROKEN_PIPE at the end. */
EXPORT int ReadFile(void *p, void *buffer, uint32_t count, int32_t *read, void *overlapped)
{
	int fd = pipe_fd(p);
	ssize_t n;
	if (read != NULL)
		*read = 0;
	if (fd < 0)
		return 0;
	while ((n = recv(fd, buffer, count, 0)) < 0 && errno == EINTR)
		;
	if (n <= 0)
		return fail(ERROR_BROKEN_PIPE);
	if (read != NULL)
		*read = (int32_t)n;
	return 1;
}

EXPORT int CloseHandle(void *p)
{
	handle *h = find(p, 0);
	if (h == NULL)
		return fail(ERROR_INVALID_HANDLE);
	if (h->kind == K_EVENT) {
		sem_close(h->sem);
		close(h->lockfd); /* drops this process's hold on the name */
	} else {
		if (h->fd >= 0)
			close(h->fd);
		if (h->lfd >= 0) {
			close(h->lfd);
			unlink(h->path);
		}
	}
	unlink_handle(h);
	return 1;
}

/* A pipe server's socket file goes with its process, as the pipe does on Windows. */
__attribute__((destructor)) static void remove_pipes(void)
{
	handle *h;
	for (h = handles; h != NULL; h = h->next)
		if (h->kind == K_PIPE_SERVER && h->lfd >= 0)
			unlink(h->path);
}

/* ---------------------------------------------------------------- user32 */

/* There is no message queue here: the message is reported on standard error. */
EXPORT int PostMessageW(void *hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
	fprintf(stderr, "PostMessage hwnd=0x%lx msg=0x%x wParam=0x%lx lParam=0x%lx\n",
		(unsigned long)(uintptr_t)hwnd, msg, (unsigned long)wParam, (unsigned long)lParam);
	fflush(stderr);
	return 1;
}

/* ---------------------------------------------------------------- gdi32 */

/* Under Mono an HBITMAP from Bitmap.GetHbitmap is a libgdiplus GpBitmap. */
EXPORT int DeleteObject(void *object)
{
	static int (*dispose)(void *);
	if (object == NULL)
		return 0;
	if (dispose == NULL) {
		void *lib = dlopen("libgdiplus.so.0", RTLD_NOW | RTLD_GLOBAL);
		if (lib == NULL || (dispose = (int (*)(void *))dlsym(lib, "GdipDisposeImage")) == NULL)
			return 0;
	}
	return dispose(object) == 0;
}

/* ---------------------------------------------------------------- hhctrl.ocx */

/*
 * HH_HELP_CONTEXT and the other commands: no help viewer here, so the request is reported on
 * standard error; an existing help file gives a non-zero "window", a missing one NULL.
 */
EXPORT void *HtmlHelpW(void *hwnd, const uint16_t *file, uint32_t command, uintptr_t data)
{
	char path[4096], *c;
	struct stat st;
	utf8(file, path, sizeof(path), 0);
	for (c = path; *c != 0; c++)
		if (*c == '\\')
			*c = '/';
	fprintf(stderr, "HtmlHelp file=%s command=0x%x data=%lu%s\n", path, command,
		(unsigned long)data, stat(path, &st) == 0 ? "" : " (no such file)");
	fflush(stderr);
	return path[0] != 0 && stat(path, &st) == 0 ? (void *)(uintptr_t)(0x10000 | command) : NULL;
}
