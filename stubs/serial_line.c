/*
 * Stand-in for a real serial line: a preload library (gcc -shared -fPIC -o serial_line.so serial_line.c -ldl).
 * The stand-in analyser sits behind a pseudo-terminal, where the kernel answers ENOTTY to the modem-line
 * requests (DTR, RTS) and the custom-speed requests (2,000,000 baud) that Mono's SerialPort makes.
 * Only where the real ioctl failed with ENOTTY for one of those requests is it answered as done.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY) {
        switch (request) {
        case TIOCGSERIAL:
            memset(arg, 0, sizeof(struct serial_struct));
            return 0;
        case TIOCMGET:
            *(int *)arg = 0;
            return 0;
        case TIOCSSERIAL:
        case TIOCMSET:
        case TIOCMBIS:
        case TIOCMBIC:
            return 0;
        }
    }
    return result;
}
