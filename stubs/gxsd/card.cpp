// STAND-IN: not the native GX system. The RFID interface of a document reader of the stand-in libgxsd.so:
// the cards in the field are the folders <device>/cards/<serial>/ (see gxsd.h and the README).
#include "gxsd.h"
#include <algorithm>
#include <strings.h>
#include <cstdio>
#include <cstring>
#include <iterator>
#include <memory>
#include <openssl/evp.h>
#include <sstream>

enum { EDISCON_ = 4117, ECHECK_ = 0x20088032 };
enum { STATUS_OK = 0, STATUS_ERROR = 200 };                          // Processing.Status
enum { ID_DOCUMENT = (int)0xD0000000, ID_FIELDLIST = (int)0xD0000001, ID_CHECKSUM = (int)0xD0000004,
       ID_CARD = (int)0xD0600000, ID_CARDTYPE = (int)0xD0600001 };
enum { EV_AUTHBEGIN = 12, EV_AUTHFINISHED = 14, EV_READBEGIN = 15, EV_READFINISHED = 16, EV_FILECHECKED = 17 };

// ECardHandling.AuthProcess and Application, by value
static const char* const auth_names[] = { "None", "Passive", "Terminal", "PACE", "BAC", "Chip", "Active",
    "SelectApp", "BAP", "Block", "InitTerminal", "CompleteTerminal", "StorageCard" };
enum { AUTH_PASSIVE = 1, AUTH_TERMINAL = 2, AUTH_PACE = 3, AUTH_BAC = 4, AUTH_BAP = 8,
       AUTH_INITTERMINAL = 10, AUTH_COMPLETETERMINAL = 11, AUTH_COUNT = 13 };
static const char* const app_names[] = { "None", "Passport", "ID", "Sign", "ISODL", "NFC", "EDL" };

// ---- file ids, named as ECardHandling.File.ToString names them ----

static const std::pair<int, const char*> named_files[] = {
    { 0, "Com" }, { 28, "CardAccess" }, { 29, "CardSecurity" }, { 30, "Cvca" }, { 31, "Sod" },
    { 32, "CertDS" }, { 33, "CertCSCA" } };
static const char* const file_prefixes[] = { "DG", "Block", "Address", "Sector" };
// FileId values that name a data group's content, and that data group
static const struct { int id; const char* name; int dg; } logical_files[] = {
    { 1000, "GeneralData", 1 }, { 1001, "PersonalDetails", 11 }, { 1002, "IssuerDetails", 12 },
    { 1003, "Portrait", 2 }, { 1004, "Signature", 7 }, { 1005, "Face", 2 }, { 1006, "Finger", 3 },
    { 1007, "Iris", 4 } };

static std::string file_name(int id)
{
    for (auto& f : named_files)
        if (f.first == id) return f.second;
    int type = id >> 29;
    return file_prefixes[type < 0 || type > 3 ? 0 : type] + std::to_string(id & 0xFFFF);
}

static bool same_text(const std::string& a, const char* b)
{
    return strcasecmp(a.c_str(), b) == 0;
}

// A file name, a logical FileId name or a number to a file id; -1 if it is none of these.
static int parse_file(const std::string& s)
{
    for (auto& f : named_files)
        if (same_text(s, f.second)) return f.first;
    for (auto& f : logical_files)
        if (same_text(s, f.name)) return f.id;
    for (int t = 0; t < 4; t++) {
        size_t n = strlen(file_prefixes[t]);
        if (s.size() > n && strncasecmp(s.c_str(), file_prefixes[t], n) == 0
            && s.find_first_not_of("0123456789", n) == std::string::npos)
            return (t << 29) + atoi(s.c_str() + n);
    }
    if (!s.empty() && s.find_first_not_of("0123456789") == std::string::npos) return atoi(s.c_str());
    return -1;
}

static bool convert_fid(int id, int& out)
{
    for (auto& f : logical_files)
        if (f.id == id) { out = f.dg; return true; }
    if (id >= 1000 && id < 10000) return gx_fail(EINVAL_, "file id %d names no data group", id);
    out = id;
    return true;
}

