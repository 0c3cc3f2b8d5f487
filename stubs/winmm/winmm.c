/* Stand-in for the waveOut functions of Windows' winmm.dll that DorteRa's WAVE, WaveHader and
 * WaveOutputStream call. Mono maps winmm.dll to this library through DorteRa.dll.config (<dllmap>).
 * There is one playback device. Queued headers are played in order at the format's real rate by a
 * thread per open device, scaled by the waveOutSetVolume volume (low word left, high word right), and
 * what was played goes to the WAV file named by RADIKA_WAVEOUT_WAV when that is set (the newest open
 * device takes the file over; its RIFF sizes are brought up to date every 200 ms and on close). */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_NOMEM 7
#define MMSYSERR_INVALPARAM 11
#define WAVERR_BADFORMAT 32
#define WAVERR_STILLPLAYING 33
#define WAVERR_UNPREPARED 34

#define WHDR_DONE 0x01
#define WHDR_PREPARED 0x02
#define WHDR_INQUEUE 0x10

#define WAVE_MAPPER 0xFFFFFFFFu
#define DEVICE_MAGIC 0x574f5554u

/* WAVEHDR with the platform's pointer size, as WAVE.WAVEHDR declares it. */
typedef struct wavehdr {
	char *lpData;
	uint32_t dwBufferLength;
	uint32_t dwBytesRecorded;
	uintptr_t dwUser;
	uint32_t dwFlags;
	uint32_t dwLoops;
	struct wavehdr *lpNext;
	uintptr_t reserved;
} WAVEHDR;

typedef struct {
	uint16_t wFormatTag;
	uint16_t nChannels;
	uint32_t nSamplesPerSec;
	uint32_t nAvgBytesPerSec;
	uint16_t nBlockAlign;
	uint16_t wBitsPerSample;
} WAVEFORMAT;

/* WAVEOUTCAPSW */
typedef struct {
	uint16_t wMid;
	uint16_t wPid;
	uint32_t vDriverVersion;
	uint16_t szPname[32];
	uint32_t dwFormats;
	uint16_t wChannels;
	uint16_t wReserved1;
	uint32_t dwSupport;
} WAVEOUTCAPSW;

typedef struct wav_file {
	FILE *file;
	uint64_t data_size;
	struct timespec updated;
} WAV_FILE;

typedef struct {
	uint32_t magic;
	WAVEFORMAT format;
	pthread_mutex_t lock;
	pthread_cond_t wake;
	pthread_t thread;
	int closing;
	int paused;
	uint32_t volume;
	WAVEHDR *head, *tail;   /* queue, linked through lpNext */
	uint32_t offset;        /* bytes of head already played */
	int clock_running;
	struct timespec clock_base;
	uint64_t clock_bytes;   /* bytes played since clock_base */
	WAV_FILE *wav;
} DEVICE;

static pthread_mutex_t wav_guard = PTHREAD_MUTEX_INITIALIZER;
static WAV_FILE *wav_current;

static double seconds_between(const struct timespec *a, const struct timespec *b)
{
	return (double)(b->tv_sec - a->tv_sec) + (double)(b->tv_nsec - a->tv_nsec) / 1e9;
}

static void wav_update_sizes(WAV_FILE *w)
{
	uint32_t data = w->data_size > 0xFFFFFFFFu - 44 ? 0xFFFFFFFFu - 44 : (uint32_t)w->data_size;
	uint32_t riff = data + 36;
	long end = ftell(w->file);
	fseek(w->file, 4, SEEK_SET);
	fwrite(&riff, 4, 1, w->file);
	fseek(w->file, 40, SEEK_SET);
	fwrite(&data, 4, 1, w->file);
	fseek(w->file, end, SEEK_SET);
	fflush(w->file);
	clock_gettime(CLOCK_MONOTONIC, &w->updated);
}

static void wav_close_locked(WAV_FILE *w)
{
	if (w->file != NULL) {
		wav_update_sizes(w);
		fclose(w->file);
		w->file = NULL;
	}
	if (wav_current == w) wav_current = NULL;
}

