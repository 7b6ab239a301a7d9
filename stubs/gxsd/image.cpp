// STAND-IN: not the native GX system. Images of the stand-in libgxsd.so: gxIMAGE as RawImage.cs reads it,
// the RawImage call codes (handle -61180), image variants, and GetDataFormat of the prapi module.
#include "gxsd.h"
#include <cmath>
#include <cstdlib>
#include <cstring>
#include <set>
#include <stb_image.h>
#include <stb_image_write.h>

// The "raw" file of this stand-in, also the value of an image variant (VT_BINARY):
// "GXRI", then int32 format, xsize, ysize, sline, xres, yres (little endian), then sline * ysize bytes of pixels.
static const char RAW_MAGIC[4] = { 'G', 'X', 'R', 'I' };
enum { RAW_HEADER = 28, GXID_IMAGE = 0x11040000 };

static std::set<const gxIMAGE*>& live()
{
    static std::set<const gxIMAGE*> s;
    return s;
}

static bool is_image(const gxIMAGE* img)
{
    return img && live().count(img);
}

static bool has_pixels(const gxIMAGE* img)
{
    return is_image(img) && img->image && img->xsize > 0 && img->ysize > 0;
}

int pixel_size(int format)
{
    switch (format) {
    case PF_GRAY: return 1;
    case PF_RGB: case PF_BGR: return 3;
    case PF_RGBA: case PF_BGRA: return 4;
    }
    return 0;
}

gxIMAGE* img_alloc()
{
    gxIMAGE* img = (gxIMAGE*)calloc(1, sizeof(gxIMAGE));
    img->gxid = GXID_IMAGE;
    img->refc = 1;
    live().insert(img);
    return img;
}

void img_unref(gxIMAGE* img)
{
    if (!is_image(img) || --img->refc > 0) return;
    live().erase(img);
    free(img->image);
    free(img);
}

// sline 0: each row padded to a multiple of 4 bytes, as bitmaps (System.Drawing) want it.
bool img_create(gxIMAGE* img, int format, int xsize, int ysize, int sline)
{
    int ps = pixel_size(format);
    if (!img) return gx_fail(EINVIMG_, "CreateImage: no image");
    if (!ps) return gx_fail(EINVAL_, "pixel format %d is not supported", format);
    if (xsize <= 0 || ysize <= 0) return gx_fail(EINVAL_, "invalid image size %dx%d", xsize, ysize);
    if (sline == 0) sline = (xsize * ps + 3) & ~3;
    if (sline < xsize * ps) return gx_fail(EINVAL_, "line size %d is less than %d", sline, xsize * ps);
    void* px = calloc((size_t)sline * ysize, 1);
    if (!px) return gx_fail(ENOMEM_, "out of memory");
    free(img->image);
    img->image = px;
    img->simage = sline * ysize;
    img->format = format;
    img->xsize = xsize;
    img->ysize = ysize;
    img->sline = sline;
    img->xres = img->yres = 0;
    return true;
}

// ---- pixel conversion (nearest neighbour when resizing) ----

static void get_rgba(const unsigned char* p, int format, unsigned char* c)
{
    switch (format) {
    case PF_GRAY: c[0] = c[1] = c[2] = p[0]; c[3] = 255; break;
    case PF_RGB: c[0] = p[0]; c[1] = p[1]; c[2] = p[2]; c[3] = 255; break;
    case PF_BGR: c[0] = p[2]; c[1] = p[1]; c[2] = p[0]; c[3] = 255; break;
    case PF_RGBA: memcpy(c, p, 4); break;
    case PF_BGRA: c[0] = p[2]; c[1] = p[1]; c[2] = p[0]; c[3] = p[3]; break;
    }
}

static void put_rgba(unsigned char* p, int format, const unsigned char* c)
{
    switch (format) {
    case PF_GRAY: p[0] = (unsigned char)((299 * c[0] + 587 * c[1] + 114 * c[2] + 500) / 1000); break;
    case PF_RGB: p[0] = c[0]; p[1] = c[1]; p[2] = c[2]; break;
    case PF_BGR: p[0] = c[2]; p[1] = c[1]; p[2] = c[0]; break;
    case PF_RGBA: memcpy(p, c, 4); break;
    case PF_BGRA: p[0] = c[2]; p[1] = c[1]; p[2] = c[0]; p[3] = c[3]; break;
    }
}

