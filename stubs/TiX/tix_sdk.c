/*
 * Stand-in for TiX_sdk_32.dll, the SDK 011 uses (Phantom/PhantomWrapper.cs) to read a camera
 * maker's IRB images and sequences and to convert their pixel values to temperatures. The maker's
 * SDK and its IRB layout cannot be had; this library serves the same calls from a plain file of
 * its own (not the maker's format), which the tests write:
 *
 *   "TIXS"
 *   uint32 header size (sizeof irdata_header below), uint32 frame count,
 *   uint32 visible header size (sizeof vis_header), uint32 visible data length,
 *   uint32 definitions length
 *   frame count x { irdata_header, uint16 pixels[imgWidth * imgHeight] }
 *   vis_header, visible data (when its length is not 0)
 *   definitions text (when its length is not 0)
 *
 * vc_irbonline_write_irb_file writes a one-frame file of this kind.
 * Temperatures are Kelvin everywhere, in the header (tempVals, tmin, tmax, ambTemp, pathTemp,
 * level, span) as in the results, as 011's importer reads the header. tempVals holds nrTemps
 * apparent temperatures at pixel values evenly spread over 0..65535; the apparent temperature of a
 * pixel is interpolated linearly in it and corrected for emissivity, transmission (tauP, 0 meaning
 * 1), background (ambTemp) and path (pathTemp) temperatures with the grey-body law on T^4.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <math.h>

#define VC_RES_OK 0
#define VC_RES_FILE_OPEN_ERROR -101
#define VC_RES_FILE_READ_ERROR -102
#define VC_RES_IMAGE_NO_DATA_FOUND -104
#define VC_RES_INVALID_SEQUENCE_HANDLE -107
#define VC_RES_SEQUENCE_NO_DATA_AVAILABLE -109
#define VC_RES_AUDIO_NO_DATA_FOUND -110
#define VC_RES_NO_CAMERA -152
#define VC_RES_ILLEGAL_TEMPHANDLE -201

#pragma pack(push, 4)
typedef struct {           /* the layout of PhantomWrapper.VC_IRB_IRDATA_HEADER_v2 */
    uint32_t length, version;
    uint16_t crc16;
    uint8_t reserved0[22];
    uint16_t compression, imgWidth, imgHeight, reserved1;
    float emissivity, objDistance, ambTemp, absoConst, pathTemp, tauP, lambda;
    uint16_t nrTemps;
    float tempVals[270];
    float camtemps[6];
    float tmin, tmax;
    char camera_name[22], reserved2[2], lens_name[32], lens_spec[32], lens_sn[16];
    float hfov, vfov;
    char calib_ver[4];
    char smooth, microscan;
    float level, span;
    double imgTime;
    uint32_t imgMilliTime;
    char imageComment[80];
    float zoom_hor, zoom_vert;
    uint8_t palette;
    uint32_t frameId;
    uint64_t timeStamp, trigStamp;
    uint8_t reserved3[15];
} irdata_header;
#pragma pack(pop)

#pragma pack(push, 1)
typedef struct { uint32_t length, version, pixelFmt, visWidth, visHeight; } vis_header;
#pragma pack(pop)

typedef struct {
    unsigned char *data;
    long length;
    uint32_t frames, visLength, defLength;
    long firstFrame;
} irb_file;

static int load(const char *name, irb_file *f)
{
    memset(f, 0, sizeof(*f));
    FILE *fp = fopen(name, "rb");
    if (!fp)
        return VC_RES_FILE_OPEN_ERROR;
    fseek(fp, 0, SEEK_END);
    f->length = ftell(fp);
    fseek(fp, 0, SEEK_SET);
    f->data = malloc(f->length > 0 ? f->length : 1);
    long got = (long)fread(f->data, 1, f->length, fp);
    fclose(fp);
    uint32_t h[5];
    if (got != f->length || got < 24 || memcmp(f->data, "TIXS", 4) != 0)
        goto bad;
    memcpy(h, f->data + 4, sizeof(h));
    if (h[0] != sizeof(irdata_header) || h[2] != sizeof(vis_header))
        goto bad;
    f->frames = h[1];
    f->visLength = h[3];
    f->defLength = h[4];
    f->firstFrame = 24;
    return VC_RES_OK;
bad:
    free(f->data);
    f->data = NULL;
    return VC_RES_FILE_READ_ERROR;
}