static WAV_FILE *wav_open(const WAVEFORMAT *f)
{
	const char *path = getenv("RADIKA_WAVEOUT_WAV");
	if (path == NULL || *path == '\0') return NULL;
	WAV_FILE *w = calloc(1, sizeof(WAV_FILE));
	if (w == NULL) return NULL;
	pthread_mutex_lock(&wav_guard);
	if (wav_current != NULL) wav_close_locked(wav_current);
	w->file = fopen(path, "wb");
	if (w->file != NULL) {
		uint32_t u32; uint16_t u16;
		fwrite("RIFF", 1, 4, w->file); u32 = 36; fwrite(&u32, 4, 1, w->file);
		fwrite("WAVEfmt ", 1, 8, w->file); u32 = 16; fwrite(&u32, 4, 1, w->file);
		u16 = 1; fwrite(&u16, 2, 1, w->file);
		fwrite(&f->nChannels, 2, 1, w->file);
		fwrite(&f->nSamplesPerSec, 4, 1, w->file);
		fwrite(&f->nAvgBytesPerSec, 4, 1, w->file);
		fwrite(&f->nBlockAlign, 2, 1, w->file);
		fwrite(&f->wBitsPerSample, 2, 1, w->file);
		fwrite("data", 1, 4, w->file); u32 = 0; fwrite(&u32, 4, 1, w->file);
		fflush(w->file);
		clock_gettime(CLOCK_MONOTONIC, &w->updated);
		wav_current = w;
	}
	pthread_mutex_unlock(&wav_guard);
	return w;
}

static void wav_write(WAV_FILE *w, const void *data, size_t size)
{
	if (w == NULL) return;
	pthread_mutex_lock(&wav_guard);
	/* A file taken over by a newer device is closed; this one writes no more. */
	if (w->file != NULL) {
		struct timespec now;
		fwrite(data, 1, size, w->file);
		w->data_size += size;
		clock_gettime(CLOCK_MONOTONIC, &now);
		if (seconds_between(&w->updated, &now) >= 0.2) wav_update_sizes(w);
	}
	pthread_mutex_unlock(&wav_guard);
}

static void wav_release(WAV_FILE *w)
{
	if (w == NULL) return;
	pthread_mutex_lock(&wav_guard);
	wav_close_locked(w);
	pthread_mutex_unlock(&wav_guard);
	free(w);
}

/* Scales the samples by the device volume: 0xFFFF is as written, 0 is silence. */
static void apply_volume(const WAVEFORMAT *f, uint32_t volume, unsigned char *buf, uint32_t size)
{
	if (volume == 0xFFFFFFFFu) return;
	double gain[2] = { (volume & 0xFFFF) / 65535.0, (volume >> 16) / 65535.0 };
	uint32_t bytes = f->wBitsPerSample / 8;
	for (uint32_t pos = 0, i = 0; pos + bytes <= size; pos += bytes, i++) {
		double g = gain[(i % f->nChannels) == 0 || f->nChannels == 1 ? 0 : 1];
		if (bytes == 1) {
			int v = buf[pos] - 0x80;
			buf[pos] = (unsigned char)((int)(v * g) + 0x80);
		} else {
			int16_t v;
			memcpy(&v, buf + pos, 2);
			v = (int16_t)(v * g);
			memcpy(buf + pos, &v, 2);
		}
	}
}

