/*
 * Stand-in for the Windows user32 library under Mono (built as libuser32.so):
 * GetSystemMetrics (the small icon size) and SendMessage, which keeps the icons that
 * WM_SETICON gives a window and hands them back on WM_GETICON.
 */
#include <stdint.h>

#define SM_CXSMICON 49
#define SM_CYSMICON 50
#define WM_GETICON 0x007F
#define WM_SETICON 0x0080
#define MAX_WINDOWS 64

static struct { intptr_t hwnd; intptr_t icons[2]; } windows[MAX_WINDOWS];

int GetSystemMetrics(int index)
{
	return index == SM_CXSMICON || index == SM_CYSMICON ? 16 : 0;
}

static intptr_t *window_icons(intptr_t hwnd)
{
	for (int i = 0; i < MAX_WINDOWS; i++)
		if (windows[i].hwnd == hwnd || windows[i].hwnd == 0)
		{
			windows[i].hwnd = hwnd;
			return windows[i].icons;
		}
	return 0;
}

/* WM_SETICON returns the window's previous icon of that kind (wParam: 0 small, 1 big). */
intptr_t SendMessage(intptr_t hwnd, unsigned int msg, int wparam, intptr_t lparam)
{
	intptr_t *icons = window_icons(hwnd);
	if (icons == 0 || (wparam != 0 && wparam != 1))
		return 0;
	intptr_t previous = icons[wparam];
	if (msg == WM_SETICON)
		icons[wparam] = lparam;
	return msg == WM_SETICON || msg == WM_GETICON ? previous : 0;
}
