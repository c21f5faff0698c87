/* Stand-in help for serial ports on pseudo-terminals (LD_PRELOAD), not part of the program.
 * Mono's SerialPort.Open fails on a pty because the modem-line ioctls TIOCMGET, TIOCMSET,
 * TIOCMBIS and TIOCMBIC fail there with ENOTTY. Where they do, this answers 0 (TIOCMGET: no
 * lines set); every other call is passed on unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET
            || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET) *(int *)arg = 0;
        return 0;
    }
    return result;
}