static bool convert(gxIMAGE* dst, const gxIMAGE* src, int format, int xsize, int ysize, int sline)
{
    if (!src || !src->image || src->xsize <= 0 || src->ysize <= 0) return gx_fail(EINVIMG_, "ConvertImage: no source image");
    gxIMAGE tmp = {};
    if (!img_create(&tmp, format, xsize, ysize, sline)) return false;
    int sps = pixel_size(src->format), dps = pixel_size(format);
    for (int y = 0; y < ysize; y++) {
        const unsigned char* srow = (const unsigned char*)src->image + (size_t)src->sline * ((long long)y * src->ysize / ysize);
        unsigned char* drow = (unsigned char*)tmp.image + (size_t)tmp.sline * y;
        for (int x = 0; x < xsize; x++) {
            unsigned char c[4];
            get_rgba(srow + sps * ((long long)x * src->xsize / xsize), src->format, c);
            put_rgba(drow + dps * x, format, c);
        }
    }
    // The physical size stays: the resolution follows the pixel count.
    tmp.xres = (int)((long long)src->xres * xsize / src->xsize);
    tmp.yres = (int)((long long)src->yres * ysize / src->ysize);
    free(dst->image);
    dst->image = tmp.image;
    dst->simage = tmp.simage;
    dst->format = tmp.format;
    dst->xsize = tmp.xsize;
    dst->ysize = tmp.ysize;
    dst->sline = tmp.sline;
    dst->xres = tmp.xres;
    dst->yres = tmp.yres;
    return true;
}

bool img_convert(gxIMAGE* dst, const gxIMAGE* src, int format, int xsize, int ysize)
{
    if (!dst) return gx_fail(EINVIMG_, "ConvertImage: no target image");
    return convert(dst, src, format, xsize, ysize, 0);
}

// ---- files: decoding ----

static unsigned be32(const unsigned char* p) { return (unsigned)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]; }
static unsigned le32(const unsigned char* p) { return (unsigned)p[3] << 24 | p[2] << 16 | p[1] << 8 | p[0]; }

// Resolution in dots per metre as the file states it: BMP header, PNG pHYs (metre unit), JFIF density.
static void file_resolution(const unsigned char* b, int len, int& xres, int& yres)
{
    xres = yres = 0;
    if (len >= 46 && b[0] == 'B' && b[1] == 'M' && le32(b + 14) >= 40) {
        xres = (int)le32(b + 38);
        yres = (int)le32(b + 42);
    }
    else if (len >= 8 && memcmp(b, "\x89PNG", 4) == 0) {
        for (long long i = 8; i + 12 <= len; i += 12 + (long long)be32(b + i)) {
            if (memcmp(b + i + 4, "IDAT", 4) == 0) break;
            if (memcmp(b + i + 4, "pHYs", 4) == 0 && i + 17 <= len && b[i + 16] == 1) {
                xres = (int)be32(b + i + 8);
                yres = (int)be32(b + i + 12);
            }
        }
    }
    else if (len >= 18 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF && b[3] == 0xE0 && memcmp(b + 6, "JFIF", 5) == 0) {
        int xd = b[14] << 8 | b[15], yd = b[16] << 8 | b[17];
        double f = b[13] == 1 ? 1 / 0.0254 : b[13] == 2 ? 100 : 0;
        xres = (int)std::lround(xd * f);
        yres = (int)std::lround(yd * f);
    }
}

static bool load_raw(gxIMAGE* img, const unsigned char* b, size_t len)
{
    int h[6];
    if (len < RAW_HEADER || memcmp(b, RAW_MAGIC, 4) != 0) return gx_fail(EINVIMG_, "not a raw image");
    memcpy(h, b + 4, sizeof h);
    if (!pixel_size(h[0]) || h[1] <= 0 || h[2] <= 0 || h[3] < h[1] * pixel_size(h[0])
        || len - RAW_HEADER < (size_t)h[3] * h[2])
        return gx_fail(EINVIMG_, "damaged raw image");
    if (!img_create(img, h[0], h[1], h[2], h[3])) return false;
    memcpy(img->image, b + RAW_HEADER, img->simage);
    img->xres = h[4];
    img->yres = h[5];
    return true;
}

