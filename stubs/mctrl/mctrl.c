/*
 * Stand-in for the signal converter adapter unit and its driver library libmctrl_x64.
 * It is not the real driver: it keeps one or more simulated units in memory so that the app's
 * own code (Mctrl, Device, DeviceService, the view models) can run on a machine with no unit.
 *
 * MCTRL_STUB_SERIALS: the 8-character serials of the attached units, comma-separated, read at
 *                     each EmFindEx. A unit keeps its state, by serial, for the life of the process.
 * MCTRL_STUB_ANC:     the ancillary packets present in the incoming signal, as DID/SDID pairs in
 *                     hex, comma-separated (e.g. "52/FC,5F/FC").
 *
 * Built by the test project into its output directory as libmctrl_x64.so.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define KIND_SIGNAL_CONVERTER_ADAPTER 0x0080
#define EM_OK 0u
#define EM_BAD_REQUEST 0x80000001u   /* a bad length or request */
#define EM_NO_DEVICE 0x81000001u     /* an unknown handle or index */
#define MAX_UNITS 64
#define ANC_SIZE 258

#define MODEL_NAME "MCTRL-STUB"
#define MAIN_FIRMWARE "1.20"
#define SUB_FIRMWARE "0.31"

typedef struct {
    char serial[9];
    uint16_t usage_hours;
    uint8_t usage_minutes;
    uint16_t firmware_type;
    uint8_t check_request[2];
    uint8_t anc[ANC_SIZE];
    uint8_t id_addition;
    uint8_t equalizer;
} unit;

typedef struct {
    uint16_t page;
    uint16_t id;
    uint32_t count;
} usage;

static const usage usages[] = {
    { 0xFF00, 0x0035, 24 },
    { 0xFF00, 0x0037, 3 },
    { 0xFF00, 0x00D8, 18 },
    { 0xFF01, 0x00A1, 2 },
    { 0xFF15, 0x0001, ANC_SIZE },
    { 0xFF15, 0x0002, 1 },
    { 0xFF15, 0x0003, 18 },
    { 0xFF15, 0x0004, 1 },
};

static unit units[MAX_UNITS];
static int unit_count;
static int attached[MAX_UNITS];
static int attached_count;

static void factory_settings(unit *u)
{
    memset(u->anc, 0, sizeof u->anc);
    u->anc[0] = 0x5F;
    u->anc[1] = 0xFC;
    u->id_addition = 1;
    u->equalizer = 1;
}

static int find_or_add_unit(const char *serial)
{
    for (int i = 0; i < unit_count; i++) {
        if (strcmp(units[i].serial, serial) == 0) {
            return i;
        }
    }
    if (unit_count == MAX_UNITS) {
        return -1;
    }
    unit *u = &units[unit_count];
    memset(u, 0, sizeof *u);
    memcpy(u->serial, serial, 8);
    u->usage_hours = 1234;
    u->usage_minutes = 5;
    u->firmware_type = 0x0100;
    factory_settings(u);
    return unit_count++;
}

/* A handle is the unit's position in units, plus one, so that it is never zero. */
static unit *from_handle(void *h)
{
    uintptr_t v = (uintptr_t)h;
    return v >= 1 && v <= (uintptr_t)unit_count ? &units[v - 1] : NULL;
}

static const usage *find_usage(uint16_t page, uint16_t id)
{
    for (size_t i = 0; i < sizeof usages / sizeof usages[0]; i++) {
        if (usages[i].page == page && usages[i].id == id) {
            return &usages[i];
        }
    }
    return NULL;
}

/* Whether the pair (did, sdid) is listed in MCTRL_STUB_ANC. */
static int anc_present(unsigned did, unsigned sdid)
{
    const char *list = getenv("MCTRL_STUB_ANC");
    while (list != NULL && *list != '\0') {
        char *end;
        unsigned d = (unsigned)strtoul(list, &end, 16);
        if (*end != '/') {
            return 0;
        }
        unsigned s = (unsigned)strtoul(end + 1, &end, 16);
        if (d == did && s == sdid) {
            return 1;
        }
        list = *end == ',' ? end + 1 : NULL;
    }
    return 0;
}

int32_t EmFindEx(int32_t kinds)
{
    attached_count = 0;
    const char *list = getenv("MCTRL_STUB_SERIALS");
    while (list != NULL && *list != '\0') {
        const char *comma = strchr(list, ',');
        size_t len = comma != NULL ? (size_t)(comma - list) : strlen(list);
        if (len == 8 && attached_count < MAX_UNITS) {
            char serial[9];
            memcpy(serial, list, 8);
            serial[8] = '\0';
            int index = find_or_add_unit(serial);
            if (index >= 0) {
                attached[attached_count++] = index;
            }
        }
        list = comma != NULL ? comma + 1 : NULL;
    }
    return (kinds & KIND_SIGNAL_CONVERTER_ADAPTER) != 0 ? attached_count : 0;
}

