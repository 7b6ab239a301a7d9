// STAND-IN: not the native GX system. The recognition engine of the document reader: no OCR; it "reads"
// the machine-readable zone from the device folder's mrz.txt (a TD3 passport MRZ, two lines of 44
// characters) and checks its check digits. Also decodes latent images (gray) and loads a document image.
#include "gxsd.h"
#include <set>

enum {
    ID_DOCUMENT = (int)0xD0000000, ID_FIELDLIST = (int)0xD0000001, ID_CHECKSUM = (int)0xD0000004,
    ID_IMAGE = (int)0xD0100000, ID_IMAGELIST = (int)0xD0100001, ID_LIGHT = (int)0xD0200002, ID_PAGELIST = 1
};
// Processing.Status values
enum { ST_OK = 0, ST_NOCHECKSUM = 1, ST_INVALIDCHECKSUM = 202 };
enum { SRC_MRZ = 1000, LIGHT_WHITE = 1 };

struct PR_PARM_PRAPI_ANALYZE { gxvar* Page; int Tasklen; int* Task; gxvar* Doc; };
struct PR_PARM_PRAPI_GETOCR_V { int Page; int Light; int Type; gxvar* Doc; gxvar* Params; };
struct PR_PARM_PRAPI_DECODELATENTIMAGE { int Page; int Light; int Type; wchar_t* Decpar; gxvar* Image; };
struct PR_PARM_PRAPI_LOADDOCUMENTFROMMEM { gxvar* Doc; void* Buffer; int BufLen; };

// The MRZ fields: FieldId, line, start, length, position of the check digit (-1: none).
struct MrzField { int id; int line; int pos; int len; int check; };
static const MrzField mrz_fields[] = {
    { 131, 0, 0, 2, -1 },      // Type
    { 132, 0, 2, 3, -1 },      // IssueCountry
    { 103, 0, 5, 39, -1 },     // Surname (before "<<")
    { 102, 0, 5, 39, -1 },     // Givenname (after "<<")
    { 130, 1, 0, 9, 9 },       // DocumentNumber
    { 119, 1, 10, 3, -1 },     // Nationality
    { 113, 1, 13, 6, 19 },     // BirthDate
    { 120, 1, 20, 1, -1 },     // Sex
    { 136, 1, 21, 6, 27 },     // ExpiryDate
    { 140, 1, 28, 14, 42 },    // PersonalNumber
};

static int mrz_value(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'A' && c <= 'Z') return c - 'A' + 10;
    return 0;   // '<'
}

// ICAO 9303 check digit: weights 7, 3, 1 repeated, sum modulo 10.
static int check_digit(const std::string& s)
{
    static const int w[3] = { 7, 3, 1 };
    int sum = 0;
    for (size_t i = 0; i < s.size(); i++) sum += mrz_value(s[i]) * w[i % 3];
    return sum % 10;
}

// '<' filler to spaces, trimmed.
static std::wstring mrz_text(const std::string& s)
{
    std::string t = s;
    for (auto& c : t) if (c == '<') c = ' ';
    size_t b = t.find_first_not_of(' '), e = t.find_last_not_of(' ');
    return b == std::string::npos ? L"" : wide(t.substr(b, e - b + 1));
}

static bool read_mrz(Module* m, std::string lines[2])
{
    std::vector<unsigned char> data;
    if (!m || !file_read(m->devpath + "/mrz.txt", data)) return gx_fail(EDATA_, "no MRZ found");
    std::vector<std::string> found;
    std::string cur;
    data.push_back('\n');
    for (unsigned char c : data) {
        if (c == '\n') {
            if (!cur.empty()) found.push_back(cur);
            cur.clear();
        }
        else if (c > ' ') cur += (char)c;
    }
    if (found.size() != 2 || found[0].size() != 44 || found[1].size() != 44)
        return gx_fail(EDATA_, "no MRZ found: mrz.txt holds no TD3 MRZ (two lines of 44 characters)");
    lines[0] = found[0];
    lines[1] = found[1];
    return true;
}

