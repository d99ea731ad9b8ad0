/* Stand-in for the modem-control lines (DTR, RTS, CTS, ...) of a serial port, on a pseudo-terminal: a
 * pseudo-terminal has none, and Linux answers their ioctls with ENOTTY, which Mono's SerialPort (it sets DTR and
 * RTS when it opens a port, through MonoPosixHelper) takes for an error. Preloaded into the process that opens
 * the combo tool's port (LD_PRELOAD=libptymodem.so), it answers those ioctls on a pseudo-terminal as a port
 * whose lines are all off and whose line settings are taken; every other call goes to the C library as it is. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int saved, result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    saved = errno;
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && isatty(fd)
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        errno = saved;
        return 0;
    }
    return result;
}
