/*
 * Stand-in for the Windows user32.dll calls DIBCOM makes (FindWindow, SendMessage, PostMessage),
 * for running under Mono on Linux where there is no user32 and no window manager. Built as
 * libuser32.so and placed beside DIBCOM.dll: Mono maps DllImport("user32.dll") to libuser32.so in
 * the calling assembly's folder.
 *
 * There is one "window": the host registers it with RegisterHostWindow(className, handle, proc),
 * the only export not in the real user32. FindWindow(className, windowName) returns that handle
 * when className equals the registered class name (windowName is ignored), else 0. SendMessage
 * calls proc and returns its result (0 when nothing is registered or the handle differs).
 * PostMessage also calls proc, synchronously on the caller's thread (unlike Windows, which queues
 * it), and returns 1 for the registered handle, 0 for any other. FindWindowEx is not exported:
 * DIBCOM declares but never calls it, and Mono resolves an import only on its first call.
 *
 * C# declarations for the host (the delegate must be kept referenced, e.g. in a static field, for
 * as long as it is registered, or the GC may collect it):
 *   [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
 *   delegate IntPtr WndProc(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
 *   [DllImport("user32.dll", CallingConvention = CallingConvention.Cdecl)]
 *   static extern void RegisterHostWindow(string className, IntPtr handle, WndProc proc);
 * Calling it again replaces the registration; className == NULL or proc == NULL clears it.
 *
 * Build: gcc -shared -fPIC -O2 -o libuser32.so user32.c -lpthread
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef intptr_t (*WNDPROC)(intptr_t hwnd, unsigned int msg, intptr_t wParam, intptr_t lParam);

#define EXPORT __attribute__((visibility("default")))

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char *host_class = NULL;
static intptr_t host_handle = 0;
static WNDPROC host_proc = NULL;

EXPORT void RegisterHostWindow(const char *className, intptr_t handle, WNDPROC proc)
{
    char *copy = (className != NULL && proc != NULL) ? strdup(className) : NULL;
    pthread_mutex_lock(&lock);
    free(host_class);
    host_class = copy;
    host_handle = copy != NULL ? handle : 0;
    host_proc = copy != NULL ? proc : NULL;
    pthread_mutex_unlock(&lock);
}

EXPORT intptr_t FindWindow(const char *className, const char *windowName)
{
    (void)windowName;
    intptr_t found = 0;
    if (className == NULL)
        return 0;
    pthread_mutex_lock(&lock);
    if (host_class != NULL && strcmp(host_class, className) == 0)
        found = host_handle;
    pthread_mutex_unlock(&lock);
    return found;
}

/* Returns the procedure for hWnd, or NULL. The procedure is called outside the lock so that it
 * may itself call back into this library. */
static WNDPROC proc_for(intptr_t hWnd)
{
    WNDPROC proc = NULL;
    pthread_mutex_lock(&lock);
    if (host_proc != NULL && hWnd == host_handle)
        proc = host_proc;
    pthread_mutex_unlock(&lock);
    return proc;
}

EXPORT int SendMessage(intptr_t hWnd, unsigned int msg, int wParam, int lParam)
{
    WNDPROC proc = proc_for(hWnd);
    if (proc == NULL)
        return 0;
    return (int)proc(hWnd, msg, (intptr_t)wParam, (intptr_t)lParam);
}

EXPORT int PostMessage(intptr_t hWnd, unsigned int msg, int wParam, int lParam)
{
    WNDPROC proc = proc_for(hWnd);
    if (proc == NULL)
        return 0;
    proc(hWnd, msg, (intptr_t)wParam, (intptr_t)lParam);
    return 1;
}
