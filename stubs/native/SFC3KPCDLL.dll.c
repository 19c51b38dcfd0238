/*
 * Stand-in for SFC3KPCDLL.dll, the sfc3k terminal library that sfc3k.SFC3KPCDLL (009_sfc3k/src/SFC3KPCDLL.cs)
 * loads with DllImport. The build compiles it with gcc into the output folder as "SFC3KPCDLL.dll".
 *
 * Terminals live in memory, keyed by machine number (1-254), created on first use and kept for the process.
 * A terminal answers on TCP port 5005 with password 0 or 15, and on any COM port at 9600 baud; its clock
 * starts at 2000-01-01 00:00:00 and runs until SetDeviceTime sets it to the PC clock.
 *
 * ABI (x64, cdecl): Byte results are uint8_t (> 0 is success), Int32 is int32_t, Boolean is a 4-byte BOOL,
 * strings are UTF-16 (uint16_t, not wchar_t). A BSTR is the .NET-on-Unix layout: malloc block
 * [8-byte header whose last 4 bytes hold the byte length][UTF-16 chars][0], the pointer at the chars;
 * Marshal.FreeBSTR(p) is free(p - 8). A BSTR handed back replaces (and frees) the caller's one.
 * "out IntPtr" strings point at this library's own buffer (valid until the next such call).
 *
 * Sizes this stand-in fixes (the callers pass none):
 *   enrol data 21972 bytes (opaque; EnrollImageEnd writes: WORD enroll, WORD image flag, WORD 0xDDDD,
 *   then the 5329-byte template of finger fpNo (0-3) at 6 + fpNo * 5329); user info record 50 bytes;
 *   GetAllUserID record 84 bytes (WORD enroll, BYTE backup, BYTE privilege, 16 + 8 + 56 bytes zero);
 *   device long info 64 bytes (numbers 20-23, 20 read-only: the serial number in UTF-16);
 *   photos up to 65536 bytes (a NULL data pointer asks for the size only);
 *   packet template 5329 bytes = WORD raw size, 5325 raw bytes, WORD sum of the raw bytes.
 * Numbers this stand-in fixes:
 *   GetDeviceStatus: 1 users, 2 managers (privilege > 0), 3 users with enrol data, 4 users with a photo,
 *   5 super logs, 6 general logs, 7 door status, 8 enabled, 9 photo logs.
 *   GetDeviceInfo/SetDeviceInfo: a table of settings 1-63.
 *   Super log manipulation: 1 enrol data, 2 user deleted, 3 all users deleted, 4 privilege, 5 name, 6 EID,
 *   7 photo, 8 user info, 9 clock, 10 setting, 11 door, 12 company name, 13 notify message, 14 function key,
 *   15 background image, 16 general log emptied, 17 finger enrolled from images, 18 long setting.
 *   General log: door commands (SetDoorStatus) with FunNumber 8 close, 6 open by remote command, 7 normal open.
 *   XML values: <tag>text</tag> (text escaped); binary values as hex, 2/4/8 digits per byte/word/long, and
 *   the UTF-16 units of "binary Unicode" as 4 digits each; lengths count elements.
 *   GeneralOperationXML: the root element names the command (GetDeviceTime, SetDeviceTime, GetDoorStatus,
 *   SetDoorStatus, GetUserName, SetUserName, GetDeviceStatus) and its children the arguments; the answer is
 *   the same root with <Result>OK|Fail|NotSupported</Result>, <Error> and the values.
 * VoIP and firmware upgrade are not supported (error -999), as on a terminal without them.
 */
#include <arpa/inet.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef uint8_t B;
typedef int32_t I;
typedef uint16_t W;
typedef void (*ProgressCb)(void* ctx, short action, short percent, I enroll);
typedef void (*DiscoverCb)(void* ctx, I id, I ip, I port, I password, I pcbType, I pcbRev, void* reserved);
typedef void (*VoipCb)(void* ctx, I wParam, I lParam);

#define EXPORT __attribute__((visibility("default")))
#define ENROLL_SIZE 21972
#define USERINFO_SIZE 50
#define USERID_RECORD 84
#define LONGINFO_SIZE 64
#define PHOTO_MAX 65536
#define IMAGE_MAX (8 * 1024 * 1024)
#define MAX_USERS 1000
#define TEMPLATE_SIZE 5329
#define RAW_TEMPLATE_SIZE (TEMPLATE_SIZE - 4)
#define INFO_COUNT 64
#define FUNCKEYS 16
#define IMAGE_STEPS 6
#define TCP_PORT 5005
#define P2P_PORT 8000
#define BAUD 9600

enum { ERR_OK = 0, ERR_TRANSMISSION = -3, ERR_PASSWORD = -5, ERR_NO_DATA = -10, ERR_OVERFLOW = -20, ERR_NOT_SUPPORTED = -999 };

typedef struct { I enroll, device, manipulation; time_t when; } SuperLog;
typedef struct { I enroll, granted, method, doorMode, funNumber, sensor; time_t when; } GeneralLog;
typedef struct { I enroll; time_t when; I size; uint8_t* data; } PhotoLog;

/* a log on the terminal and the SDK-side buffer that a Read/StartRead call loads and Get calls drain;
   mark: how many records the last read reached (StartRead loads only those after it) */
typedef struct
{
    uint8_t* items;
    int count, mark;
    uint8_t* buf;
    int bufCount, bufPos;
} LogSet;

enum { SUPER = 0, GENERAL = 1 };
static const size_t logSizes[] = { sizeof(SuperLog), sizeof(GeneralLog) };

typedef struct
{
    I enroll, privilege;
    uint8_t* enrollData;
    uint8_t* info;
    W* name;
    W* eid;
    uint8_t* photo;
    I photoSize;
} User;

typedef struct
{
    int connected, poweredOff, enabled, onNetwork;
    char ip[16];
    I password;
    time_t clockBase, pcBase;
    User* users[MAX_USERS];
    LogSet logs[2];
    PhotoLog* photoLogs;
    int photoCount;
    I* idBuf;
    int idBufCount, idBufPos;
    I info[INFO_COUNT];
    uint8_t longInfo[4][LONGINFO_SIZE];
    I doorStatus, doorDelay;
    long long doorSince;
    W* company;
    W* companyFont;
    I companyTop, companyColor, companyDeco;
    float companyHeight;
    W* notify;
    W* notifyFont;
    I notifyTop, notifyLeft, notifyColor, notifyDeco, notifySeconds;
    float notifyHeight;
    W* keyName[FUNCKEYS];
    W* keyFont[FUNCKEYS];
    float keyHeight[FUNCKEYS];
    I keyDeco[FUNCKEYS], keyColor[FUNCKEYS];
    uint8_t* background;
    I backgroundSize;
    int imageActive, imageSteps;
    I imageEnroll, imageFinger;
    uint8_t imageTemplate[TEMPLATE_SIZE];
} Terminal;

static Terminal* terminals[255];
static I lastError;
static I ackTimeOut = 5000;
static int dotNet;
static User** sdkUsers;
static int sdkUserCount;
static __thread W* retBuf;

/* ---------- helpers ---------- */

static B ok(void)
{
    lastError = ERR_OK;
    return 1;
}

static B fail(I code)
{
    lastError = code;
    return 0;
}

static size_t wlen(const W* s)
{
    size_t n = 0;
    while (s && s[n])
    {
        n++;
    }
    return n;
}

static W* wdupn(const W* s, size_t n)
{
    W* d = malloc((n + 1) * sizeof(W));
    if (n)
    {
        memcpy(d, s, n * sizeof(W));
    }
    d[n] = 0;
    return d;
}

static W* wdup(const W* s)
{
    return wdupn(s, wlen(s));
}

static W* wascii(const char* s)
{
    size_t n = strlen(s);
    W* d = malloc((n + 1) * sizeof(W));
    for (size_t i = 0; i <= n; i++)
    {
        d[i] = (unsigned char)s[i];
    }
    return d;
}

static void wset(W** field, const W* value)
{
    free(*field);
    *field = value ? wdup(value) : NULL;
}

