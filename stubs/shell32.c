/* Stand-in for the Windows shell's notification area (Shell_NotifyIcon of shell32), built into libshell32.so beside
   Galralia.exe. It keeps the icons by window and id, and prints to standard error each change a user would see. */
#include <stdio.h>
#include <string.h>

enum { NIM_ADD, NIM_MODIFY, NIM_DELETE };
enum { NIF_MESSAGE = 0x01, NIF_ICON = 0x02, NIF_TIP = 0x04, NIF_STATE = 0x08, NIF_INFO = 0x10 };
enum { NIS_HIDDEN = 0x01 };

/* NOTIFYICONDATA as NotifyIcon.cs declares it. */
typedef struct
{
	unsigned int cbSize;
	void *hWnd;
	unsigned int uID;
	unsigned int uFlags;
	unsigned int uCallbackMessage;
	void *hIcon;
	char szTip[128];
	unsigned int dwState;
	unsigned int dwStateMask;
	char szInfo[256];
	unsigned int uTimeout;
	char szInfoTitle[64];
	unsigned int dwInfoFlags;
} NOTIFYICONDATA;

static NOTIFYICONDATA icons[64];
static int used[64];

static int find(const NOTIFYICONDATA *data)
{
	int i;
	for (i = 0; i < 64; i++)
		if (used[i] && icons[i].hWnd == data->hWnd && icons[i].uID == data->uID)
			return i;
	return -1;
}

static void apply(NOTIFYICONDATA *icon, const NOTIFYICONDATA *data)
{
	static const char *kinds[] = { "message", "info", "warning", "error" };
	unsigned int state;

	if (data->uFlags & NIF_MESSAGE)
		icon->uCallbackMessage = data->uCallbackMessage;
	if (data->uFlags & NIF_ICON)
	{
		icon->hIcon = data->hIcon;
		fprintf(stderr, "tray: icon %u: icon set\n", icon->uID);
	}
	if (data->uFlags & NIF_TIP)
	{
		memcpy(icon->szTip, data->szTip, sizeof icon->szTip);
		fprintf(stderr, "tray: icon %u: tooltip \"%.128s\"\n", icon->uID, icon->szTip);
	}
	if (data->uFlags & NIF_STATE)
	{
		state = (icon->dwState & ~data->dwStateMask) | (data->dwState & data->dwStateMask);
		if ((state ^ icon->dwState) & NIS_HIDDEN)
			fprintf(stderr, "tray: icon %u: %s\n", icon->uID, state & NIS_HIDDEN ? "hidden" : "shown");
		icon->dwState = state;
	}
	if (data->uFlags & NIF_INFO)
		fprintf(stderr, "tray: icon %u: balloon %s \"%.64s\": %.256s\n", icon->uID, kinds[data->dwInfoFlags & 0x03],
			data->szInfoTitle, data->szInfo);
}

int Shell_NotifyIcon(unsigned int message, NOTIFYICONDATA *data)
{
	int i = find(data);
	NOTIFYICONDATA added;

	if (message == NIM_ADD)
	{
		if (i >= 0)
			return 0;
		for (i = 0; i < 64 && used[i]; i++)
			;
		if (i == 64)
			return 0;
		memset(&icons[i], 0, sizeof icons[i]);
		icons[i].hWnd = data->hWnd;
		icons[i].uID = data->uID;
		icons[i].dwState = NIS_HIDDEN;
		used[i] = 1;
		fprintf(stderr, "tray: icon %u added\n", data->uID);
		added = *data;
		if (!(added.uFlags & NIF_STATE))
		{
			/* An icon is shown when it is added, unless its state says hidden. */
			added.uFlags |= NIF_STATE;
			added.dwState = 0;
			added.dwStateMask = NIS_HIDDEN;
		}
		apply(&icons[i], &added);
		return 1;
	}
	if (i < 0)
		return 0;
	if (message == NIM_MODIFY)
		apply(&icons[i], data);
	else if (message == NIM_DELETE)
	{
		used[i] = 0;
		fprintf(stderr, "tray: icon %u removed\n", data->uID);
	}
	return 1;
}
