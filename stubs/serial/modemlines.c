/*
 * Stand-in for the modem lines of the serial link to the cartridge programmer on the computer at
 * the far end of the serial link. Loaded with LD_PRELOAD into the process that opens the port.
 *
 * A pseudo-terminal has no modem lines, so TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC fail on it
 * with ENOTTY and SerialPort.Open() throws. This wraps ioctl: when one of those four fails with
 * ENOTTY on a terminal, it is answered here instead. DTR and RTS keep what the process set; CTS is
 * high when the first byte of the file named by $STUB_SERIAL_CTS is '1' (the receiver writes it),
 * low otherwise, and always high when that variable is not set. Every other call, and these calls
 * on a real serial port, go to the real ioctl unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdlib.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int m_lines = TIOCM_DTR | TIOCM_RTS;

static int CtsLevel(void)
{
    const char *path = getenv("STUB_SERIAL_CTS");
    char c = 0;
    int fd;

    if (path == NULL)
        return TIOCM_CTS;
    fd = open(path, O_RDONLY);
    if (fd < 0)
        return 0;
    if (pread(fd, &c, 1, 0) != 1)
        c = 0;
    close(fd);
    return c == '1' ? TIOCM_CTS : 0;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*realIoctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;
    int saved;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (realIoctl == NULL)
        realIoctl = (int (*)(int, unsigned long, ...)) dlsym(RTLD_NEXT, "ioctl");
    result = realIoctl(fd, request, arg);

    if (result == 0 || errno != ENOTTY
        || (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC))
        return result;
    saved = errno;
    if (!isatty(fd))
    {
        errno = saved;
        return result;
    }

    if (request == TIOCMGET)
        *(int *) arg = (m_lines & (TIOCM_DTR | TIOCM_RTS)) | CtsLevel();
    else if (request == TIOCMSET)
        m_lines = *(int *) arg;
    else if (request == TIOCMBIS)
        m_lines |= *(int *) arg;
    else
        m_lines &= ~*(int *) arg;
    return 0;
}
