/*
 * Stand-in for the few KERNEL32.DLL calls the programs make, for Mono off Windows
 * (reached through <dllmap dll="KERNEL32.DLL"> in each program's config).
 * LoadLibrary / FreeLibrary load and unload a shared library by path (dlopen /
 * dlclose) and hand out a small handle; SetProcessWorkingSetSize has nothing to
 * trim here and reports success.
 */
#include <dlfcn.h>
#include <stddef.h>
#include <stdint.h>

#define MAX_LIBRARIES 64

static void *libraries[MAX_LIBRARIES];

intptr_t LoadLibrary(const char *path)
{
    void *library = path ? dlopen(path, RTLD_NOW) : NULL;
    if (!library)
        return 0;
    for (int i = 0; i < MAX_LIBRARIES; i++) {
        if (!libraries[i]) {
            libraries[i] = library;
            return i + 1;
        }
    }
    dlclose(library);
    return 0;
}

int FreeLibrary(intptr_t module)
{
    int handle = (int)module;  /* callers that pass an int leave the upper half unset */
    if (handle < 1 || handle > MAX_LIBRARIES || !libraries[handle - 1])
        return 0;
    dlclose(libraries[handle - 1]);
    libraries[handle - 1] = 0;
    return 1;
}

int SetProcessWorkingSetSize(void *process, int minimum, int maximum)
{
    (void)process; (void)minimum; (void)maximum;
    return 1;
}
