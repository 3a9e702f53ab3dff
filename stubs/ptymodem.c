/*
 * Stand-in for the modem lines of a USB serial port, loaded with LD_PRELOAD.
 * Mono's SerialPort asks for DTR/RTS when it opens a port; a pseudo-terminal
 * (the device stand-in's port) has no modem lines and refuses with ENOTTY.
 * On such a port the requests below succeed as a line whose signals are all off;
 * every other ioctl goes to the C library unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
  static int (*real_ioctl)(int, unsigned long, void *);
  va_list args;
  void *arg;
  int result;

  va_start(args, request);
  arg = va_arg(args, void *);
  va_end(args);
  if (!real_ioctl)
  {
    real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
  }
  result = real_ioctl(fd, request, arg);
  if (result < 0 && errno == ENOTTY && isatty(fd))
  {
    switch (request)
    {
      case TIOCMGET:
        *(int *)arg = 0;
        return 0;
      case TIOCMSET:
      case TIOCMBIS:
      case TIOCMBIC:
        return 0;
    }
    errno = ENOTTY;
  }
  return result;
}