/* a UTF-16 string as UTF-8 (for paths and numbers); the caller frees it */
static char* wutf8(const W* s)
{
    size_t n = wlen(s);
    char* d = malloc(n * 3 + 1);
    size_t o = 0;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        }
        if (c < 0x80)
        {
            d[o++] = (char)c;
        }
        else if (c < 0x800)
        {
            d[o++] = (char)(0xC0 | (c >> 6));
            d[o++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            d[o++] = (char)(0xE0 | (c >> 12));
            d[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            d[o++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            d[o++] = (char)(0xF0 | (c >> 18));
            d[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            d[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            d[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    d[o] = 0;
    return d;
}

/* a string for an "out IntPtr": copied into this thread's buffer */
static W* ret(const W* s)
{
    size_t n = wlen(s);
    free(retBuf);
    retBuf = wdupn(s, n);
    return retBuf;
}

static W* bstr_alloc(const W* s, size_t n)
{
    char* p = malloc(8 + n * sizeof(W) + sizeof(W));
    *(uint32_t*)(p + 4) = (uint32_t)(n * sizeof(W));
    W* w = (W*)(p + 8);
    if (n)
    {
        memcpy(w, s, n * sizeof(W));
    }
    w[n] = 0;
    return w;
}

static void bstr_free(W* s)
{
    if (s)
    {
        free((char*)s - 8);
    }
}

static size_t bstr_len(const W* s)
{
    return s ? *(const uint32_t*)((const char*)s - 4) / sizeof(W) : 0;
}

static void bstr_replace(W** target, const W* s, size_t n)
{
    bstr_free(*target);
    *target = bstr_alloc(s, n);
}

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

static time_t local_time(I y, I mo, I d, I h, I mi, I s)
{
    struct tm tm = { 0 };
    tm.tm_year = y - 1900;
    tm.tm_mon = mo - 1;
    tm.tm_mday = d;
    tm.tm_hour = h;
    tm.tm_min = mi;
    tm.tm_sec = s;
    tm.tm_isdst = -1;
    return mktime(&tm);
}

static void split_time(time_t t, I* y, I* mo, I* d, I* h, I* mi, I* s, I* dow)
{
    struct tm tm;
    localtime_r(&t, &tm);
    *y = tm.tm_year + 1900;
    *mo = tm.tm_mon + 1;
    *d = tm.tm_mday;
    *h = tm.tm_hour;
    *mi = tm.tm_min;
    *s = tm.tm_sec;
    if (dow)
    {
        *dow = tm.tm_wday;
    }
}

static void zero_outs(I** outs, int n)
{
    for (int i = 0; i < n; i++)
    {
        if (outs[i])
        {
            *outs[i] = 0;
        }
    }
}

static void* grow(void* items, int count, size_t size)
{
    return realloc(items, (size_t)(count + 1) * size);
}

/* ---------- terminals and users ---------- */

static Terminal* terminal(I m)
{
    if (m < 1 || m > 254)
    {
        return NULL;
    }
    if (!terminals[m])
    {
        Terminal* t = calloc(1, sizeof(Terminal));
        t->enabled = 1;
        t->clockBase = local_time(2000, 1, 1, 0, 0, 0);
        t->pcBase = time(NULL);
        terminals[m] = t;
    }
    return terminals[m];
}

/* the terminal of a call that needs a connection, or NULL with error -3 */
static Terminal* online(I m)
{
    Terminal* t = (m >= 1 && m <= 254) ? terminals[m] : NULL;
    if (!t || !t->connected)
    {
        fail(ERR_TRANSMISSION);
        return NULL;
    }
    return t;
}

static time_t device_now(Terminal* t)
{
    return t->clockBase + (time(NULL) - t->pcBase);
}

static void log_add(Terminal* t, int kind, const void* record)
{
    LogSet* s = &t->logs[kind];
    s->items = realloc(s->items, (size_t)(s->count + 1) * logSizes[kind]);
    memcpy(s->items + (size_t)s->count++ * logSizes[kind], record, logSizes[kind]);
}

static void super_log(Terminal* t, I m, I enroll, I manipulation)
{
    SuperLog l = { enroll, m, manipulation, device_now(t) };
    log_add(t, SUPER, &l);
}

static int find_user(Terminal* t, I enroll)
{
    for (int i = 0; i < MAX_USERS; i++)
    {
        if (t->users[i] && t->users[i]->enroll == enroll)
        {
            return i;
        }
    }
    return -1;
}

static User* user_of(Terminal* t, I enroll)
{
    int i = find_user(t, enroll);
    return i < 0 ? NULL : t->users[i];
}

static void free_user(User* u)
{
    if (u)
    {
        free(u->enrollData);
        free(u->info);
        free(u->name);
        free(u->eid);
        free(u->photo);
        free(u);
    }
}

/* the user, added in the first free slot when new; NULL with error -20 when the terminal is full */
static User* add_user(Terminal* t, I enroll)
{
    User* u = user_of(t, enroll);
    if (u)
    {
        return u;
    }
    for (int i = 0; i < MAX_USERS; i++)
    {
        if (!t->users[i])
        {
            u = calloc(1, sizeof(User));
            u->enroll = enroll;
            t->users[i] = u;
            return u;
        }
    }
    fail(ERR_OVERFLOW);
    return NULL;
}

static uint8_t* copy_bytes(const uint8_t* p, size_t n)
{
    if (!p)
    {
        return NULL;
    }
    uint8_t* d = malloc(n ? n : 1);
    memcpy(d, p, n);
    return d;
}

static User* copy_user(const User* u)
{
    User* c = calloc(1, sizeof(User));
    c->enroll = u->enroll;
    c->privilege = u->privilege;
    c->enrollData = copy_bytes(u->enrollData, ENROLL_SIZE);
    c->info = copy_bytes(u->info, USERINFO_SIZE);
    c->name = u->name ? wdup(u->name) : NULL;
    c->eid = u->eid ? wdup(u->eid) : NULL;
    c->photo = copy_bytes(u->photo, (size_t)u->photoSize);
    c->photoSize = u->photoSize;
    return c;
}

static int delete_users(Terminal* t)
{
    int n = 0;
    for (int i = 0; i < MAX_USERS; i++)
    {
        if (t->users[i])
        {
            free_user(t->users[i]);
            t->users[i] = NULL;
            n++;
        }
    }
    return n;
}

static void clear_buffer(LogSet* s)
{
    free(s->buf);
    s->buf = NULL;
    s->bufCount = s->bufPos = 0;
}

static void clear_buffers(Terminal* t)
{
    clear_buffer(&t->logs[SUPER]);
    clear_buffer(&t->logs[GENERAL]);
    free(t->idBuf);
    t->idBuf = NULL;
    t->idBufCount = t->idBufPos = 0;
}

/* ---------- connection and general ---------- */

EXPORT B _GetLastError(I* err)
{
    if (err)
    {
        *err = lastError;
    }
    return 1;
}

EXPORT B _ConnectSerial(I m, I comPort, I baud)
{
    Terminal* t = terminal(m);
    if (!t || t->poweredOff || comPort < 1 || baud != BAUD)
    {
        return fail(ERR_TRANSMISSION);
    }
    t->connected = 1;
    return ok();
}

EXPORT B _ConnectTcpip(I m, const W* ip, I port, I password)
{
    Terminal* t = terminal(m);
    char* addr = wutf8(ip);
    struct in_addr a;
    int reachable = t && !t->poweredOff && port == TCP_PORT && inet_pton(AF_INET, addr, &a) == 1;
    if (reachable)
    {
        snprintf(t->ip, sizeof t->ip, "%s", addr);
    }
    free(addr);
    if (!reachable)
    {
        return fail(ERR_TRANSMISSION);
    }
    if (password != 0 && password != 15)
    {
        return fail(ERR_PASSWORD);
    }
    t->onNetwork = 1;
    t->password = password;
    t->connected = 1;
    return ok();
}

EXPORT I _ConnectP2p(const W* machineId, const W* serverIp, I port, I password, I* err)
{
    char* id = wutf8(machineId);
    char* server = wutf8(serverIp);
    struct in_addr a;
    I result = 0;
    I code = -2;
    if (!id[0])
    {
        code = -3;
    }
    else if (inet_pton(AF_INET, server, &a) != 1 || port != P2P_PORT)
    {
        code = -99;
    }
    else if (password != 0 && password != 15)
    {
        code = -4;
    }
    else
    {
        for (I m = 1; m <= 254; m++)
        {
            char serial[16];
            snprintf(serial, sizeof serial, "SFC%06d", m);
            Terminal* t = terminals[m];
            if (t && t->onNetwork && !t->poweredOff && strcmp(serial, id) == 0)
            {
                t->connected = 1;
                result = m;
                code = 0;
                break;
            }
        }
    }
    free(id);
    free(server);
    if (err)
    {
        *err = code;
    }
    lastError = code == 0 ? ERR_OK : ERR_TRANSMISSION;
    return result;
}

EXPORT void _Disconnect(I m)
{
    Terminal* t = (m >= 1 && m <= 254) ? terminals[m] : NULL;
    if (t)
    {
        t->connected = 0;
        clear_buffers(t);
    }
    lastError = ERR_OK;
}

EXPORT B _EnableDevice(I m, B flag)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    t->enabled = flag ? 1 : 0;
    return ok();
}

EXPORT I _GetAckTimeOut(void)
{
    return ackTimeOut;
}

EXPORT void _SetAckTimeOut(I ms)
{
    ackTimeOut = ms;
}

EXPORT void _DotNET(void)
{
    dotNet = 1;
}

EXPORT I _GetDeviceNetworkStatus(const W* ip)
{
    char* addr = wutf8(ip);
    I status = 0;
    for (int m = 1; m <= 254; m++)
    {
        Terminal* t = terminals[m];
        if (t && t->connected && t->onNetwork && strcmp(t->ip, addr) == 0)
        {
            status = 1;
        }
    }
    free(addr);
    return status;
}

EXPORT B _ClearKeeperData(I m)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    delete_users(t);
    clear_buffers(t);
    for (int i = 0; i < t->photoCount; i++)
    {
        free(t->photoLogs[i].data);
    }
    for (int k = SUPER; k <= GENERAL; k++)
    {
        free(t->logs[k].items);
        t->logs[k].items = NULL;
        t->logs[k].count = t->logs[k].mark = 0;
    }
    free(t->photoLogs);
    t->photoLogs = NULL;
    t->photoCount = 0;
    wset(&t->company, NULL);
    wset(&t->notify, NULL);
    for (int k = 0; k < FUNCKEYS; k++)
    {
        wset(&t->keyName[k], NULL);
    }
    free(t->background);
    t->background = NULL;
    t->backgroundSize = 0;
    return ok();
}

/* ---------- users and templates ---------- */

EXPORT B _GetEnrollData(I m, I enroll, void* buf)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    User* u = user_of(t, enroll);
    if (!u || !u->enrollData || !buf)
    {
        return fail(ERR_NO_DATA);
    }
    memcpy(buf, u->enrollData, ENROLL_SIZE);
    return ok();
}

EXPORT B _GetEnrollDataFromIndex(I m, I index, I* enroll, void* buf)
{
    if (enroll)
    {
        *enroll = 0;
    }
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (index < 0 || index >= MAX_USERS || !t->users[index] || !t->users[index]->enrollData || !buf)
    {
        return fail(ERR_NO_DATA);
    }
    memcpy(buf, t->users[index]->enrollData, ENROLL_SIZE);
    if (enroll)
    {
        *enroll = t->users[index]->enroll;
    }
    return ok();
}

EXPORT B _SetEnrollData(I m, I enroll, const void* buf)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (!buf)
    {
        return fail(ERR_NO_DATA);
    }
    User* u = add_user(t, enroll);
    if (!u)
    {
        return 0;
    }
    free(u->enrollData);
    u->enrollData = copy_bytes(buf, ENROLL_SIZE);
    super_log(t, m, enroll, 1);
    return ok();
}

EXPORT B _SetEnrollDataToIndex(I m, I index, I enroll, const void* buf)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (!buf)
    {
        return fail(ERR_NO_DATA);
    }
    if (index < 0 || index >= MAX_USERS)
    {
        return fail(ERR_OVERFLOW);
    }
    int old = find_user(t, enroll);
    User* u;
    if (old == index)
    {
        u = t->users[index];
    }
    else
    {
        u = old >= 0 ? t->users[old] : calloc(1, sizeof(User));
        if (old >= 0)
        {
            t->users[old] = NULL;
        }
        free_user(t->users[index]);
        t->users[index] = u;
        u->enroll = enroll;
    }
    free(u->enrollData);
    u->enrollData = copy_bytes(buf, ENROLL_SIZE);
    super_log(t, m, enroll, 1);
    return ok();
}

EXPORT B _ReadAllEnrollData(I m, I* count, ProgressCb cb, void* ctx)
{
    if (count)
    {
        *count = 0;
    }
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    int n = 0;
    for (int i = 0; i < MAX_USERS; i++)
    {
        n += t->users[i] && t->users[i]->enrollData ? 1 : 0;
    }
    if (n == 0)
    {
        return fail(ERR_NO_DATA);
    }
    for (int i = 0; i < sdkUserCount; i++)
    {
        free_user(sdkUsers[i]);
    }
    free(sdkUsers);
    sdkUsers = malloc((size_t)n * sizeof(User*));
    sdkUserCount = 0;
    if (cb)
    {
        cb(ctx, 1, 0, 0);
    }
    for (int i = 0; i < MAX_USERS; i++)
    {
        if (t->users[i] && t->users[i]->enrollData)
        {
            sdkUsers[sdkUserCount++] = copy_user(t->users[i]);
            if (cb)
            {
                cb(ctx, 1, (short)(sdkUserCount * 100 / n), t->users[i]->enroll);
            }
        }
    }
    if (cb)
    {
        cb(ctx, 1, 100, 999);
    }
    if (count)
    {
        *count = n;
    }
    return ok();
}

EXPORT B _WriteAllEnrollData(I m, I count, ProgressCb cb, void* ctx)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (count <= 0 || count > sdkUserCount)
    {
        return fail(ERR_NO_DATA);
    }
    if (cb)
    {
        cb(ctx, 2, 0, 0);
    }
    for (int i = 0; i < count; i++)
    {
        const User* src = sdkUsers[i];
        int slot = find_user(t, src->enroll);
        if (slot < 0)
        {
            for (slot = 0; slot < MAX_USERS && t->users[slot]; slot++)
            {
            }
            if (slot == MAX_USERS)
            {
                return fail(ERR_OVERFLOW);
            }
        }
        free_user(t->users[slot]);
        t->users[slot] = copy_user(src);
        super_log(t, m, src->enroll, 1);
        if (cb)
        {
            cb(ctx, 2, (short)((i + 1) * 100 / count), src->enroll);
        }
    }
    if (cb)
    {
        cb(ctx, 2, 100, 999);
    }
    return ok();
}

