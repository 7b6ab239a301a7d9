// STAND-IN: not the native GX system. The variant functions that Util.Variant calls (see gxsd.h).
#include "gxsd.h"
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <cwchar>

struct GX_PARM_GETVARIANTINFO { gxvar* variant; int id; wchar_t* namebuff; int namebuffsize; int type; int size; int nitems; int nchildren; };
struct GX_PARM_VARIANTITEM { gxvar* parent; int flags; int id; int ix; wchar_t* name; gxvar* item; };
struct GX_PARM_UPDATEVARIANT { gxvar* variant; int id; wchar_t* name; int type; int size; int nitems; void* data; };
struct GX_PARM_DUPLICATEVARIANT { gxvar* source; gxvar* target; };
struct GX_PARM_GETVARIANTBYPATH { gxvar* root; wchar_t* path; gxvar* item; };
struct GX_PARM_UPDATEVARIANTID { gxvar* variant; int id; };
struct GX_PARM_CONVERTVARIANT { gxvar* variant; int id; int type; int size; int nitems; void* target; int tgtlen; };

// Position flags of Util.VariantPos.
enum { VP_BYINDEX = 0x2, VP_BYID = 0x1, VP_BYORDERANDID = 0x4, VP_BYNAME = 0x8, VP_BYORDERANDNAME = 0x20,
       VP_APPEND = 0x100, VP_LAST = 0x200 };

static bool invalid(const char* what)
{
    return gx_fail(EINVAL_, "%s: invalid variant", what);
}

GX_FUNC(0x10040000, DEV_NONE, ref_variant)
{
    if (!param) return invalid("Ref");
    var_ref((gxvar*)param);
    return true;
}

GX_FUNC(0x10040001, DEV_NONE, leave_variant)
{
    if (!param) return invalid("Leave");
    var_unref((gxvar*)param);
    return true;
}

GX_FUNC(0x10040004, DEV_NONE, duplicate_variant)
{
    auto* p = (GX_PARM_DUPLICATEVARIANT*)param;
    if (!p->source) return invalid("Duplicate");
    p->target = var_duplicate(p->source);
    return true;
}

GX_FUNC(0x1004001E, DEV_NONE, create_variant)
{
    auto* p = (GX_PARM_UPDATEVARIANT*)param;
    if (p->size < 0 || p->nitems < 0) return gx_fail(EINVAL_, "Create: negative size");
    p->variant = var_new(p->id, p->name, p->type, p->size, p->nitems, p->data);
    return true;
}

GX_FUNC(0x10040020, DEV_NONE, update_variant)
{
    auto* p = (GX_PARM_UPDATEVARIANT*)param;
    if (!p->variant) return invalid("Update");
    if (p->size < 0 || p->nitems < 0) return gx_fail(EINVAL_, "Update: negative size");
    gxvar* n = var_new(0, nullptr, p->type, p->size, p->nitems, p->data);
    gxvar* v = p->variant;
    v->type = n->type;
    v->size = n->size;
    v->nitems = n->nitems;
    v->data.swap(n->data);
    if (v->type != VT_LIST) {
        for (auto* i : v->items) var_unref(i);
        v->items.clear();
    }
    else v->nitems = (int)v->items.size();
    var_unref(n);
    return true;
}

GX_FUNC(0x10040021, DEV_NONE, change_variant_name)
{
    auto* p = (GX_PARM_UPDATEVARIANT*)param;
    if (!p->variant) return invalid("ChangeName");
    p->variant->name = p->name ? p->name : L"";
    return true;
}

GX_FUNC(0x1004001D, DEV_NONE, update_variant_id)
{
    auto* p = (GX_PARM_UPDATEVARIANTID*)param;
    if (!p->variant) return invalid("ChangeId");
    p->variant->id = p->id;
    return true;
}

GX_FUNC(0x10040022, DEV_NONE, get_variant_info)
{
    auto* p = (GX_PARM_GETVARIANTINFO*)param;
    gxvar* v = p->variant;
    if (!v) return invalid("GetInfo");
    p->id = v->id;
    if (p->namebuff) wcopy(p->namebuff, p->namebuffsize, v->name);
    p->type = v->type;
    p->size = v->size;
    p->nitems = v->type == VT_LIST ? (int)v->items.size() : v->nitems;
    p->nchildren = (int)v->children.size();
    return true;
}

