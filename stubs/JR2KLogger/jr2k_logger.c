/*
 * STAND-IN for the JR2K USB temperature logger and for the parts of Windows' kernel32.dll and
 * setupapi.dll that JR2KServices imports. It is not the logger's firmware: it emulates one logger
 * from what the comms library (ACRJR2K) sends and reads, so the comms code runs on Linux.
 * Built by tests/JR2K.Tests.csproj as kernel32.dll, with setupapi.dll as a link to the same file.
 *
 * Win32 errors go through errno, which .NET reads for SetLastError imports on Linux.
 * Packets are 65 bytes: report ID, command, then 63 bytes (layouts in JR2KComms_ConstantsTypes.cs).
 */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define PKT 65
#define ERR_NOT_FOUND 2
#define ERR_INSUFFICIENT_BUFFER 122
#define ERR_NO_MORE_ITEMS 259
#define READINGS_PER_BLOCK 2000
#define MEMORY_READINGS 100000

static const char DEVICE_PATH[] =
    "\\\\?\\hid#vid_04d8&pid_ef8d#7&2146e011&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
static const char HARDWARE_ID[] = "HID\\VID_04D8&PID_EF8D&REV_0100\0HID\\VID_04D8&PID_EF8D\0";
static const uint8_t KEY[4] = {0x3F, 0x0E, 0x82, 0x5B};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int initialised;
static uint8_t prime[PKT], settings_a[PKT], settings_b[PKT], channel_title[PKT];
static uint8_t reply[PKT];
static int reply_queued;
static int misreply_once = -1;
static int64_t clock_offset;          /* logger clock minus host clock, seconds */
static int64_t run_start;             /* host time the readings start (after any delay) */
static uint32_t readings;
static uint16_t memory[MEMORY_READINGS];

/* ---- helpers ------------------------------------------------------------------------------ */

static uint8_t bcd(int v) { return (uint8_t)(((v / 10) << 4) | (v % 10)); }
static int unbcd(uint8_t b) { return (b >> 4) * 10 + (b & 0x0F); }
static uint16_t u16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }
static uint32_t u24(const uint8_t *p) { return (uint32_t)(p[0] | p[1] << 8 | p[2] << 16); }
static void put32(uint8_t *p, uint32_t v) { for (int i = 0; i < 4; i++) p[i] = (uint8_t)(v >> (8 * i)); }
static int64_t now(void) { return (int64_t)time(NULL); }
static int state(void) { return prime[39]; }
static void set_state(int s) { prime[39] = (uint8_t)s; }
static int stop_when_full(void) { return (u16(settings_a + 2) & 0x0010) == 0; }

static void put_bcd_date(uint8_t *p, int64_t t) {
    time_t tt = (time_t)t;
    struct tm tm;
    gmtime_r(&tt, &tm);
    p[0] = bcd(tm.tm_year % 100);
    p[1] = bcd(tm.tm_mon + 1);
    p[2] = bcd(tm.tm_mday);
}

static void put_bcd_time(uint8_t *p, int64_t t, int with_weekday) {
    time_t tt = (time_t)t;
    struct tm tm;
    gmtime_r(&tt, &tm);
    put_bcd_date(p, t);
    p += 3;
    if (with_weekday) *p++ = (uint8_t)tm.tm_wday;
    *p++ = bcd(tm.tm_hour);
    *p++ = bcd(tm.tm_min);
    *p = bcd(tm.tm_sec);
}

/* The sensor: a room temperature drifting by a count or two, as a raw reading on the thermistor
 * divider's 0..255 scale that the ET-016 equation converts (127 is about 25 degrees C). */
static uint16_t adc_now(void) { return (uint16_t)(126 + (now() % 60) / 20); }

static void check_alarms(uint16_t raw) {
    uint16_t opts = u16(settings_a + 2);
    int alarm = ((opts & 0x0004) && raw > u16(settings_a + 4)) ||
                ((opts & 0x0008) && raw < u16(settings_a + 6));
    if (alarm) prime[33] |= 0x04;
    else if (!(opts & 0x0040)) prime[33] &= (uint8_t)~0x04;   /* only a latched alarm stays */
}