// ---- the cards of a module ----

struct CardState {
    size_t next = 0;                       // index in the auth list of the next authentication
    bool access = false;                   // BAC or PACE done with the password
    int challenges = 0;                    // InitTerminal counter
    std::vector<std::pair<int, int>> done;   // finished authentications: process, ErrorCodes result
};
struct ReaderState {
    bool closed = false;
    std::map<std::string, std::shared_ptr<CardState>> cards;   // connected cards by serial
};
static std::map<Module*, ReaderState> readers;

static void drop_cards(Module* m)
{
    readers.erase(m);
}
static gx_on_release release_cards(drop_cards);

static std::string text_file(const std::string& path)
{
    std::vector<unsigned char> b;
    return file_read(path, b) ? std::string(b.begin(), b.end()) : "";
}

static std::vector<std::string> words(const std::string& s)
{
    std::istringstream in(s);
    std::vector<std::string> out;
    for (std::string w; in >> w;) out.push_back(w);
    return out;
}

// Lines trimmed, empty ones left out, joined by '\n': how passwords compare.
static std::string norm_text(const std::string& s)
{
    std::string out, line;
    std::istringstream in(s);
    while (std::getline(in, line)) {
        size_t a = line.find_first_not_of(" \t\r"), b = line.find_last_not_of(" \t\r");
        if (a == std::string::npos) continue;
        if (!out.empty()) out += '\n';
        out += line.substr(a, b - a + 1);
    }
    return out;
}

static std::string sha256_hex(const std::vector<unsigned char>& data)
{
    unsigned char md[EVP_MAX_MD_SIZE];
    unsigned n = 0;
    EVP_Digest(data.data(), data.size(), md, &n, EVP_sha256(), nullptr);
    std::string hex;
    char buf[3];
    for (unsigned i = 0; i < n; i++) { snprintf(buf, sizeof buf, "%02x", md[i]); hex += buf; }
    return hex;
}

static std::string cards_dir(Module* m)
{
    return m->devpath + "/cards";
}

static bool reader_of(Module* m, const std::string& n, ReaderState*& rs)
{
    if (!m || m->device.empty() || !is_dir(cards_dir(m)) || n != m->device + " RFID")
        return gx_fail(ENODEV_, "no card reader '%s'", n.c_str());
    rs = &readers[m];
    return true;
}

struct Card {
    Module* m;
    std::string serial, dir;
    std::shared_ptr<CardState> st;   // kept alive while an event handler disconnects the card
};

// The connected card of that serial.
static bool card_of(int handle, const wchar_t* serial, Card& c)
{
    c.m = module_of(handle);
    c.serial = utf8(serial);
    auto rs = readers.find(c.m);
    if (!c.m || rs == readers.end() || !rs->second.cards.count(c.serial))
        return gx_fail(EDISCON_, "card '%s' is not connected", c.serial.c_str());
    c.st = rs->second.cards[c.serial];
    c.dir = cards_dir(c.m) + "/" + c.serial;
    return true;
}

static std::vector<int> card_auths(const Card& c)
{
    std::vector<int> list;
    for (auto& w : words(text_file(c.dir + "/auth")))
        for (int i = 0; i < AUTH_COUNT; i++)
            if (same_text(w, auth_names[i])) list.push_back(i);
    return list;
}

static std::vector<int> card_files(const Card& c)
{
    std::vector<int> ids;
    for (auto& n : dir_names(c.dir)) {
        int id = parse_file(n);
        if (id >= 0 && (id < 1000 || id >= 10000) && file_name(id) == n) ids.push_back(id);
    }
    std::sort(ids.begin(), ids.end());
    return ids;
}

