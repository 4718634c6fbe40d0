/* Stand-in for the three calls of Windows' version.dll that CRystalViewNetCOM makes, mapped for Mono
 * in CRystalViewNetCOM.dll.config. A library "X.dll" is looked for as libX.so beside this one, and its
 * version resource is the string that it exports as FileVersion; size 0 for a library it cannot load.
 * The version block is that string; its one translation is US English, Unicode. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

static const unsigned short translation[2] = { 0x0409, 0x04B0 };

static const char *file_version(const char *name)
{
    Dl_info self;
    char path[4096];
    const char *slash;
    size_t len = strlen(name);
    void *lib;

    if (len < 4 || strcasecmp(name + len - 4, ".dll") != 0 || !dladdr((void *)file_version, &self))
        return 0;
    slash = strrchr(self.dli_fname, '/');
    snprintf(path, sizeof path, "%.*slib%.*s.so", slash ? (int)(slash - self.dli_fname + 1) : 0,
             self.dli_fname, (int)(len - 4), name);
    lib = dlopen(path, RTLD_NOW);
    return lib ? (const char *)dlsym(lib, "FileVersion") : 0;
}

int GetFileVersionInfoSize(const char *name, int *handle)
{
    const char *version = file_version(name);
    *handle = 0;
    return version ? (int)strlen(version) + 1 : 0;
}

int GetFileVersionInfo(const char *name, int handle, int size, char *info)
{
    const char *version = file_version(name);
    if (!version || size < (int)strlen(version) + 1)
        return 0;
    strcpy(info, version);
    return 1;
}

/* "\VarFileInfo\Translation" gives the translation; "\StringFileInfo\<lang><codepage>\FileVersion"
 * gives the version string where it stands in the caller's block. */
int VerQueryValue(const char *info, const char *subBlock, const void **value, unsigned int *len)
{
    char key[64];
    if (strcmp(subBlock, "\\VarFileInfo\\Translation") == 0) {
        *value = translation;
        *len = sizeof translation;
        return 1;
    }
    snprintf(key, sizeof key, "\\StringFileInfo\\%04X%04X\\FileVersion", translation[0], translation[1]);
    if (strcasecmp(subBlock, key) != 0)
        return 0;
    *value = info;
    *len = (unsigned int)strlen(info) + 1;
    return 1;
}
