// STAND-IN: not the native GX system. The fingerprint scanner part of the stand-in libgxsd.so: a scanner
// is a folder FPS... holding finger<N>.png (N = FingerPosition 1..10, what it sees of that finger),
// live.png (the live view) and `calibrated`. Written from the callers in src/ (FingerScanner,
// FingerCollection, FingerprintScannerDevice) and the public structure of ANSI/NIST-ITL and ISO/IEC 19794-2.
#include "gxsd.h"
#include <cstring>
#include <ctime>

enum { HW_PERIPHERALS = 0, HW_SCANNER = 1 };
enum { ID_DEVINFO = (int)0xD0200000, ID_HWTYPE = (int)0xD0200009,
       ID_STATLEDLIST = (int)0xD020000A, ID_VERSION = (int)0xD020000D, ID_WINDOWLIST = (int)0xD020000E,
       ID_IMAGE = (int)0xD0100000 };
enum { EV_SCANFINISHED = 1, EV_IMAGESCANNED = 2, EV_POWER = 8, EV_CONNECTION = 9, EV_FINGERPOSITIONING = 11 };
enum { FINGER_AVAILABLE = 3 };   // Processing.FingerCondition: the only condition that asks for a capture
enum { FAILURE_MISSING = 16 };   // Processing.FingerPositioningFailure.IsMissing

struct PR_PARM_PRAPI_GETDEVICEINFO { gxvar* DevInfo; };
struct PR_PARM_FPS_CAPTURE { int Timeout; int Quality; int Mode; int FingerList; int ReqId; };
struct PR_PARM_FPS_GETIMAGEV { int Smode; int Position; int Type; gxvar* Img; };
struct PR_PARM_FPS_FINGERCOLLECTIONTOMEM { void** buffer; int* buflen; gxvar* fields; };

// Captured fingers of each module: FingerPosition -> gray image variant (one reference held).
static std::map<Module*, std::map<int, gxvar*>> captured;

static void drop_fingers(Module* m)
{
    auto it = captured.find(m);
    if (it == captured.end()) return;
    for (auto& f : it->second) var_unref(f.second);
    captured.erase(it);
}

static gx_on_release release_fps(drop_fingers);

static std::string finger_file(Module* m, int position)
{
    return m->devpath + "/finger" + std::to_string(position) + ".png";
}

// An image file of the scanner as an 8-bit gray image variant; nullptr (and the error kept) if none.
static gxvar* load_gray(const std::string& path)
{
    if (!file_exists(path)) return gx_fail(ENOENT_, "no image %s", path.c_str()), nullptr;
    gxIMAGE* img = img_alloc();
    gxIMAGE* gray = img_alloc();
    gxvar* v = nullptr;
    if (img_load_file(img, path) && img_convert(gray, img, PF_GRAY, img->xsize, img->ysize)) {
        if (gray->xres <= 0 || gray->yres <= 0) gray->xres = gray->yres = 19685;   // the sensor's 500 ppi
        v = img_to_var(gray, ID_IMAGE);
    }
    img_unref(img);
    img_unref(gray);
    return v;
}

static Module* fps_module(int handle)
{
    Module* m = module_of(handle);
    if (!m || m->kind != DEV_FPS) return gx_fail(ENODEV_, "no fingerprint scanner in use"), nullptr;
    return m;
}

// ---- device info ----

static gxvar* versions(const std::vector<std::pair<char, std::wstring>>& list)
{
    gxvar* v = var_list(ID_VERSION);
    for (auto& c : list) var_put_item(v, var_str(c.first, c.second));
    return v;
}

GX_FUNC(0x2008C003, DEV_FPS, fps_device_info)
{
    auto* p = (PR_PARM_PRAPI_GETDEVICEINFO*)param;
    Module* m = fps_module(handle);
    if (!m) return false;
    // The sensor window: the size of the first finger image the scanner has (else of its live view).
    int w = 0, h = 0;
    for (int n = 0; n <= 10 && !w; n++) {
        std::string path = n < 10 ? finger_file(m, n + 1) : m->devpath + "/live.png";
        gxIMAGE* img = img_alloc();
        if (file_exists(path) && img_load_file(img, path)) { w = img->xsize; h = img->ysize; }
        img_unref(img);
    }
    gxvar* root = var_list(ID_DEVINFO);
    gxvar* dev = var_str(0, wide(m->device));
    gxvar* per = var_int(ID_HWTYPE, HW_PERIPHERALS);
    var_put_child(per, var_ints(ID_STATLEDLIST, { 2, 1 }));   // green, red
    var_put_child(per, versions({ { 'H', L"1.0" }, { 'F', L"2.2.0" } }));
    var_put_child(dev, per);
    gxvar* scn = var_int(ID_HWTYPE, HW_SCANNER);
    var_put_child(scn, versions({ { 'F', L"2.2.0" } }));
    gxvar* windows = var_list(ID_WINDOWLIST);
    var_put_item(windows, var_ints(0, { 0, 0, w, 0, w, h, 0, h }));
    var_put_child(scn, windows);
    var_put_child(dev, scn);
    var_put_item(root, dev);
    p->DevInfo = root;
    return true;
}

