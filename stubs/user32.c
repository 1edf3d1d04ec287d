/*
 * Stand-in for the Windows API (user32) and for Winamp, built into libuser32.so when not on
 * Windows so that Mono finds the entry points the client calls through DllImport("user32").
 * It is not the real API: the scroll range is always 0..0, SendMessage does nothing, and
 * FindWindow knows a single window, Winamp's ("Winamp v1.x"), present only while the
 * environment variable WINAMP_TITLE is set; GetWindowText then gives that variable's text.
 */
#include <stdlib.h>
#include <string.h>

int GetScrollRange(void *hWnd, int nBar, int *lpMinPos, int *lpMaxPos)
{
	*lpMinPos = 0;
	*lpMaxPos = 0;
	return 1;
}

void *SendMessage(void *hWnd, int msg, int wParam, void *lParam)
{
	return NULL;
}

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
	if (lpClassName == NULL || strcmp(lpClassName, "Winamp v1.x") != 0 || getenv("WINAMP_TITLE") == NULL)
		return NULL;
	return (void *)1;
}

int GetWindowText(void *hWnd, char *lpString, int nMaxCount)
{
	const char *title = getenv("WINAMP_TITLE");
	if (hWnd == NULL || title == NULL || nMaxCount <= 0)
		return 0;
	strncpy(lpString, title, nMaxCount - 1);
	lpString[nMaxCount - 1] = '\0';
	return (int)strlen(lpString);
}
