/* Stand-in for the Windows Audio Compression Manager (msacm32.dll) calls of DorteRa's
 * ACMAudioDecoderDecodeStream: it decodes Windows Media Audio (WAVEFORMATEX tags 0x160-0x163) to
 * 16-bit PCM with Debian's libavcodec. Mono maps msacm32.dll to this library through
 * DorteRa.dll.config. A stream is one libavcodec decoder; acmStreamConvert feeds it the source in
 * nBlockAlign blocks and hands back the PCM, keeping what does not fit in the destination for the
 * next call. The ACMSTREAMHEADER layout is the Windows one (DWORD = 32 bits, DWORD_PTR = pointer). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <libavcodec/avcodec.h>

#define ACMERR_NOTPOSSIBLE 512
#define MMSYSERR_INVALPARAM 11
#define MMSYSERR_NOMEM 7
#define ACM_STREAMCONVERTF_END 0x20

#pragma pack(push, 1)
typedef struct {
	uint16_t wFormatTag;
	uint16_t nChannels;
	uint32_t nSamplesPerSec;
	uint32_t nAvgBytesPerSec;
	uint16_t nBlockAlign;
	uint16_t wBitsPerSample;
	uint16_t cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct {
	uint32_t cbStruct;
	uint32_t fdwStatus;
	uintptr_t dwUser;
	uint8_t *pbSrc;
	uint32_t cbSrcLength;
	uint32_t cbSrcLengthUsed;
	uintptr_t dwSrcUser;
	uint8_t *pbDst;
	uint32_t cbDstLength;
	uint32_t cbDstLengthUsed;
	uintptr_t dwDstUser;
} ACMSTREAMHEADER;

typedef struct {
	AVCodecContext *ctx;
	AVPacket *packet;
	AVFrame *frame;
	int block_align;
	int channels;
	uint32_t ratio;
	uint8_t *pending;
	size_t pending_size, pending_capacity;
} acm_stream;

static enum AVCodecID codec_of(uint16_t tag)
{
	switch (tag) {
	case 0x160: return AV_CODEC_ID_WMAV1;
	case 0x161: return AV_CODEC_ID_WMAV2;
	case 0x162: return AV_CODEC_ID_WMAPRO;
	case 0x163: return AV_CODEC_ID_WMALOSSLESS;
	default: return AV_CODEC_ID_NONE;
	}
}

uint32_t acmFormatSuggest(void *had, const WAVEFORMATEX *src, WAVEFORMATEX *dst, uint32_t cbDst, uint32_t flags)
{
	(void)had; (void)flags;
	if (src == NULL || dst == NULL || cbDst < 16) return MMSYSERR_INVALPARAM;
	if (codec_of(src->wFormatTag) == AV_CODEC_ID_NONE) return ACMERR_NOTPOSSIBLE;
	dst->wFormatTag = 1;
	dst->nChannels = src->nChannels;
	dst->nSamplesPerSec = src->nSamplesPerSec;
	dst->wBitsPerSample = 16;
	dst->nBlockAlign = (uint16_t)(src->nChannels * 2);
	dst->nAvgBytesPerSec = src->nSamplesPerSec * dst->nBlockAlign;
	if (cbDst >= sizeof(WAVEFORMATEX)) dst->cbSize = 0;
	return 0;
}

uint32_t acmStreamOpen(acm_stream **phas, void *had, const WAVEFORMATEX *src, const WAVEFORMATEX *dst,
	void *filter, uintptr_t callback, uintptr_t instance, uint32_t flags)
{
	(void)had; (void)filter; (void)callback; (void)instance; (void)flags;
	if (phas == NULL || src == NULL || dst == NULL || dst->wFormatTag != 1 || dst->wBitsPerSample != 16)
		return MMSYSERR_INVALPARAM;
	const AVCodec *codec = avcodec_find_decoder(codec_of(src->wFormatTag));
	if (codec == NULL) return ACMERR_NOTPOSSIBLE;
	acm_stream *s = calloc(1, sizeof *s);
	if (s == NULL) return MMSYSERR_NOMEM;
	s->ctx = avcodec_alloc_context3(codec);
	s->ctx->sample_rate = (int)src->nSamplesPerSec;
	av_channel_layout_default(&s->ctx->ch_layout, src->nChannels);
	s->ctx->bit_rate = (int64_t)src->nAvgBytesPerSec * 8;
	s->ctx->block_align = src->nBlockAlign;
	if (src->cbSize > 0) {
		s->ctx->extradata = av_mallocz(src->cbSize + AV_INPUT_BUFFER_PADDING_SIZE);
		memcpy(s->ctx->extradata, (const uint8_t *)src + sizeof(WAVEFORMATEX), src->cbSize);
		s->ctx->extradata_size = src->cbSize;
	}
	if (avcodec_open2(s->ctx, codec, NULL) < 0) {
		avcodec_free_context(&s->ctx);
		free(s);
		return ACMERR_NOTPOSSIBLE;
	}
	s->packet = av_packet_alloc();
	s->frame = av_frame_alloc();
	s->block_align = src->nBlockAlign > 0 ? src->nBlockAlign : 1;
	s->channels = src->nChannels;
	s->ratio = src->nAvgBytesPerSec > 0 ? dst->nAvgBytesPerSec / src->nAvgBytesPerSec + 1 : 64;
	*phas = s;
	return 0;
}

uint32_t acmStreamSize(acm_stream *s, uint32_t cbInput, uint32_t *pdwOutputBytes, uint32_t flags)
{
	(void)flags;
	if (s == NULL || pdwOutputBytes == NULL) return MMSYSERR_INVALPARAM;
	/* Twice the average ratio, plus room for a whole frame of the largest size. */
	*pdwOutputBytes = cbInput * s->ratio * 2 + 8192 * 2 * (uint32_t)s->channels;
	return 0;
}

