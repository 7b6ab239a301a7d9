// STAND-IN: not the native GX system. The entry point gx_call, errors, memory, strings, modules with
// their properties, and the events of the stand-in libgxsd.so (see gxsd.h).
#include "gxsd.h"
#include <algorithm>
#include <cstdarg>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <cwchar>
#include <fstream>
#include <dirent.h>
#include <iterator>
#include <sys/stat.h>

enum {
    GX_GETERROR = 0x10010000, GX_GLOBALREALLOC = 0x10020000,
    GX_OPENMODULE = 0x10030000, GX_CLOSEHANDLE = 0x10030002,
    GX_GETMODULEPROPERTY = 0x10030008, GX_SETMODULEPROPERTY = 0x1003000A
};

std::recursive_mutex& gx_lock()
{
    static std::recursive_mutex mx;
    return mx;
}

static std::map<long long, gx_fn>& registry()
{
    static std::map<long long, gx_fn> r;
    return r;
}

gx_register::gx_register(int function, int kind, gx_fn fn)
{
    registry()[((long long)kind << 32) | (unsigned)function] = fn;
}

std::vector<void (*)(Module*)>& release_hooks()
{
    static std::vector<void (*)(Module*)> h;
    return h;
}

gx_on_release::gx_on_release(void (*fn)(Module*))
{
    release_hooks().push_back(fn);
}

// ---- errors ----

static thread_local int last_code = 0;
static thread_local std::string last_message;

bool gx_fail(int code, const char* fmt, ...)
{
    char buf[512];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    last_code = code;
    last_message = buf;
    return false;
}

struct GX_PARM_GETERROR { wchar_t* errstr; int maxlen; };

// ---- strings and memory ----