// Reads a file of the card (after the FileId conversion) as the access rules allow: 0 or an error code.
static int read_card_file(const Card& c, int id, std::vector<unsigned char>& data, std::string& name)
{
    if (!convert_fid(id, id)) return EINVAL_;
    name = file_name(id);
    if (!file_read(c.dir + "/" + name, data) || is_dir(c.dir + "/" + name))
        return gx_fail(ENOENT_, "card '%s' has no file %s", c.serial.c_str(), name.c_str()), ENOENT_;
    if (id != 0 && id != 28 && file_exists(c.dir + "/password") && !c.st->access)
        return gx_fail(EACCES_, "file %s needs BAC or PACE first", name.c_str()), EACCES_;
    return 0;
}

// The hash of a file in the card's `hashes`: "" if none.
static std::string listed_hash(const Card& c, const std::string& name)
{
    auto w = words(text_file(c.dir + "/hashes"));
    for (size_t i = 0; i + 1 < w.size(); i += 2)
        if (parse_file(w[i]) >= 0 && file_name(parse_file(w[i])) == name) return w[i + 1];
    return "";
}

// 0 when the file reads and its hash is the listed one, else an error code.
static int check_hash(const Card& c, int id)
{
    std::vector<unsigned char> data;
    std::string name;
    if (int err = read_card_file(c, id, data, name)) return err;
    std::string hash = listed_hash(c, name);
    if (hash.empty()) return gx_fail(ENOENT_, "no hash of %s", name.c_str()), ENOENT_;
    if (strcasecmp(hash.c_str(), sha256_hex(data).c_str()) != 0)
        return gx_fail(ECHECK_, "hash of %s differs", name.c_str()), ECHECK_;
    return 0;
}

static std::vector<unsigned char> challenge(const Card& c)
{
    std::string seed = c.serial + ":" + std::to_string(++c.st->challenges);
    std::string hex = sha256_hex(std::vector<unsigned char>(seed.begin(), seed.end()));
    std::vector<unsigned char> out;
    for (int i = 0; i < 8; i++) out.push_back((unsigned char)strtol(hex.substr(2 * i, 2).c_str(), nullptr, 16));
    return out;
}

// Does an authentication (text = the password for BAC/PACE/BAP) and keeps its result: 0 or an error code.
static int authenticate(const Card& c, int proc, const std::string& text)
{
    int err = 0;
    if (proc == AUTH_BAC || proc == AUTH_PACE || proc == AUTH_BAP) {
        std::string pw = c.dir + "/password";
        if (file_exists(pw) && norm_text(text_file(pw)) != norm_text(text))
            err = (gx_fail(EAUTH_, "%s failed: wrong password", auth_names[proc]), EAUTH_);
        else c.st->access = true;
    }
    else if (proc == AUTH_PASSIVE) {
        // every file listed in `hashes` must read and match its hash
        auto w = words(text_file(c.dir + "/hashes"));
        std::string name = "-";
        err = w.size() < 2 ? ENOENT_ : 0;
        for (size_t i = 0; i + 1 < w.size() && !err; i += 2) {
            name = w[i];
            err = parse_file(name) < 0 ? ENOENT_ : check_hash(c, parse_file(name));
        }
        if (err && err != EACCES_)
            err = (gx_fail(EAUTH_, "Passive authentication failed at file %s", name.c_str()), EAUTH_);
    }
    auto it = std::find_if(c.st->done.begin(), c.st->done.end(), [&](auto& d) { return d.first == proc; });
    if (it != c.st->done.end()) c.st->done.erase(it);
    c.st->done.push_back({ proc, err });
    auto list = card_auths(c);
    for (size_t i = c.st->next; i < list.size() && !err; i++)
        if (list[i] == proc) { c.st->next = i + 1; break; }
    return err;
}

// ---- calls ----

