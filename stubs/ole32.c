/* Stand-in for the CD recorder, a device: the shell's CD burning object (ICDBurn) that
   CoCreateInstance of Windows' ole32.dll hands out, built into libole32.so. It has one
   recorder, at drive letter E:\. Its Burn stands in for the burn wizard: it writes each file
   staged in the burn area to standard error, then empties the area as a finished burn does. */
#include "burnarea.h"
#include <stdint.h>

#define S_OK 0
#define E_NOINTERFACE ((int32_t)0x80004002)
#define E_FAIL ((int32_t)0x80004005)
#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;

static const GUID CLSID_CDBurn =
    { 0xfbeb8a05, 0xbeee, 0x4442, { 0x80, 0x4e, 0x40, 0x9d, 0x6c, 0x45, 0x15, 0xe9 } };
static const GUID IID_ICDBurn =
    { 0x3d73a659, 0xe5d0, 0x4d42, { 0xaf, 0xc0, 0x51, 0x21, 0xba, 0x42, 0x5c, 0x8d } };
static const GUID IID_IUnknown =
    { 0x00000000, 0x0000, 0x0000, { 0xc0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 } };

typedef struct CDBurn CDBurn;

/* IUnknown's three methods, then ICDBurn's in the order ApplicationBase.cs declares them. */
typedef struct {
    int32_t (*QueryInterface)(CDBurn *self, const GUID *iid, void **object);
    uint32_t (*AddRef)(CDBurn *self);
    uint32_t (*Release)(CDBurn *self);
    int32_t (*GetRecorderDriveLetter)(CDBurn *self, uint16_t *drive, uint32_t size);
    int32_t (*Burn)(CDBurn *self, void *hwnd);
    int32_t (*HasRecordableDrive)(CDBurn *self, int32_t *has_recorder);
} CDBurnVtbl;

struct CDBurn {
    const CDBurnVtbl *vtbl;
    uint32_t references;
};

static int32_t query_interface(CDBurn *self, const GUID *iid, void **object)
{
    if (memcmp(iid, &IID_ICDBurn, sizeof(GUID)) && memcmp(iid, &IID_IUnknown, sizeof(GUID))) {
        *object = NULL;
        return E_NOINTERFACE;
    }
    self->references++;
    *object = self;
    return S_OK;
}

static uint32_t add_ref(CDBurn *self)
{
    return ++self->references;
}

static uint32_t release(CDBurn *self)
{
    uint32_t left = --self->references;
    if (left == 0) free(self);
    return left;
}

static int32_t get_recorder_drive_letter(CDBurn *self, uint16_t *drive, uint32_t size)
{
    static const char letter[] = "E:\\";
    uint32_t i;
    (void)self;
    if (drive == NULL || size == 0) return E_FAIL;
    for (i = 0; i + 1 < size && letter[i]; i++) drive[i] = (uint16_t)letter[i];
    drive[i] = 0;
    return S_OK;
}

static size_t area_length;

static int list_file(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    (void)st;
    (void)ftw;
    if (flag == FTW_F) fprintf(stderr, "Burn: %s\n", path + area_length);
    return 0;
}

static int32_t burn(CDBurn *self, void *hwnd)
{
    char area[4096];
    (void)self;
    (void)hwnd;
    if (burn_area(area, sizeof area) != 0) return E_FAIL;
    area_length = strlen(area) + 1;
    if (nftw(area, list_file, 16, FTW_PHYS) != 0) return E_FAIL;
    fflush(stderr);
    return remove_tree(area, 1) == 0 ? S_OK : E_FAIL;
}

static int32_t has_recordable_drive(CDBurn *self, int32_t *has_recorder)
{
    (void)self;
    *has_recorder = 1;
    return S_OK;
}

static const CDBurnVtbl cdburn_vtbl = {
    query_interface, add_ref, release, get_recorder_drive_letter, burn, has_recordable_drive
};

int32_t CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **object)
{
    CDBurn *cdburn;
    int32_t result;
    (void)outer;
    (void)context;
    *object = NULL;
    if (memcmp(clsid, &CLSID_CDBurn, sizeof(GUID))) return REGDB_E_CLASSNOTREG;
    cdburn = malloc(sizeof *cdburn);
    if (cdburn == NULL) return E_FAIL;
    cdburn->vtbl = &cdburn_vtbl;
    cdburn->references = 1;
    result = query_interface(cdburn, iid, object);
    release(cdburn);
    return result;
}
