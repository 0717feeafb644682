/*
 * Stand-in for epclient64.dll / epclient32.dll, the App Protection module (built under both names,
 * each with its own soname, so that GetModuleHandle finds it once loaded). It exports the ordinals that
 * EntryProtect calls and answers from the state it keeps. No API key is ever accepted: where one is
 * required (module flags) it always refuses with error 5, access denied.
 */
#include <errno.h>
#include <stdint.h>
#include <string.h>

typedef int BOOL;
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_PARAMETER 87
#define ORDINAL(n, name) __attribute__((alias(#name))) typeof(name) ord##n;

static const char version[] = "0.1-standin";
static struct
{
	BOOL enabled, scrambler, disableScreenshots, disableSnapshots, logging, noSwda;
	intptr_t icon;
	char apiKey[256];
} state;

static BOOL refuse(int error)
{
	errno = error;
	return 0;
}

BOOL EPProtect(BOOL enable, BOOL showScrambler)
{
	state.enabled = enable;
	state.scrambler = showScrambler;
	return 1;
}
ORDINAL(1, EPProtect)

BOOL EPEnable(BOOL enable)
{
	state.enabled = enable;
	return 1;
}
ORDINAL(2, EPEnable)

BOOL EPIsEnabled(void)
{
	return state.enabled;
}
ORDINAL(3, EPIsEnabled)

BOOL EPDisableScreenshots(BOOL disableScreenshots, BOOL disableSnapshots)
{
	state.disableScreenshots = disableScreenshots;
	state.disableSnapshots = disableSnapshots;
	return 1;
}
ORDINAL(13, EPDisableScreenshots)

int EPGetVersion(uint16_t *buffer, int length)
{
	int n = 0;
	for (; version[n] && n + 1 < length; n++)
		buffer[n] = (uint16_t)version[n];
	if (length > 0)
		buffer[n] = 0;
	return n;
}
ORDINAL(19, EPGetVersion)

BOOL EPStartLogging(void)
{
	state.logging = 1;
	return 1;
}
ORDINAL(20, EPStartLogging)

BOOL EPStopLogging(void)
{
	state.logging = 0;
	return 1;
}
ORDINAL(21, EPStopLogging)

BOOL EPShowScrambler(BOOL showScrambler)
{
	state.scrambler = showScrambler;
	return 1;
}
ORDINAL(24, EPShowScrambler)

/* Properties: 0 icon handle, 4 API key (ANSI string, kept, never accepted), 5 no SetWindowDisplayAffinity. */
BOOL EPSetProperty(unsigned int property, intptr_t data)
{
	switch (property)
	{
	case 0:
		state.icon = data;
		return 1;
	case 4:
		state.apiKey[0] = 0;
		if (data)
			strncat(state.apiKey, (const char *)data, sizeof state.apiKey - 1);
		return 1;
	case 5:
		state.noSwda = data != 0;
		return 1;
	}
	return refuse(ERROR_INVALID_PARAMETER);
}
ORDINAL(25, EPSetProperty)

/* Module flags require a valid API key. */
BOOL EPUnsetModuleFlagW(unsigned int flag, const uint16_t *moduleName)
{
	return refuse(ERROR_ACCESS_DENIED);
}
ORDINAL(29, EPUnsetModuleFlagW)

BOOL EPSetModuleFlagW(unsigned int flag, const uint16_t *moduleName, const uint16_t *modulePublisher)
{
	return refuse(ERROR_ACCESS_DENIED);
}
ORDINAL(31, EPSetModuleFlagW)
