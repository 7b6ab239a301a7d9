// STAND-IN: not the native GX system. The document reader part of the stand-in libgxsd.so: device info,
// lights, scanning into the document root, images, calibration, user data, power and freerun tasks of a
// `PR...` device folder (see gxsd.h and the README).
#include "gxsd.h"
#include <cstring>

namespace {

enum {
    ID_IMAGE = (int)0xD0100000, ID_IMAGELIST = (int)0xD0100001,
    ID_DEVINFO = (int)0xD0200000, ID_DEVICEID = (int)0xD0200001, ID_LIGHT = (int)0xD0200002,
    ID_HWTYPE = (int)0xD0200009, ID_STATLEDS = (int)0xD020000A, ID_VERSION = (int)0xD020000D,
    ID_WINDOWS = (int)0xD020000E, ID_PAGELIST = 1
};
enum { EV_SCANFINISHED = 1, EV_IMAGESCANNED = 2, EV_SCANSTARTED = 3, EV_PREVIEW = 5, EV_PRESENCE = 6,
       EV_POWER = 8, EV_CONNECTION = 9, EV_DOCFRAME = 10 };
enum { PRESENCE_EMPTY = 0, PRESENCE_PRESENT = 4 };
enum { TASK_LIVESTREAM = 5742248, TASK_DETECTION = 14581447 };
enum { POS_FIRST = 0x20000000, POS_CURRENT = 0x30000000 };

// Imaging.Light values and their file names; the index is the light's bit in a light mask.
struct LightName { int light; const char* name; };
const LightName lights_table[] = {
    { 1, "white" }, { 2, "infra" }, { 3, "uv" }, { 4, "coaxial" }, { 5, "ovd" }, { 6, "photo" },
    { 16, "blue" }, { 17, "red" }, { 19, "cleanuv" }, { 21, "cleanovd" }, { 25, "edge" }
};
const int nlights = sizeof lights_table / sizeof lights_table[0];

struct Reader
{
    gxvar* root = nullptr;          // document root: child PageList (id 1)
    int select = -1;                // light mask of SetPageLight, -1 all
    int position = 0;               // POS_FIRST, POS_CURRENT or 0 (Next)
    bool awake = true;
    bool userdata_loaded = false;
    std::vector<unsigned char> userdata;
};

std::map<Module*, Reader> readers;

void drop_reader(Module* m)
{
    auto it = readers.find(m);
    if (it == readers.end()) return;
    var_unref(it->second.root);
    readers.erase(it);
}
gx_on_release release_reader(drop_reader);

Reader& reader_of(Module* m)
{
    Reader& r = readers[m];
    if (!r.root) {
        r.root = var_new(0, nullptr, VT_NULL, 0, 0, nullptr);
        var_put_child(r.root, var_list(ID_PAGELIST));
    }
    if (!r.userdata_loaded) {
        r.userdata_loaded = true;
        file_read(m->devpath + "/userdata.bin", r.userdata);
    }
    return r;
}

gxvar* page_list(Reader& r)
{
    return var_child(r.root, ID_PAGELIST);
}

std::string light_file(Module* m, int ix)
{
    return m->devpath + "/" + lights_table[ix].name + ".png";
}

// Bit i set = the device has lights_table[i].
int device_lights(Module* m)
{
    int mask = 0;
    for (int i = 0; i < nlights; i++)
        if (file_exists(light_file(m, i))) mask |= 1 << i;
    return mask;
}

int light_index(int light)
{
    for (int i = 0; i < nlights; i++)
        if (lights_table[i].light == light) return i;
    return -1;
}

int presence(Module* m)
{
    return device_lights(m) ? PRESENCE_PRESENT : PRESENCE_EMPTY;
}

// A new image variant loaded from a file, nullptr (with the error kept) if it cannot be read.
gxvar* load_image(const std::string& path, int light)
{
    gxIMAGE* img = img_alloc();
    gxvar* v = nullptr;
    if (img_load_file(img, path)) {
        v = img_to_var(img, ID_IMAGE);
        if (v && light) var_put_child(v, var_int(ID_LIGHT, light));
    }
    img_unref(img);
    return v;
}

// The light shown in the preview: white if the device has it, else its first light; -1 none.
int preview_light(Module* m)
{
    int mask = device_lights(m);
    if (mask & 1) return 0;
    for (int i = 0; i < nlights; i++)
        if (mask & (1 << i)) return i;
    return -1;
}

gxvar* version_list()
{
    gxvar* list = var_list(ID_VERSION);
    var_put_item(list, var_str('H', L"1.0"));
    var_put_item(list, var_str('F', L"2.2.0"));
    return list;
}

gxvar* component(int hwtype, const std::wstring& id)
{
    gxvar* c = var_int(ID_HWTYPE, hwtype);
    var_put_child(c, var_str(ID_DEVICEID, id));
    var_put_child(c, version_list());
    return c;
}

void set_power(Module* m, Reader& r, bool awake)
{
    r.awake = awake;
    raise_event(m, EV_POWER, awake ? 1 : 0, 0);
}

// Scans a page with the lights chosen by SetPageLight into the document root.
bool scan(Module* m)
{
    Reader& r = reader_of(m);
    int lights = device_lights(m) & r.select;
    if (!lights) return gx_fail(EINVAL_, "Scan: no light of the device is selected");
    if (!r.awake) set_power(m, r, true);

    gxvar* pages = page_list(r);
    int n = pages->nitems;
    int index = r.position == POS_FIRST ? 0 : r.position == POS_CURRENT ? std::max(n - 1, 0) : n;
    raise_event(m, EV_SCANSTARTED, index, 0);

    std::vector<gxvar*> images;
    for (int i = 0; i < nlights; i++) {
        if (!(lights & (1 << i))) continue;
        gxvar* v = load_image(light_file(m, i), lights_table[i].light);
        if (!v) {
            for (auto* img : images) var_unref(img);
            return false;
        }
        images.push_back(v);
    }

    gxvar* page = var_list(ID_IMAGELIST);
    pages = page_list(r);
    if (r.position == POS_FIRST) {
        for (auto* p : pages->items) var_unref(p);
        pages->items.clear();
    }
    if (index < (int)pages->items.size()) {
        var_unref(pages->items[index]);
        pages->items[index] = page;
        var_ref(page);
    }
    else var_add_item(pages, page);
    pages->nitems = (int)pages->items.size();
    m->props["act_page"] = std::to_string(index);

    raise_event(m, EV_DOCFRAME, index, 0);
    for (auto* v : images) {
        var_put_item(page, v);
        raise_event(m, EV_IMAGESCANNED, index, var_get_int(var_child(v, ID_LIGHT)));
    }
    raise_event(m, EV_SCANFINISHED, index, 0);
    var_unref(page);
    return true;
}

struct PR_PARM_PRAPI_GETDEVICEINFO { gxvar* DevInfo; };
struct PR_PARM_PRAPI_GETLIGHTMASK { int LightId; int WindowId; int LightMask; };
struct PR_PARM_PRAPI_SETPAGELIGHT { int Pages; int* Lights; };
struct PR_PARM_PRAPI_SCAN_START { int ReqId; };
struct PR_PARM_PRAPI_GETDOCUMENTROOT_V { gxvar* Document; };
struct PR_PARM_PRAPI_GETIMAGE_V { int Page; int Light; int Type; gxvar* Img; };
struct PR_PARM_PRAPI_RESETDOCUMENT { int lastpage; };
struct PR_PARM_PRAPI_ISCALIBRATED { int WindowId; };
struct PR_PARM_PRAPI_GETUSERDATAINFO { int NBlocks; int SBlock; };
struct PR_PARM_PRAPI_USERDATA { int FirstBlock; int NBlocks; unsigned char* Data; };
struct cmPROCESS { int ProcessId; int Status; };

const int USERDATA_BLOCK = 16;

// The window of a window word ((window + 1) << 24): 0 is the default, 1 the only window.
bool check_window(int word, const char* fn)
{
    int w = (word >> 24) & 0xF;
    if (w > 1) return gx_fail(ERANGE_, "%s: no object window %d", fn, w - 1);
    return true;
}

} // namespace