EXPORT B _GetUserInfo(I m, I enroll, void* info)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    User* u = user_of(t, enroll);
    if (!u || !u->info || !info)
    {
        return fail(ERR_NO_DATA);
    }
    memcpy(info, u->info, USERINFO_SIZE);
    return ok();
}

EXPORT B _SetUserInfo(I m, I enroll, const void* info)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (!info)
    {
        return fail(ERR_NO_DATA);
    }
    User* u = add_user(t, enroll);
    if (!u)
    {
        return 0;
    }
    free(u->info);
    u->info = copy_bytes(info, USERINFO_SIZE);
    super_log(t, m, enroll, 8);
    return ok();
}

EXPORT B _DeleteEnrollData(I m, I enroll)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (enroll == 0)
    {
        if (delete_users(t) == 0)
        {
            return fail(ERR_NO_DATA);
        }
        super_log(t, m, 0, 3);
        return ok();
    }
    int i = find_user(t, enroll);
    if (i < 0)
    {
        return fail(ERR_NO_DATA);
    }
    free_user(t->users[i]);
    t->users[i] = NULL;
    super_log(t, m, enroll, 2);
    return ok();
}

EXPORT B _EmptyEnrollData(I m)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    delete_users(t);
    super_log(t, m, 0, 3);
    return ok();
}

EXPORT B _ReadAllUserID(I m)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    free(t->idBuf);
    t->idBuf = malloc(MAX_USERS * sizeof(I));
    t->idBufCount = t->idBufPos = 0;
    for (int i = 0; i < MAX_USERS; i++)
    {
        if (t->users[i])
        {
            t->idBuf[t->idBufCount++] = t->users[i]->enroll;
        }
    }
    return t->idBufCount ? ok() : fail(ERR_NO_DATA);
}

EXPORT B _GetAllUserID(I m, I* enroll, void* rec)
{
    if (enroll)
    {
        *enroll = 0;
    }
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (t->idBufPos >= t->idBufCount)
    {
        return fail(ERR_NO_DATA);
    }
    I e = t->idBuf[t->idBufPos++];
    User* u = user_of(t, e);
    if (rec)
    {
        uint8_t* r = rec;
        memset(r, 0, USERID_RECORD);
        r[0] = (uint8_t)(e & 0xFF);
        r[1] = (uint8_t)((e >> 8) & 0xFF);
        r[3] = (uint8_t)(u ? u->privilege : 0);
    }
    if (enroll)
    {
        *enroll = e;
    }
    return ok();
}

EXPORT B _ModifyPrivilege(I m, I enroll, I privilege)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    User* u = user_of(t, enroll);
    if (!u)
    {
        return fail(ERR_NO_DATA);
    }
    u->privilege = privilege;
    super_log(t, m, enroll, 4);
    return ok();
}

static B set_user_text(I m, I enroll, const W* const* text, int eid)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    User* u = user_of(t, enroll);
    if (!u || !text || !*text)
    {
        return fail(ERR_NO_DATA);
    }
    wset(eid ? &u->eid : &u->name, *text);
    super_log(t, m, enroll, eid ? 6 : 5);
    return ok();
}