// The index of the element that a position names in nodes, or -1.
static int find(const std::vector<gxvar*>& nodes, const GX_PARM_VARIANTITEM* p)
{
    if (p->flags & VP_LAST) return nodes.empty() ? -1 : (int)nodes.size() - 1;
    bool byid = p->flags & (VP_BYID | VP_BYORDERANDID), byname = p->flags & (VP_BYNAME | VP_BYORDERANDNAME);
    if (!byid && !byname) return p->ix >= 0 && p->ix < (int)nodes.size() ? p->ix : -1;
    std::wstring name = p->name ? p->name : L"";
    int seen = 0;
    for (size_t i = 0; i < nodes.size(); i++) {
        if (byid && nodes[i]->id != p->id) continue;
        if (byname && nodes[i]->name != name) continue;
        if (seen++ == p->ix || !(p->flags & (VP_BYORDERANDID | VP_BYORDERANDNAME | VP_BYINDEX))) return (int)i;
    }
    return -1;
}

static bool get_item(GX_PARM_VARIANTITEM* p, bool list)
{
    if (!p->parent) return invalid(list ? "GetItem" : "GetChild");
    if (list && p->parent->type != VT_LIST) return gx_fail(EINVAL_, "GetItem: the variant is not a list");
    auto& nodes = list ? p->parent->items : p->parent->children;
    int i = find(nodes, p);
    if (i < 0) {
        if (p->flags & (VP_BYID | VP_BYORDERANDID))
            return gx_fail(ENOENT_, "%s: no item with id %d (%d)", list ? "GetItem" : "GetChild", p->id, p->ix);
        if (p->flags & (VP_BYNAME | VP_BYORDERANDNAME))
            return gx_fail(ENOENT_, "%s: no item named '%s' (%d)", list ? "GetItem" : "GetChild", utf8(p->name).c_str(), p->ix);
        return gx_fail(ENOENT_, "%s: no item at index %d", list ? "GetItem" : "GetChild", p->ix);
    }
    p->item = nodes[i];
    var_ref(p->item);
    return true;
}

static bool add_item(GX_PARM_VARIANTITEM* p, bool list)
{
    if (!p->parent || !p->item) return invalid(list ? "AddItem" : "AddChild");
    if (list && p->parent->type != VT_LIST) return gx_fail(EINVAL_, "AddItem: the variant is not a list");
    auto& nodes = list ? p->parent->items : p->parent->children;
    size_t at = nodes.size();
    if (!(p->flags & (VP_LAST | VP_APPEND)) && (p->flags & VP_BYINDEX) && p->ix >= 0 && p->ix < (int)at) at = p->ix;
    var_ref(p->item);
    nodes.insert(nodes.begin() + at, p->item);
    if (list) p->parent->nitems = (int)nodes.size();
    return true;
}

GX_FUNC(0x10040023, DEV_NONE, get_list_item) { return get_item((GX_PARM_VARIANTITEM*)param, true); }
GX_FUNC(0x10040026, DEV_NONE, add_list_item) { return add_item((GX_PARM_VARIANTITEM*)param, true); }
GX_FUNC(0x10040027, DEV_NONE, get_tree_item) { return get_item((GX_PARM_VARIANTITEM*)param, false); }
GX_FUNC(0x1004002A, DEV_NONE, add_tree_item) { return add_item((GX_PARM_VARIANTITEM*)param, false); }

// Paths as the callers write them: "L" (or "L<n>") = list item n, "V=<n>" = the first child whose value is n.
GX_FUNC(0x10040018, DEV_NONE, get_variant_by_path)
{
    auto* p = (GX_PARM_GETVARIANTBYPATH*)param;
    if (!p->root) return invalid("GetByPath");
    std::string path = utf8(p->path);
    gxvar* v = p->root;
    size_t pos = 0;
    while (pos <= path.size()) {
        size_t end = path.find('/', pos);
        std::string part = path.substr(pos, end == std::string::npos ? std::string::npos : end - pos);
        gxvar* next = nullptr;
        if (!part.empty() && part[0] == 'L') {
            size_t ix = part.size() > 1 ? strtoul(part.c_str() + 1, nullptr, 10) : 0;
            if (v->type == VT_LIST && ix < v->items.size()) next = v->items[ix];
        }
        else if (part.compare(0, 2, "V=") == 0) {
            int value = atoi(part.c_str() + 2);
            for (auto* c : v->children)
                if ((c->type == VT_INT || c->type == VT_UINT) && var_get_int(c) == value) { next = c; break; }
        }
        else return gx_fail(EINVAL_, "GetByPath: bad path '%s'", path.c_str());
        if (!next) return gx_fail(ENOENT_, "GetByPath: nothing at '%s' of '%s'", part.c_str(), path.c_str());
        v = next;
        if (end == std::string::npos) break;
        pos = end + 1;
    }
    var_ref(v);
    p->item = v;
    return true;
}

// ---- conversion ----

