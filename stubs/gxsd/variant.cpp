// STAND-IN: not the native GX system. Variant nodes of the stand-in libgxsd.so (see gxsd.h).
#include "gxsd.h"
#include <cstring>

static size_t data_bytes(int type, int size, int nitems)
{
    if (type == VT_NULL || type == VT_LIST) return 0;
    size_t n = (size_t)size * (nitems > 0 || (type & 0x40) ? nitems : 1);
    return type == VT_UNICODE ? n * sizeof(wchar_t) : n;
}

gxvar* var_new(int id, const wchar_t* name, int type, int size, int nitems, const void* data)
{
    gxvar* v = new gxvar();
    v->id = id;
    if (name) v->name = name;
    v->type = type;
    v->size = size;
    v->nitems = type == VT_LIST ? 0 : nitems;
    size_t n = data_bytes(type, size, nitems);
    v->data.assign(n, 0);
    if (data && n) memcpy(v->data.data(), data, n);
    return v;
}

gxvar* var_int(int id, int value)
{
    return var_new(id, nullptr, VT_INT, 4, 1, &value);
}

gxvar* var_str(int id, const std::wstring& value)
{
    return var_new(id, nullptr, VT_UNICODE, (int)value.size() + 1, 1, value.c_str());
}

gxvar* var_ints(int id, const std::vector<int>& values)
{
    return var_new(id, nullptr, VT_INTARRAY, 4, (int)values.size(), values.data());
}

gxvar* var_bytes(int id, const std::vector<unsigned char>& values)
{
    return var_new(id, nullptr, VT_UINTARRAY, 1, (int)values.size(), values.data());
}

gxvar* var_list(int id)
{
    return var_new(id, nullptr, VT_LIST, 0, 0, nullptr);
}

void var_ref(gxvar* v)
{
    if (v) v->refc++;
}

void var_unref(gxvar* v)
{
    if (!v || --v->refc > 0) return;
    for (auto* c : v->children) var_unref(c);
    for (auto* i : v->items) var_unref(i);
    delete v;
}

void var_add_child(gxvar* parent, gxvar* child)
{
    var_ref(child);
    parent->children.push_back(child);
}

void var_add_item(gxvar* list, gxvar* item)
{
    var_ref(item);
    list->items.push_back(item);
    list->nitems = (int)list->items.size();
}

void var_put_child(gxvar* parent, gxvar* child)
{
    var_add_child(parent, child);
    var_unref(child);
}

void var_put_item(gxvar* list, gxvar* item)
{
    var_add_item(list, item);
    var_unref(item);
}

gxvar* var_child(gxvar* parent, int id)
{
    if (parent)
        for (auto* c : parent->children)
            if (c->id == id) return c;
    return nullptr;
}

int var_get_int(const gxvar* v, int def)
{
    if (!v || v->data.empty()) return def;
    int base = v->type & ~0x40;
    if (base != VT_INT && base != VT_UINT) return def;
    if (v->size == 1) return v->data[0];
    if (v->size == 2) { short s; memcpy(&s, v->data.data(), 2); return s; }
    if (v->size == 8) { long long l; memcpy(&l, v->data.data(), 8); return (int)l; }
    int i;
    memcpy(&i, v->data.data(), 4);
    return i;
}

std::wstring var_get_str(const gxvar* v)
{
    if (!v) return L"";
    if (v->type == VT_UNICODE) return std::wstring((const wchar_t*)v->data.data(), wcsnlen((const wchar_t*)v->data.data(), v->data.size() / sizeof(wchar_t)));
    if (v->type == VT_ASCII) return wide(std::string((const char*)v->data.data(), strnlen((const char*)v->data.data(), v->data.size())));
    return L"";
}

gxvar* var_duplicate(const gxvar* v)
{
    gxvar* d = new gxvar(*v);
    d->refc = 1;
    for (auto*& c : d->children) c = var_duplicate(c);
    for (auto*& i : d->items) i = var_duplicate(i);
    return d;
}
