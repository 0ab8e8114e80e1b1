/*
 * Stand-in for the USB serial adapter's line: an LD_PRELOAD library that lets Mono's
 * SerialPort open a socat pseudo-terminal at the adapter's settings.
 * A pty drops PARENB, so tcsetattr fails with EINVAL after applying the rest: that is
 * taken as success. A pty has no modem lines, so TIOCMGET/TIOCMSET fail with ENOTTY:
 * the line bits are kept here instead. Every other call goes to the real one.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

static int modem_lines;

int tcsetattr(int fd, int actions, const struct termios *t)
{
    static int (*real)(int, int, const struct termios *);
    if (!real)
        real = dlsym(RTLD_NEXT, "tcsetattr");
    int r = real(fd, actions, t);
    if (r != 0 && errno == EINVAL)
        return 0;
    return r;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, request, arg);
    if (r != 0 && errno == ENOTTY)
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = modem_lines;
            return 0;
        }
        if (request == TIOCMSET)
        {
            modem_lines = *(int *)arg;
            return 0;
        }
    }
    return r;
}