uint32_t EmReleaseEx(int32_t kinds)
{
    (void)kinds;
    return EM_OK;
}

uint32_t EmRetrieveEx(int32_t kinds, int32_t index, void **h)
{
    if ((kinds & KIND_SIGNAL_CONVERTER_ADAPTER) == 0 || index < 0 || index >= attached_count) {
        *h = NULL;
        return EM_NO_DEVICE;
    }
    *h = (void *)(uintptr_t)(attached[index] + 1);
    return EM_OK;
}

uint32_t EmGetFixedData(void *h, uint16_t page, uint16_t id, uint8_t *report_id, int32_t *max,
                        int32_t *min, int32_t *unsupported, uint32_t *count)
{
    if (from_handle(h) == NULL) {
        return EM_NO_DEVICE;
    }
    const usage *u = find_usage(page, id);
    *report_id = 0;
    *min = 0;
    *max = 255;
    *unsupported = u == NULL;
    *count = u != NULL ? u->count : 0;
    return EM_OK;
}

/* Checks a feature report request: 0 when h is a known unit and size is the usage's count. */
static uint32_t check_request(void *h, uint16_t page, uint16_t id, uint32_t size)
{
    if (from_handle(h) == NULL) {
        return EM_NO_DEVICE;
    }
    const usage *us = find_usage(page, id);
    return us != NULL && us->count == size ? EM_OK : EM_BAD_REQUEST;
}

uint32_t EmGetFeatureArray(void *h, uint16_t page, uint16_t id, uint8_t *data, uint32_t size)
{
    uint32_t error = check_request(h, page, id, size);
    if (error != EM_OK) {
        return error;
    }
    unit *u = from_handle(h);
    memset(data, 0, size);
    switch ((uint32_t)page << 16 | id) {
    case 0xFF000035:
        memcpy(data, u->serial, 8);
        memcpy(data + 8, MODEL_NAME, strlen(MODEL_NAME));
        return EM_OK;
    case 0xFF000037:
        data[0] = (uint8_t)(u->usage_hours & 0xFF);
        data[1] = (uint8_t)(u->usage_hours >> 8);
        data[2] = u->usage_minutes;
        return EM_OK;
    case 0xFF0000D8: {
        const char *version = u->firmware_type == 0x0100 ? MAIN_FIRMWARE
                            : u->firmware_type == 0x0200 ? SUB_FIRMWARE : NULL;
        if (version == NULL) {
            return EM_BAD_REQUEST;
        }
        data[0] = (uint8_t)(u->firmware_type & 0xFF);
        data[1] = (uint8_t)(u->firmware_type >> 8);
        memcpy(data + 2, version, strlen(version));
        return EM_OK;
    }
    case 0xFF150001:
        memcpy(data, u->anc, ANC_SIZE);
        return EM_OK;
    case 0xFF150002:
        data[0] = u->id_addition;
        return EM_OK;
    case 0xFF150003:
        data[0] = u->check_request[0];
        data[1] = u->check_request[1];
        for (unsigned i = 0; i < 16; i++) {
            data[2 + i] = (uint8_t)anc_present((uint8_t)(data[0] + i), data[1]);
        }
        return EM_OK;
    case 0xFF150004:
        data[0] = u->equalizer;
        return EM_OK;
    default:
        return EM_BAD_REQUEST;
    }
}

uint32_t EmSetFeatureArray(void *h, uint16_t page, uint16_t id, const uint8_t *data, uint32_t size)
{
    uint32_t error = check_request(h, page, id, size);
    if (error != EM_OK) {
        return error;
    }
    unit *u = from_handle(h);
    switch ((uint32_t)page << 16 | id) {
    case 0xFF0000D8:
        u->firmware_type = (uint16_t)(data[0] | data[1] << 8);
        return EM_OK;
    case 0xFF0100A1:
        if (data[0] != 0x0B || data[1] != 0x00) {
            return EM_BAD_REQUEST;
        }
        factory_settings(u);
        return EM_OK;
    case 0xFF150001:
        memcpy(u->anc, data, ANC_SIZE);
        return EM_OK;
    case 0xFF150002:
        u->id_addition = data[0];
        return EM_OK;
    case 0xFF150003:
        u->check_request[0] = data[0];
        u->check_request[1] = data[1];
        return EM_OK;
    case 0xFF150004:
        u->equalizer = data[0];
        return EM_OK;
    default:
        return EM_BAD_REQUEST;
    }
}