GX_FUNC(0x2008003D, DEV_FPS, fps_is_calibrated)
{
    Module* m = fps_module(handle);
    if (!m) return false;
    if (!file_exists(m->devpath + "/calibrated")) return gx_fail(ENOENT_, "scanner %s is not calibrated", m->device.c_str());
    return true;
}

// trigger_event: a scanner's state is its power and its connection; it detects no document.
GX_FUNC(0, DEV_FPS, fps_trigger_event)
{
    Module* m = module_of(handle);
    int ev = *(int*)param;
    fire_event(m, ev, ev == EV_POWER ? power_state(m) : ev == EV_CONNECTION ? device_index(m) : 0, 0);
    return true;
}

// ---- capture ----

// FingerList as FingerScanner.StartTask encodes it: a condition nibble per finger - the right thumb in
// bits 0-3, the left thumb in bits 4-7, index/middle/ring/little in bits 20-23/16-19/12-15/8-11 for
// both hands alike - and the hands in 0x20000000 (right) and 0x10000000 (left). A low byte of 0xFF
// (both hands alike, no thumbs) holds no condition.
static std::vector<int> requested_fingers(int list)
{
    std::vector<int> fingers;
    bool right = list & 0x20000000, left = list & 0x10000000;
    if (right && (list & 0xF) == FINGER_AVAILABLE) fingers.push_back(1);
    for (int i = 2; i <= 5; i++)
        if (right && (list >> ((7 - i) * 4) & 0xF) == FINGER_AVAILABLE) fingers.push_back(i);
    if (left && (list >> 4 & 0xF) == FINGER_AVAILABLE) fingers.push_back(6);
    for (int i = 2; i <= 5; i++)
        if (left && (list >> ((7 - i) * 4) & 0xF) == FINGER_AVAILABLE) fingers.push_back(i + 5);
    return fingers;
}

GX_FUNC(0x20080089, DEV_FPS, fps_capture_start)
{
    auto* p = (PR_PARM_FPS_CAPTURE*)param;
    Module* m = fps_module(handle);
    if (!m) return false;
    int status = 0;
    for (int pos : requested_fingers(p->FingerList)) {
        if (!file_exists(finger_file(m, pos))) {
            status = ENOENT_;
            raise_event(m, EV_FINGERPOSITIONING, pos, FAILURE_MISSING);
            continue;
        }
        gxvar* v = load_gray(finger_file(m, pos));
        if (!v) return false;
        gxvar*& slot = captured[m][pos];
        var_unref(slot);
        slot = v;
        raise_event(m, EV_IMAGESCANNED, 0, pos);
    }
    raise_event(m, EV_SCANFINISHED, 0, status);
    p->ReqId = process_start(m, false);
    return true;
}

GX_FUNC(0x20080082, DEV_FPS, fps_get_image)
{
    auto* p = (PR_PARM_FPS_GETIMAGEV*)param;
    Module* m = fps_module(handle);
    if (!m) return false;
    if (p->Type == 2) {
        p->Img = load_gray(m->devpath + "/live.png");
        return p->Img != nullptr;
    }
    if (p->Type != 3) return gx_fail(EINVAL_, "GetImageV: unknown image type %d", p->Type);
    auto& fingers = captured[m];
    auto it = fingers.find(p->Position);
    if (it == fingers.end()) return gx_fail(ENOENT_, "finger %d is not captured", p->Position);
    var_ref(it->second);
    p->Img = it->second;
    return true;
}

GX_FUNC(0x2008008A, DEV_FPS, fps_reset_finger_list)
{
    Module* m = fps_module(handle);
    if (!m) return false;
    drop_fingers(m);
    return true;
}

// ---- finger collection files ----

struct Finger { int position; gxIMAGE* img; };

// The captured fingers of the mask (bit i = FingerPosition i) in position order, as 8-bit gray images.
static bool collect(Module* m, gxvar* fields, std::vector<Finger>& out)
{
    int mask = var_get_int(var_child(fields, 1));
    for (int pos = 1; pos <= 10; pos++) {
        if (!(mask & 1 << pos)) continue;
        auto& fingers = captured[m];
        auto it = fingers.find(pos);
        gxIMAGE* img = img_alloc();
        out.push_back({ pos, img });
        if (it == fingers.end()) return gx_fail(ENOENT_, "finger %d is not captured", pos);
        if (!img_from_var(img, it->second)) return false;
    }
    return true;
}

