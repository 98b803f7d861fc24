/* Stand-in for the KERNEL32 calls on the library's paths, for running under Mono on Linux.
   Mono maps every import of kernel32.dll into its own process, so this is preloaded with
   LD_PRELOAD (see README.md). */
#include <dlfcn.h>
#include <errno.h>

void *LoadLibraryA(const char *path)
{
   return dlopen(path, RTLD_NOW | RTLD_GLOBAL);
}

int FreeLibrary(void *handle)
{
   return dlclose(handle) == 0;
}

unsigned GetLastError(void)
{
   return errno;
}