struct PR_PARM_PRRFID_GETREADERCARDLIST { wchar_t* Reader; wchar_t** Cards; int NCards; };
struct PR_PARM_PRRFID_OPEN_DEVICE { wchar_t* Device; void* Devinfo; };
struct PR_PARM_PRAPI_RFIDCARD { wchar_t* Card; };
struct PR_PARM_PRAPI_GETRFIDCARDINFO { wchar_t* Card; gxvar* CardInfo; };
struct PR_PARM_PRAPI_GET_APPLICATIONS { wchar_t* Card; int* Apps; int nApps; };
struct PR_PARM_PRAPI_GET_FILES { wchar_t* Card; int* Files; int nFiles; };
struct PR_PARM_PRAPI_GETRFIDFILE { wchar_t* Card; int FileId; void* Data; int SData; };
struct PR_PARM_PRAPI_CHECKRFIDFILEHASH { wchar_t* Card; int FileId; };
struct PR_PARM_PRAPI_CONVERTFID { wchar_t* Card; int fid; };
struct PR_PARM_PRAPI_GETNEXTAUTHENTICATION { wchar_t* Card; int ForceNext; int ProcessName; };
struct PR_PARM_PRAPI_DOAUTHENTICATION { wchar_t* Card; int ProcessName; void* AuthData; int Lines; int PasswordType; };
struct PR_PARM_PRAPI_TA { wchar_t* Card; void* Data; int Sdata; };
struct PR_PARM_PRAPI_GETAUTHRESULT { wchar_t* card; gxvar* doc; };
struct PR_PARM_PRAPI_GETFILE_START { wchar_t* Card; int FileId; int ReqId; };

GX_FUNC(537395386, DEV_READER, get_reader_card_list)
{
    auto* p = (PR_PARM_PRRFID_GETREADERCARDLIST*)param;
    Module* m = module_of(handle);
    ReaderState* rs;
    if (!reader_of(m, utf8(p->Reader), rs)) return false;
    if (rs->closed) return gx_fail(ENODEV_, "card reader '%s' is closed", utf8(p->Reader).c_str());
    std::vector<std::wstring> list;
    for (auto& n : dir_names(cards_dir(m)))
        if (is_dir(cards_dir(m) + "/" + n)) list.push_back(wide(n));
    p->Cards = gx_string_list(list);
    p->NCards = (int)list.size();
    return true;
}

static bool open_reader(int handle, void* param, bool open)
{
    auto* p = (PR_PARM_PRRFID_OPEN_DEVICE*)param;
    ReaderState* rs;
    if (!reader_of(module_of(handle), utf8(p->Device), rs)) return false;
    rs->closed = !open;
    if (!open) rs->cards.clear();
    return true;
}

GX_FUNC(537395393, DEV_READER, open_card_reader)
{
    return open_reader(handle, param, true);
}

GX_FUNC(537395394, DEV_READER, close_card_reader)
{
    return open_reader(handle, param, false);
}

GX_FUNC(537395318, DEV_READER, connect_card)
{
    auto* p = (PR_PARM_PRAPI_RFIDCARD*)param;
    Module* m = module_of(handle);
    ReaderState* rs;
    if (!reader_of(m, m ? m->device + " RFID" : "", rs)) return false;
    std::string serial = utf8(p->Card);
    if (rs->closed) return gx_fail(ENODEV_, "card reader of '%s' is closed", m->device.c_str());
    if (serial.empty() || serial[0] == '.' || serial.find('/') != std::string::npos || !is_dir(cards_dir(m) + "/" + serial))
        return gx_fail(ENOENT_, "no card '%s' in the field", serial.c_str());
    rs->cards[serial] = std::make_shared<CardState>();
    return true;
}

GX_FUNC(537395320, DEV_READER, disconnect_card)
{
    Card c;
    if (!card_of(handle, ((PR_PARM_PRAPI_RFIDCARD*)param)->Card, c)) return false;
    readers[c.m].cards.erase(c.serial);
    return true;
}

GX_FUNC(537395334, DEV_READER, get_card_info)
{
    auto* p = (PR_PARM_PRAPI_GETRFIDCARDINFO*)param;
    Card c;
    if (!card_of(handle, p->Card, c)) return false;
    gxvar* info = var_str(ID_CARD, wide(c.serial));
    var_put_child(info, var_str(ID_CARDTYPE, wide(norm_text(text_file(c.dir + "/type")))));
    p->CardInfo = info;
    return true;
}

