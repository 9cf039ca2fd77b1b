/* Stands in for the modem-control lines of a real serial port. Preloaded (LD_PRELOAD) into
 * Mono so that SerialPort.Open() works on a pseudo-terminal: a pty answers the modem-line
 * ioctls with ENOTTY, which Mono's Open() treats as fatal. This wrapper passes every ioctl on
 * and reports success for TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC when they fail with ENOTTY or
 * EINVAL (TIOCMGET then reads as "no lines set"). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int ret;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    ret = real_ioctl(fd, request, arg);
    if (ret == -1 && (errno == ENOTTY || errno == EINVAL)
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return ret;
}