gxvar* reader_page_image(Module* m, int page, int light)
{
    auto it = readers.find(m);
    if (it == readers.end()) return nullptr;
    gxvar* pages = page_list(it->second);
    if (page < 0 || page >= pages->nitems) return nullptr;
    for (auto* img : pages->items[page]->items)
        if (light == 0 || var_get_int(var_child(img, ID_LIGHT)) == light) return img;
    return nullptr;
}

GX_FUNC(0, DEV_READER, reader_trigger_event)
{
    Module* m = module_of(handle);
    int ev = *(int*)param;
    int p1 = 0;
    if (ev == EV_PRESENCE) p1 = presence(m);
    else if (ev == EV_POWER) p1 = power_state(m);
    else if (ev == EV_CONNECTION) p1 = device_index(m);
    fire_event(m, ev, p1, 0);
    return true;
}

GX_FUNC(0x2008C003, DEV_READER, reader_get_device_info)
{
    auto* p = (PR_PARM_PRAPI_GETDEVICEINFO*)param;
    Module* m = module_of(handle);
    std::wstring name = wide(m->device);

    gxvar* device = var_str(ID_DEVICEID, name);
    gxvar* periph = component(0, name);
    var_put_child(periph, var_ints(ID_STATLEDS, { 2, 1 }));   // Green, Red
    var_put_child(device, periph);

    gxvar* scanner = component(1, name);
    std::vector<int> lights;
    int mask = device_lights(m);
    for (int i = 0; i < nlights; i++)
        if (mask & (1 << i)) lights.push_back(lights_table[i].light);
    var_put_child(scanner, var_ints(ID_LIGHT, lights));
    gxvar* windows = var_list(ID_WINDOWS);
    int pl = preview_light(m);
    if (pl >= 0) {
        gxIMAGE* img = img_alloc();
        if (img_load_file(img, light_file(m, pl))) {
            int w = img->xsize, h = img->ysize;
            var_put_item(windows, var_ints(0, { 0, 0, w, 0, w, h, 0, h }));
        }
        img_unref(img);
    }
    var_put_child(scanner, windows);
    var_put_child(device, scanner);

    if (file_exists(m->devpath + "/cards"))
        var_put_child(device, component(2, name + L" RFID"));

    gxvar* root = var_list(ID_DEVINFO);
    var_put_item(root, device);
    p->DevInfo = root;
    return true;
}

