/*
 * Stand-in for winmm.dll (the waveOut* functions: an audio output device) and msacm32.dll (the
 * acmStream* functions: the Audio Compression Manager), as Selmetra.Thermography.AudioLib's
 * AudioAPI calls them through DllImport. Mono maps both DLL names to this library with <dllmap>
 * in Selmetra.Thermography.AudioLib.dll.config.
 *
 * Wave-out: one device (id 0, or WAVE_MAPPER) that accepts PCM, 8/16 bits, mono/stereo. A device
 * thread consumes the queued buffers in real time at the format's byte rate (the sound goes
 * nowhere), then marks each done (WHDR_DONE) and signals the CALLBACK_EVENT event, as it also does
 * on open and close. Pause, restart and reset act on the queue. Under Mono an event handle is a
 * runtime handle, so it is set through the runtime's own SetEvent_internal call.
 * ACM: PCM to PCM conversions of sample rate (nearest earlier sample), bits and channels.
 * Only the functions and flags that AudioAPI's callers use are here.
 */
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_INVALPARAM 11
#define WAVERR_BADFORMAT 32
#define WAVERR_STILLPLAYING 33
#define WAVERR_UNPREPARED 34
#define ACMERR_NOTPOSSIBLE 512
#define ACMERR_UNPREPARED 514

#define WAVE_FORMAT_QUERY 0x0001
#define CALLBACK_TYPEMASK 0x00070000
#define CALLBACK_EVENT 0x00050000
#define WHDR_DONE 0x0001
#define WHDR_PREPARED 0x0002
#define WHDR_INQUEUE 0x0010
#define ACM_STREAMOPENF_QUERY 0x0001
#define ACM_STREAMSIZEF_DESTINATION 0x0001
#define ACM_STREAMCONVERTF_START 0x0010
#define ACMSTREAMHEADER_STATUSF_DONE 0x00010000
#define ACMSTREAMHEADER_STATUSF_PREPARED 0x00020000