static B get_user_text(I m, I enroll, const W** out, int eid)
{
    if (out)
    {
        *out = NULL;
    }
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    User* u = user_of(t, enroll);
    if (!u)
    {
        return fail(ERR_NO_DATA);
    }
    W* text = eid ? u->eid : u->name;
    if (out)
    {
        *out = ret(text);
    }
    return ok();
}

EXPORT B _SetUserName(I m, I enroll, const W** name)
{
    return set_user_text(m, enroll, name, 0);
}

EXPORT B _GetUserName(I m, I enroll, const W** out)
{
    return get_user_text(m, enroll, out, 0);
}

EXPORT B _SetUserEID(I m, I enroll, const W** eid)
{
    return set_user_text(m, enroll, eid, 1);
}

EXPORT B _GetUserEID(I m, I enroll, const W** out)
{
    return get_user_text(m, enroll, out, 1);
}

/* ---------- logs ---------- */

static B log_load(I m, int kind, int fromMark)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    LogSet* s = &t->logs[kind];
    int from = fromMark ? s->mark : 0;
    free(s->buf);
    s->bufCount = s->count - from;
    s->bufPos = 0;
    s->buf = malloc((size_t)(s->bufCount + 1) * logSizes[kind]);
    memcpy(s->buf, s->items + (size_t)from * logSizes[kind], (size_t)s->bufCount * logSizes[kind]);
    s->mark = s->count;
    return s->bufCount ? ok() : fail(ERR_NO_DATA);
}

/* the next buffered record, or NULL with the error set */
static const void* log_next(I m, int kind)
{
    Terminal* t = online(m);
    if (!t)
    {
        return NULL;
    }
    LogSet* s = &t->logs[kind];
    if (s->bufPos >= s->bufCount)
    {
        fail(ERR_NO_DATA);
        return NULL;
    }
    ok();
    return s->buf + (size_t)s->bufPos++ * logSizes[kind];
}

static B log_drop_buffer(I m, int kind)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    clear_buffer(&t->logs[kind]);
    return ok();
}

static B log_empty(I m, int kind)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    t->logs[kind].count = t->logs[kind].mark = 0;
    if (kind == GENERAL)
    {
        super_log(t, m, 0, 16);
    }
    return ok();
}

EXPORT B _ReadSuperLogData(I m)
{
    return log_load(m, SUPER, 0);
}

EXPORT B _StartReadSuperLogData(I m)
{
    return log_load(m, SUPER, 1);
}

EXPORT B _GetSuperLogData(I m, I* enroll, I* device, I* manipulation, I* y, I* mo, I* d, I* h, I* mi, I* s, I* lumiScore)
{
    I* outs[] = { enroll, device, manipulation, y, mo, d, h, mi, s, lumiScore };
    zero_outs(outs, 10);
    const SuperLog* l = log_next(m, SUPER);
    if (!l)
    {
        return 0;
    }
    *enroll = l->enroll;
    *device = l->device;
    *manipulation = l->manipulation;
    split_time(l->when, y, mo, d, h, mi, s, NULL);
    return 1;
}

EXPORT B _DeleteReadSuperLogData(I m)
{
    return log_drop_buffer(m, SUPER);
}

EXPORT B _EmptySuperLogData(I m)
{
    return log_empty(m, SUPER);
}

EXPORT B _ReadGeneralLogData(I m)
{
    return log_load(m, GENERAL, 0);
}

EXPORT B _StartReadGeneralLogData(I m)
{
    return log_load(m, GENERAL, 1);
}

EXPORT B _GetGeneralLogData(I m, I* enroll, I* granted, I* method, I* doorMode, I* funNumber, I* sensor,
    I* y, I* mo, I* d, I* h, I* mi, I* s, I* lumiScore)
{
    I* outs[] = { enroll, granted, method, doorMode, funNumber, sensor, y, mo, d, h, mi, s, lumiScore };
    zero_outs(outs, 13);
    const GeneralLog* l = log_next(m, GENERAL);
    if (!l)
    {
        return 0;
    }
    *enroll = l->enroll;
    *granted = l->granted;
    *method = l->method;
    *doorMode = l->doorMode;
    *funNumber = l->funNumber;
    *sensor = l->sensor;
    split_time(l->when, y, mo, d, h, mi, s, NULL);
    return 1;
}

EXPORT B _DeleteReadGeneralLogData(I m)
{
    return log_drop_buffer(m, GENERAL);
}

EXPORT B _EmptyGeneralLogData(I m)
{
    return log_empty(m, GENERAL);
}

/* ---------- device information, door, time, firmware ---------- */

static void serial_of(I m, W** out)
{
    char serial[16];
    snprintf(serial, sizeof serial, "SFC%06d", m);
    W* w = wascii(serial);
    bstr_replace(out, w, wlen(w));
    free(w);
}

EXPORT B _GetProductCode(I m, W** code)
{
    if (!online(m))
    {
        return 0;
    }
    W* w = wascii("SFC");
    bstr_replace(code, w, wlen(w));
    free(w);
    return ok();
}

EXPORT B _GetSerialNumber(I m, W** sn)
{
    if (!online(m))
    {
        return 0;
    }
    serial_of(m, sn);
    return ok();
}

/* the door state now: a lock delay that has run out leaves the door closed */
static void door_now(Terminal* t)
{
    if (t->doorStatus == 2 && now_ms() - t->doorSince >= t->doorDelay)
    {
        t->doorStatus = 0;
        t->doorDelay = 0;
    }
}

EXPORT B _GetDeviceStatus(I m, I status, uint32_t* val)
{
    if (val)
    {
        *val = 0;
    }
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    uint32_t v = 0;
    if (status >= 1 && status <= 4)
    {
        for (int i = 0; i < MAX_USERS; i++)
        {
            User* u = t->users[i];
            if (u)
            {
                v += status == 1 || (status == 2 && u->privilege > 0) || (status == 3 && u->enrollData) || (status == 4 && u->photo);
            }
        }
    }
    else if (status == 5)
    {
        v = (uint32_t)t->logs[SUPER].count;
    }
    else if (status == 6)
    {
        v = (uint32_t)t->logs[GENERAL].count;
    }
    else if (status == 7)
    {
        door_now(t);
        v = (uint32_t)t->doorStatus;
    }
    else if (status == 8)
    {
        v = (uint32_t)t->enabled;
    }
    else if (status == 9)
    {
        v = (uint32_t)t->photoCount;
    }
    else
    {
        return fail(ERR_NOT_SUPPORTED);
    }
    if (val)
    {
        *val = v;
    }
    return ok();
}

EXPORT B _GetDeviceInfo(I m, I info, uint32_t* val)
{
    if (val)
    {
        *val = 0;
    }
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (info < 1 || info >= INFO_COUNT)
    {
        return fail(ERR_NOT_SUPPORTED);
    }
    if (val)
    {
        *val = (uint32_t)t->info[info];
    }
    return ok();
}

EXPORT B _SetDeviceInfo(I m, I info, I val)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (info < 1 || info >= INFO_COUNT)
    {
        return fail(ERR_NOT_SUPPORTED);
    }
    t->info[info] = val;
    super_log(t, m, 0, 10);
    return ok();
}

EXPORT B _GetDeviceLongInfo(I m, I info, void* val)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (info < 20 || info > 23)
    {
        return fail(ERR_NOT_SUPPORTED);
    }
    if (info == 20)
    {
        W* sn = NULL;
        serial_of(m, &sn);
        memset(t->longInfo[0], 0, LONGINFO_SIZE);
        memcpy(t->longInfo[0], sn, bstr_len(sn) * sizeof(W));
        bstr_free(sn);
    }
    if (val)
    {
        memcpy(val, t->longInfo[info - 20], LONGINFO_SIZE);
    }
    return ok();
}

EXPORT B _SetDeviceLongInfo(I m, I info, const void* val)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (info < 21 || info > 23)
    {
        return fail(ERR_NOT_SUPPORTED);
    }
    if (!val)
    {
        return fail(ERR_NO_DATA);
    }
    memcpy(t->longInfo[info - 20], val, LONGINFO_SIZE);
    super_log(t, m, 0, 18);
    return ok();
}

EXPORT B _GetDoorStatus(I m, I* status, I* delay)
{
    I* outs[] = { status, delay };
    zero_outs(outs, 2);
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    door_now(t);
    *status = t->doorStatus;
    *delay = t->doorStatus == 2 ? (I)(t->doorDelay - (now_ms() - t->doorSince)) : 0;
    return ok();
}

EXPORT B _SetDoorStatus(I m, I status, I delay)
{
    static const I funNumbers[] = { 8, 6, 6, 7 };
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (status < 0 || status > 3 || (status == 2 && delay <= 0))
    {
        return fail(ERR_NOT_SUPPORTED);
    }
    t->doorStatus = status;
    t->doorDelay = status == 2 ? delay : 0;
    t->doorSince = now_ms();
    GeneralLog l = { 0 };
    l.granted = 1;
    l.doorMode = status;
    l.funNumber = funNumbers[status];
    l.when = device_now(t);
    log_add(t, GENERAL, &l);
    super_log(t, m, 0, 11);
    return ok();
}

