/* Stand-in for the user32/kernel32 calls of the runner, over X11: a window handle is an X
   window id, its process comes from the X-Resource extension, its text is WM_NAME. There is no
   console window. Built as libuser32.so and libkernel32.so by install.sh. */
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/extensions/XRes.h>

typedef int (*EnumWindowsProc)(uintptr_t window, intptr_t param);

static Display *display(void)
{
	static Display *opened;
	if (!opened)
		opened = XOpenDisplay(NULL);
	return opened;
}

int EnumWindows(EnumWindowsProc proc, intptr_t param)
{
	Window root, parent, *children;
	unsigned int count, i;
	if (!display() || !XQueryTree(display(), DefaultRootWindow(display()), &root, &parent, &children, &count))
		return 0;
	for (i = 0; i < count && proc(children[i], param); i++)
		;
	XFree(children);
	return 1;
}

uint32_t GetWindowThreadProcessId(uintptr_t window, uint32_t *processId)
{
	XResClientIdSpec spec = { window, XRES_CLIENT_ID_PID_MASK };
	XResClientIdValue *values;
	long count, i;
	*processId = 0;
	if (XResQueryClientIds(display(), 1, &spec, &count, &values) != Success)
		return 0;
	for (i = 0; i < count; i++)
		if (XResGetClientPid(&values[i]) > 0)
			*processId = XResGetClientPid(&values[i]);
	XResClientIdsDestroy(count, values);
	return *processId;
}

int GetWindowTextW(uintptr_t window, uint16_t *text, int maxCount)
{
	char *name = NULL;
	int length = 0;
	if (maxCount > 0 && XFetchName(display(), window, &name) && name)
		for (; name[length] && length < maxCount - 1; length++)
			text[length] = (unsigned char) name[length];
	if (maxCount > 0)
		text[length] = 0;
	XFree(name);
	return length;
}

int ShowWindow(uintptr_t window, int command)
{
	if (command == 0)
		XUnmapWindow(display(), window);
	else
		XMapWindow(display(), window);
	XFlush(display());
	return 1;
}

uintptr_t GetConsoleWindow(void)
{
	return 0;
}
