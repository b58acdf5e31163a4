/*
 * Stand-in for the Windows file system's reading of backslashes as path separators, built into
 * libwinpaths.so and preloaded (LD_PRELOAD) with the program. Under MONO_IOMAP=all, Mono maps
 * backslashes when it opens, creates or deletes a file, but not when it asks whether a relative
 * path such as C:\hp\bin\RStonePost.INI exists. Where stat or lstat find no such path, this asks
 * again with each backslash read as a slash.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef int (*stat_function)(const char *, struct stat *);

static stat_function real_stat, real_lstat;

static int stat_with_slashes(stat_function real, const char *path, struct stat *buf)
{
    int result = real(path, buf);
    if (result == -1 && (errno == ENOENT || errno == ENOTDIR) && strchr(path, '\\') != NULL)
    {
        char *slashed = strdup(path);
        for (char *c = slashed; *c; c++)
            if (*c == '\\')
                *c = '/';
        result = real(slashed, buf);
        free(slashed);
    }
    return result;
}

int stat(const char *path, struct stat *buf)
{
    if (real_stat == NULL)
        real_stat = (stat_function)dlsym(RTLD_NEXT, "stat");
    return stat_with_slashes(real_stat, path, buf);
}

int lstat(const char *path, struct stat *buf)
{
    if (real_lstat == NULL)
        real_lstat = (stat_function)dlsym(RTLD_NEXT, "lstat");
    return stat_with_slashes(real_lstat, path, buf);
}