EXPORT B _GetDeviceTime(I m, I* y, I* mo, I* d, I* h, I* mi, I* s, I* dow)
{
    I* outs[] = { y, mo, d, h, mi, s, dow };
    zero_outs(outs, 7);
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    split_time(device_now(t), y, mo, d, h, mi, s, dow);
    return ok();
}

static void set_clock(Terminal* t, I m, time_t when)
{
    t->clockBase = when;
    t->pcBase = time(NULL);
    super_log(t, m, 0, 9);
}

EXPORT B _SetDeviceTime(I m)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    set_clock(t, m, time(NULL));
    return ok();
}

EXPORT B _PowerOffDevice(I m)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    t->poweredOff = 1;
    t->connected = 0;
    clear_buffers(t);
    return ok();
}

EXPORT B _FirmwareUpgrade(I m, const W* path, ProgressCb cb, void* ctx)
{
    return online(m) ? fail(ERR_NOT_SUPPORTED) : 0;
}

/* ---------- display ---------- */

EXPORT B _GetCompanyName(I m, const W** out, I* top, I* color)
{
    I* outs[] = { top, color };
    zero_outs(outs, 2);
    if (out)
    {
        *out = NULL;
    }
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (out)
    {
        *out = ret(t->company);
    }
    *top = t->companyTop;
    *color = t->companyColor;
    return ok();
}

static B set_company(I m, const W** name, I top, I color, const W** font, float height, I deco)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (!name || !*name)
    {
        return fail(ERR_NO_DATA);
    }
    wset(&t->company, *name);
    t->companyTop = top;
    t->companyColor = color;
    if (font && *font)
    {
        wset(&t->companyFont, *font);
        t->companyHeight = height;
        t->companyDeco = deco;
    }
    super_log(t, m, 0, 12);
    return ok();
}

EXPORT B _SetCompanyName(I m, const W** name, I top, I color)
{
    return set_company(m, name, top, color, NULL, 0, 0);
}

EXPORT B _SetCompanyName_Ext(I m, const W** name, I top, I color, const W** font, float height, I deco)
{
    return set_company(m, name, top, color, font, height, deco);
}

EXPORT B _SetNotifyMessage_Ext(I m, const W** msg, I top, I left, I color, const W** font, float height, I deco, I seconds)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (!msg || !*msg || !font || !*font)
    {
        return fail(ERR_NO_DATA);
    }
    wset(&t->notify, *msg);
    wset(&t->notifyFont, *font);
    t->notifyTop = top;
    t->notifyLeft = left;
    t->notifyColor = color;
    t->notifyHeight = height;
    t->notifyDeco = deco;
    t->notifySeconds = seconds;
    super_log(t, m, 0, 13);
    return ok();
}

EXPORT B _SetFunckeyName(I m, I key, const W** name, const W** font, float height, I deco, I color, I reserved)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (key < 1 || key > FUNCKEYS)
    {
        return fail(ERR_NOT_SUPPORTED);
    }
    if (!name || !*name || !font || !*font)
    {
        return fail(ERR_NO_DATA);
    }
    wset(&t->keyName[key - 1], *name);
    wset(&t->keyFont[key - 1], *font);
    t->keyHeight[key - 1] = height;
    t->keyDeco[key - 1] = deco;
    t->keyColor[key - 1] = color;
    super_log(t, m, key, 14);
    return ok();
}

EXPORT B _GetFunckeyName(I m, I key, const W** out)
{
    if (out)
    {
        *out = NULL;
    }
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (key < 1 || key > FUNCKEYS)
    {
        return fail(ERR_NOT_SUPPORTED);
    }
    if (!t->keyName[key - 1])
    {
        return fail(ERR_NO_DATA);
    }
    if (out)
    {
        *out = ret(t->keyName[key - 1]);
    }
    return ok();
}

/* a bitmap file's bytes, or NULL when the file is missing or not a bitmap */
static uint8_t* read_bitmap(const W* path, I* size)
{
    char* name = wutf8(path);
    FILE* f = fopen(name, "rb");
    free(name);
    if (!f)
    {
        return NULL;
    }
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    uint8_t* data = NULL;
    if (n > 14 && n <= IMAGE_MAX)
    {
        data = malloc((size_t)n);
        if (fread(data, 1, (size_t)n, f) != (size_t)n || data[0] != 'B' || data[1] != 'M')
        {
            free(data);
            data = NULL;
        }
    }
    fclose(f);
    *size = data ? (I)n : 0;
    return data;
}

EXPORT B _SetBackgroundImage(I m, const W** bmpPath)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    I size = 0;
    uint8_t* image = bmpPath ? read_bitmap(*bmpPath, &size) : NULL;
    if (!image)
    {
        return fail(ERR_NO_DATA);
    }
    free(t->background);
    t->background = image;
    t->backgroundSize = size;
    super_log(t, m, 0, 15);
    return ok();
}

/* ---------- XML ---------- */

typedef struct
{
    W* p;
    size_t n, cap;
} WBuf;

static void wb_add(WBuf* b, const W* s, size_t n)
{
    if (b->n + n + 1 > b->cap)
    {
        b->cap = (b->n + n + 1) * 2;
        b->p = realloc(b->p, b->cap * sizeof(W));
    }
    if (n)
    {
        memcpy(b->p + b->n, s, n * sizeof(W));
    }
    b->n += n;
    b->p[b->n] = 0;
}

static void wb_ascii(WBuf* b, const char* s)
{
    W* w = wascii(s);
    wb_add(b, w, wlen(w));
    free(w);
}

static void wb_int(WBuf* b, long long v)
{
    char text[24];
    snprintf(text, sizeof text, "%lld", v);
    wb_ascii(b, text);
}

static void wb_escaped(WBuf* b, const W* s)
{
    for (size_t i = 0; s && s[i]; i++)
    {
        const char* e = s[i] == '&' ? "&amp;" : s[i] == '<' ? "&lt;" : s[i] == '>' ? "&gt;" : s[i] == '"' ? "&quot;" : s[i] == '\'' ? "&apos;" : NULL;
        if (e)
        {
            wb_ascii(b, e);
        }
        else
        {
            wb_add(b, &s[i], 1);
        }
    }
}

static void wb_element(WBuf* b, const W* tag, const W* text, size_t textLen)
{
    wb_ascii(b, "<");
    wb_add(b, tag, wlen(tag));
    wb_ascii(b, ">");
    wb_add(b, text, textLen);
    wb_ascii(b, "</");
    wb_add(b, tag, wlen(tag));
    wb_ascii(b, ">");
}

static const W* wfind(const W* s, size_t n, const W* sub, size_t k)
{
    for (size_t i = 0; k && i + k <= n; i++)
    {
        if (memcmp(s + i, sub, k * sizeof(W)) == 0)
        {
            return s + i;
        }
    }
    return NULL;
}

static int is_space(W c)
{
    return c == ' ' || c == '\t' || c == '\r' || c == '\n';
}

/* where the first element starts: past white space and <?...?> */
static size_t skip_prolog(const W* s, size_t n)
{
    size_t i = 0;
    for (;;)
    {
        while (i < n && is_space(s[i]))
        {
            i++;
        }
        if (i + 1 < n && s[i] == '<' && s[i + 1] == '?')
        {
            while (i < n && s[i] != '>')
            {
                i++;
            }
            i++;
            continue;
        }
        return i < n ? i : n;
    }
}

/* the raw text of the first <tag>...</tag> (or <tag/>) in the XML; NULL when it has none */
static const W* xml_value(const W* xml, const W* tag, size_t* len)
{
    size_t n = wlen(xml), k = wlen(tag);
    WBuf open = { 0 }, empty = { 0 }, close = { 0 };
    wb_ascii(&open, "<");
    wb_add(&open, tag, k);
    wb_add(&empty, open.p, open.n);
    wb_ascii(&open, ">");
    wb_ascii(&empty, "/>");
    wb_ascii(&close, "</");
    wb_add(&close, tag, k);
    wb_ascii(&close, ">");
    const W* result = NULL;
    const W* start = wfind(xml, n, open.p, open.n);
    const W* shortForm = wfind(xml, n, empty.p, empty.n);
    if (start && (!shortForm || start < shortForm))
    {
        start += open.n;
        const W* end = wfind(start, n - (size_t)(start - xml), close.p, close.n);
        if (end)
        {
            result = start;
            *len = (size_t)(end - start);
        }
    }
    else if (shortForm)
    {
        result = shortForm + empty.n;
        *len = 0;
    }
    free(open.p);
    free(empty.p);
    free(close.p);
    return result;
}

