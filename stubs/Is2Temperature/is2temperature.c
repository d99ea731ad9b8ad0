/*
 * Stand-in for Is2Temperature.dll, the temperature SDK of a camera maker whose IS2 images and IS3
 * movies 011 opens (GuideCameraIS2SDK/GuideAPIImport.cs). The maker's library and file layout
 * cannot be had; this library serves the same calls from a plain file of its own (not the maker's
 * format), which the tests write:
 *
 *   "GIS2"                       4 bytes
 *   int32 width, int32 height
 *   int16 emissivity x100, int16 distance x10 m, int16 background C, int16 transmission x100,
 *   int16 humidity %
 *   float gain, float offset     apparent temperature C = gain * y16 + offset
 *   int16 y16[width * height]    row by row (present in IS2 files; IS3 frames come separately)
 *
 * openIS2File is handed either such a file or a zip IS2 holding it as the entry
 * "CalTempDataRex.gpbenc" (011 saves the whole image to a temporary zip for it).
 *
 * Temperatures are corrected for emissivity, background and transmission with the grey-body
 * law on T^4 (Kelvin).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <math.h>
#include <zlib.h>

typedef struct {
    int32_t width, height;
    int16_t emiss, distance, background, transmission, humidity;
    float gain, offset;
    int16_t *y16;
} measurement;

static measurement is2, is3;

static int parse(measurement *m, const unsigned char *data, long length, int withPixels)
{
    long header = 4 + 8 + 10 + 8;
    if (length < header || memcmp(data, "GIS2", 4) != 0)
        return -1;
    free(m->y16);
    memset(m, 0, sizeof(*m));
    memcpy(&m->width, data + 4, 4);
    memcpy(&m->height, data + 8, 4);
    memcpy(&m->emiss, data + 12, 2);
    memcpy(&m->distance, data + 14, 2);
    memcpy(&m->background, data + 16, 2);
    memcpy(&m->transmission, data + 18, 2);
    memcpy(&m->humidity, data + 20, 2);
    memcpy(&m->gain, data + 22, 4);
    memcpy(&m->offset, data + 26, 4);
    if (m->width <= 0 || m->height <= 0)
        return -1;
    m->y16 = calloc((size_t)m->width * m->height, sizeof(int16_t));
    if (withPixels && length >= header + 2L * m->width * m->height)
        memcpy(m->y16, data + header, 2L * m->width * m->height);
    return 0;
}

static double to_object(const measurement *m, double apparentC)
{
    double e = m->emiss / 100.0, t = m->transmission / 100.0;
    double bg = m->background + 273.15, app = apparentC + 273.15;
    if (e <= 0) e = 1;
    if (t <= 0) t = 1;
    double obj4 = (pow(app, 4) - (1 - e) * t * pow(bg, 4) - (1 - t) * pow(bg, 4)) / (e * t);
    return (obj4 > 0 ? pow(obj4, 0.25) : 0) - 273.15;
}

static double to_apparent(const measurement *m, double objectC)
{
    double e = m->emiss / 100.0, t = m->transmission / 100.0;
    double bg = m->background + 273.15, obj = objectC + 273.15;
    if (e <= 0) e = 1;
    if (t <= 0) t = 1;
    return pow(e * t * pow(obj, 4) + (1 - e) * t * pow(bg, 4) + (1 - t) * pow(bg, 4), 0.25) - 273.15;
}

static float temperature(const measurement *m, int16_t y16)
{
    return (float)to_object(m, m->gain * y16 + m->offset);
}

static uint32_t u32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint16_t u16(const unsigned char *p) { return (uint16_t)(p[0] | p[1] << 8); }

/* Finds the zip entry whose name ends with entryName (through the central directory) and returns
   its bytes, inflated when stored deflated; NULL when there is none. */
static unsigned char *zip_entry(const unsigned char *zip, long length, const char *entryName, long *entryLength)
{
    long eocd = length - 22;
    while (eocd >= 0 && u32(zip + eocd) != 0x06054b50)
        eocd--;
    if (eocd < 0)
        return NULL;
    long pos = u32(zip + eocd + 16);
    int count = u16(zip + eocd + 10);
    size_t want = strlen(entryName);
    for (int i = 0; i < count && pos + 46 <= length && u32(zip + pos) == 0x02014b50; i++)
    {
        int method = u16(zip + pos + 10);
        uint32_t compressed = u32(zip + pos + 20), size = u32(zip + pos + 24);
        int nameLength = u16(zip + pos + 28), extra = u16(zip + pos + 30), comment = u16(zip + pos + 32);
        long local = u32(zip + pos + 42);
        const char *name = (const char *)zip + pos + 46;
        if (nameLength >= (int)want && memcmp(name + nameLength - want, entryName, want) == 0 && local + 30 <= length)
        {
            long data = local + 30 + u16(zip + local + 26) + u16(zip + local + 28);
            if (data + (long)compressed > length)
                return NULL;
            unsigned char *out = malloc(size ? size : 1);
            if (method == 0)
                memcpy(out, zip + data, size);
            else
            {
                z_stream z;
                memset(&z, 0, sizeof(z));
                z.next_in = (unsigned char *)zip + data;
                z.avail_in = compressed;
                z.next_out = out;
                z.avail_out = size;
                if (inflateInit2(&z, -MAX_WBITS) != Z_OK || inflate(&z, Z_FINISH) != Z_STREAM_END)
                {
                    inflateEnd(&z);
                    free(out);
                    return NULL;
                }
                inflateEnd(&z);
            }
            *entryLength = size;
            return out;
        }
        pos += 46 + nameLength + extra + comment;
    }
    return NULL;
}