GX_FUNC(0x20080041, DEV_READER, reader_get_light_mask)
{
    auto* p = (PR_PARM_PRAPI_GETLIGHTMASK*)param;
    Module* m = module_of(handle);
    if (!check_window(p->WindowId, "GetLightMask")) return false;
    int mask = device_lights(m);
    int ix = light_index(p->LightId);
    p->LightMask = p->LightId == 0 ? mask : ix < 0 ? 0 : mask & (1 << ix);
    return true;
}

GX_FUNC(0x2008003E, DEV_READER, reader_set_page_light)
{
    auto* p = (PR_PARM_PRAPI_SETPAGELIGHT*)param;
    Module* m = module_of(handle);
    if (p->Pages < 1 || !p->Lights) return gx_fail(EINVAL_, "SetPageLight: no page");
    int word = p->Lights[0];
    if (!check_window(word, "SetPageLight")) return false;
    Reader& r = reader_of(m);
    r.select = word & 0xFFFFFF;
    int pos = word & 0x30000000;
    r.position = pos == POS_CURRENT || pos == POS_FIRST ? pos : 0;
    return true;
}

GX_FUNC(0x2008000D, DEV_READER, reader_scan)
{
    return scan(module_of(handle));
}

GX_FUNC(0x2008000E, DEV_READER, reader_scan_start)
{
    auto* p = (PR_PARM_PRAPI_SCAN_START*)param;
    Module* m = module_of(handle);
    if (!scan(m)) return false;
    p->ReqId = process_start(m, false);
    return true;
}

GX_FUNC(0x20080071, DEV_READER, reader_get_doc_root)
{
    auto* p = (PR_PARM_PRAPI_GETDOCUMENTROOT_V*)param;
    Reader& r = reader_of(module_of(handle));
    var_ref(r.root);
    p->Document = r.root;
    return true;
}

GX_FUNC(0x20080082, DEV_READER, reader_get_image)
{
    auto* p = (PR_PARM_PRAPI_GETIMAGE_V*)param;
    Module* m = module_of(handle);
    if (p->Type == 1) {
        reader_of(m);
        gxvar* img = reader_page_image(m, p->Page, p->Light);
        if (!img) return gx_fail(ENOENT_, "GetImageV: no image of light %d on page %d", p->Light, p->Page);
        var_ref(img);
        p->Img = img;
        return true;
    }
    if (p->Type == 2) {
        int pl = preview_light(m);
        if (pl < 0) return gx_fail(ENOENT_, "GetImageV: the device '%s' has no light", m->device.c_str());
        p->Img = load_image(light_file(m, pl), 0);
        return p->Img != nullptr;
    }
    return gx_fail(EINVAL_, "GetImageV: no image of type %d", p->Type);
}