/* the value of <tag> with the entities undone; the caller frees it; NULL when the tag is missing */
static W* xml_text(const W* xml, const W* tag)
{
    size_t len = 0;
    const W* v = xml_value(xml, tag, &len);
    if (!v)
    {
        return NULL;
    }
    static const char* entities[] = { "&amp;", "&lt;", "&gt;", "&quot;", "&apos;" };
    static const char chars[] = { '&', '<', '>', '"', '\'' };
    WBuf b = { 0 };
    wb_add(&b, NULL, 0);
    for (size_t i = 0; i < len; i++)
    {
        int done = 0;
        for (int e = 0; e < 5 && v[i] == '&'; e++)
        {
            size_t el = strlen(entities[e]);
            size_t j = 0;
            while (j < el && i + j < len && v[i + j] == (W)entities[e][j])
            {
                j++;
            }
            if (j == el)
            {
                W c = (W)chars[e];
                wb_add(&b, &c, 1);
                i += el - 1;
                done = 1;
                break;
            }
        }
        if (!done)
        {
            wb_add(&b, &v[i], 1);
        }
    }
    return b.p;
}

/* appends <tag>escaped value</tag>: inside the root element when the XML is one element holding elements (or
   nothing), else at the end; replaces the caller's BSTR */
static B xml_add(W** xml, const W* tag, const W* element, size_t elementLen)
{
    if (!xml || !tag || !tag[0])
    {
        return fail(ERR_NO_DATA);
    }
    const W* s = *xml;
    size_t n = wlen(s);
    size_t at = n;
    size_t i = skip_prolog(s, n);
    size_t end = n;
    while (end > i && is_space(s[end - 1]))
    {
        end--;
    }
    if (i < end && s[i] == '<')
    {
        size_t nameStart = i + 1, nameEnd = nameStart;
        while (nameEnd < end && !is_space(s[nameEnd]) && s[nameEnd] != '>' && s[nameEnd] != '/')
        {
            nameEnd++;
        }
        size_t gt = nameEnd;
        while (gt < end && s[gt] != '>')
        {
            gt++;
        }
        size_t nameLen = nameEnd - nameStart;
        if (gt + 1 == end && s[gt - 1] == '/')
        {
            /* <Root/>: opened up around the new element */
            WBuf b = { 0 };
            wb_add(&b, s, gt - 1);
            wb_ascii(&b, ">");
            wb_add(&b, element, elementLen);
            wb_ascii(&b, "</");
            wb_add(&b, s + nameStart, nameLen);
            wb_ascii(&b, ">");
            wb_add(&b, s + end, n - end);
            bstr_replace(xml, b.p, b.n);
            free(b.p);
            return ok();
        }
        size_t closeLen = nameLen + 3;
        size_t content = gt + 1;
        while (content < end && is_space(s[content]))
        {
            content++;
        }
        if (nameLen && end >= closeLen && end - closeLen >= gt + 1 && s[end - closeLen] == '<' && s[end - closeLen + 1] == '/'
            && memcmp(s + end - closeLen + 2, s + nameStart, nameLen * sizeof(W)) == 0
            && (content == end - closeLen || s[content] == '<'))
        {
            at = end - closeLen;
        }
    }
    WBuf b = { 0 };
    wb_add(&b, s, at);
    wb_add(&b, element, elementLen);
    wb_add(&b, s + at, n - at);
    bstr_replace(xml, b.p, b.n);
    free(b.p);
    return ok();
}

static B xml_add_text(W** xml, const W* tag, const W* text)
{
    WBuf v = { 0 }, e = { 0 };
    wb_add(&v, NULL, 0);
    wb_escaped(&v, text);
    wb_element(&e, tag, v.p, v.n);
    B r = xml_add(xml, tag, e.p, e.n);
    free(v.p);
    free(e.p);
    return r;
}

static B xml_add_number(W** xml, const W* tag, long long value)
{
    WBuf v = { 0 };
    wb_int(&v, value);
    B r = xml_add_text(xml, tag, v.p);
    free(v.p);
    return r;
}

/* elements of `size` bytes (1, 2 or 4), little-endian in memory, as hex digits */
static B xml_add_binary(W** xml, const W* tag, const void* data, I len, int size)
{
    if (!data || len < 0)
    {
        return fail(ERR_NO_DATA);
    }
    const uint8_t* p = data;
    char* hex = malloc((size_t)len * size * 2 + 1);
    for (I i = 0; i < len; i++)
    {
        uint32_t v = 0;
        for (int k = size - 1; k >= 0; k--)
        {
            v = (v << 8) | p[i * size + k];
        }
        snprintf(hex + (size_t)i * size * 2, (size_t)size * 2 + 1, "%0*X", size * 2, v);
    }
    hex[(size_t)len * size * 2] = 0;
    W* w = wascii(hex);
    B r = xml_add_text(xml, tag, w);
    free(w);
    free(hex);
    return r;
}

static int hex_digit(W c)
{
    return c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10 : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;
}

/* decodes up to `len` hex elements of `size` bytes from <tag>; -1 when the tag is missing or not hex */
static I xml_parse_binary(W* const* xml, const W* tag, uint8_t* out, W* outUnits, I len, int size)
{
    W* text = xml && tag ? xml_text(*xml, tag) : NULL;
    if (!text)
    {
        return -1;
    }
    size_t n = wlen(text);
    I count = 0;
    for (; count < len && (size_t)(count + 1) * size * 2 <= n; count++)
    {
        uint32_t v = 0;
        for (int k = 0; k < size * 2; k++)
        {
            int d = hex_digit(text[(size_t)count * size * 2 + k]);
            if (d < 0)
            {
                free(text);
                return -1;
            }
            v = (v << 4) | (uint32_t)d;
        }
        if (outUnits)
        {
            outUnits[count] = (W)v;
        }
        else
        {
            for (int k = 0; k < size; k++)
            {
                out[count * size + k] = (uint8_t)(v >> (8 * k));
            }
        }
    }
    free(text);
    return count;
}

static long long xml_number(W* const* xml, const W* tag, int* found)
{
    W* text = xml && tag ? xml_text(*xml, tag) : NULL;
    *found = text != NULL;
    if (!text)
    {
        return 0;
    }
    char* a = wutf8(text);
    long long v = strtoll(a, NULL, 10);
    free(a);
    free(text);
    return v;
}

EXPORT I _XML_ParseInt(W** xml, const W* tag)
{
    int found;
    I v = (I)xml_number(xml, tag, &found);
    if (!found)
    {
        fail(ERR_NO_DATA);
        return -1;
    }
    ok();
    return v;
}

EXPORT I _XML_ParseLong(W** xml, const W* tag)
{
    return _XML_ParseInt(xml, tag);
}

EXPORT B _XML_ParseBoolean(W** xml, const W* tag)
{
    W* text = xml && tag ? xml_text(*xml, tag) : NULL;
    if (!text)
    {
        return fail(ERR_NO_DATA);
    }
    char* a = wutf8(text);
    B v = strcmp(a, "1") == 0 || strcmp(a, "true") == 0 || strcmp(a, "True") == 0 || strcmp(a, "TRUE") == 0;
    free(a);
    free(text);
    ok();
    return v;
}

EXPORT B _XML_ParseString(W** xml, const W* tag, W** value)
{
    W* text = xml && tag ? xml_text(*xml, tag) : NULL;
    if (!text || !value)
    {
        free(text);
        return fail(ERR_NO_DATA);
    }
    bstr_replace(value, text, wlen(text));
    free(text);
    return ok();
}

static B parse_binary(W** xml, const W* tag, void** pData, I len, int size)
{
    if (!pData || !*pData || len < 0)
    {
        return fail(ERR_NO_DATA);
    }
    return xml_parse_binary(xml, tag, *pData, NULL, len, size) < 0 ? fail(ERR_NO_DATA) : ok();
}

EXPORT B _XML_ParseBinaryByte(W** xml, const W* tag, void** pData, I len)
{
    return parse_binary(xml, tag, pData, len, 1);
}

EXPORT B _XML_ParseBinaryWord(W** xml, const W* tag, void** pData, I len)
{
    return parse_binary(xml, tag, pData, len, 2);
}

EXPORT B _XML_ParseBinaryLong(W** xml, const W* tag, void** pData, I len)
{
    return parse_binary(xml, tag, pData, len, 4);
}

EXPORT B _XML_ParseBinaryUnicode(W** xml, const W* tag, W** data, I len)
{
    if (!data || len < 0)
    {
        return fail(ERR_NO_DATA);
    }
    W* units = malloc(((size_t)len + 1) * sizeof(W));
    I count = xml_parse_binary(xml, tag, NULL, units, len, 2);
    if (count < 0)
    {
        free(units);
        return fail(ERR_NO_DATA);
    }
    bstr_replace(data, units, (size_t)count);
    free(units);
    return ok();
}