GX_FUNC(537395374, DEV_READER, get_applications)
{
    auto* p = (PR_PARM_PRAPI_GET_APPLICATIONS*)param;
    Card c;
    if (!card_of(handle, p->Card, c)) return false;
    std::vector<int> apps;
    for (auto& w : words(text_file(c.dir + "/applications"))) {
        int a = (int)(std::find_if(std::begin(app_names), std::end(app_names), [&](const char* n) { return same_text(w, n); }) - std::begin(app_names));
        if (a == (int)std::size(app_names)) return gx_fail(EINVAL_, "card '%s': unknown application '%s'", c.serial.c_str(), w.c_str());
        apps.push_back(a);
    }
    p->Apps = (int*)gx_malloc(apps.size() * sizeof(int));
    std::copy(apps.begin(), apps.end(), p->Apps);
    p->nApps = (int)apps.size();
    return true;
}

GX_FUNC(537395387, DEV_READER, get_file_list)
{
    auto* p = (PR_PARM_PRAPI_GET_FILES*)param;
    Card c;
    if (!card_of(handle, p->Card, c)) return false;
    auto ids = card_files(c);
    p->Files = (int*)gx_malloc(ids.size() * sizeof(int));
    std::copy(ids.begin(), ids.end(), p->Files);
    p->nFiles = (int)ids.size();
    return true;
}

GX_FUNC(537395273, DEV_READER, get_rfid_file)
{
    auto* p = (PR_PARM_PRAPI_GETRFIDFILE*)param;
    Card c;
    if (!card_of(handle, p->Card, c)) return false;
    std::vector<unsigned char> data;
    std::string name;
    if (read_card_file(c, p->FileId, data, name)) return false;
    p->Data = gx_malloc(data.size());
    memcpy(p->Data, data.data(), data.size());
    p->SData = (int)data.size();
    return true;
}

GX_FUNC(537395328, DEV_READER, check_file_hash)
{
    auto* p = (PR_PARM_PRAPI_CHECKRFIDFILEHASH*)param;
    Card c;
    return card_of(handle, p->Card, c) && check_hash(c, p->FileId) == 0;
}

GX_FUNC(537395395, DEV_READER, convert_fid_call)
{
    auto* p = (PR_PARM_PRAPI_CONVERTFID*)param;
    Card c;
    return card_of(handle, p->Card, c) && convert_fid(p->fid, p->fid);
}

GX_FUNC(537395359, DEV_READER, get_next_auth)
{
    auto* p = (PR_PARM_PRAPI_GETNEXTAUTHENTICATION*)param;
    Card c;
    if (!card_of(handle, p->Card, c)) return false;
    auto list = card_auths(c);
    if (p->ForceNext && c.st->next < list.size()) c.st->next++;
    p->ProcessName = c.st->next < list.size() ? list[c.st->next] : 0;
    return true;
}

GX_FUNC(537395370, DEV_READER, do_auth)
{
    auto* p = (PR_PARM_PRAPI_DOAUTHENTICATION*)param;
    Card c;
    if (!card_of(handle, p->Card, c)) return false;
    auto list = card_auths(c);
    if (std::find(list.begin(), list.end(), p->ProcessName) == list.end())
        return gx_fail(EINVAL_, "card '%s' offers no authentication %d", c.serial.c_str(), p->ProcessName);
    std::string text;
    if (p->ProcessName != AUTH_COMPLETETERMINAL && p->AuthData)
        for (int i = 0; i < p->Lines; i++)
            text += (i ? "\n" : "") + utf8(((wchar_t**)p->AuthData)[i]);
    return authenticate(c, p->ProcessName, text) == 0;
}