bool img_load_mem(gxIMAGE* img, const void* buf, int len)
{
    const unsigned char* b = (const unsigned char*)buf;
    if (!img) return gx_fail(EINVIMG_, "LoadImage: no image");
    if (!b || len <= 0) return gx_fail(EINVIMG_, "no image data");
    if (len >= 4 && memcmp(b, RAW_MAGIC, 4) == 0) return load_raw(img, b, len);
    int w, h, comp;
    if (!stbi_info_from_memory(b, len, &w, &h, &comp))
        return gx_fail(EINVIMG_, "cannot read the image: %s", stbi_failure_reason());
    int want = comp == 1 ? 1 : comp == 3 ? 3 : 4;
    unsigned char* px = stbi_load_from_memory(b, len, &w, &h, &comp, want);
    if (!px) return gx_fail(EINVIMG_, "cannot decode the image: %s", stbi_failure_reason());
    bool ok = img_create(img, want == 1 ? PF_GRAY : want == 3 ? PF_RGB : PF_RGBA, w, h, 0);
    if (ok) {
        for (int y = 0; y < h; y++)
            memcpy((unsigned char*)img->image + (size_t)img->sline * y, px + (size_t)w * want * y, (size_t)w * want);
        file_resolution(b, len, img->xres, img->yres);
    }
    stbi_image_free(px);
    return ok;
}

bool img_load_file(gxIMAGE* img, const std::string& path)
{
    std::vector<unsigned char> data;
    if (!file_read(path, data)) return gx_fail(ENOENT_, "cannot read '%s'", path.c_str());
    return img_load_mem(img, data.data(), (int)data.size());
}

// ---- files: encoding ----

static std::vector<unsigned char> raw_form(const gxIMAGE* img)
{
    std::vector<unsigned char> out(RAW_HEADER + (size_t)img->sline * img->ysize);
    int h[6] = { img->format, img->xsize, img->ysize, img->sline, img->xres, img->yres };
    memcpy(out.data(), RAW_MAGIC, 4);
    memcpy(out.data() + 4, h, sizeof h);
    memcpy(out.data() + RAW_HEADER, img->image, (size_t)img->sline * img->ysize);
    return out;
}

static void put_be32(unsigned char* p, unsigned v) { p[0] = v >> 24; p[1] = v >> 16; p[2] = v >> 8; p[3] = v; }

static unsigned crc32(const unsigned char* p, size_t n)
{
    unsigned c = 0xFFFFFFFFu;
    for (size_t i = 0; i < n; i++) {
        c ^= p[i];
        for (int k = 0; k < 8; k++) c = c >> 1 ^ (0xEDB88320u & (0u - (c & 1)));
    }
    return ~c;
}

static void write_fn(void* ctx, void* data, int size)
{
    auto* out = (std::vector<unsigned char>*)ctx;
    out->insert(out->end(), (unsigned char*)data, (unsigned char*)data + size);
}

// bmp, jpeg or png through stb_image_write, with the image's resolution put into the file.
static bool encode(const gxIMAGE* img, const std::string& fmt, std::vector<unsigned char>& out)
{
    int comp = img->format == PF_GRAY ? 1 : (img->format == PF_RGBA || img->format == PF_BGRA) && fmt != "jpeg" ? 4 : 3;
    gxIMAGE tight = {};
    if (!convert(&tight, img, comp == 1 ? PF_GRAY : comp == 3 ? PF_RGB : PF_RGBA, img->xsize, img->ysize, img->xsize * comp))
        return false;
    int w = img->xsize, h = img->ysize, ok;
    if (fmt == "bmp") ok = stbi_write_bmp_to_func(write_fn, &out, w, h, comp, tight.image);
    else if (fmt == "jpeg") ok = stbi_write_jpg_to_func(write_fn, &out, w, h, comp, tight.image, 90);
    else ok = stbi_write_png_to_func(write_fn, &out, w, h, comp, tight.image, tight.sline);
    free(tight.image);
    if (!ok) return gx_fail(ENOMEM_, "cannot encode the image as %s", fmt.c_str());
    if (fmt == "bmp" && out.size() >= 46) {
        memcpy(out.data() + 38, &img->xres, 4);
        memcpy(out.data() + 42, &img->yres, 4);
    }
    else if (fmt == "jpeg" && out.size() >= 18) {   // JFIF density in dots per inch
        int xd = (int)std::lround(img->xres * 0.0254), yd = (int)std::lround(img->yres * 0.0254);
        if (xd > 0 && yd > 0 && xd < 65536 && yd < 65536) {
            unsigned char d[5] = { 1, (unsigned char)(xd >> 8), (unsigned char)xd, (unsigned char)(yd >> 8), (unsigned char)yd };
            memcpy(out.data() + 13, d, 5);
        }
    }
    else if (fmt == "png" && img->xres > 0 && img->yres > 0) {   // a pHYs chunk after IHDR
        unsigned char c[21];
        put_be32(c, 9);
        memcpy(c + 4, "pHYs", 4);
        put_be32(c + 8, img->xres);
        put_be32(c + 12, img->yres);
        c[16] = 1;
        put_be32(c + 17, crc32(c + 4, 13));
        out.insert(out.begin() + 33, c, c + 21);
    }
    return true;
}