std::string utf8(const wchar_t* s)
{
    std::string out;
    for (; s && *s; s++) {
        unsigned c = (unsigned)*s;
        if (c < 0x80) out += (char)c;
        else if (c < 0x800) { out += (char)(0xC0 | c >> 6); out += (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out += (char)(0xE0 | c >> 12); out += (char)(0x80 | (c >> 6 & 0x3F)); out += (char)(0x80 | (c & 0x3F)); }
        else { out += (char)(0xF0 | c >> 18); out += (char)(0x80 | (c >> 12 & 0x3F)); out += (char)(0x80 | (c >> 6 & 0x3F)); out += (char)(0x80 | (c & 0x3F)); }
    }
    return out;
}

std::wstring wide(const std::string& s)
{
    std::wstring out;
    for (size_t i = 0; i < s.size();) {
        unsigned char c = s[i];
        int n = c < 0x80 ? 0 : c < 0xE0 ? 1 : c < 0xF0 ? 2 : 3;
        unsigned v = n == 0 ? c : c & (0x3F >> n);
        for (int k = 1; k <= n && i + k < s.size(); k++) v = v << 6 | (s[i + k] & 0x3F);
        out += (wchar_t)v;
        i += n + 1;
    }
    return out;
}

void wcopy(wchar_t* dst, int maxlen, const std::wstring& s)
{
    if (!dst || maxlen <= 0) return;
    size_t n = std::min(s.size(), (size_t)maxlen - 1);
    wmemcpy(dst, s.data(), n);
    dst[n] = 0;
}

void* gx_malloc(size_t n)
{
    return calloc(1, n ? n : 1);
}

wchar_t** gx_string_list(const std::vector<std::wstring>& items)
{
    size_t total = items.size() * sizeof(wchar_t*);
    for (auto& s : items) total += (s.size() + 1) * sizeof(wchar_t);
    wchar_t** list = (wchar_t**)gx_malloc(total);
    wchar_t* p = (wchar_t*)(list + items.size());
    for (size_t i = 0; i < items.size(); i++) {
        list[i] = p;
        wmemcpy(p, items[i].c_str(), items[i].size() + 1);
        p += items[i].size() + 1;
    }
    return list;
}

struct GX_PARM_GLOBALREALLOC { void* Buffer; int Size; };

// ---- files ----

std::string devices_dir()
{
    const char* d = getenv("GXSD_DEVICES");
    return d ? d : "";
}

bool file_read(const std::string& path, std::vector<unsigned char>& out)
{
    std::ifstream f(path, std::ios::binary);
    if (!f) return false;
    out.assign(std::istreambuf_iterator<char>(f), std::istreambuf_iterator<char>());
    return true;
}

bool file_exists(const std::string& path)
{
    struct stat st;
    return stat(path.c_str(), &st) == 0;
}

bool is_dir(const std::string& path)
{
    struct stat st;
    return stat(path.c_str(), &st) == 0 && S_ISDIR(st.st_mode);
}

std::vector<std::string> dir_names(const std::string& path)
{
    std::vector<std::string> names;
    if (DIR* d = opendir(path.c_str())) {
        while (dirent* e = readdir(d))
            if (e->d_name[0] != '.') names.push_back(e->d_name);
        closedir(d);
    }
    std::sort(names.begin(), names.end());
    return names;
}

// ---- modules ----

static std::map<int, Module*> modules;
static int last_handle = 0;

Module* module_of(int handle)
{
    auto it = modules.find(handle);
    return it == modules.end() ? nullptr : it->second;
}

struct gxHANDLE { int handle; };
struct GX_PARM_OPENMODULE { wchar_t* modulename; wchar_t* groupname; gxHANDLE handle; };
struct GX_PARM_GETMODULEPROPERTY { wchar_t* name; wchar_t* value; int maxlen; };
struct GX_PARM_SETMODULEPROPERTY { wchar_t* name; wchar_t* value; };
struct GX_PARM_CLOSEHANDLE { gxHANDLE handle; };

void raise_event(Module* m, int eventid, int param1, int param2)
{
    if (!m || !m->callback) return;
    int filter = atoi(m->props["event_filter"].c_str());
    if (filter & (1 << eventid)) m->callback(eventid, param1, param2, nullptr);
}

void fire_event(Module* m, int eventid, int param1, int param2)
{
    if (m && m->callback) m->callback(eventid, param1, param2, nullptr);
}

static std::map<int, int> processes;   // process id -> status

int process_start(Module*, bool running)
{
    static int pid = 0;
    processes[++pid] = running ? 1 : 2;
    return pid;
}

int process_status(int pid)
{
    auto it = processes.find(pid);
    return it == processes.end() ? 0 : it->second;
}

static bool call(int handle, int function, void* param)
{
    switch (function) {
    case GX_GLOBALREALLOC: {
        auto* p = (GX_PARM_GLOBALREALLOC*)param;
        if (!p) return gx_fail(EINVAL_, "GlobalRealloc: no parameter");
        if (p->Size == 0) { free(p->Buffer); p->Buffer = nullptr; }
        else {
            void* b = realloc(p->Buffer, p->Size);
            if (!b) return gx_fail(ENOMEM_, "GlobalRealloc: out of memory");
            p->Buffer = b;
        }
        return true;
    }
    case GX_OPENMODULE: {
        auto* p = (GX_PARM_OPENMODULE*)param;
        if (utf8(p->modulename) != "prapi") return gx_fail(ENOENT_, "no module '%s'", utf8(p->modulename).c_str());
        Module* m = new Module();
        m->handle = ++last_handle;
        m->props["api_version"] = "2.2.0.0 (gxsd stand-in)";
        m->props["event_filter"] = "0";
        modules[m->handle] = m;
        p->handle.handle = m->handle;
        return true;
    }
    case GX_CLOSEHANDLE: {
        auto* p = (GX_PARM_CLOSEHANDLE*)param;
        Module* m = module_of(p->handle.handle);
        if (!m) return gx_fail(EINVAL_, "CloseHandle: invalid handle %d", p->handle.handle);
        for (auto fn : release_hooks()) fn(m);
        modules.erase(m->handle);
        delete m;
        return true;
    }
    case GX_GETMODULEPROPERTY: {
        auto* p = (GX_PARM_GETMODULEPROPERTY*)param;
        Module* m = module_of(handle);
        if (!m) return gx_fail(EINVAL_, "GetModuleProperty: invalid handle %d", handle);
        auto it = m->props.find(utf8(p->name));
        if (it == m->props.end()) return gx_fail(ENOENT_, "no property '%s'", utf8(p->name).c_str());
        wcopy(p->value, p->maxlen, wide(it->second));
        return true;
    }
    case GX_SETMODULEPROPERTY: {
        auto* p = (GX_PARM_SETMODULEPROPERTY*)param;
        Module* m = module_of(handle);
        if (!m) return gx_fail(EINVAL_, "SetModuleProperty: invalid handle %d", handle);
        std::string name = utf8(p->name), value = utf8(p->value);
        if (name == "trigger_event") {
            // Raise the event(s) that have a current state (presence, power, connection) once at once: the
            // part of the device in use registers the function "trigger_event" (code 0) that knows it.
            // The other events report work done, and with no device in use there is no state to raise.
            unsigned mask = (unsigned)atoi(value.c_str());
            auto it = registry().find(((long long)m->kind << 32) | 0u);
            for (int ev : {6, 8, 9})   // PresenceDetection, Power, Connection
                if ((mask & (1u << ev)) && it != registry().end()) it->second(handle, &ev);
            return true;
        }
        m->props[name] = value;
        return true;
    }
    }
    Module* m = module_of(handle);
    auto& r = registry();
    auto it = r.end();
    if (m && m->kind != DEV_NONE) it = r.find(((long long)m->kind << 32) | (unsigned)function);
    if (it == r.end()) it = r.find((unsigned)function);
    if (it == r.end()) return gx_fail(EINVFUNC_, "function 0x%08X is not served", (unsigned)function);
    return it->second(handle, param);
}

extern "C" int gx_call(int handle, int function, void* param)
{
    if (function == GX_GETERROR) {
        auto* p = (GX_PARM_GETERROR*)param;
        if (p) wcopy(p->errstr, p->maxlen, wide(last_message));
        return last_code;
    }
    std::lock_guard<std::recursive_mutex> lock(gx_lock());
    return call(handle, function, param) ? 1 : 0;
}

// ---- devices: one folder per connected device in $GXSD_DEVICES ----

static std::vector<std::string> device_names(const std::string& filter)
{
    std::vector<std::string> names;
    std::string dir = devices_dir();
    if (dir.empty()) return names;
    for (auto& n : dir_names(dir))
        if (n.compare(0, filter.size(), filter) == 0 && is_dir(dir + "/" + n)) names.push_back(n);
    return names;
}

int device_index(Module* m)
{
    auto same = device_names(m->kind == DEV_FPS ? "FPS" : "PR");   // as the library's GetDeviceList counts
    return (int)(std::find(same.begin(), same.end(), m->device) - same.begin());
}

struct PR_PARM_PRAPI_GETDEVICELIST { wchar_t* Filter; wchar_t** Devices; int DevicesCount; };
struct PR_PARM_PRAPI_USEDEVICE { wchar_t* Device; int Mode; };
struct PR_PARM_PRAPI_SETEVENTFUNCTION { gx_event_fn Func; void* Param; };

GX_FUNC(0x2008C000, DEV_NONE, get_device_list)
{
    auto* p = (PR_PARM_PRAPI_GETDEVICELIST*)param;
    std::vector<std::wstring> list;
    for (auto& n : device_names(utf8(p->Filter))) list.push_back(wide(n));
    p->Devices = gx_string_list(list);
    p->DevicesCount = (int)list.size();
    return true;
}

GX_FUNC(0x2008C001, DEV_NONE, use_device)
{
    auto* p = (PR_PARM_PRAPI_USEDEVICE*)param;
    Module* m = module_of(handle);
    if (!m) return gx_fail(EINVAL_, "UseDevice: invalid handle %d", handle);
    if (m->kind != DEV_NONE)
        for (auto fn : release_hooks()) fn(m);
    m->device.clear();
    m->devpath.clear();
    m->kind = DEV_NONE;
    if (p->Mode == 0) return true;
    std::string name = utf8(p->Device);
    auto all = device_names("");
    auto it = std::find(all.begin(), all.end(), name);
    if (name.empty() || it == all.end()) return gx_fail(ENODEV_, "no device '%s'", name.c_str());
    m->device = name;
    m->devpath = devices_dir() + "/" + name;
    m->kind = name.compare(0, 3, "FPS") == 0 ? DEV_FPS : DEV_READER;
    raise_event(m, 9, device_index(m), 0);   // Connection
    return true;
}

GX_FUNC(0x2008C002, DEV_NONE, set_event_function)
{
    auto* p = (PR_PARM_PRAPI_SETEVENTFUNCTION*)param;
    Module* m = module_of(handle);
    if (!m) return gx_fail(EINVAL_, "SetEventFunction: invalid handle %d", handle);
    m->callback = p->Func;
    return true;
}

struct cmPROCESS { int ProcessId; int Status; };

GX_FUNC(0x2008C005, DEV_NONE, get_proc_status)
{
    auto* p = (cmPROCESS*)param;
    if (!process_status(p->ProcessId)) return gx_fail(ENOENT_, "no process %d", p->ProcessId);
    p->Status = process_status(p->ProcessId);
    return true;
}

GX_FUNC(0x2008C006, DEV_NONE, stop_proc)
{
    auto* p = (cmPROCESS*)param;
    if (!process_status(p->ProcessId)) return gx_fail(ENOENT_, "no process %d", p->ProcessId);
    if (processes[p->ProcessId] == 1) processes[p->ProcessId] = 3;
    p->Status = processes[p->ProcessId];
    return true;
}

GX_FUNC(0x2008C007, DEV_NONE, wait_proc)
{
    auto* p = (cmPROCESS*)param;
    if (!process_status(p->ProcessId)) return gx_fail(ENOENT_, "no process %d", p->ProcessId);
    p->Status = processes[p->ProcessId];
    return true;
}