GX_FUNC(537395342, DEV_READER, init_terminal_auth)
{
    auto* p = (PR_PARM_PRAPI_TA*)param;
    Card c;
    if (!card_of(handle, p->Card, c)) return false;
    auto list = card_auths(c);
    if (std::find(list.begin(), list.end(), AUTH_INITTERMINAL) == list.end())
        return gx_fail(EINVAL_, "card '%s' offers no authentication %d", c.serial.c_str(), AUTH_INITTERMINAL);
    auto data = challenge(c);
    authenticate(c, AUTH_INITTERMINAL, "");
    p->Data = gx_malloc(data.size());
    memcpy(p->Data, data.data(), data.size());
    p->Sdata = (int)data.size();
    return true;
}

GX_FUNC(537395396, DEV_READER, get_auth_result)
{
    auto* p = (PR_PARM_PRAPI_GETAUTHRESULT*)param;
    Card c;
    if (!card_of(handle, p->card, c)) return false;
    gxvar* doc = var_new(ID_DOCUMENT, nullptr, VT_NULL, 0, 0, nullptr);
    gxvar* fields = var_list(ID_FIELDLIST);
    for (auto& d : c.st->done) {
        gxvar* f = var_str(0x400000 + 550 + d.first, wide(auth_names[d.first]));   // (FieldReference)AuthProcess
        var_put_child(f, var_int(ID_CHECKSUM, d.second ? STATUS_ERROR : STATUS_OK));
        var_put_item(fields, f);
    }
    var_put_child(doc, fields);
    p->doc = doc;
    return true;
}

// Reads the files of the property rfid/selected_files ("<auth level> [-]<file> ..." as ECardReader.StartRead
// writes it) after the authentications of that level, with the events of card work.
GX_FUNC(537395377, DEV_READER, get_file_start)
{
    auto* p = (PR_PARM_PRAPI_GETFILE_START*)param;
    Card c;
    if (!card_of(handle, p->Card, c)) return false;
    auto sel = words(c.m->props["rfid/selected_files"]);
    int level = sel.empty() ? -1 : same_text(sel[0], "MAX") ? 0 : same_text(sel[0], "MIN") ? 1 : same_text(sel[0], "OPT") ? 2 : -1;
    if (level < 0) return gx_fail(EINVAL_, "rfid/selected_files: no auth level first");
    std::vector<int> files;
    for (size_t i = 1; i < sel.size(); i++) {
        bool del = sel[i][0] == '-';
        std::string w = sel[i].substr(del ? 1 : 0);
        std::vector<int> ids;
        if (same_text(w, "ALL")) ids = card_files(c);
        else {
            int id = parse_file(w);
            if (id < 0 || !convert_fid(id, id)) return gx_fail(EINVAL_, "rfid/selected_files: unknown file '%s'", w.c_str());
            ids.push_back(id);
        }
        for (int id : ids) {
            files.erase(std::remove(files.begin(), files.end(), id), files.end());
            if (!del) files.push_back(id);
        }
    }
    // The reader does the access control with the MRZ it read, Min nothing more, Opt all but terminal authentication.
    std::string mrz = text_file(c.m->devpath + "/mrz.txt");
    for (int proc : card_auths(c)) {
        bool access = proc == AUTH_BAC || proc == AUTH_PACE || proc == AUTH_BAP;
        if (access ? c.st->access : level == 1 || (level == 2 && (proc == AUTH_TERMINAL || proc == AUTH_INITTERMINAL || proc == AUTH_COMPLETETERMINAL)))
            continue;
        raise_event(c.m, EV_AUTHBEGIN, proc, 0);
        if (proc == AUTH_INITTERMINAL) challenge(c);
        int err = authenticate(c, proc, mrz);
        raise_event(c.m, EV_AUTHFINISHED, proc, err);
    }
    for (int id : files) {
        raise_event(c.m, EV_READBEGIN, id, 0);
        std::vector<unsigned char> data;
        std::string name;
        int err = read_card_file(c, id, data, name);
        raise_event(c.m, EV_READFINISHED, id, err);
        if (!err && !listed_hash(c, name).empty()) raise_event(c.m, EV_FILECHECKED, id, check_hash(c, id));
    }
    p->ReqId = process_start(c.m, false);
    return true;
}