// ---- variants ----

gxvar* img_to_var(const gxIMAGE* img, int id)
{
    std::vector<unsigned char> raw = raw_form(img);
    return var_new(id, nullptr, VT_BINARY, (int)raw.size(), 1, raw.data());
}

bool img_from_var(gxIMAGE* img, const gxvar* v)
{
    if (!v || v->type != VT_BINARY || v->data.size() < RAW_HEADER || memcmp(v->data.data(), RAW_MAGIC, 4) != 0)
        return gx_fail(EINVIMG_, "the variant holds no image");
    return load_raw(img, v->data.data(), v->data.size());
}

// ---- the RawImage call codes ----

struct GX_PARM_CREATEIMAGE { gxIMAGE* pimage; int format, xsize, ysize, sline; };
struct GX_PARM_CONVERTIMAGE { gxIMAGE* Dest; gxIMAGE* Src; int Format, XSize, YSize, SLine; };
struct GX_PARM_DUPLICATEIMAGE { gxIMAGE* target; gxIMAGE* source; };
struct GX_PARM_IMAGETOVARIANT { gxIMAGE* pimage; int varid; gxvar* variant; };
struct GX_PARM_IMAGEFROMVARIANT { gxIMAGE* pimage; gxvar* variant; };
struct GX_PARM_LOADRAWPIXELS { gxIMAGE* pimage; void* buffer; int buflen; int format; };
struct GX_PARM_SAVEIMAGETOMEM2 { gxIMAGE* pimage; void** buffer; int* buflen; wchar_t* fileformat; gxvar* properties; gxvar* comments; };

static bool no_image(const char* fn)
{
    return gx_fail(EINVIMG_, "%s: invalid image", fn);
}

GX_FUNC(0x11040007, DEV_NONE, alloc_image)
{
    if (!param) return gx_fail(EINVAL_, "AllocImage: no parameter");
    *(gxIMAGE**)param = img_alloc();
    return true;
}

GX_FUNC(0x1104000B, DEV_NONE, create_image)
{
    auto* p = (GX_PARM_CREATEIMAGE*)param;
    bool fresh = !p->pimage;
    if (fresh) p->pimage = img_alloc();
    else if (!is_image(p->pimage)) return no_image("CreateImage");
    if (img_create(p->pimage, p->format, p->xsize, p->ysize, p->sline)) return true;
    if (fresh) { img_unref(p->pimage); p->pimage = nullptr; }
    return false;
}

GX_FUNC(0x11040016, DEV_NONE, is_valid_image)
{
    return has_pixels(param ? *(gxIMAGE**)param : nullptr) || no_image("IsValidImage");
}

GX_FUNC(0x11040009, DEV_NONE, ref_image)
{
    if (!is_image((gxIMAGE*)param)) return no_image("RefImage");
    ((gxIMAGE*)param)->refc++;
    return true;
}

GX_FUNC(0x1104000A, DEV_NONE, unref_image)
{
    if (param && !is_image((gxIMAGE*)param)) return no_image("UnrefImage");
    img_unref((gxIMAGE*)param);   // none: nothing to do
    return true;
}

GX_FUNC(0x1104000C, DEV_NONE, convert_image)
{
    auto* p = (GX_PARM_CONVERTIMAGE*)param;
    if (!has_pixels(p->Src) || !is_image(p->Dest)) return no_image("ConvertImage");
    return convert(p->Dest, p->Src, p->Format, p->XSize, p->YSize, p->SLine);
}

