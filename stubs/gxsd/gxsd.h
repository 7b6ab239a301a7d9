// STAND-IN: not the native GX system. libgxsd.so built from this folder replaces the GX system and its
// "prapi" module (document reader, RFID interface, fingerprint scanner, recognition engine) so that the
// Pr22 library runs without the hardware. Written from the callers in src/ only.
#pragma once
#include <cstddef>
#include <cstdint>
#include <map>
#include <mutex>
#include <string>
#include <vector>

// ---- errors (codes as Pr22.Exceptions.ErrorCodes) ------------------------------------------------
enum { ENOERR_ = 0, ENOENT_ = 2, ENOMEM_ = 12, EACCES_ = 13, EBUSY_ = 16, ENODEV_ = 19, EINVAL_ = 22,
       ERANGE_ = 34, EDATA_ = 61, EINVIMG_ = 4112, EINVFUNC_ = 4113, EAUTH_ = 4119 };
// Keeps code and message for GetError (per thread) and returns false, the failing result of a call.
bool gx_fail(int code, const char* fmt, ...);

// ---- strings --------------------------------------------------------------------------------------
std::string utf8(const wchar_t* s);                 // null gives ""
std::wstring wide(const std::string& s);
void wcopy(wchar_t* dst, int maxlen, const std::wstring& s);   // copies at most maxlen-1 chars and a 0

// ---- memory: everything handed out is malloc'd and freed by GlobalRealloc with Size 0 ---------------
void* gx_malloc(size_t n);
// One block: pointer array followed by the strings (callers free only the array).
wchar_t** gx_string_list(const std::vector<std::wstring>& items);

// ---- variants (handed to C# as gxVARIANT = the node pointer) ---------------------------------------
enum { VT_NULL = 0, VT_INT = 1, VT_UINT = 2, VT_FLOAT = 3, VT_INTARRAY = 0x41, VT_UINTARRAY = 0x42,
       VT_LIST = 0x80, VT_BINARY = 0x81, VT_ASCII = 0x82, VT_UNICODE = 0x83 };
struct gxvar {
    int refc = 1;
    int id = 0;
    std::wstring name;
    int type = VT_NULL;
    int size = 0;     // item size in bytes; for VT_UNICODE in characters (with the closing 0)
    int nitems = 0;   // array items; for VT_LIST the number of list items
    std::vector<unsigned char> data;
    std::vector<gxvar*> children;   // each holds a reference
    std::vector<gxvar*> items;      // list items, each holds a reference
};
// All constructors return a node with one reference, owned by the caller.
gxvar* var_new(int id, const wchar_t* name, int type, int size, int nitems, const void* data);
gxvar* var_int(int id, int value);
gxvar* var_str(int id, const std::wstring& value);
gxvar* var_ints(int id, const std::vector<int>& values);
gxvar* var_bytes(int id, const std::vector<unsigned char>& values);   // VT_UINTARRAY, size 1
gxvar* var_list(int id);
void var_ref(gxvar* v);
void var_unref(gxvar* v);
// Add a reference of child to the parent (the caller keeps its own).
void var_add_child(gxvar* parent, gxvar* child);
void var_add_item(gxvar* list, gxvar* item);
// Same, but hands the caller's reference over (for freshly made nodes): parent->children gets it.
void var_put_child(gxvar* parent, gxvar* child);
void var_put_item(gxvar* list, gxvar* item);
gxvar* var_child(gxvar* parent, int id);          // borrowed, nullptr if none
int var_get_int(const gxvar* v, int def = 0);      // Int/Uint value (or first array item), def otherwise
std::wstring var_get_str(const gxvar* v);         // Unicode/Ascii value, "" otherwise
gxvar* var_duplicate(const gxvar* v);             // deep copy, one reference

