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

/* user32 ExitWindowsEx: EWX_REBOOT 2, EWX_POWEROFF 8 (plus EWX_FORCE 4 ...). */
int ExitWindowsEx(uint32_t flags, int32_t reason)
{
	(void)reason;
	log_call("ExitWindowsEx", flags);
	return 1;
}

/* kernel32 LoadLibrary/GetProcAddress/FreeLibrary over dlopen/dlsym, for the AAC decoders that load
 * their library at run time (radika's DynamicAACAudioDecoder2). The Windows DLL names are mapped to
 * the Linux libraries: "libfaad2.dll" is Debian's libfaad2 (libfaad.so.2). Its NeAACDec* functions
 * take and fill C unsigned long, which is 64 bits on Linux and 32 on Windows, so NeAACDecInit and
 * NeAACDecDecode are handed out as wrappers with the Windows layout the program declares. Any other
 * name is passed to dlopen as it is. */
#include <dlfcn.h>
#include <string.h>
#include <strings.h>

struct faad_frame_info_linux {
	unsigned long bytesconsumed;
	unsigned long samples;
	unsigned char channels;
	unsigned char error;
	unsigned long samplerate;
	unsigned char sbr, object_type, header_type;
	unsigned char num_front_channels, num_side_channels, num_back_channels, num_lfe_channels;
	unsigned char channel_position[64];
	unsigned char ps;
};

struct faad_frame_info_windows {
	uint32_t bytesconsumed;
	uint32_t samples;
	unsigned char channels;
	unsigned char error;
	uint32_t samplerate;
	unsigned char sbr, object_type, header_type;
	unsigned char num_front_channels, num_side_channels, num_back_channels, num_lfe_channels;
	unsigned char channel_position[64];
	unsigned char ps;
};

static void *faad_lib;
static long (*faad_init)(void *, unsigned char *, unsigned long, unsigned long *, unsigned char *);
static void *(*faad_decode)(void *, struct faad_frame_info_linux *, unsigned char *, unsigned long);

static int32_t faad_init_windows(void *h, unsigned char *buffer, uint32_t size, uint32_t *samplerate, unsigned char *channels)
{
	unsigned long rate = 0;
	long r = faad_init(h, buffer, size, &rate, channels);
	*samplerate = (uint32_t)rate;
	return (int32_t)r;
}

static void *faad_decode_windows(void *h, struct faad_frame_info_windows *info, unsigned char *buffer, uint32_t size)
{
	struct faad_frame_info_linux l;
	memset(&l, 0, sizeof l);
	void *pcm = faad_decode(h, &l, buffer, size);
	info->bytesconsumed = (uint32_t)l.bytesconsumed;
	info->samples = (uint32_t)l.samples;
	info->channels = l.channels;
	info->error = l.error;
	info->samplerate = (uint32_t)l.samplerate;
	info->sbr = l.sbr;
	info->object_type = l.object_type;
	info->header_type = l.header_type;
	info->num_front_channels = l.num_front_channels;
	info->num_side_channels = l.num_side_channels;
	info->num_back_channels = l.num_back_channels;
	info->num_lfe_channels = l.num_lfe_channels;
	memcpy(info->channel_position, l.channel_position, sizeof info->channel_position);
	info->ps = l.ps;
	return pcm;
}

void *LoadLibrary(const char *name)
{
	if (name == NULL) return NULL;
	log_call(name, 0);
	if (strcasecmp(name, "libfaad2.dll") == 0)
	{
		void *lib = dlopen("libfaad.so.2", RTLD_NOW);
		if (lib != NULL) faad_lib = lib;
		return lib;
	}
	return dlopen(name, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *name)
{
	if (module == NULL || name == NULL) return NULL;
	void *proc = dlsym(module, name);
	if (proc == NULL || module != faad_lib) return proc;
	if (strcmp(name, "NeAACDecInit") == 0)
	{
		faad_init = proc;
		return (void *)faad_init_windows;
	}
	if (strcmp(name, "NeAACDecDecode") == 0)
	{
		faad_decode = proc;
		return (void *)faad_decode_windows;
	}
	return proc;
}

int FreeLibrary(void *module)
{
	return module != NULL && dlclose(module) == 0;
}