static gxvar* mrz_field(const std::string lines[2], const MrzField& f)
{
    std::string raw = lines[f.line].substr(f.pos, f.len);
    std::wstring value;
    if (f.id == 103 || f.id == 102) {
        size_t sep = raw.find("<<");
        if (f.id == 103) value = mrz_text(raw.substr(0, sep));
        else value = sep == std::string::npos ? L"" : mrz_text(raw.substr(sep + 2));
    }
    else value = mrz_text(raw);
    int status = ST_NOCHECKSUM;
    if (f.check >= 0)
        status = (lines[f.line][f.check] == '<' ? raw.find_first_not_of('<') == std::string::npos
                  : mrz_value(lines[f.line][f.check]) == check_digit(raw)) ? ST_OK : ST_INVALIDCHECKSUM;
    gxvar* field = var_str(SRC_MRZ + f.id, value);
    var_put_child(field, var_int(ID_CHECKSUM, status));
    return field;
}

// A Processing.Document of the MRZ fields that the task codes ask for (0 or Mrz+All: all of them,
// a code: that field, a negative code: leave it out; in order).
static bool mrz_document(Module* m, const int* task, int tasklen, gxvar** doc)
{
    std::string lines[2];
    if (!read_mrz(m, lines)) return false;
    std::set<int> wanted;
    for (int i = 0; i < tasklen; i++) {
        int code = task[i] < 0 ? -task[i] : task[i];
        for (auto& f : mrz_fields) {
            if (code != 0 && code != SRC_MRZ && code != SRC_MRZ + f.id) continue;
            if (task[i] < 0) wanted.erase(f.id);
            else wanted.insert(f.id);
        }
    }
    gxvar* root = var_list(ID_DOCUMENT);
    gxvar* list = var_list(ID_FIELDLIST);
    for (auto& f : mrz_fields)
        if (wanted.count(f.id)) var_put_item(list, mrz_field(lines, f));
    var_put_child(root, list);
    *doc = root;
    return true;
}

GX_FUNC(537395384, DEV_READER, analyze)
{
    auto* p = (PR_PARM_PRAPI_ANALYZE*)param;
    if (!p || !p->Page) return gx_fail(EINVAL_, "Analyze: no page");
    if (p->Tasklen < 0 || (p->Tasklen > 0 && !p->Task)) return gx_fail(EINVAL_, "Analyze: invalid task");
    if (p->Page->items.empty()) return gx_fail(EDATA_, "no MRZ found: the page holds no image");
    return mrz_document(module_of(handle), p->Task, p->Tasklen, &p->Doc);
}

GX_FUNC(537395297, DEV_READER, get_ocr_v)
{
    auto* p = (PR_PARM_PRAPI_GETOCR_V*)param;
    Module* m = module_of(handle);
    if (!reader_page_image(m, p->Page, p->Light))
        return gx_fail(ENOENT_, "no image of page %d, light %d", p->Page, p->Light);
    static const int all = 0;
    return mrz_document(m, &all, 1, &p->Doc);
}

GX_FUNC(537395354, DEV_READER, decode_latent_image)
{
    auto* p = (PR_PARM_PRAPI_DECODELATENTIMAGE*)param;
    gxvar* v = reader_page_image(module_of(handle), p->Page, p->Light);
    if (!v) return gx_fail(ENOENT_, "no image of page %d, light %d", p->Page, p->Light);
    gxIMAGE* src = img_alloc();
    gxIMAGE* gray = img_alloc();
    bool ok = img_from_var(src, v) && img_convert(gray, src, PF_GRAY, src->xsize, src->ysize);
    if (ok) p->Image = img_to_var(gray, ID_IMAGE);
    img_unref(src);
    img_unref(gray);
    return ok;
}

GX_FUNC(537395383, DEV_READER, load_document_from_mem)
{
    auto* p = (PR_PARM_PRAPI_LOADDOCUMENTFROMMEM*)param;
    if (!p->Buffer || p->BufLen <= 0) return gx_fail(EINVAL_, "LoadDocumentFromMem: no data");
    gxIMAGE* img = img_alloc();
    if (!img_load_mem(img, p->Buffer, p->BufLen)) {
        img_unref(img);
        return false;
    }
    gxvar* image = img_to_var(img, ID_IMAGE);
    img_unref(img);
    var_put_child(image, var_int(ID_LIGHT, LIGHT_WHITE));
    gxvar* page = var_list(ID_IMAGELIST);
    var_put_item(page, image);
    gxvar* pages = var_list(ID_PAGELIST);
    var_put_item(pages, page);
    gxvar* root = var_list(ID_DOCUMENT);
    var_put_child(root, pages);
    p->Doc = root;
    return true;
}