// ---- images: gxIMAGE exactly as src/Pr22/Prins/gxIMAGE.cs (resolution in dots per metre) ------------
enum { PF_GRAY = 1, PF_RGB = 6, PF_BGR = 7, PF_RGBA = 8, PF_BGRA = 9 };
struct gxIMAGE {
    int gxid;
    int refc;
    void* image;
    int simage;
    int format;
    int xsize;
    int ysize;
    int sline;
    int xres;
    int yres;
};
gxIMAGE* img_alloc();                                          // empty, refc 1
bool img_create(gxIMAGE* img, int format, int xsize, int ysize, int sline);   // sline 0: rows padded to 4 bytes (Bitmap)
bool img_load_file(gxIMAGE* img, const std::string& path);     // bmp/png/jpeg file
bool img_load_mem(gxIMAGE* img, const void* buf, int len);     // bmp/png/jpeg in memory
bool img_convert(gxIMAGE* dst, const gxIMAGE* src, int format, int xsize, int ysize);
void img_unref(gxIMAGE* img);
gxvar* img_to_var(const gxIMAGE* img, int id);                 // a new variant holding the image
bool img_from_var(gxIMAGE* img, const gxvar* v);
int pixel_size(int format);                                    // bytes per pixel, 0 if unknown

// ---- modules and devices ---------------------------------------------------------------------------
enum { DEV_NONE = 0, DEV_READER = 1, DEV_FPS = 2 };
typedef void (*gx_event_fn)(int eventid, int param1, int param2, void* data);
struct Module {
    int handle = 0;
    std::map<std::string, std::string> props;   // utf-8 property values
    gx_event_fn callback = nullptr;
    std::string device;                         // name of the device in use, "" none
    std::string devpath;                        // its folder: $GXSD_DEVICES/<device>
    int kind = DEV_NONE;
};
Module* module_of(int handle);                  // nullptr for 0 or an unknown handle
std::string devices_dir();                      // $GXSD_DEVICES, "" if unset
int device_index(Module* m);                    // index of the device in use among its kind's devices
bool file_read(const std::string& path, std::vector<unsigned char>& out);
bool file_exists(const std::string& path);
bool is_dir(const std::string& path);
std::vector<std::string> dir_names(const std::string& path);   // sorted, names starting with '.' left out
// Raises an event (Events.Event number) when its bit is set in the module's event_filter.
void raise_event(Module* m, int eventid, int param1, int param2);
// Raises it whatever the filter says: for trigger_event, which the library sets before the filter bit.
void fire_event(Module* m, int eventid, int param1, int param2);
// Asynchronous work: the stand-in does it at start. A process is born finished (status 2), or running
// (status 1) for a freerun task that goes on until StopProc (status 3). GetProcStatus/WaitProc/StopProc serve them.
int process_start(Module* m, bool running);
int process_status(int pid);      // 0 for an unknown process
// The document reader part's pages: the image variant of a page (0-based) and light, borrowed; nullptr if none.
gxvar* reader_page_image(Module* m, int page, int light);
// Power state of the device in use (reader or scanner): 1 awake, 0 suspended.
int power_state(Module* m);

// ---- function registry -----------------------------------------------------------------------------
// A handler gets the handle of gx_call and its parameter block; it returns true, or gx_fail(...).
// kind: DEV_NONE for a function of any handle, DEV_READER / DEV_FPS for one that the device in use
// serves (the dispatcher takes the device's own first, then the DEV_NONE one).
typedef bool (*gx_fn)(int handle, void* param);
struct gx_register {
    gx_register(int function, int kind, gx_fn fn);
};
#define GX_FUNC(code, kind, name) \
    static bool name(int handle, void* param); \
    static gx_register reg_##name(code, kind, name); \
    static bool name(int handle, void* param)
// Called with the module when its device changes or it closes, so each part drops its state.
// Setting the property trigger_event runs the function registered under code 0 for the device's kind,
// with param pointing to the int event number of a state event (presence, power, connection).
struct gx_on_release {
    gx_on_release(void (*fn)(Module*));
};
// All calls run under this (recursive) lock; events are raised on the calling thread.
std::recursive_mutex& gx_lock();