static void finish_header(WAVEHDR *h)
{
	__atomic_store_n(&h->dwFlags, (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE, __ATOMIC_SEQ_CST);
}

static void *play_thread(void *arg)
{
	DEVICE *d = arg;
	/* About 10 ms a step. */
	uint32_t step = d->format.nAvgBytesPerSec / 100 / d->format.nBlockAlign * d->format.nBlockAlign;
	if (step == 0) step = d->format.nBlockAlign;
	unsigned char *chunk = malloc(step);

	pthread_mutex_lock(&d->lock);
	while (!d->closing) {
		if (d->paused || d->head == NULL) {
			/* The clock stands while nothing plays. */
			d->clock_running = 0;
			pthread_cond_wait(&d->wake, &d->lock);
			continue;
		}
		if (!d->clock_running) {
			clock_gettime(CLOCK_MONOTONIC, &d->clock_base);
			d->clock_bytes = 0;
			d->clock_running = 1;
		}

		WAVEHDR *h = d->head;
		uint32_t size = h->dwBufferLength - d->offset;
		if (size > step) size = step;
		memcpy(chunk, h->lpData + d->offset, size);
		d->offset += size;
		if (d->offset >= h->dwBufferLength) {
			d->head = h->lpNext;
			if (d->head == NULL) d->tail = NULL;
			d->offset = 0;
			h->lpNext = NULL;
			finish_header(h);
		}
		apply_volume(&d->format, d->volume, chunk, size);
		d->clock_bytes += size;
		double due = (double)d->clock_bytes / d->format.nAvgBytesPerSec;
		WAV_FILE *wav = d->wav;
		pthread_mutex_unlock(&d->lock);

		wav_write(wav, chunk, size);

		/* Waits until the clock reaches the end of what was just played. */
		struct timespec now;
		clock_gettime(CLOCK_MONOTONIC, &now);
		double wait = due - seconds_between(&d->clock_base, &now);
		if (wait > 0) {
			struct timespec ts = { (time_t)wait, (long)((wait - (time_t)wait) * 1e9) };
			nanosleep(&ts, NULL);
		}
		pthread_mutex_lock(&d->lock);
	}
	pthread_mutex_unlock(&d->lock);
	free(chunk);
	return NULL;
}

static DEVICE *device_of(void *hwo)
{
	DEVICE *d = hwo;
	return (d != NULL && d->magic == DEVICE_MAGIC) ? d : NULL;
}

uint32_t waveOutGetNumDevs(void)
{
	return 1;
}

uint32_t waveOutGetDevCapsW(uintptr_t id, WAVEOUTCAPSW *caps, uint32_t size)
{
	static const char name[] = "Stand-in Wave Device";
	if (id != 0 && id != WAVE_MAPPER && id != (uintptr_t)-1) return MMSYSERR_BADDEVICEID;
	if (caps == NULL || size < sizeof(WAVEOUTCAPSW)) return MMSYSERR_INVALPARAM;
	memset(caps, 0, sizeof(WAVEOUTCAPSW));
	for (size_t i = 0; i < sizeof(name) - 1; i++) caps->szPname[i] = (uint16_t)name[i];
	caps->vDriverVersion = 0x0100;
	caps->dwFormats = 0xFFF; /* WAVE_FORMAT_1M08 .. 4S16 */
	caps->wChannels = 2;
	caps->dwSupport = 0x0004 | 0x0008; /* WAVECAPS_VOLUME | WAVECAPS_LRVOLUME */
	return MMSYSERR_NOERROR;
}

uint32_t waveOutOpen(void **phwo, uint32_t id, const WAVEFORMAT *format, void *callback, void *instance, uint32_t flags)
{
	(void)callback; (void)instance; (void)flags;
	if (phwo == NULL || format == NULL) return MMSYSERR_INVALPARAM;
	*phwo = NULL;
	if (id != 0 && id != WAVE_MAPPER) return MMSYSERR_BADDEVICEID;
	if (format->wFormatTag != 1 || format->nChannels == 0 || format->nSamplesPerSec == 0 ||
		(format->wBitsPerSample != 8 && format->wBitsPerSample != 16) ||
		format->nBlockAlign != format->nChannels * format->wBitsPerSample / 8 ||
		format->nAvgBytesPerSec != format->nSamplesPerSec * format->nBlockAlign)
		return WAVERR_BADFORMAT;

	DEVICE *d = calloc(1, sizeof(DEVICE));
	if (d == NULL) return MMSYSERR_NOMEM;
	d->magic = DEVICE_MAGIC;
	d->format = *format;
	d->volume = 0xFFFFFFFFu;
	pthread_mutex_init(&d->lock, NULL);
	pthread_cond_init(&d->wake, NULL);
	d->wav = wav_open(format);
	if (pthread_create(&d->thread, NULL, play_thread, d) != 0) {
		wav_release(d->wav);
		free(d);
		return MMSYSERR_NOMEM;
	}
	*phwo = d;
	return MMSYSERR_NOERROR;
}

uint32_t waveOutClose(void *hwo)
{
	DEVICE *d = device_of(hwo);
	if (d == NULL) return MMSYSERR_INVALHANDLE;
	pthread_mutex_lock(&d->lock);
	if (d->head != NULL) {
		pthread_mutex_unlock(&d->lock);
		return WAVERR_STILLPLAYING;
	}
	d->closing = 1;
	pthread_cond_broadcast(&d->wake);
	pthread_mutex_unlock(&d->lock);
	pthread_join(d->thread, NULL);
	wav_release(d->wav);
	d->magic = 0;
	pthread_mutex_destroy(&d->lock);
	pthread_cond_destroy(&d->wake);
	free(d);
	return MMSYSERR_NOERROR;
}

uint32_t waveOutPrepareHeader(void *hwo, WAVEHDR *h, uint32_t size)
{
	if (device_of(hwo) == NULL) return MMSYSERR_INVALHANDLE;
	if (h == NULL || size < sizeof(WAVEHDR)) return MMSYSERR_INVALPARAM;
	h->dwFlags |= WHDR_PREPARED;
	return MMSYSERR_NOERROR;
}

uint32_t waveOutUnprepareHeader(void *hwo, WAVEHDR *h, uint32_t size)
{
	if (device_of(hwo) == NULL) return MMSYSERR_INVALHANDLE;
	if (h == NULL || size < sizeof(WAVEHDR)) return MMSYSERR_INVALPARAM;
	if (__atomic_load_n(&h->dwFlags, __ATOMIC_SEQ_CST) & WHDR_INQUEUE) return WAVERR_STILLPLAYING;
	h->dwFlags &= ~WHDR_PREPARED;
	return MMSYSERR_NOERROR;
}

uint32_t waveOutWrite(void *hwo, WAVEHDR *h, uint32_t size)
{
	DEVICE *d = device_of(hwo);
	if (d == NULL) return MMSYSERR_INVALHANDLE;
	if (h == NULL || size < sizeof(WAVEHDR)) return MMSYSERR_INVALPARAM;
	if (!(h->dwFlags & WHDR_PREPARED)) return WAVERR_UNPREPARED;
	pthread_mutex_lock(&d->lock);
	if (h->dwFlags & WHDR_INQUEUE) {
		pthread_mutex_unlock(&d->lock);
		return MMSYSERR_INVALPARAM;
	}
	h->lpNext = NULL;
	__atomic_store_n(&h->dwFlags, (h->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE, __ATOMIC_SEQ_CST);
	if (h->dwBufferLength == 0) {
		finish_header(h);
	} else {
		if (d->tail != NULL) d->tail->lpNext = h; else d->head = h;
		d->tail = h;
		pthread_cond_broadcast(&d->wake);
	}
	pthread_mutex_unlock(&d->lock);
	return MMSYSERR_NOERROR;
}

uint32_t waveOutPause(void *hwo)
{
	DEVICE *d = device_of(hwo);
	if (d == NULL) return MMSYSERR_INVALHANDLE;
	pthread_mutex_lock(&d->lock);
	d->paused = 1;
	pthread_mutex_unlock(&d->lock);
	return MMSYSERR_NOERROR;
}

uint32_t waveOutRestart(void *hwo)
{
	DEVICE *d = device_of(hwo);
	if (d == NULL) return MMSYSERR_INVALHANDLE;
	pthread_mutex_lock(&d->lock);
	d->paused = 0;
	pthread_cond_broadcast(&d->wake);
	pthread_mutex_unlock(&d->lock);
	return MMSYSERR_NOERROR;
}

/* Returns every queued header, done, without playing the rest of it. */
uint32_t waveOutReset(void *hwo)
{
	DEVICE *d = device_of(hwo);
	if (d == NULL) return MMSYSERR_INVALHANDLE;
	pthread_mutex_lock(&d->lock);
	for (WAVEHDR *h = d->head; h != NULL;) {
		WAVEHDR *next = h->lpNext;
		h->lpNext = NULL;
		finish_header(h);
		h = next;
	}
	d->head = d->tail = NULL;
	d->offset = 0;
	pthread_mutex_unlock(&d->lock);
	return MMSYSERR_NOERROR;
}

uint32_t waveOutSetVolume(void *hwo, uint32_t volume)
{
	DEVICE *d = device_of(hwo);
	if (d == NULL) return MMSYSERR_INVALHANDLE;
	pthread_mutex_lock(&d->lock);
	d->volume = volume;
	pthread_mutex_unlock(&d->lock);
	return MMSYSERR_NOERROR;
}
