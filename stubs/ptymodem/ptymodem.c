/*
 * Stand-in for a USB serial adapter's modem lines on a pseudo-terminal, for the stand-in robot's
 * virtual serial line. Mono's SerialPort sets DTR and RTS with TIOCMGET, TIOCMSET, TIOCMBIS and
 * TIOCMBIC, which a pseudo-terminal refuses ("Inappropriate ioctl for device"). Loaded with
 * LD_PRELOAD, this library answers those four calls on a pseudo-terminal as an adapter does,
 * keeping each descriptor's lines, and passes every other call to the C library unchanged.
 * Build: gcc -shared -fPIC -o libptymodem.so ptymodem.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define MAX_FDS 4096

static int modem_lines[MAX_FDS];

/* Unix98 pseudo-terminal slaves have the major numbers 136 to 143. */
static int is_pty(int fd)
{
    struct stat st;
    return fd >= 0 && fd < MAX_FDS && fstat(fd, &st) == 0 && S_ISCHR(st.st_mode)
        && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if ((request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) && is_pty(fd)) {
        int *bits = arg;
        switch (request) {
        case TIOCMGET: *bits = modem_lines[fd]; break;
        case TIOCMSET: modem_lines[fd] = *bits; break;
        case TIOCMBIS: modem_lines[fd] |= *bits; break;
        case TIOCMBIC: modem_lines[fd] &= ~*bits; break;
        }
        return 0;
    }

    if (!real_ioctl) {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    return real_ioctl(fd, request, arg);
}