/* Brings the run up to the present: delayed start, readings taken, stop when full. */
static void advance(void) {
    int64_t t = now();
    if (state() == 6) {
        if (t < run_start) { put32(prime + 40, (uint32_t)(run_start - t)); return; }
        set_state(2);
        put32(prime + 40, 0);
    }
    if (state() != 2) return;
    uint32_t period = u24(settings_a + 8);
    if (period == 0) period = 1;
    uint64_t due = (uint64_t)((t - run_start) / period) + 1;
    uint64_t cap = stop_when_full() ? (uint64_t)u16(settings_b + 52) * READINGS_PER_BLOCK : UINT32_MAX;
    if (due >= cap) { due = cap; set_state(1); }
    while (readings < due) {
        uint16_t raw = adc_now();
        if (readings < MEMORY_READINGS) memory[readings] = raw;
        check_alarms(raw);
        readings++;
    }
    put32(prime + 35, readings);
}

static void init(void) {
    if (initialised) return;
    initialised = 1;
    memset(prime, 0, PKT);
    prime[2] = 0x10;                       /* protocol version 1.0 */
    float one = 1.0f;
    for (int i = 0; i < 4; i++) memcpy(prime + 5 + 4 * i, &one, 4);
    put32(prime + 21, 0x00012345);         /* serial number */
    put_bcd_date(prime + 25, now());       /* calibration date: year, month, day */
    prime[34] = 0x05;                      /* firmware version 0.5 */
    put_bcd_time(prime + 48, now(), 0);
    settings_a[2] = 0x10;                  /* wrap when full, no alarms */
    settings_a[8] = 60;                    /* sample period 60 s */
    settings_b[52] = 50;                   /* blocks before stop when full */
}

/* ---- the logger's command handler ---------------------------------------------------------- */

static int key_ok(const uint8_t *p) { return memcmp(p, KEY, 4) == 0; }

static void read_memory(const uint8_t *req, uint8_t *out) {
    uint32_t addr = (uint32_t)(req[2] | req[3] << 8 | req[4] << 16 | (uint32_t)req[5] << 24);
    const uint8_t *images[4] = {prime, settings_a, settings_b, channel_title};
    for (int i = 0; i < 4; i++, addr++) {
        if (req[6]) {                      /* external: the readings, two bytes each */
            uint32_t r = addr / 2;
            out[i] = r < readings && r < MEMORY_READINGS ? (uint8_t)(memory[r] >> (8 * (addr % 2))) : 0xFF;
        } else {                           /* internal: the four 65-byte images in a row */
            out[i] = addr < 4 * PKT ? images[addr / PKT][addr % PKT] : 0xFF;
        }
    }
}