EXPORT B _XML_AddInt(W** xml, const W* tag, I v)
{
    return xml_add_number(xml, tag, v);
}

EXPORT B _XML_AddLong(W** xml, const W* tag, I v)
{
    return xml_add_number(xml, tag, v);
}

EXPORT B _XML_AddBoolean(W** xml, const W* tag, B v)
{
    W* text = wascii(v ? "true" : "false");
    B r = xml_add_text(xml, tag, text);
    free(text);
    return r;
}

EXPORT B _XML_AddString(W** xml, const W* tag, const W* value)
{
    return xml_add_text(xml, tag, value);
}

EXPORT B _XML_AddBinaryByte(W** xml, const W* tag, const void* data, I len)
{
    return xml_add_binary(xml, tag, data, len, 1);
}

EXPORT B _XML_AddBinaryWord(W** xml, const W* tag, const void* data, I len)
{
    return xml_add_binary(xml, tag, data, len, 2);
}

EXPORT B _XML_AddBinaryLong(W** xml, const W* tag, const void* data, I len)
{
    return xml_add_binary(xml, tag, data, len, 4);
}

EXPORT B _XML_AddBinaryUnicode(W** xml, const W* tag, const W* data)
{
    return xml_add_binary(xml, tag, data, (I)wlen(data), 2);
}

static I request_number(W** req, const char* name, int* found)
{
    W* tag = wascii(name);
    I v = (I)xml_number(req, tag, found);
    free(tag);
    return v;
}

static void answer_number(W** resp, const char* name, long long v)
{
    W* tag = wascii(name);
    xml_add_number(resp, tag, v);
    free(tag);
}

EXPORT B _GeneralOperationXML(I m, W** reqResp)
{
    if (!reqResp || !*reqResp)
    {
        return fail(ERR_NO_DATA);
    }
    const W* s = *reqResp;
    size_t n = wlen(s), start = skip_prolog(s, n) + 1, end = start;
    while (end < n && !is_space(s[end]) && s[end] != '>' && s[end] != '/')
    {
        end++;
    }
    W* root = wdupn(s + (start < n ? start : n), start < n ? end - start : 0);
    if (!root[0])
    {
        free(root);
        return fail(ERR_NO_DATA);
    }
    char* name = wutf8(root);
    W* resp = NULL;
    WBuf r = { 0 };
    wb_ascii(&r, "<");
    wb_add(&r, root, wlen(root));
    wb_ascii(&r, "/>");
    resp = bstr_alloc(r.p, r.n);
    free(r.p);
    int found = 0, known = 1;
    B result = 0;
    I y, mo, d, h, mi, sec, dow;
    if (strcmp(name, "GetDeviceTime") == 0)
    {
        if ((result = _GetDeviceTime(m, &y, &mo, &d, &h, &mi, &sec, &dow)))
        {
            answer_number(&resp, "Year", y);
            answer_number(&resp, "Month", mo);
            answer_number(&resp, "Day", d);
            answer_number(&resp, "Hour", h);
            answer_number(&resp, "Minute", mi);
            answer_number(&resp, "Second", sec);
            answer_number(&resp, "DayOfWeek", dow);
        }
    }
    else if (strcmp(name, "SetDeviceTime") == 0)
    {
        y = request_number(reqResp, "Year", &found);
        Terminal* t = online(m);
        if (t && !found)
        {
            result = _SetDeviceTime(m);
        }
        else if (t)
        {
            int f;
            set_clock(t, m, local_time(y, request_number(reqResp, "Month", &f), request_number(reqResp, "Day", &f),
                request_number(reqResp, "Hour", &f), request_number(reqResp, "Minute", &f), request_number(reqResp, "Second", &f)));
            result = ok();
        }
    }
    else if (strcmp(name, "GetDoorStatus") == 0)
    {
        if ((result = _GetDoorStatus(m, &y, &d)))
        {
            answer_number(&resp, "Status", y);
            answer_number(&resp, "Delay", d);
        }
    }
    else if (strcmp(name, "SetDoorStatus") == 0)
    {
        result = _SetDoorStatus(m, request_number(reqResp, "Status", &found), request_number(reqResp, "Delay", &found));
    }
    else if (strcmp(name, "GetUserName") == 0 || strcmp(name, "SetUserName") == 0)
    {
        I enroll = request_number(reqResp, "EnrollNumber", &found);
        W* nameTag = wascii("Name");
        if (name[0] == 'S')
        {
            W* value = xml_text(*reqResp, nameTag);
            result = value ? _SetUserName(m, enroll, (const W**)&value) : fail(ERR_NO_DATA);
            free(value);
        }
        else
        {
            const W* value = NULL;
            if ((result = _GetUserName(m, enroll, &value)))
            {
                xml_add_text(&resp, nameTag, value);
            }
        }
        free(nameTag);
    }
    else if (strcmp(name, "GetDeviceStatus") == 0)
    {
        uint32_t v = 0;
        if ((result = _GetDeviceStatus(m, request_number(reqResp, "Status", &found), &v)))
        {
            answer_number(&resp, "Value", v);
        }
    }
    else
    {
        known = 0;
    }
    I error = known ? lastError : ERR_NOT_SUPPORTED;
    W* resultTag = wascii("Result");
    W* resultText = wascii(!known ? "NotSupported" : result ? "OK" : "Fail");
    xml_add_text(&resp, resultTag, resultText);
    answer_number(&resp, "Error", error);
    free(resultTag);
    free(resultText);
    free(root);
    free(name);
    bstr_free(*reqResp);
    *reqResp = resp;
    return result ? ok() : fail(error);
}

/* ---------- photos ---------- */

static B give_photo(const uint8_t* photo, I size, I* outSize, void* data)
{
    if (outSize)
    {
        *outSize = size;
    }
    if (data)
    {
        memcpy(data, photo, (size_t)size);
    }
    return ok();
}

EXPORT B _GetUserPhoto(I m, I enroll, I* size, void* data)
{
    if (size)
    {
        *size = 0;
    }
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    User* u = user_of(t, enroll);
    if (!u || !u->photo)
    {
        return fail(ERR_NO_DATA);
    }
    return give_photo(u->photo, u->photoSize, size, data);
}

EXPORT B _SetUserPhoto(I m, I enroll, I size, const void* data)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    User* u = user_of(t, enroll);
    if (!u || !data || size <= 0)
    {
        return fail(ERR_NO_DATA);
    }
    if (size > PHOTO_MAX)
    {
        return fail(ERR_OVERFLOW);
    }
    free(u->photo);
    u->photo = copy_bytes(data, (size_t)size);
    u->photoSize = size;
    t->photoLogs = grow(t->photoLogs, t->photoCount, sizeof(PhotoLog));
    PhotoLog* l = &t->photoLogs[t->photoCount++];
    l->enroll = enroll;
    l->when = device_now(t);
    l->size = size;
    l->data = copy_bytes(data, (size_t)size);
    super_log(t, m, enroll, 7);
    return ok();
}

EXPORT B _GetPhotoLogData(I m, I enroll, I y, I mo, I d, I h, I mi, I s, I* size, void* data)
{
    if (size)
    {
        *size = 0;
    }
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    time_t when = local_time(y, mo, d, h, mi, s);
    for (int i = t->photoCount - 1; i >= 0; i--)
    {
        if (t->photoLogs[i].enroll == enroll && t->photoLogs[i].when == when)
        {
            return give_photo(t->photoLogs[i].data, t->photoLogs[i].size, size, data);
        }
    }
    return fail(ERR_NO_DATA);
}

/* ---------- VoIP (not on these terminals) ---------- */

EXPORT B _VoIP_Init(const W* ringWav, const W** errOut, I reserved, void* ctx, VoipCb cb)
{
    static const W text[] = { 'V', 'o', 'I', 'P', ' ', 'i', 's', ' ', 'n', 'o', 't', ' ', 's', 'u', 'p', 'p', 'o', 'r', 't', 'e', 'd', 0 };
    if (errOut)
    {
        *errOut = text;
    }
    return fail(ERR_NOT_SUPPORTED);
}

EXPORT void _VoIP_SendCommand(I cmd, I param, I reserved)
{
    fail(ERR_NOT_SUPPORTED);
}

EXPORT I _VoIP_GetStatus(void)
{
    fail(ERR_NOT_SUPPORTED);
    return 0;
}

EXPORT void _VoIP_GetClientInfo(I* params)
{
    fail(ERR_NOT_SUPPORTED);
}

EXPORT B _VoIP_GetImage(void* img)
{
    return fail(ERR_NOT_SUPPORTED);
}

