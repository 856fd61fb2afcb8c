/* ptyshim.c: LD_PRELOAD library, stands in for the modem lines and parity of a serial port on a pty:
 * answers ioctl TIOCMBIS, TIOCMBIC, TIOCMGET and TIOCMSET on pseudo terminals (Mono's SerialPort
 * fails opening a pty on its DTR/RTS ioctls), and lets tcsetattr drop the parity bit there (a pty
 * has no parity, glibc reports EINVAL for 8E1); every other call goes to the real function. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define MAX_FD	4096

static int lines[MAX_FD];		/* DTR/RTS as last set, per descriptor */

/* pty slaves (/dev/pts/N, majors 136..143) and the multiplexer /dev/ptmx (5, 2) */
static int is_pty(int fd)
{
	struct stat st;
	unsigned maj;

	if (fd < 0 || fd >= MAX_FD || fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
		return 0;
	maj = major(st.st_rdev);
	return (maj >= 136 && maj <= 143) || (maj == 5 && minor(st.st_rdev) == 2);
}

int ioctl(int fd, unsigned long req, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int *bits;

	va_start(ap, req);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	if ((req != TIOCMBIS && req != TIOCMBIC && req != TIOCMGET && req != TIOCMSET) || !is_pty(fd))
		return real(fd, req, arg);
	bits = arg;
	switch (req) {
	case TIOCMGET:
		/* the far end answers: CTS, DSR and carrier present */
		*bits = lines[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
		break;
	case TIOCMSET:
		lines[fd] = *bits & (TIOCM_DTR | TIOCM_RTS);
		break;
	case TIOCMBIS:
		lines[fd] |= *bits & (TIOCM_DTR | TIOCM_RTS);
		break;
	case TIOCMBIC:
		lines[fd] &= ~*bits;
		break;
	}
	return 0;
}

int tcsetattr(int fd, int act, const struct termios *tio)
{
	static int (*real)(int, int, const struct termios *);
	struct termios t;

	if (!real)
		real = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
	if (!tio || !(tio->c_cflag & PARENB) || !is_pty(fd))
		return real(fd, act, tio);
	t = *tio;
	t.c_cflag &= ~(tcflag_t)(PARENB | PARODD);
	return real(fd, act, &t);
}
