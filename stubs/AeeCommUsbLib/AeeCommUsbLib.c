/*
 * Stand-in for the cash register's native USB driver library (libAeeCommUsbLib), which we cannot
 * have: it exports open/read/write/close with the driver's signatures, and relays each link
 * (named by the register's serial number) to the stand-in register over loopback TCP
 * 127.0.0.1:<AEECOMMUSB_PORT>. When AEECOMMUSB_LOG names a file, each write call appends
 * "write <count>" and each read call that got data appends "read <count> <got>" to it.
 * Both variables are read at open time. Build: gcc -shared -fPIC -o libAeeCommUsbLib.so AeeCommUsbLib.c
 * The exported names are those of libc's descriptor calls, so unistd.h is not included and a
 * socket is closed through the close system call.
 */
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/syscall.h>
#include <time.h>

long syscall(long number, ...);

/* How long a read waits for data before it reports that none arrived. */
#define READ_WAIT_MS 100

struct link {
    char *id;
    int fd;
    int users;      /* calls inside read/write on this link */
    int closing;    /* closed or replaced: no new calls; the last user frees it */
    char *log;
    struct link *next;
};

static pthread_mutex_t links_lock = PTHREAD_MUTEX_INITIALIZER;
static struct link *links;

static void pause_ms(int ms)
{
    struct timespec wait;
    wait.tv_sec = ms / 1000;
    wait.tv_nsec = (long)(ms % 1000) * 1000000L;
    while (nanosleep(&wait, &wait) != 0 && errno == EINTR)
        ;
}

static void close_socket(int fd)
{
    syscall(SYS_close, fd);
}

/* Frees a closing link nobody uses any more; links_lock is held. */
static void reap(struct link *l)
{
    struct link **p;
    if (!l->closing || l->users > 0)
        return;
    for (p = &links; *p != NULL; p = &(*p)->next) {
        if (*p == l) {
            *p = l->next;
            break;
        }
    }
    close_socket(l->fd);
    free(l->id);
    free(l->log);
    free(l);
}

/* Marks a link closed and wakes a read waiting on it; links_lock is held. */
static void end_link(struct link *l)
{
    l->closing = 1;
    shutdown(l->fd, SHUT_RDWR);
    reap(l);
}

static struct link *find(const char *id)
{
    struct link *l;
    for (l = links; l != NULL; l = l->next) {
        if (!l->closing && strcmp(l->id, id) == 0)
            return l;
    }
    return NULL;
}

static struct link *acquire(const char *id)
{
    struct link *l;
    pthread_mutex_lock(&links_lock);
    l = id == NULL ? NULL : find(id);
    if (l != NULL)
        l->users++;
    pthread_mutex_unlock(&links_lock);
    return l;
}

static void release(struct link *l)
{
    pthread_mutex_lock(&links_lock);
    l->users--;
    reap(l);
    pthread_mutex_unlock(&links_lock);
}

static void log_line(struct link *l, const char *format, ...)
{
    va_list values;
    FILE *f;
    if (l->log == NULL)
        return;
    pthread_mutex_lock(&links_lock);
    f = fopen(l->log, "a");
    if (f != NULL) {
        va_start(values, format);
        vfprintf(f, format, values);
        va_end(values);
        fclose(f);
    }
    pthread_mutex_unlock(&links_lock);
}

/* Opens the link to the register named connectionId; 0 on success. A link already open under
 * that name is replaced. */
int open(const char *connectionId)
{
    const char *port_text = getenv("AEECOMMUSB_PORT");
    const char *log = getenv("AEECOMMUSB_LOG");
    struct sockaddr_in address;
    struct link *l, *old;
    char *end;
    long port;
    int fd;

    if (connectionId == NULL || port_text == NULL)
        return -1;
    port = strtol(port_text, &end, 10);
    if (*port_text == '\0' || *end != '\0' || port <= 0 || port > 65535)
        return -1;

    fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0)
        return -1;
    memset(&address, 0, sizeof(address));
    address.sin_family = AF_INET;
    address.sin_port = htons((unsigned short)port);
    address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (connect(fd, (struct sockaddr *)&address, sizeof(address)) != 0) {
        close_socket(fd);
        return -1;
    }

    l = calloc(1, sizeof(*l));
    if (l == NULL || (l->id = strdup(connectionId)) == NULL
        || (log != NULL && *log != '\0' && (l->log = strdup(log)) == NULL)) {
        if (l != NULL) {
            free(l->id);
            free(l);
        }
        close_socket(fd);
        return -1;
    }
    l->fd = fd;

    pthread_mutex_lock(&links_lock);
    old = find(connectionId);
    if (old != NULL)
        end_link(old);
    l->next = links;
    links = l;
    pthread_mutex_unlock(&links_lock);
    return 0;
}

/* Reads at most count bytes into buffer, waiting up to READ_WAIT_MS: the number read, 0 when
 * nothing arrived, -1 (after the wait) when the link is closed or ended. */
int read(const char *connectionId, void *buffer, int count)
{
    struct link *l = acquire(connectionId);
    struct pollfd waiting;
    ssize_t got;
    int ready;

    if (l == NULL) {
        pause_ms(READ_WAIT_MS);
        return -1;
    }
    if (count <= 0) {
        release(l);
        return 0;
    }
    waiting.fd = l->fd;
    waiting.events = POLLIN;
    waiting.revents = 0;
    ready = poll(&waiting, 1, READ_WAIT_MS);
    if (ready <= 0) {
        int failed = ready < 0 && errno != EINTR;
        release(l);
        if (failed)
            pause_ms(READ_WAIT_MS);
        return failed ? -1 : 0;
    }
    got = recv(l->fd, buffer, (size_t)count, 0);
    if (got > 0)
        log_line(l, "read %d %d\n", count, (int)got);
    release(l);
    if (got <= 0) {
        /* The register ended the link (or it was closed): report it no faster than a wait. */
        pause_ms(READ_WAIT_MS);
        return -1;
    }
    return (int)got;
}

/* Sends count bytes of buffer; written gets the number sent. 0 when all went out. */
int write(const char *connectionId, const void *buffer, int count, int *written)
{
    struct link *l = acquire(connectionId);
    const char *bytes = buffer;
    int sent = 0;

    if (written != NULL)
        *written = 0;
    if (l == NULL || count < 0)
        return -1;
    log_line(l, "write %d\n", count);
    while (sent < count) {
        ssize_t n = send(l->fd, bytes + sent, (size_t)(count - sent), MSG_NOSIGNAL);
        if (n < 0 && errno == EINTR)
            continue;
        if (n <= 0)
            break;
        sent += (int)n;
    }
    release(l);
    if (written != NULL)
        *written = sent;
    return sent == count ? 0 : -1;
}

/* Closes the link; a read waiting on it returns. 0 when it was open. */
int close(const char *connectionId)
{
    struct link *l;
    pthread_mutex_lock(&links_lock);
    l = connectionId == NULL ? NULL : find(connectionId);
    if (l != NULL)
        end_link(l);
    pthread_mutex_unlock(&links_lock);
    return l == NULL ? -1 : 0;
}