/* Offset of frame i, or -1 when the file holds fewer frames. */
static long frame_at(const irb_file *f, uint32_t index)
{
    long pos = f->firstFrame;
    for (uint32_t i = 0; i < f->frames; i++)
    {
        if (pos + (long)sizeof(irdata_header) > f->length)
            return -1;
        const irdata_header *h = (const irdata_header *)(f->data + pos);
        long size = (long)sizeof(irdata_header) + 2L * h->imgWidth * h->imgHeight;
        if (pos + size > f->length)
            return -1;
        if (i == index)
            return pos;
        pos += size;
    }
    return index == f->frames ? pos : -1;
}

static int copy_frame(const irb_file *f, long pos, void *header, uint16_t **pixels)
{
    const irdata_header *h = (const irdata_header *)(f->data + pos);
    long bytes = 2L * h->imgWidth * h->imgHeight;
    memcpy(header, h, sizeof(irdata_header));
    *pixels = malloc(bytes ? bytes : 1);
    memcpy(*pixels, f->data + pos + sizeof(irdata_header), bytes);
    return VC_RES_OK;
}

int vc_irb_get_data_length(const char *name, uint32_t *lenIRPreview, uint32_t *lenIR, uint32_t *lenVIS,
                           uint32_t *lenAudio, uint32_t *lenDefinitions, uint32_t *irCount)
{
    irb_file f;
    int rc = load(name, &f);
    if (rc != VC_RES_OK)
        return rc;
    long first = frame_at(&f, 0);
    const irdata_header *h = first >= 0 && f.frames > 0 ? (const irdata_header *)(f.data + first) : NULL;
    *lenIRPreview = 0;
    *lenIR = h ? 2u * h->imgWidth * h->imgHeight : 0;
    *lenVIS = f.visLength;
    *lenAudio = 0;
    *lenDefinitions = f.defLength ? f.defLength + 1 : 0;
    *irCount = f.frames;
    free(f.data);
    return VC_RES_OK;
}

int vc_irb_get_irdata16(const char *name, void *header, uint16_t **pixels)
{
    irb_file f;
    int rc = load(name, &f);
    if (rc != VC_RES_OK)
        return rc;
    long pos = f.frames ? frame_at(&f, 0) : -1;
    rc = pos < 0 ? VC_RES_IMAGE_NO_DATA_FOUND : copy_frame(&f, pos, header, pixels);
    free(f.data);
    return rc;
}

int vc_irb_get_vis(const char *name, void *header, unsigned char **data)
{
    irb_file f;
    int rc = load(name, &f);
    if (rc != VC_RES_OK)
        return rc;
    long pos = frame_at(&f, f.frames);
    if (pos < 0 || pos + (long)sizeof(vis_header) + f.visLength > f.length)
    {
        free(f.data);
        return VC_RES_IMAGE_NO_DATA_FOUND;
    }
    memcpy(header, f.data + pos, sizeof(vis_header));
    *data = malloc(f.visLength ? f.visLength : 1);
    memcpy(*data, f.data + pos + sizeof(vis_header), f.visLength);
    free(f.data);
    return VC_RES_OK;
}

int vc_irb_get_definitions(const char *name, char *definitions, uint32_t length)
{
    irb_file f;
    int rc = load(name, &f);
    if (rc != VC_RES_OK)
        return rc;
    long pos = frame_at(&f, f.frames);
    if (length > 0)
        definitions[0] = 0;
    if (pos >= 0)
    {
        pos += sizeof(vis_header) + f.visLength;
        uint32_t n = f.defLength < length ? f.defLength : (length ? length - 1 : 0);
        if (pos + (long)n <= f.length && length > 0)
        {
            memcpy(definitions, f.data + pos, n);
            definitions[n] = 0;
        }
    }
    free(f.data);
    return VC_RES_OK;
}

int vc_irb_get_audio_wavefile(const char *irbName, const char *waveName)
{
    (void)irbName;
    (void)waveName;
    return VC_RES_AUDIO_NO_DATA_FOUND;
}

int vc_release_image(void *data)
{
    free(data);
    return VC_RES_OK;
}

/* ---- sequences ---- */

typedef struct { irb_file file; uint32_t next; } sequence;

int vc_irb_sequence_open(const char *name, void *header, uint16_t **pixels, intptr_t *nextId, sequence **handle)
{
    sequence *s = calloc(1, sizeof(sequence));
    int rc = load(name, &s->file);
    long pos = rc == VC_RES_OK && s->file.frames ? frame_at(&s->file, 0) : -1;
    if (pos < 0)
    {
        free(s->file.data);
        free(s);
        *handle = NULL;
        return rc != VC_RES_OK ? rc : VC_RES_IMAGE_NO_DATA_FOUND;
    }
    copy_frame(&s->file, pos, header, pixels);
    s->next = 1;
    *nextId = s->next;
    *handle = s;
    return VC_RES_OK;
}

