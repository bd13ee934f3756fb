/*
 * Stand-in for a serial port's modem lines, on a Linux pseudo-terminal.
 *
 * A pty answers TIOCMGET (read the modem lines) with ENOTTY, and Mono's SerialPort.Open then
 * fails with "IOException: Inappropriate ioctl for device". Loaded with LD_PRELOAD, this library
 * answers TIOCMGET on such a terminal with all lines low and passes every other call on.
 *
 * Build: gcc -shared -fPIC -o stubs/libptymodem.so stubs/ptymodem.c -ldl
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
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY && request == TIOCMGET && isatty(fd)) {
		*(int *)arg = 0;
		return 0;
	}
	return result;
}
