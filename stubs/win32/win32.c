/* Stand-in for the Windows user32/kernel32 functions that radika calls at start and every second.
 * Mono maps user32.dll and kernel32.dll to this library through radika.exe.config (<dllmap>), so the
 * program's own P/Invoke declarations run unchanged on Linux. There is no Win32 window manager here:
 * windows are always enabled, list views report no scrolling, and the execution state is kept in
 * memory (written to the file named by RADIKA_WIN32_LOG when set, so a run can see what was asked). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static uint32_t execution_state;

static void log_call(const char *what, unsigned long value)
{
	const char *path = getenv("RADIKA_WIN32_LOG");
	if (path == NULL || *path == '\0') return;
	FILE *f = fopen(path, "a");
	if (f == NULL) return;
	fprintf(f, "%s %lu\n", what, value);
	fclose(f);
}

int GetScrollPos(void *hwnd, int bar)
{
	(void)hwnd; (void)bar;
	return 0;
}

int IsWindowEnabled(void *hwnd)
{
	(void)hwnd;
	return 1;
}

uint32_t SetThreadExecutionState(uint32_t flags)
{
	uint32_t previous = execution_state;
	execution_state = flags;
	log_call("SetThreadExecutionState", flags);
	return previous;
}
