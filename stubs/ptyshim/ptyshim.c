/* Stand-in for a real serial line's driver behaviour on a pseudo-terminal (this machine has no
 * serial port), preloaded (LD_PRELOAD) so that Mono's SerialPort opens a pty. On pty descriptors
 * only: the modem line ioctls TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC work on line bits kept here per
 * descriptor (a pty has none, ENOTTY), and tcsetattr's EINVAL (a pty drops the parity bit) is
 * ignored. Everything else goes to libc. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>

static int lines[1024];

static int is_pty(int fd)
{
    struct stat st; /* Unix98 pty slaves have the majors 136..143. */
    return fd >= 0 && fd < 1024 && fstat(fd, &st) == 0 && S_ISCHR(st.st_mode)
        && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    va_list ap;
    va_start(ap, request);
    int *arg = va_arg(ap, int *);
    va_end(ap);
    if ((request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC) || !is_pty(fd))
        return ((int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl"))(fd, request, arg);
    if (request == TIOCMGET)
        *arg = lines[fd];
    else
        lines[fd] = request == TIOCMSET ? *arg : request == TIOCMBIS ? lines[fd] | *arg : lines[fd] & ~*arg;
    return 0;
}

int tcsetattr(int fd, int actions, const struct termios *t)
{
    int result = ((int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr"))(fd, actions, t);
    return result != 0 && errno == EINVAL && is_pty(fd) ? 0 : result;
}