static void handle(const uint8_t *req) {
    uint8_t cmd = req[1];
    int logging = state() == 2 || state() == 6;
    memset(reply, 0, PKT);
    reply[1] = cmd;
    advance();
    switch (cmd) {
    case 0x00:
        prime[3] = (uint8_t)adc_now(); prime[4] = (uint8_t)(adc_now() >> 8);
        memcpy(reply + 2, prime + 2, PKT - 2); break;
    case 0x02: memcpy(reply + 2, settings_a + 2, PKT - 2); break;
    case 0x04: memcpy(reply + 2, settings_b + 2, PKT - 2); break;
    case 0x06: memcpy(reply + 2, channel_title + 2, PKT - 2); break;
    case 0x01: case 0x03: case 0x05: {
        uint8_t *image = cmd == 0x01 ? settings_a : cmd == 0x03 ? settings_b : channel_title;
        if (logging) { reply[2] = 0x01; break; }          /* NotValidWhileLogging */
        memcpy(image + 2, req + 2, PKT - 2);
        if (cmd == 0x03) {
            uint16_t blocks = u16(image + 52);
            if (blocks < 1 || blocks > 50) {               /* SWFOutsideOfMax50Min1 */
                blocks = blocks < 1 ? 1 : 50;
                image[52] = (uint8_t)blocks; image[53] = 0;
                reply[2] = 0x06;
            }
        }
        break;
    }
    case 0x07: {
        struct tm tm = {0};
        tm.tm_year = 100 + unbcd(req[2]); tm.tm_mon = unbcd(req[3]) - 1; tm.tm_mday = unbcd(req[4]);
        tm.tm_hour = unbcd(req[6]); tm.tm_min = unbcd(req[7]); tm.tm_sec = unbcd(req[8]);
        clock_offset = (int64_t)timegm(&tm) - now();
        break;
    }
    case 0x08: {
        uint16_t blocks = (uint16_t)((readings + READINGS_PER_BLOCK - 1) / READINGS_PER_BLOCK);
        put_bcd_time(reply + 2, now() + clock_offset, 1);
        reply[9] = 0; reply[10] = 0; reply[11] = 0;        /* first data block and page */
        reply[13] = (uint8_t)(blocks ? blocks - 1 : 0); reply[14] = (uint8_t)((blocks ? blocks - 1 : 0) >> 8);
        reply[15] = (uint8_t)(readings % READINGS_PER_BLOCK / 32);
        reply[16] = (uint8_t)blocks;
        reply[17] = settings_b[52]; reply[18] = settings_b[53];
        break;
    }
    case 0x09:
        if (req[2] == 1) {
            uint32_t delay = u24(settings_a + 11);
            readings = 0;
            put32(prime + 35, 0);
            prime[33] &= (uint8_t)~0x04;
            run_start = now() + delay;
            put_bcd_time(prime + 48, run_start + clock_offset, 0);
            prime[54] = (uint8_t)adc_now(); prime[55] = (uint8_t)(adc_now() >> 8);
            set_state(delay > 0 ? 6 : 2);
            put32(prime + 40, delay);
            advance();
        } else {
            set_state(0);
            put32(prime + 40, 0);
        }
        break;
    case 0x0B: prime[33] &= (uint8_t)~0x04; break;
    case 0xBB: read_memory(req, reply + 2); break;
    case 0x0A:
        if (key_ok(req + 18)) {
            memcpy(prime + 5, req + 2, 16);
            put_bcd_date(prime + 25, now() + clock_offset);
        }
        reply_queued = 0; return;
    case 0xC1:
        if (key_ok(req + 6)) memcpy(prime + 21, req + 2, 4);
        reply_queued = 0; return;
    case 0xAB:
        if (key_ok(req + 3)) { readings = 0; put32(prime + 35, 0); }
        reply_queued = 0; return;
    case 0xAF: case 0xA0:
        reply_queued = 0; return;
    default: reply[2] = 0x09; break;                       /* CommandUnknown */
    }
    if (misreply_once >= 0) { reply[1] = (uint8_t)misreply_once; misreply_once = -1; }
    reply_queued = 1;
}

/* Test hook: the next reply carries this command byte instead of the echo. */
void JR2KStubMisreplyOnce(uint8_t cmd) {
    pthread_mutex_lock(&lock); misreply_once = cmd; pthread_mutex_unlock(&lock);
}

/* ---- kernel32 ------------------------------------------------------------------------------ */

static int path_is_device(const uint16_t *path) {
    size_t i = 0;
    for (; DEVICE_PATH[i]; i++) {
        uint16_t c = path[i], d = (uint16_t)DEVICE_PATH[i];
        if (c >= 'A' && c <= 'Z') c += 32;
        if (c != d) return 0;
    }
    return path[i] == 0;
}

intptr_t CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *sec, uint32_t disp,
                     uint32_t flags, void *tmpl) {
    (void)access; (void)share; (void)sec; (void)disp; (void)flags; (void)tmpl;
    if (!name || !path_is_device(name)) { errno = ERR_NOT_FOUND; return -1; }
    int fd = open("/dev/null", O_RDWR);    /* a real descriptor, since .NET closes it with close() */
    errno = fd < 0 ? ERR_NOT_FOUND : 0;
    return fd;
}