/* Layouts as AudioAPI declares them (Pack=1). */
#pragma pack(push, 1)
typedef struct {
    int16_t wFormatTag, nChannels;
    int32_t nSamplesPerSec, nAvgBytesPerSec;
    int16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;

typedef struct wavehdr {
    uint8_t *lpData;
    uint32_t dwBufferLength, dwBytesRecorded;
    uintptr_t dwUser;
    uint32_t dwFlags, dwLoops;
    struct wavehdr *lpNext; /* the device's queue link */
    uintptr_t reserved;     /* bytes of this buffer played so far */
} WAVEHDR;

typedef struct {
    uint32_t cbStruct, fdwStatus;
    uintptr_t dwUser;
    uint8_t *pbSrc;
    uint32_t cbSrcLength, cbSrcLengthUsed;
    uintptr_t dwSrcUser;
    uint8_t *pbDst;
    uint32_t cbDstLength, cbDstLengthUsed;
    uintptr_t dwDstUser;
    uint32_t dwReservedDriver[10];
} ACMSTREAMHEADER;
#pragma pack(pop)

static int pcm_format_ok(const WAVEFORMATEX *f)
{
    return f && f->wFormatTag == 1 && (f->nChannels == 1 || f->nChannels == 2) &&
           (f->wBitsPerSample == 8 || f->wBitsPerSample == 16) && f->nSamplesPerSec > 0 &&
           f->nBlockAlign == f->nChannels * f->wBitsPerSample / 8;
}

/* ---- signalling a Mono event handle ---- */

static void *(*p_invoke)(void *method, void *obj, void **params, void **exc);
static void *(*p_attach)(void *domain);
static void (*p_detach)(void *thread);
static void *(*p_root_domain)(void);
static void *(*p_enter_gc_safe)(void **stackdata);
static void (*p_exit_gc_safe)(void *cookie, void **stackdata);
static void *set_event_method;
static pthread_once_t mono_once = PTHREAD_ONCE_INIT, method_once = PTHREAD_ONCE_INIT;

static void mono_resolve(void)
{
    p_invoke = (void *(*)(void *, void *, void **, void **))dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    p_attach = (void *(*)(void *))dlsym(RTLD_DEFAULT, "mono_thread_attach");
    p_detach = (void (*)(void *))dlsym(RTLD_DEFAULT, "mono_thread_detach");
    p_root_domain = (void *(*)(void))dlsym(RTLD_DEFAULT, "mono_get_root_domain");
    p_enter_gc_safe = (void *(*)(void **))dlsym(RTLD_DEFAULT, "mono_threads_enter_gc_safe_region");
    p_exit_gc_safe = (void (*)(void *, void **))dlsym(RTLD_DEFAULT, "mono_threads_exit_gc_safe_region");
}

/* Runs on a thread attached to the runtime. */
static void method_resolve(void)
{
    void *(*get_corlib)(void) = (void *(*)(void))dlsym(RTLD_DEFAULT, "mono_get_corlib");
    void *(*class_from_name)(void *, const char *, const char *) =
        (void *(*)(void *, const char *, const char *))dlsym(RTLD_DEFAULT, "mono_class_from_name");
    void *(*method_from_name)(void *, const char *, int) =
        (void *(*)(void *, const char *, int))dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    if (get_corlib && class_from_name && method_from_name) {
        void *k = class_from_name(get_corlib(), "System.Threading", "NativeEventCalls");
        if (k)
            set_event_method = method_from_name(k, "SetEvent_internal", 1);
    }
}

static void set_event(void *handle)
{
    if (!handle)
        return;
    pthread_once(&mono_once, mono_resolve);
    pthread_once(&method_once, method_resolve);
    if (set_event_method && p_invoke) {
        void *args[1] = {&handle};
        p_invoke(set_event_method, NULL, args, NULL);
    }
}

/* ---- wave-out device ---- */

typedef struct {
    pthread_mutex_t mu;
    pthread_cond_t cv;
    pthread_t thread;
    WAVEHDR *head;
    int paused, closing;
    int32_t bytes_per_sec;
    void *event; /* CALLBACK_EVENT handle, or NULL */
} wave_device;

static double now_sec(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static void *device_thread(void *arg)
{
    wave_device *d = arg;
    void *mono_thread = NULL, *gc_cookie = NULL, *stackmark = NULL;
    pthread_once(&mono_once, mono_resolve);
    /* Attached so that it may set events; the GC need not wait for it while it waits here. */
    if (p_attach && p_root_domain && p_enter_gc_safe && p_exit_gc_safe && p_detach) {
        mono_thread = p_attach(p_root_domain());
        gc_cookie = p_enter_gc_safe(&stackmark);
    }

    int ticking = 0;
    double last = 0;
    pthread_mutex_lock(&d->mu);
    while (!d->closing) {
        WAVEHDR *h = d->head;
        if (!h || d->paused) {
            ticking = 0;
            pthread_cond_wait(&d->cv, &d->mu);
            continue;
        }
        if (!ticking) {
            last = now_sec();
            ticking = 1;
        }
        pthread_mutex_unlock(&d->mu);
        struct timespec slice = {0, 5 * 1000 * 1000};
        nanosleep(&slice, NULL);
        pthread_mutex_lock(&d->mu);
        if (d->head != h || d->paused)
            continue;
        double t = now_sec();
        h->reserved += (uintptr_t)((t - last) * d->bytes_per_sec);
        last = t;
        if (h->reserved >= h->dwBufferLength) {
            d->head = h->lpNext;
            h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
            pthread_mutex_unlock(&d->mu);
            set_event(d->event);
            pthread_mutex_lock(&d->mu);
        }
    }
    pthread_mutex_unlock(&d->mu);
    if (mono_thread) {
        p_exit_gc_safe(gc_cookie, &stackmark);
        p_detach(mono_thread);
    }
    return NULL;
}

int32_t waveOutOpen(wave_device **phwo, intptr_t deviceId, WAVEFORMATEX *fmt, void *callback,
                    void *instance, uint32_t flags)
{
    (void)instance;
    if (deviceId != 0 && (int32_t)deviceId != -1)
        return MMSYSERR_BADDEVICEID;
    if (!pcm_format_ok(fmt))
        return WAVERR_BADFORMAT;
    if (flags & WAVE_FORMAT_QUERY)
        return 0;
    if (!phwo)
        return MMSYSERR_INVALPARAM;
    wave_device *d = calloc(1, sizeof *d);
    pthread_mutex_init(&d->mu, NULL);
    pthread_cond_init(&d->cv, NULL);
    d->bytes_per_sec = fmt->nSamplesPerSec * fmt->nBlockAlign;
    d->event = (flags & CALLBACK_TYPEMASK) == CALLBACK_EVENT ? callback : NULL;
    pthread_create(&d->thread, NULL, device_thread, d);
    *phwo = d;
    set_event(d->event); /* WOM_OPEN */
    return 0;
}

int32_t waveOutPrepareHeader(wave_device *d, WAVEHDR *h, uint32_t size)
{
    if (!d)
        return MMSYSERR_INVALHANDLE;
    if (!h || size < sizeof(WAVEHDR) || !h->lpData)
        return MMSYSERR_INVALPARAM;
    h->dwFlags |= WHDR_PREPARED;
    return 0;
}

int32_t waveOutUnprepareHeader(wave_device *d, WAVEHDR *h, uint32_t size)
{
    if (!d)
        return MMSYSERR_INVALHANDLE;
    if (!h || size < sizeof(WAVEHDR))
        return MMSYSERR_INVALPARAM;
    if (h->dwFlags & WHDR_INQUEUE)
        return WAVERR_STILLPLAYING;
    h->dwFlags &= ~WHDR_PREPARED;
    return 0;
}

int32_t waveOutWrite(wave_device *d, WAVEHDR *h, uint32_t size)
{
    if (!d)
        return MMSYSERR_INVALHANDLE;
    if (!h || size < sizeof(WAVEHDR))
        return MMSYSERR_INVALPARAM;
    if (!(h->dwFlags & WHDR_PREPARED))
        return WAVERR_UNPREPARED;
    pthread_mutex_lock(&d->mu);
    h->dwFlags = (h->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE;
    h->lpNext = NULL;
    h->reserved = 0;
    WAVEHDR **tail = &d->head;
    while (*tail)
        tail = &(*tail)->lpNext;
    *tail = h;
    pthread_cond_signal(&d->cv);
    pthread_mutex_unlock(&d->mu);
    return 0;
}

int32_t waveOutPause(wave_device *d)
{
    if (!d)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&d->mu);
    d->paused = 1;
    pthread_mutex_unlock(&d->mu);
    return 0;
}

int32_t waveOutRestart(wave_device *d)
{
    if (!d)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&d->mu);
    d->paused = 0;
    pthread_cond_signal(&d->cv);
    pthread_mutex_unlock(&d->mu);
    return 0;
}

/* Returns every queued buffer, marked done. */
int32_t waveOutReset(wave_device *d)
{
    if (!d)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&d->mu);
    WAVEHDR *h = d->head;
    d->head = NULL;
    int returned = 0;
    for (; h; h = h->lpNext, returned++)
        h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
    pthread_mutex_unlock(&d->mu);
    while (returned-- > 0)
        set_event(d->event);
    return 0;
}