/* ---- IS2 images ---- */

int openIS2File(const char *filepath)
{
    FILE *f = fopen(filepath, "rb");
    if (!f)
        return -1;
    fseek(f, 0, SEEK_END);
    long length = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *data = malloc(length > 0 ? length : 1);
    long got = (long)fread(data, 1, length, f);
    fclose(f);
    if (got >= 4 && data[0] == 'P' && data[1] == 'K')
    {
        long entryLength = 0;
        unsigned char *entry = zip_entry(data, got, "CalTempDataRex.gpbenc", &entryLength);
        free(data);
        if (!entry)
            return -1;
        data = entry;
        got = entryLength;
    }
    int rc = parse(&is2, data, got, 1);
    free(data);
    return rc == 0 ? 1 : -1;
}

void closeIs2File(void)
{
    free(is2.y16);
    memset(&is2, 0, sizeof(is2));
}

void getY16OriginalData(int16_t *y16)
{
    if (is2.y16)
        memcpy(y16, is2.y16, 2L * is2.width * is2.height);
}

float getTemperatureByY16(int16_t y16) { return temperature(&is2, y16); }

float getTemperatureByPosition(int x, int y)
{
    if (!is2.y16 || x < 0 || y < 0 || x >= is2.width || y >= is2.height)
        return -273.15f;
    return temperature(&is2, is2.y16[y * is2.width + x]);
}

void modifyMeasureParam(int16_t emiss, int16_t distance, int16_t background, int16_t transmission)
{
    is2.emiss = emiss;
    is2.distance = distance;
    is2.background = background;
    is2.transmission = transmission;
}

void modifyEmiss(int16_t v) { is2.emiss = v; }
void modifyDistance(int16_t v) { is2.distance = v; }
void modifyReflectT(int16_t v) { is2.background = v; }   /* modifyBackgroundTemperature */
void modifyTransmissivity(int16_t v) { is2.transmission = v; }
void modifyHum(int16_t v) { is2.humidity = v; }
int16_t getEmiss(void) { return is2.emiss; }
int16_t getDistance(void) { return is2.distance; }
int16_t getReflectT(void) { return is2.background; }   /* getBackgroundTemperature */
int16_t getTransmissivity(void) { return is2.transmission; }
int16_t getHum(void) { return is2.humidity; }
int getIrWidth(void) { return is2.width; }
int getIrHeight(void) { return is2.height; }

/* ---- IS3 movies: parameters from the movie's measurement block, frames handed in one by one ---- */

int startMeasureIs3Data(int calibrationMethod, int irWidth, int irHeight, const unsigned char *measureData, int measureDataLength)
{
    (void)calibrationMethod;
    if (parse(&is3, measureData, measureDataLength, 0) != 0)
        return -1;
    if (is3.width != irWidth || is3.height != irHeight)
    {
        free(is3.y16);
        is3.width = irWidth;
        is3.height = irHeight;
        is3.y16 = calloc((size_t)irWidth * irHeight, sizeof(int16_t));
    }
    return 1;
}

void stopMeasureIs3Data(void)
{
    free(is3.y16);
    memset(&is3, 0, sizeof(is3));
}

int refreshIs3IrData(const int16_t *data, int length)
{
    if (!is3.y16)
        return -1;
    long pixels = (long)is3.width * is3.height;
    if (length / 2 < pixels)
        pixels = length / 2;
    memcpy(is3.y16, data, 2 * pixels);
    return 1;
}

void getIs3CurrentFrameData(int16_t *y16)
{
    if (is3.y16)
        memcpy(y16, is3.y16, 2L * is3.width * is3.height);
}

float getIs3TemperatureByY16(int16_t y16) { return temperature(&is3, y16); }

float getIs3TemperatureByPosition(int x, int y)
{
    if (!is3.y16 || x < 0 || y < 0 || x >= is3.width || y >= is3.height)
        return -273.15f;
    return temperature(&is3, is3.y16[y * is3.width + x]);
}

int16_t getIs3Y16ByTemp(float temperatureC)
{
    if (is3.gain == 0)
        return 0;
    double y = (to_apparent(&is3, temperatureC) - is3.offset) / is3.gain;
    if (y > 32767) y = 32767;
    if (y < -32768) y = -32768;
    return (int16_t)lround(y);
}

int getIs3IrWidth(void) { return is3.width; }
int getIs3IrHeight(void) { return is3.height; }
