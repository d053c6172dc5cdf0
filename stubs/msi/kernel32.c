/*
 * Stand-in for kernel32.dll FreeConsole, for the installer bootstrapper (NativeMethods.cs,
 * called by Program.Main when it starts without arguments).
 *
 * Mono's /etc/mono/config maps "kernel32.dll" to its own process (__Internal, for CopyMemory and
 * the like), so Mono never opens a libkernel32.so from LD_LIBRARY_PATH: FreeConsole is looked up
 * among the symbols already loaded. Start the bootstrapper with LD_PRELOAD=.../bin/libkernel32.so
 * so this library is among them (see the README).
 *
 * Decisions:
 * - The console of a Linux process is its terminal: FreeConsole detaches the process from it by
 *   pointing each of stdin, stdout and stderr that is a terminal at /dev/null, so nothing more is
 *   read from or written to it.
 * - Like Windows, it returns nonzero on success and zero when the process has no console (none of
 *   the three is a terminal), with errno set.
 * - GetWindowsDirectory, also declared in NativeMethods.cs, is called by no code and is not here.
 */
#include <errno.h>
#include <fcntl.h>
#include <unistd.h>

int FreeConsole(void)
{
    int detached = 0;
    int null_fd = -1;
    for (int fd = 0; fd <= 2; fd++) {
        if (!isatty(fd)) {
            continue;
        }
        if (null_fd < 0) {
            null_fd = open("/dev/null", O_RDWR);
            if (null_fd < 0) {
                return 0;
            }
        }
        if (dup2(null_fd, fd) < 0) {
            close(null_fd);
            return 0;
        }
        detached = 1;
    }
    if (null_fd > 2) {
        close(null_fd);
    }
    if (!detached) {
        errno = EINVAL;
    }
    return detached;
}