int vc_irb_sequence_getnext_irdata(sequence *s, void *header, uint16_t **pixels, intptr_t *nextId)
{
    if (!s)
        return VC_RES_INVALID_SEQUENCE_HANDLE;
    long pos = s->next < s->file.frames ? frame_at(&s->file, s->next) : -1;
    if (pos < 0)
        return VC_RES_SEQUENCE_NO_DATA_AVAILABLE;
    copy_frame(&s->file, pos, header, pixels);
    *nextId = ++s->next;
    return VC_RES_OK;
}

int vc_irb_sequence_close(sequence *s)
{
    if (!s)
        return VC_RES_INVALID_SEQUENCE_HANDLE;
    free(s->file.data);
    free(s);
    return VC_RES_OK;
}

/* the older entry name of the same call */
int vc_irb_close_sequence(sequence *s)
{
    return vc_irb_sequence_close(s);
}

/* files of this stand-in hold neither an IR preview nor audio */
int vc_irb_get_irpreview(const char *name, void *header, void *data, uint32_t length)
{
    (void)name; (void)header; (void)data; (void)length;
    return VC_RES_IMAGE_NO_DATA_FOUND;
}

int vc_irb_get_audio_data(const char *name, void *header, void *data, uint32_t length)
{
    (void)name; (void)header; (void)data; (void)length;
    return VC_RES_AUDIO_NO_DATA_FOUND;
}

/* ---- writing ---- */

int vc_irbonline_write_irb_file(const char *name, const irdata_header *header, const uint16_t *pixels, uint32_t pixelCount,
                                const vis_header *visHeader, const unsigned char *visData, uint32_t visLength)
{
    FILE *fp = fopen(name, "wb");
    if (!fp)
        return VC_RES_FILE_OPEN_ERROR;
    uint32_t h[5] = { sizeof(irdata_header), 1, sizeof(vis_header), visData ? visLength : 0, 0 };
    long count = (long)header->imgWidth * header->imgHeight;
    fwrite("TIXS", 1, 4, fp);
    fwrite(h, sizeof(h), 1, fp);
    fwrite(header, sizeof(irdata_header), 1, fp);
    for (long i = 0; i < count; i++)
    {
        uint16_t v = i < (long)pixelCount ? pixels[i] : 0;
        fwrite(&v, 2, 1, fp);
    }
    vis_header vh;
    memset(&vh, 0, sizeof(vh));
    if (visHeader)
        vh = *visHeader;
    fwrite(&vh, sizeof(vh), 1, fp);
    if (visData && visLength)
        fwrite(visData, 1, visLength, fp);
    fclose(fp);
    return VC_RES_OK;
}

/* ---- temperature conversion ---- */

typedef struct { irdata_header header; } tempalg;

void *vc_tempalg_init(const irdata_header *header)
{
    if (!header || header->nrTemps < 2 || header->nrTemps > 270)
        return NULL;
    tempalg *ta = malloc(sizeof(tempalg));
    ta->header = *header;
    return ta;
}

int vc_tempalg_close_handle(tempalg *ta)
{
    if (!ta)
        return VC_RES_ILLEGAL_TEMPHANDLE;
    free(ta);
    return VC_RES_OK;
}

static double apparent(const irdata_header *h, double pixel)
{
    double step = 65535.0 / (h->nrTemps - 1);
    double x = pixel / step;
    int i = (int)floor(x);
    if (i < 0) i = 0;
    if (i > h->nrTemps - 2) i = h->nrTemps - 2;
    return h->tempVals[i] + (x - i) * (h->tempVals[i + 1] - h->tempVals[i]);
}

static double object_from_apparent(const irdata_header *h, double app)
{
    double e = h->emissivity > 0 ? h->emissivity : 1, t = h->tauP > 0 ? h->tauP : 1;
    double bg = pow(h->ambTemp, 4), path = pow(h->pathTemp, 4);
    double obj4 = (pow(app, 4) - t * (1 - e) * bg - (1 - t) * path) / (t * e);
    return obj4 > 0 ? pow(obj4, 0.25) : 0;
}

static double apparent_from_object(const irdata_header *h, double obj)
{
    double e = h->emissivity > 0 ? h->emissivity : 1, t = h->tauP > 0 ? h->tauP : 1;
    double bg = pow(h->ambTemp, 4), path = pow(h->pathTemp, 4);
    return pow(t * e * pow(obj, 4) + t * (1 - e) * bg + (1 - t) * path, 0.25);
}

int vc_tempalg_gettemp_frompixel(tempalg *ta, int pixel, int *withinCalRange, double *temperature)
{
    if (!ta)
        return VC_RES_ILLEGAL_TEMPHANDLE;
    double t = object_from_apparent(&ta->header, apparent(&ta->header, pixel));
    *temperature = t;
    *withinCalRange = ta->header.tmax <= ta->header.tmin || (t >= ta->header.tmin && t <= ta->header.tmax);
    return VC_RES_OK;
}