// The values of a variant as numbers (doubles keep every int the callers use exactly enough; ints are kept apart).
static bool numbers(const gxvar* v, std::vector<long long>& ints, std::vector<double>& reals, bool& real)
{
    int base = v->type & ~0x40;
    if (base != VT_INT && base != VT_UINT && base != VT_FLOAT) return false;
    int n = v->size > 0 ? (int)(v->data.size() / v->size) : 0;
    real = base == VT_FLOAT;
    for (int i = 0; i < n; i++) {
        const unsigned char* d = v->data.data() + (size_t)i * v->size;
        long long x = 0;
        double r = 0;
        if (real) r = v->size == 4 ? *(const float*)d : *(const double*)d;
        else if (base == VT_UINT) {
            unsigned long long u = 0;
            memcpy(&u, d, std::min(v->size, 8));
            x = (long long)u;
        }
        else switch (v->size) {
            case 1: x = *(const signed char*)d; break;
            case 2: x = *(const short*)d; break;
            case 4: x = *(const int*)d; break;
            default: x = *(const long long*)d; break;
        }
        ints.push_back(real ? (long long)r : x);
        reals.push_back(real ? r : base == VT_UINT ? (double)(unsigned long long)x : (double)x);
    }
    return true;
}

GX_FUNC(0x10040008, DEV_NONE, convert_variant)
{
    auto* p = (GX_PARM_CONVERTVARIANT*)param;
    const gxvar* v = p->variant;
    if (!v) return invalid("Convert");
    if (!p->target || p->tgtlen <= 0) return gx_fail(EINVAL_, "Convert: no target");
    if (v->type == VT_NULL) return gx_fail(EINVAL_, "Convert: the variant has no value");
    std::vector<long long> ints;
    std::vector<double> reals;
    bool real = false, isnum = numbers(v, ints, reals, real);
    bool isstr = v->type == VT_UNICODE || v->type == VT_ASCII;
    std::wstring str = var_get_str(v);

    switch (p->type) {
    case VT_INT: case VT_UINT: case VT_FLOAT: {
        if (p->size != 4 && p->size != 8) return gx_fail(EINVAL_, "Convert: size %d", p->size);
        if (p->tgtlen < p->size) return gx_fail(ERANGE_, "Convert: target too small");
        if (isstr) {
            std::string s = utf8(str.c_str());
            char* end = nullptr;
            double r = strtod(s.c_str(), &end);
            if (s.empty() || *end) return gx_fail(EINVAL_, "Convert: '%s' is not a number", s.c_str());
            char* iend = nullptr;
            long long i = p->type == VT_UINT ? (long long)strtoull(s.c_str(), &iend, 10) : strtoll(s.c_str(), &iend, 10);
            ints.assign(1, *iend ? (long long)r : i);   // "1e3", "0x10", "12.5": the number that strtod read
            reals.assign(1, r);
        }
        else if (!isnum || ints.empty()) return gx_fail(EINVAL_, "Convert: type 0x%X is not a number", v->type);
        if (p->type == VT_FLOAT) {
            if (p->size == 4) *(float*)p->target = (float)reals[0];
            else *(double*)p->target = reals[0];
        }
        else if (p->size == 4) *(int*)p->target = (int)ints[0];
        else *(long long*)p->target = ints[0];
        return true;
    }
    case VT_UNICODE: case VT_ASCII: {
        std::wstring out;
        if (isstr) out = str;
        else if (isnum && ints.size() == 1) {
            char buf[64];
            if (real) snprintf(buf, sizeof buf, v->size == 4 ? "%.7g" : "%.15g", reals[0]);
            else if ((v->type & ~0x40) == VT_UINT) snprintf(buf, sizeof buf, "%llu", (unsigned long long)ints[0]);
            else snprintf(buf, sizeof buf, "%lld", ints[0]);
            out = wide(buf);
        }
        else return gx_fail(EINVAL_, "Convert: type 0x%X has no text form", v->type);
        if (p->type == VT_UNICODE) wcopy((wchar_t*)p->target, p->tgtlen / (int)sizeof(wchar_t), out);
        else snprintf((char*)p->target, p->tgtlen, "%s", utf8(out.c_str()).c_str());
        return true;
    }
    case VT_INTARRAY: {
        if (!isnum) return gx_fail(EINVAL_, "Convert: type 0x%X is not an array of numbers", v->type);
        int n = std::min((int)ints.size(), std::min(p->nitems, p->tgtlen / 4));
        memset(p->target, 0, std::min(p->tgtlen, p->nitems * 4));
        for (int i = 0; i < n; i++) ((int*)p->target)[i] = (int)ints[i];
        return true;
    }
    case VT_UINTARRAY: case VT_BINARY: {
        size_t n = std::min(v->data.size(), (size_t)p->tgtlen);
        memset(p->target, 0, p->tgtlen);
        memcpy(p->target, v->data.data(), n);
        return true;
    }
    }
    return gx_fail(EINVAL_, "Convert: to type 0x%X is not supported", p->type);
}