static bool hand_out(PR_PARM_FPS_FINGERCOLLECTIONTOMEM* p, const std::string& data)
{
    void* buf = gx_malloc(data.size());
    memcpy(buf, data.data(), data.size());
    *p->buffer = buf;
    *p->buflen = (int)data.size();
    return true;
}

static std::string today()
{
    char s[16];
    time_t t = time(nullptr);
    strftime(s, sizeof s, "%Y%m%d", localtime(&t));
    return s;
}

// One ANSI/NIST-ITL tagged-field record: fields "T.NNN:value" separated by GS, closed by FS;
// field 001 (LEN) is the byte length of the whole record, itself included.
static std::string nist_record(int type, const std::vector<std::pair<int, std::string>>& fields)
{
    auto tag = [type](int n) { char t[16]; snprintf(t, sizeof t, "%d.%03d:", type, n); return std::string(t); };
    std::string body;
    for (auto& f : fields) body += "\x1D" + tag(f.first) + f.second;
    size_t base = tag(1).size() + body.size() + 1, digits = 1;
    while (std::to_string(base + digits).size() != digits) digits++;
    return tag(1) + std::to_string(base + digits) + body + "\x1C";
}

GX_FUNC(0x2008008D, DEV_FPS, fps_fingers_to_nist)
{
    auto* p = (PR_PARM_FPS_FINGERCOLLECTIONTOMEM*)param;
    Module* m = fps_module(handle);
    if (!m) return false;
    std::vector<Finger> fingers;
    bool ok = collect(m, p->fields, fingers);
    std::string date = today(), cnt = "1\x1F" + std::to_string(fingers.size()), records;
    for (size_t i = 0; ok && i < fingers.size(); i++) {
        const gxIMAGE* img = fingers[i].img;
        std::string hps = std::to_string((int)(img->xres * 0.0254 + 0.5)), pixels;
        std::string vps = std::to_string((int)(img->yres * 0.0254 + 0.5));
        for (int y = 0; y < img->ysize; y++)
            pixels.append((const char*)img->image + (size_t)y * img->sline, img->xsize);
        std::string idc = std::to_string(i + 1);
        cnt += "\x1E" "14\x1F" + idc;
        records += nist_record(14, { { 2, idc }, { 3, "0" }, { 4, "PR22" }, { 5, date },
            { 6, std::to_string(img->xsize) }, { 7, std::to_string(img->ysize) }, { 8, "1" }, { 9, hps },
            { 10, vps }, { 11, "NONE" }, { 12, "8" }, { 13, std::to_string(fingers[i].position) }, { 999, pixels } });
    }
    for (auto& f : fingers) img_unref(f.img);
    if (!ok) return false;
    std::string type1 = nist_record(1, { { 2, "0400" }, { 3, cnt }, { 4, "CAR" }, { 5, date }, { 7, "PR22" },
        { 8, "PR22" }, { 9, m->device }, { 11, "00.00" }, { 12, "00.00" } });
    return hand_out(p, type1 + records);
}

static void put_be(std::string& s, unsigned v, int bytes)
{
    for (int i = bytes - 1; i >= 0; i--) s += (char)(v >> (8 * i) & 0xFF);
}

// ISO/IEC 19794-2 finger minutiae record: a 24-byte header, then per finger a view header (position,
// view number / impression, quality, minutiae count), its minutiae (none: no extraction here) and an
// empty extended data block.
GX_FUNC(0x200800BC, DEV_FPS, fps_finger_minutia)
{
    auto* p = (PR_PARM_FPS_FINGERCOLLECTIONTOMEM*)param;
    Module* m = fps_module(handle);
    if (!m) return false;
    std::vector<Finger> fingers;
    bool ok = collect(m, p->fields, fingers);
    int w = 0, h = 0, xres = 0, yres = 0;   // pixels per cm
    std::string views;
    for (auto& f : fingers) {
        w = std::max(w, f.img->xsize);
        h = std::max(h, f.img->ysize);
        xres = (f.img->xres + 50) / 100;
        yres = (f.img->yres + 50) / 100;
        views += (char)f.position;
        views += '\0';   // view 0, live-scan plain
        views += '\0';   // quality: not assessed
        views += '\0';   // minutiae
        put_be(views, 0, 2);
        img_unref(f.img);
    }
    if (!ok) return false;
    std::string rec("FMR\0 20\0", 8);
    put_be(rec, 24 + (unsigned)views.size(), 4);
    put_be(rec, 0, 2);   // capture equipment: no certification, type unreported
    put_be(rec, w, 2);
    put_be(rec, h, 2);
    put_be(rec, xres, 2);
    put_be(rec, yres, 2);
    rec += (char)fingers.size();
    rec += '\0';
    return hand_out(p, rec + views);
}
