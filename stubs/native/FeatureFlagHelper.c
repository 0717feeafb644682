/*
 * Stand-in for FeatureFlagHelper.dll, the product's feature-flag library (built as Receiver/FeatureFlagHelper.dll).
 * Flags come from the plain file FeatureFlagHelper.flags beside the library, one "name=value" a line,
 * read at each call. Each is...Enabled export reads the flag of its own name. Strings are UTF-16, BOOL is 4 bytes.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;
enum { FLAG_FOUND = 0, FLAG_NOTFOUND = 1 };

static void to_utf8(const uint16_t *text, char *out, size_t size)
{
	size_t n = 0;
	for (; text && *text && n + 1 < size; text++)
		out[n++] = *text < 128 ? (char)*text : '?';
	out[n] = 0;
}

/* Copies the value of flag name into value; returns FLAG_FOUND or FLAG_NOTFOUND. */
static int read_flag(const char *name, char *value, size_t size)
{
	Dl_info info;
	char library[4096], path[4200];
	if (!dladdr((void *)read_flag, &info) || strlen(info.dli_fname) >= sizeof library)
		return FLAG_NOTFOUND;
	strcpy(library, info.dli_fname);
	snprintf(path, sizeof path, "%s/FeatureFlagHelper.flags", dirname(library));

	FILE *file = fopen(path, "r");
	if (file == NULL)
		return FLAG_NOTFOUND;
	char line[1024];
	int status = FLAG_NOTFOUND;
	size_t length = strlen(name);
	while (status == FLAG_NOTFOUND && fgets(line, sizeof line, file))
	{
		if (strncmp(line, name, length) != 0 || line[length] != '=')
			continue;
		snprintf(value, size, "%s", line + length + 1);
		value[strcspn(value, "\r\n")] = 0;
		status = FLAG_FOUND;
	}
	fclose(file);
	return status;
}

static BOOL flag_enabled(const char *name, int *status)
{
	char value[256];
	int found = read_flag(name, value, sizeof value);
	if (status)
		*status = found;
	return found == FLAG_FOUND && (strcmp(value, "true") == 0 || strcmp(value, "1") == 0);
}

BOOL isFeatureEnabled(const uint16_t *key, int *status)
{
	char name[256];
	to_utf8(key, name, sizeof name);
	return flag_enabled(name, status);
}

int getFeatureFlagStringValue(const uint16_t *key, uint16_t *value, int size)
{
	char name[256], text[256];
	to_utf8(key, name, sizeof name);
	int status = read_flag(name, text, sizeof text);
	int n = 0;
	for (; status == FLAG_FOUND && text[n] && n + 1 < size; n++)
		value[n] = (unsigned char)text[n];
	if (size > 0)
		value[n] = 0;
	return status;
}

int getFeatureFlagDwordValue(const uint16_t *key, int *status)
{
	char name[256], text[256];
	to_utf8(key, name, sizeof name);
	*status = read_flag(name, text, sizeof text);
	return *status == FLAG_FOUND ? (int)strtol(text, NULL, 0) : 0;
}

int GetUpdaterChannelingConfig(void)
{
	char text[256];
	return read_flag("GetUpdaterChannelingConfig", text, sizeof text) == FLAG_FOUND ? (int)strtol(text, NULL, 0) : 0;
}

#define BOOL_FLAG(name) BOOL name(void) { return flag_enabled(#name, NULL); }
BOOL_FLAG(isAuthmanLiteEnabled)
BOOL_FLAG(isLongLivedTokenEnabled)
BOOL_FLAG(isConnectionLeaseEnabled)
BOOL_FLAG(isSentryCrashReportingEnabled)
BOOL_FLAG(isIcaFileInMemoryEnabled)
BOOL_FLAG(isSendNetworkInfoToCASEnabled)
BOOL_FLAG(isHTTPRedirectionEnabled)
BOOL_FLAG(isUserAgentControllerEnabled)
BOOL_FLAG(isTokenStoringEnabled)
BOOL_FLAG(isProxyAuthUIEnabled)
BOOL_FLAG(isConfigAccountFromSelfServiceEnabled)
BOOL_FLAG(isSoftwareRenderingEnabledforSelfService)
BOOL_FLAG(isAnalyticsBufferingEnabled)
BOOL_FLAG(isAccountMigrationEnabled)
BOOL_FLAG(isEdgeWebviewEnabled)
BOOL_FLAG(isSilentAutoUpdateEnabled)
BOOL_FLAG(isOverLayGreyScreenRemovalEnabled)
BOOL_FLAG(UseWorkspaceBrowserAsSystemBrowser)
BOOL_FLAG(isWorkspaceBrowserSSOEnabled)
BOOL_FLAG(isJumpListSupportEnabled)
BOOL_FLAG(isStartMenuActionsSupportEnabled)
BOOL_FLAG(isReconnectionPromptEnabled)
BOOL_FLAG(isNewLaunchExpEnabled)
BOOL_FLAG(isPerformanceInstrumentationEnabled)
BOOL_FLAG(isAppProtectionAntiDllInjectionEnabled)