EXPORT B _VoIP_GetImageExt(void* img, I* w, I* h)
{
    I* outs[] = { w, h };
    zero_outs(outs, 2);
    return fail(ERR_NOT_SUPPORTED);
}

EXPORT B _VoIP_DeInit(I reserved)
{
    return fail(ERR_NOT_SUPPORTED);
}

/* ---------- discovery and image enrolment ---------- */

EXPORT I _DiscoverDevices(I timeoutMs, void* ctx, DiscoverCb cb)
{
    I found = 0;
    for (I m = 1; m <= 254; m++)
    {
        Terminal* t = terminals[m];
        if (t && t->onNetwork && !t->poweredOff)
        {
            struct in_addr a;
            inet_pton(AF_INET, t->ip, &a);
            if (cb)
            {
                cb(ctx, m, (I)a.s_addr, TCP_PORT, t->password, 0x1111, 1, NULL);
            }
            found++;
        }
    }
    if (timeoutMs > 0)
    {
        usleep((useconds_t)timeoutMs * 1000);
    }
    lastError = ERR_OK;
    return found;
}

EXPORT B _EnrollImageStart(I m, I enroll, I fpNo)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (fpNo < 0 || fpNo > 3)
    {
        return fail(ERR_NOT_SUPPORTED);
    }
    t->imageActive = 1;
    t->imageSteps = 0;
    t->imageEnroll = enroll;
    t->imageFinger = fpNo;
    memset(t->imageTemplate, 0, TEMPLATE_SIZE);
    return ok();
}

/* one capture: the image's pixels folded into the template being built */
static B enroll_image(I m, I step, const uint8_t* image, I size)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    if (!t->imageActive || step != t->imageSteps + 1 || !image || size <= 14)
    {
        return fail(ERR_NO_DATA);
    }
    for (int i = 0; i < TEMPLATE_SIZE; i++)
    {
        t->imageTemplate[i] = (uint8_t)(t->imageTemplate[i] * 31 + image[14 + (size_t)i % (size_t)(size - 14)] + step);
    }
    t->imageSteps = step;
    return ok();
}

EXPORT B _EnrollImageNth(I m, I step, const W* bmpPath)
{
    I size = 0;
    uint8_t* image = bmpPath ? read_bitmap(bmpPath, &size) : NULL;
    B r = enroll_image(m, step, image, size);
    free(image);
    return r;
}

EXPORT B _EnrollImageNthLE(I m, I step, const void* bitmapLE)
{
    const uint8_t* p = bitmapLE;
    I size = p && p[0] == 'B' && p[1] == 'M' ? (I)(p[2] | p[3] << 8 | p[4] << 16 | (uint32_t)p[5] << 24) : 0;
    return enroll_image(m, step, size > 14 && size <= IMAGE_MAX ? p : NULL, size);
}

EXPORT B _EnrollImageEnd(I m)
{
    Terminal* t = online(m);
    if (!t)
    {
        return 0;
    }
    int complete = t->imageActive && t->imageSteps == IMAGE_STEPS;
    t->imageActive = 0;
    if (!complete)
    {
        return fail(ERR_NO_DATA);
    }
    User* u = add_user(t, t->imageEnroll);
    if (!u)
    {
        return 0;
    }
    if (!u->enrollData)
    {
        u->enrollData = calloc(1, ENROLL_SIZE);
    }
    uint8_t* e = u->enrollData;
    e[0] = (uint8_t)(t->imageEnroll & 0xFF);
    e[1] = (uint8_t)((t->imageEnroll >> 8) & 0xFF);
    e[2] = 1;
    e[3] = 0;
    e[4] = 0xDD;
    e[5] = 0xDD;
    memcpy(e + 6 + t->imageFinger * TEMPLATE_SIZE, t->imageTemplate, TEMPLATE_SIZE);
    super_log(t, m, t->imageEnroll, 17);
    return ok();
}

/* ---------- utilities ---------- */

/* Julian day numbers and the Persian (Jalali) calendar: the 33-year arithmetic with its break years */
static long g2d(long gy, long gm, long gd)
{
    long d = ((gy + (gm - 8) / 6 + 100100) * 1461) / 4 + (153 * ((gm + 9) % 12) + 2) / 5 + gd - 34840408;
    return d - ((gy + 100100 + (gm - 8) / 6) / 100 * 3) / 4 + 752;
}

static void d2g(long jdn, long* gy, long* gm, long* gd)
{
    long j = 4 * jdn + 139361631;
    j = j + (4 * jdn + 183187720) / 146097 * 3 / 4 * 4 - 3908;
    long i = (j % 1461) / 4 * 5 + 308;
    *gd = (i % 153) / 5 + 1;
    *gm = (i / 153) % 12 + 1;
    *gy = j / 1461 - 100100 + (8 - *gm) / 6;
}

/* for Persian year jy: whether it is a leap year (0), the Gregorian year it starts in, and the March day of Nowruz */
static int jal_cal(long jy, long* gy, long* march)
{
    static const long breaks[] = { -61, 9, 38, 199, 426, 686, 756, 818, 1111, 1181, 1210, 1635, 2060, 2097, 2192, 2262, 2324, 2394, 2456, 3178 };
    int bl = (int)(sizeof breaks / sizeof breaks[0]);
    long leapJ = -14, jp = breaks[0], jump = 0;
    *gy = jy + 621;
    for (int i = 1; i < bl; i++)
    {
        long jm = breaks[i];
        jump = jm - jp;
        if (jy < jm)
        {
            break;
        }
        leapJ += jump / 33 * 8 + (jump % 33) / 4;
        jp = jm;
    }
    long n = jy - jp;
    leapJ += n / 33 * 8 + ((n % 33) + 3) / 4;
    if (jump % 33 == 4 && jump - n == 4)
    {
        leapJ++;
    }
    long leapG = *gy / 4 - (*gy / 100 + 1) * 3 / 4 - 150;
    *march = 20 + leapJ - leapG;
    if (jump - n < 6)
    {
        n = n - jump + (jump + 4) / 33 * 33;
    }
    long leap = (((n + 1) % 33) - 1) % 4;
    return leap == -1 ? 4 : (int)leap;
}

EXPORT void _Util_ConvertGregorian2Persian(I* y, I* m, I* d)
{
    long jdn = g2d(*y, *m, *d), gy, march, jy = *y - 621;
    int leap = jal_cal(jy, &gy, &march);
    long k = jdn - g2d(gy, 3, march);
    long jm, jd;
    if (k >= 0 && k <= 185)
    {
        jm = 1 + k / 31;
        jd = k % 31 + 1;
    }
    else
    {
        if (k >= 0)
        {
            k -= 186;
        }
        else
        {
            jy--;
            k += 179;
            if (leap == 1)
            {
                k++;
            }
        }
        jm = 7 + k / 30;
        jd = k % 30 + 1;
    }
    *y = (I)jy;
    *m = (I)jm;
    *d = (I)jd;
}

EXPORT void _Util_ConvertPersian2Gregorian(I* y, I* m, I* d)
{
    long gy, march, gm, gd;
    jal_cal(*y, &gy, &march);
    long jdn = g2d(gy, 3, march) + (*m - 1) * 31 - *m / 7 * (*m - 7) + *d - 1;
    d2g(jdn, &gy, &gm, &gd);
    *y = (I)gy;
    *m = (I)gm;
    *d = (I)gd;
}

/* packet template: WORD raw size, the raw bytes, WORD sum of the raw bytes */
EXPORT int32_t _Util_ConvertTemplate(void* raw, void* packet, int32_t fromRaw)
{
    uint8_t* r = raw;
    uint8_t* p = packet;
    if (!r || !p)
    {
        return 0;
    }
    if (fromRaw)
    {
        uint16_t sum = 0;
        for (int i = 0; i < RAW_TEMPLATE_SIZE; i++)
        {
            sum = (uint16_t)(sum + r[i]);
        }
        p[0] = RAW_TEMPLATE_SIZE & 0xFF;
        p[1] = RAW_TEMPLATE_SIZE >> 8;
        memcpy(p + 2, r, RAW_TEMPLATE_SIZE);
        p[TEMPLATE_SIZE - 2] = (uint8_t)(sum & 0xFF);
        p[TEMPLATE_SIZE - 1] = (uint8_t)(sum >> 8);
        return 1;
    }
    uint16_t sum = 0;
    for (int i = 0; i < RAW_TEMPLATE_SIZE; i++)
    {
        sum = (uint16_t)(sum + p[2 + i]);
    }
    if ((p[0] | p[1] << 8) != RAW_TEMPLATE_SIZE || (p[TEMPLATE_SIZE - 2] | p[TEMPLATE_SIZE - 1] << 8) != sum)
    {
        return 0;
    }
    memcpy(r, p + 2, RAW_TEMPLATE_SIZE);
    return 1;
}