GX_FUNC(0x200800B0, DEV_READER, reader_reset_document)
{
    auto* p = (PR_PARM_PRAPI_RESETDOCUMENT*)param;
    Module* m = module_of(handle);
    gxvar* pages = page_list(reader_of(m));
    size_t keep = p->lastpage && !pages->items.empty() ? pages->items.size() - 1 : 0;
    while (pages->items.size() > keep) {
        var_unref(pages->items.back());
        pages->items.pop_back();
    }
    pages->nitems = (int)pages->items.size();
    m->props["act_page"] = std::to_string(pages->nitems - 1);
    return true;
}

GX_FUNC(0x2008003D, DEV_READER, reader_is_calibrated)
{
    auto* p = (PR_PARM_PRAPI_ISCALIBRATED*)param;
    Module* m = module_of(handle);
    if (!check_window(p->WindowId, "IsCalibrated")) return false;
    if (!file_exists(m->devpath + "/calibrated"))
        return gx_fail(ENOENT_, "the device '%s' is not calibrated", m->device.c_str());
    return true;
}

GX_FUNC(0x2008005E, DEV_READER, reader_user_data_info)
{
    auto* p = (PR_PARM_PRAPI_GETUSERDATAINFO*)param;
    p->NBlocks = (int)reader_of(module_of(handle)).userdata.size() / USERDATA_BLOCK;
    p->SBlock = USERDATA_BLOCK;
    return true;
}

static bool user_data_range(Reader& r, PR_PARM_PRAPI_USERDATA* p, const char* fn)
{
    int nblocks = (int)r.userdata.size() / USERDATA_BLOCK;
    if (p->FirstBlock < 0 || p->NBlocks < 0 || p->FirstBlock + p->NBlocks > nblocks)
        return gx_fail(ERANGE_, "%s: blocks %d..%d out of the %d blocks", fn, p->FirstBlock,
                       p->FirstBlock + p->NBlocks - 1, nblocks);
    return true;
}

GX_FUNC(0x2008005F, DEV_READER, reader_read_user_data)
{
    auto* p = (PR_PARM_PRAPI_USERDATA*)param;
    Reader& r = reader_of(module_of(handle));
    if (!user_data_range(r, p, "ReadUserData")) return false;
    size_t n = (size_t)p->NBlocks * USERDATA_BLOCK;
    p->Data = (unsigned char*)gx_malloc(n);
    memcpy(p->Data, r.userdata.data() + (size_t)p->FirstBlock * USERDATA_BLOCK, n);
    return true;
}

GX_FUNC(0x20080060, DEV_READER, reader_write_user_data)
{
    auto* p = (PR_PARM_PRAPI_USERDATA*)param;
    Reader& r = reader_of(module_of(handle));
    if (!user_data_range(r, p, "WriteUserData")) return false;
    if (p->NBlocks && !p->Data) return gx_fail(EINVAL_, "WriteUserData: no data");
    memcpy(r.userdata.data() + (size_t)p->FirstBlock * USERDATA_BLOCK, p->Data, (size_t)p->NBlocks * USERDATA_BLOCK);
    return true;
}

GX_FUNC(0x2008C008, DEV_READER, reader_suspend)
{
    Module* m = module_of(handle);
    set_power(m, reader_of(m), false);
    return true;
}

GX_FUNC(0x2008C009, DEV_READER, reader_wake_up)
{
    Module* m = module_of(handle);
    set_power(m, reader_of(m), true);
    return true;
}

// A fingerprint scanner's Peripherals serve the same user data and power calls.
static gx_register reg_fps_user_data_info(0x2008005E, DEV_FPS, reader_user_data_info);
static gx_register reg_fps_read_user_data(0x2008005F, DEV_FPS, reader_read_user_data);
static gx_register reg_fps_write_user_data(0x20080060, DEV_FPS, reader_write_user_data);
static gx_register reg_fps_suspend(0x2008C008, DEV_FPS, reader_suspend);
static gx_register reg_fps_wake_up(0x2008C009, DEV_FPS, reader_wake_up);

int power_state(Module* m)
{
    return reader_of(m).awake ? 1 : 0;
}

GX_FUNC(0x2008C00F, DEV_READER, reader_start_frv_task)
{
    auto* p = (cmPROCESS*)param;
    Module* m = module_of(handle);
    if (p->ProcessId == TASK_DETECTION) raise_event(m, EV_PRESENCE, presence(m), 0);
    else if (p->ProcessId == TASK_LIVESTREAM) raise_event(m, EV_PREVIEW, 0, 0);
    else return gx_fail(EINVAL_, "StartFrvTask: no freerun task %d", p->ProcessId);
    p->ProcessId = process_start(m, true);
    p->Status = process_status(p->ProcessId);
    return true;
}