uint32_t acmStreamPrepareHeader(acm_stream *s, ACMSTREAMHEADER *h, uint32_t flags)
{
	(void)flags;
	return s == NULL || h == NULL ? MMSYSERR_INVALPARAM : 0;
}

uint32_t acmStreamUnprepareHeader(acm_stream *s, ACMSTREAMHEADER *h, uint32_t flags)
{
	(void)flags;
	return s == NULL || h == NULL ? MMSYSERR_INVALPARAM : 0;
}

static int append(acm_stream *s, const uint8_t *data, size_t size)
{
	if (s->pending_capacity - s->pending_size < size) {
		size_t capacity = (s->pending_size + size) * 2;
		uint8_t *p = realloc(s->pending, capacity);
		if (p == NULL) return -1;
		s->pending = p;
		s->pending_capacity = capacity;
	}
	memcpy(s->pending + s->pending_size, data, size);
	s->pending_size += size;
	return 0;
}

static int16_t to_s16(float v)
{
	v *= 32768.0f;
	if (v > 32767.0f) return 32767;
	if (v < -32768.0f) return -32768;
	return (int16_t)v;
}

/* Every frame the decoder has ready goes to the pending PCM as interleaved 16-bit samples. */
static int drain(acm_stream *s)
{
	while (avcodec_receive_frame(s->ctx, s->frame) == 0) {
		int n = s->frame->nb_samples, ch = s->channels;
		int16_t *pcm = malloc((size_t)n * ch * 2);
		if (pcm == NULL) return -1;
		enum AVSampleFormat fmt = s->frame->format;
		for (int i = 0; i < n; i++)
			for (int c = 0; c < ch; c++) {
				int16_t v = 0;
				if (fmt == AV_SAMPLE_FMT_FLTP) v = to_s16(((float *)s->frame->extended_data[c])[i]);
				else if (fmt == AV_SAMPLE_FMT_FLT) v = to_s16(((float *)s->frame->data[0])[i * ch + c]);
				else if (fmt == AV_SAMPLE_FMT_S16P) v = ((int16_t *)s->frame->extended_data[c])[i];
				else if (fmt == AV_SAMPLE_FMT_S16) v = ((int16_t *)s->frame->data[0])[i * ch + c];
				else if (fmt == AV_SAMPLE_FMT_S32P) v = (int16_t)(((int32_t *)s->frame->extended_data[c])[i] >> 16);
				pcm[i * ch + c] = v;
			}
		int r = append(s, (uint8_t *)pcm, (size_t)n * ch * 2);
		free(pcm);
		av_frame_unref(s->frame);
		if (r < 0) return -1;
	}
	return 0;
}

uint32_t acmStreamConvert(acm_stream *s, ACMSTREAMHEADER *h, uint32_t flags)
{
	if (s == NULL || h == NULL) return MMSYSERR_INVALPARAM;
	uint32_t used = 0;
	int end = (flags & ACM_STREAMCONVERTF_END) != 0;
	while (used < h->cbSrcLength) {
		uint32_t size = h->cbSrcLength - used;
		if (size > (uint32_t)s->block_align) size = (uint32_t)s->block_align;
		if (size < (uint32_t)s->block_align && !end) break;
		if (av_new_packet(s->packet, (int)size) < 0) return MMSYSERR_NOMEM;
		memcpy(s->packet->data, h->pbSrc + used, size);
		/* A block the decoder rejects is skipped, as a damaged block would be. */
		avcodec_send_packet(s->ctx, s->packet);
		av_packet_unref(s->packet);
		used += size;
		if (drain(s) < 0) return MMSYSERR_NOMEM;
	}
	if (end) {
		avcodec_send_packet(s->ctx, NULL);
		if (drain(s) < 0) return MMSYSERR_NOMEM;
	}
	uint32_t out = s->pending_size < h->cbDstLength ? (uint32_t)s->pending_size : h->cbDstLength;
	memcpy(h->pbDst, s->pending, out);
	memmove(s->pending, s->pending + out, s->pending_size - out);
	s->pending_size -= out;
	h->cbSrcLengthUsed = used;
	h->cbDstLengthUsed = out;
	return 0;
}

uint32_t acmStreamClose(acm_stream *s, uint32_t flags)
{
	(void)flags;
	if (s == NULL) return MMSYSERR_INVALPARAM;
	av_packet_free(&s->packet);
	av_frame_free(&s->frame);
	avcodec_free_context(&s->ctx);
	free(s->pending);
	free(s);
	return 0;
}