int32_t waveOutClose(wave_device *d)
{
    if (!d)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&d->mu);
    if (d->head) {
        pthread_mutex_unlock(&d->mu);
        return WAVERR_STILLPLAYING;
    }
    d->closing = 1;
    pthread_cond_signal(&d->cv);
    pthread_mutex_unlock(&d->mu);
    pthread_join(d->thread, NULL);
    set_event(d->event); /* WOM_CLOSE */
    pthread_cond_destroy(&d->cv);
    pthread_mutex_destroy(&d->mu);
    free(d);
    return 0;
}

/* ---- ACM: PCM to PCM ---- */

typedef struct {
    WAVEFORMATEX src, dst;
    uint64_t in_pos, out_pos; /* source frames consumed and frames produced since START */
    int last[2];              /* the last source frame consumed */
} acm_stream;

static void read_frame(const acm_stream *s, const uint8_t *p, int v[2])
{
    for (int c = 0; c < s->src.nChannels; c++)
        v[c] = s->src.wBitsPerSample == 8 ? (p[c] - 128) * 256 : (int16_t)(p[2 * c] | p[2 * c + 1] << 8);
    if (s->src.nChannels == 1)
        v[1] = v[0];
}

static void write_frame(const acm_stream *s, uint8_t *p, const int v[2])
{
    int out[2] = {v[0], v[1]};
    if (s->dst.nChannels == 1)
        out[0] = (v[0] + v[1]) / 2;
    for (int c = 0; c < s->dst.nChannels; c++) {
        if (s->dst.wBitsPerSample == 8) {
            p[c] = (uint8_t)((out[c] >> 8) + 128);
        } else {
            p[2 * c] = (uint8_t)(out[c] & 0xFF);
            p[2 * c + 1] = (uint8_t)((out[c] >> 8) & 0xFF);
        }
    }
}

