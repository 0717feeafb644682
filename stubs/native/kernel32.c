/*
 * Stand-in for the Windows kernel32 library under Mono (built as libkernel32.so):
 * LoadLibrary/LoadLibraryEx, GetProcAddress by name or by ordinal, GetModuleHandle, over dlopen/dlsym.
 * A Windows path has its backslashes turned into slashes. An ordinal is a number below 65536 passed
 * in place of the name; the stand-in libraries export ordinal N as the symbol "ordN".
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char *unix_path(const char *name)
{
	char *path = strdup(name);
	for (char *c = path; *c; c++)
		if (*c == '\\')
			*c = '/';
	return path;
}

static void *open_library(const char *name, int flags)
{
	if (name == NULL)
		return NULL;
	char *path = unix_path(name);
	void *module = dlopen(path, flags);
	free(path);
	return module;
}

void *LoadLibrary(const char *name)
{
	return open_library(name, RTLD_NOW | RTLD_GLOBAL);
}

void *LoadLibraryEx(const char *name, void *reserved, unsigned int flags)
{
	return LoadLibrary(name);
}

/* A module already loaded in the process, found by its path or its soname, as on Windows. */
void *GetModuleHandle(const char *name)
{
	void *module = open_library(name, RTLD_NOW | RTLD_NOLOAD);
	if (module != NULL)
		dlclose(module);
	return module;
}

void *GetProcAddress(void *module, const char *name)
{
	if (module == NULL)
		return NULL;
	if ((uintptr_t)name < 65536)
	{
		char symbol[16];
		snprintf(symbol, sizeof symbol, "ord%u", (unsigned int)(uintptr_t)name);
		return dlsym(module, symbol);
	}
	return dlsym(module, name);
}