GX_FUNC(0x11040021, DEV_NONE, duplicate_image)
{
    auto* p = (GX_PARM_DUPLICATEIMAGE*)param;
    if (!has_pixels(p->source) || (p->target && !is_image(p->target))) return no_image("DuplicateImage");
    if (!p->target) p->target = img_alloc();
    return convert(p->target, p->source, p->source->format, p->source->xsize, p->source->ysize, p->source->sline);
}

GX_FUNC(0x11040022, DEV_NONE, image_to_variant)
{
    auto* p = (GX_PARM_IMAGETOVARIANT*)param;
    if (!has_pixels(p->pimage)) return no_image("ImageToVariant");
    p->variant = img_to_var(p->pimage, p->varid);
    return true;
}

GX_FUNC(0x11040023, DEV_NONE, image_from_variant)
{
    auto* p = (GX_PARM_IMAGEFROMVARIANT*)param;
    gxIMAGE* img = img_alloc();
    if (!img_from_var(img, p->variant)) { img_unref(img); return false; }
    p->pimage = img;
    return true;
}

GX_FUNC(0x11040014, DEV_NONE, load_image)
{
    auto* p = (GX_PARM_LOADRAWPIXELS*)param;
    if (!is_image(p->pimage)) return no_image("LoadImage");
    if (p->format == 0) return img_load_mem(p->pimage, p->buffer, p->buflen);
    if (p->format != -1) return gx_fail(EINVAL_, "LoadImage: unknown format %d", p->format);
    if (!has_pixels(p->pimage)) return gx_fail(EINVIMG_, "LoadImage: raw pixels need a created image");
    if (!p->buffer || p->buflen < p->pimage->simage)
        return gx_fail(EINVAL_, "LoadImage: %d bytes of pixels for an image of %d", p->buflen, p->pimage->simage);
    memcpy(p->pimage->image, p->buffer, p->pimage->simage);
    return true;
}

GX_FUNC(0x11040029, DEV_NONE, save_image_to_mem)
{
    auto* p = (GX_PARM_SAVEIMAGETOMEM2*)param;
    if (!has_pixels(p->pimage)) return no_image("SaveImage");
    if (!p->buffer || !p->buflen) return gx_fail(EINVAL_, "SaveImage: no output buffer");
    std::string fmt = utf8(p->fileformat);
    std::vector<unsigned char> out;
    if (fmt == "raw") out = raw_form(p->pimage);
    else if (fmt == "bmp" || fmt == "jpeg" || fmt == "png") {
        if (!encode(p->pimage, fmt, out)) return false;
    }
    else return gx_fail(EINVAL_, "saving images in '%s' format is not supported by the stand-in", fmt.c_str());
    *p->buffer = gx_malloc(out.size());
    memcpy(*p->buffer, out.data(), out.size());
    *p->buflen = (int)out.size();
    return true;
}

// ---- GetDataFormat of prapi: names a buffer's format from its first bytes, "" if it cannot ----

struct PR_PARM_PRAPI_GETDATAFORMAT { void* Buffer; int Buflen; wchar_t* Format; int FormatLen; };

GX_FUNC(0x200800CA, DEV_NONE, get_data_format)
{
    auto* p = (PR_PARM_PRAPI_GETDATAFORMAT*)param;
    const unsigned char* b = (const unsigned char*)p->Buffer;
    int n = b ? p->Buflen : 0;
    auto starts = [&](const char* sig, int len) { return n >= len && memcmp(b, sig, len) == 0; };
    const char* fmt = "";
    if (starts("BM", 2) && n >= 26) fmt = "bmp";
    else if (starts("\x89PNG\r\n\x1A\n", 8)) fmt = "png";
    else if (starts("\xFF\xD8\xFF", 3)) fmt = "jpg";
    else if (starts("\0\0\0\x0CjP  \r\n\x87\n", 12)) fmt = "jp2";
    else if (starts("\xFF\xA0\xFF", 3)) fmt = "wsq";
    else if (n > 0) {
        fmt = "txt";
        for (int i = 0; i < n; i++)
            if (b[i] < 0x20 && b[i] != '\t' && b[i] != '\n' && b[i] != '\r') { fmt = ""; break; }
    }
    wcopy(p->Format, p->FormatLen, wide(fmt));
    return true;
}