int32_t acmStreamOpen(acm_stream **phas, void *driver, WAVEFORMATEX *src, WAVEFORMATEX *dst,
                      void *filter, void *callback, void *instance, uint32_t flags)
{
    (void)driver, (void)filter, (void)callback, (void)instance;
    if (!pcm_format_ok(src) || !pcm_format_ok(dst))
        return ACMERR_NOTPOSSIBLE;
    if (flags & ACM_STREAMOPENF_QUERY)
        return 0;
    if (!phas)
        return MMSYSERR_INVALPARAM;
    acm_stream *s = calloc(1, sizeof *s);
    s->src = *src;
    s->dst = *dst;
    *phas = s;
    return 0;
}

int32_t acmStreamClose(acm_stream *s, uint32_t flags)
{
    (void)flags;
    if (!s)
        return MMSYSERR_INVALHANDLE;
    free(s);
    return 0;
}

/* Source bytes to the destination bytes they give at most, or destination bytes to the source
 * bytes that fit in them. */
int32_t acmStreamSize(acm_stream *s, uint32_t size, uint32_t *out, uint32_t flags)
{
    if (!s)
        return MMSYSERR_INVALHANDLE;
    uint64_t sr = s->src.nSamplesPerSec, dr = s->dst.nSamplesPerSec, frames;
    if (flags & ACM_STREAMSIZEF_DESTINATION) {
        frames = (uint64_t)(size / s->dst.nBlockAlign) * sr / dr;
        *out = (uint32_t)(frames * s->src.nBlockAlign);
    } else {
        frames = ((uint64_t)(size / s->src.nBlockAlign) * dr + sr - 1) / sr;
        *out = (uint32_t)(frames * s->dst.nBlockAlign);
    }
    return 0;
}

int32_t acmStreamPrepareHeader(acm_stream *s, ACMSTREAMHEADER *h, uint32_t reserved)
{
    (void)reserved;
    if (!s)
        return MMSYSERR_INVALHANDLE;
    if (!h || !h->pbSrc || !h->pbDst)
        return MMSYSERR_INVALPARAM;
    h->fdwStatus |= ACMSTREAMHEADER_STATUSF_PREPARED;
    return 0;
}

int32_t acmStreamUnprepareHeader(acm_stream *s, ACMSTREAMHEADER *h, uint32_t reserved)
{
    (void)reserved;
    if (!s)
        return MMSYSERR_INVALHANDLE;
    if (!h)
        return MMSYSERR_INVALPARAM;
    h->fdwStatus &= ~ACMSTREAMHEADER_STATUSF_PREPARED;
    return 0;
}

/* Output frame k takes source frame floor(k * srcRate / dstRate), counted from START. */
int32_t acmStreamConvert(acm_stream *s, ACMSTREAMHEADER *h, uint32_t flags)
{
    if (!s)
        return MMSYSERR_INVALHANDLE;
    if (!h)
        return MMSYSERR_INVALPARAM;
    if (!(h->fdwStatus & ACMSTREAMHEADER_STATUSF_PREPARED))
        return ACMERR_UNPREPARED;
    if (flags & ACM_STREAMCONVERTF_START)
        s->in_pos = s->out_pos = 0;

    uint64_t sr = s->src.nSamplesPerSec, dr = s->dst.nSamplesPerSec;
    uint64_t n_in = h->cbSrcLength / s->src.nBlockAlign, n_out_max = h->cbDstLength / s->dst.nBlockAlign;
    uint64_t k = 0;
    int v[2];
    for (; k < n_out_max; k++) {
        uint64_t j = (s->out_pos + k) * sr / dr;
        if (j >= s->in_pos + n_in)
            break;
        if (j < s->in_pos)
            memcpy(v, s->last, sizeof v);
        else
            read_frame(s, h->pbSrc + (j - s->in_pos) * s->src.nBlockAlign, v);
        write_frame(s, h->pbDst + k * s->dst.nBlockAlign, v);
    }
    /* A full destination leaves the source frames not yet reached for the next call. */
    uint64_t consumed = n_in;
    if (k == n_out_max) {
        uint64_t next = (s->out_pos + k) * sr / dr;
        consumed = next <= s->in_pos ? 0 : (next - s->in_pos < n_in ? next - s->in_pos : n_in);
    }
    if (consumed > 0)
        read_frame(s, h->pbSrc + (consumed - 1) * s->src.nBlockAlign, s->last);
    s->in_pos += consumed;
    s->out_pos += k;
    h->cbSrcLengthUsed = (uint32_t)(consumed * s->src.nBlockAlign);
    h->cbDstLengthUsed = (uint32_t)(k * s->dst.nBlockAlign);
    h->fdwStatus |= ACMSTREAMHEADER_STATUSF_DONE;
    return 0;
}
