/*
 * Stand-in for a real serial port's modem-control lines, for running under Mono on Linux with a
 * pseudo-terminal (e.g. socat) in place of the COM port. Mono's SerialPort.Open sets DTR/RTS
 * through the modem ioctls (TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC), which a pty refuses with ENOTTY
 * ("Inappropriate ioctl for device"), so Open fails. Loaded with LD_PRELOAD into the Mono process,
 * this wraps ioctl: the real ioctl is always called first; only when it fails on one of those four
 * requests is success reported instead (TIOCMGET then reports no lines set, *(int*)arg = 0) and
 * errno is put back as it was before the call. Every other request, and every success, passes
 * through unchanged.
 *
 * Build: gcc -shared -fPIC -O2 -o libptyioctl.so ptyioctl.c -ldl
 * Use:   LD_PRELOAD=/path/to/libptyioctl.so mono Program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

typedef int (*ioctl_fn)(int, unsigned long, ...);

static ioctl_fn real_ioctl_fn(void)
{
    static ioctl_fn real = NULL;
    ioctl_fn fn = __atomic_load_n(&real, __ATOMIC_ACQUIRE);
    if (fn == NULL) {
        fn = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");
        __atomic_store_n(&real, fn, __ATOMIC_RELEASE);
    }
    return fn;
}

static int is_modem_request(unsigned long request)
{
    return request == TIOCMGET || request == TIOCMSET ||
           request == TIOCMBIS || request == TIOCMBIC;
}

/* glibc declares ioctl(int, unsigned long, ...); every request used here takes one pointer. */
int ioctl(int fd, unsigned long request, ...)
{
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    int saved_errno = errno;
    ioctl_fn real = real_ioctl_fn();
    if (real == NULL) {
        errno = ENOSYS;
        return -1;
    }

    int rc = real(fd, request, arg);
    if (rc == -1 && is_modem_request(request)) {
        if (request == TIOCMGET && arg != NULL)
            *(int *)arg = 0;
        errno = saved_errno;
        return 0;
    }
    return rc;
}
