/*
 * Stand-in for the product's branding helper library (built as Receiver/ObrotroBrandHelper.dll).
 * GetImage returns a blank placeholder icon of the asked size, as the handle Mono's Icon.FromHandle reads
 * under libgdiplus (a GDI+ bitmap); UpdatePinProperty keeps the app user model ID given to a window, and
 * GetPinProperty reads it back, as the window's property store would.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stddef.h>

#define PixelFormat32bppARGB 0x26200A
#define MAX_WINDOWS 64

typedef int (*CreateBitmapFromScan0)(int width, int height, int stride, int format, void *scan0, void **bitmap);

static struct { intptr_t hwnd; uint16_t id[256]; } pinned[MAX_WINDOWS];

void *GetImage(int imageType, int cx, int cy)
{
	void *gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW);
	CreateBitmapFromScan0 create = gdiplus ? (CreateBitmapFromScan0)dlsym(gdiplus, "GdipCreateBitmapFromScan0") : NULL;
	void *bitmap = NULL;
	if (create == NULL || create(cx > 0 ? cx : 32, cy > 0 ? cy : 32, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
		return NULL;
	return bitmap;
}

static uint16_t *window_id(intptr_t hwnd)
{
	for (int i = 0; i < MAX_WINDOWS; i++)
		if (pinned[i].hwnd == hwnd || pinned[i].hwnd == 0)
		{
			pinned[i].hwnd = hwnd;
			return pinned[i].id;
		}
	return NULL;
}

int GetPinProperty(intptr_t hwnd, uint16_t *buffer, int size)
{
	uint16_t *id = window_id(hwnd);
	int n = 0;
	for (; id && id[n] && n + 1 < size; n++)
		buffer[n] = id[n];
	if (size > 0)
		buffer[n] = 0;
	return n;
}

/* The app user model ID (UTF-16) that pins the window; 0 on success. */
int UpdatePinProperty(intptr_t hwnd, const uint16_t *appUserModelId)
{
	uint16_t *id = window_id(hwnd);
	if (id == NULL)
		return -1;
	int n = 0;
	for (; appUserModelId && appUserModelId[n] && n < 255; n++)
		id[n] = appUserModelId[n];
	id[n] = 0;
	return 0;
}