int WriteFile(intptr_t h, const uint8_t *buf, uint32_t n, uint32_t *written, void *ov) {
    (void)h; (void)ov;
    if (!buf || n < PKT) { errno = 87; return 0; }         /* ERROR_INVALID_PARAMETER */
    pthread_mutex_lock(&lock);
    init();
    handle(buf);
    pthread_mutex_unlock(&lock);
    if (written) *written = PKT;
    errno = 0;
    return 1;
}

int ReadFile(intptr_t h, uint8_t *buf, uint32_t n, uint32_t *read, void *ov) {
    (void)h; (void)ov;
    pthread_mutex_lock(&lock);
    int ok = reply_queued && buf && n >= PKT;
    if (ok) { memcpy(buf, reply, PKT); reply_queued = 0; }
    pthread_mutex_unlock(&lock);
    if (read) *read = ok ? PKT : 0;
    errno = ok ? 0 : 121;                                 /* ERROR_SEM_TIMEOUT */
    return ok;
}

/* ---- setupapi: one HID interface ------------------------------------------------------------ */

static int device_list;

void *SetupDiGetClassDevsW(const void *guid, const void *enumerator, void *hwnd, uint32_t flags) {
    (void)guid; (void)enumerator; (void)hwnd; (void)flags;
    errno = 0;
    return &device_list;
}

int SetupDiEnumDeviceInterfaces(void *set, void *info, const uint8_t *guid, uint32_t index, uint8_t *data) {
    (void)set; (void)info;
    if (index > 0) { errno = ERR_NO_MORE_ITEMS; return 0; }
    if (data && guid) memcpy(data + 4, guid, 16);          /* cbSize, then the interface class */
    errno = 0;
    return 1;
}

int SetupDiEnumDeviceInfo(void *set, uint32_t index, void *data) {
    (void)set; (void)data;
    if (index > 0) { errno = ERR_NO_MORE_ITEMS; return 0; }
    errno = 0;
    return 1;
}

/* Copies an ASCII text, NULs included, as UTF-16 with the two-call size pattern. */
static int give_utf16(const char *text, size_t chars, uint8_t *buf, uint32_t size, uint32_t *required,
                      size_t offset) {
    uint32_t need = (uint32_t)(offset + chars * 2);
    if (required) *required = need;
    if (!buf || size < need) { errno = ERR_INSUFFICIENT_BUFFER; return 0; }
    for (size_t i = 0; i < chars; i++) { buf[offset + 2 * i] = (uint8_t)text[i]; buf[offset + 2 * i + 1] = 0; }
    errno = 0;
    return 1;
}

int SetupDiGetDeviceRegistryPropertyW(void *set, void *info, uint32_t prop, uint32_t *type, uint8_t *buf,
                                      uint32_t size, uint32_t *required) {
    (void)set; (void)info;
    if (prop != 1) { errno = 13; return 0; }               /* only SPDRP_HARDWAREID */
    if (type) *type = 7;                                   /* REG_MULTI_SZ */
    return give_utf16(HARDWARE_ID, sizeof HARDWARE_ID, buf, size, required, 0);
}

int SetupDiGetDeviceInterfaceDetailW(void *set, void *data, uint8_t *detail, uint32_t size,
                                     uint32_t *required, void *info) {
    (void)set; (void)data; (void)info;
    /* As in SetupAPI, cbSize must be this process's header size: 8 when 64-bit, 6 when 32-bit. */
    if (detail && *(uint32_t *)detail != (sizeof(void *) == 8 ? 8 : 6)) { errno = 1784; return 0; }
    return give_utf16(DEVICE_PATH, sizeof DEVICE_PATH, detail, size, required, 4);
}

int SetupDiDestroyDeviceInfoList(void *set) {
    (void)set;
    errno = 0;
    return 1;
}