int vc_tempalg_gettemps_fromimage(tempalg *ta, const uint16_t *pixels, float *temperatures)
{
    if (!ta)
        return VC_RES_ILLEGAL_TEMPHANDLE;
    long count = (long)ta->header.imgWidth * ta->header.imgHeight;
    for (long i = 0; i < count; i++)
        temperatures[i] = (float)object_from_apparent(&ta->header, apparent(&ta->header, pixels[i]));
    return VC_RES_OK;
}

int vc_tempalg_getpixel_fromtemp(tempalg *ta, double temperature, int *pixel)
{
    if (!ta)
        return VC_RES_ILLEGAL_TEMPHANDLE;
    const irdata_header *h = &ta->header;
    double app = apparent_from_object(h, temperature);
    double step = 65535.0 / (h->nrTemps - 1);
    /* tempVals rise with the pixel value: find the segment holding app and invert it. */
    int i = 0;
    while (i < h->nrTemps - 2 && app > h->tempVals[i + 1])
        i++;
    double span = h->tempVals[i + 1] - h->tempVals[i];
    double p = (i + (span != 0 ? (app - h->tempVals[i]) / span : 0)) * step;
    if (p < 0) p = 0;
    if (p > 65535) p = 65535;
    *pixel = (int)lround(p);
    return VC_RES_OK;
}

/* 8-bit grey image: level is the middle and range the width of the temperature window */
int vc_tempalg_img16bit_tovideoimage(tempalg *ta, const uint16_t *pixels, unsigned char *video, double level, double range)
{
    if (!ta)
        return VC_RES_ILLEGAL_TEMPHANDLE;
    long n = (long)ta->header.imgWidth * ta->header.imgHeight;
    double low = level - range / 2;
    for (long i = 0; i < n; i++) {
        double t;
        int within;
        vc_tempalg_gettemp_frompixel(ta, pixels[i], &within, &t);
        double v = range > 0 ? (t - low) / range * 255.0 : 0;
        video[i] = (unsigned char)(v < 0 ? 0 : v > 255 ? 255 : lround(v));
    }
    return VC_RES_OK;
}

/* ---- live cameras: none is attached to this stand-in ---- */

int vc_irbonline_init(void) { return VC_RES_OK; }
int vc_irbonline_exit(void) { return VC_RES_OK; }
int vc_irbonline_enumerate_cameras(void *cameras, uint32_t maxCameras, uint32_t timeout)
{
    (void)cameras; (void)maxCameras; (void)timeout;
    return 0;
}
void *vc_irbonline_connect(const char *ip)
{
    (void)ip;
    return NULL;
}
int vc_irbonline_disconnect(void *cam) { (void)cam; return VC_RES_NO_CAMERA; }
int vc_irbonline_get_camera_info(uint32_t camNr, void *info) { (void)camNr; (void)info; return VC_RES_NO_CAMERA; }
int vc_irbonline_operate_command(void *cam, const char *cmd, char *answer, uint32_t timeout)
{
    (void)cam; (void)cmd; (void)timeout;
    if (answer)
        answer[0] = 0;
    return VC_RES_NO_CAMERA;
}
int vc_irbonline_set_livemode(void *cam, uint32_t liveMode, uint32_t skipIR, uint32_t skipVIS, uint32_t skipRGB)
{
    (void)cam; (void)liveMode; (void)skipIR; (void)skipVIS; (void)skipRGB;
    return VC_RES_NO_CAMERA;
}
int vc_irbonline_image_grab(void *cam) { (void)cam; return VC_RES_NO_CAMERA; }
int vc_irbonline_image_grab_stop(void *cam) { (void)cam; return VC_RES_NO_CAMERA; }
int vc_irbonline_image_grab_latest_ir(void *cam, void **data, void *header, int onlyNew)
{
    (void)cam; (void)header; (void)onlyNew;
    *data = NULL;
    return VC_RES_NO_CAMERA;
}
int vc_irbonline_image_grab_latest_vis(void *cam, void **data, void *header, int onlyNew)
{
    (void)cam; (void)header; (void)onlyNew;
    *data = NULL;
    return VC_RES_NO_CAMERA;
}
int vc_irbonline_image_grab_latest_rgb(void *cam, void **data, void *nx, void *ny, int onlyNew)
{
    (void)cam; (void)nx; (void)ny; (void)onlyNew;
    *data = NULL;
    return VC_RES_NO_CAMERA;
}
