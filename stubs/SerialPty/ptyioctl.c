/* Stand-in for the modem lines of a serial port, on the pseudo-terminal that socat makes as the
 * tests' serial cable. Linux answers the modem-line requests (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC)
 * on a pseudo-terminal with ENOTTY, and Mono's SerialPort, which sets DTR and RTS when it opens a
 * port, then fails to open it. Preloaded into the test host (LD_PRELOAD, see tests/Tests.csproj), this
 * library answers those requests on a pseudo-terminal as a port with no line asserted would: reading
 * gives no lines, setting is accepted. Every other ioctl goes through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next)(int, unsigned long, ...) = 0;
    va_list args;
    void *argument;
    int result;

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);

    if (!next) next = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = next(fd, request, argument);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET) *(int *)argument = 0;
        result = 0;
    }
    return result;
}
