/*
 * Stand-in for Windows' SetupAPI and Configuration Manager, for running WMESet under Mono on
 * Linux. It is not Windows: it holds no drivers and touches no hardware. The device tree is the
 * text file named by DEVICES_FILE, one device a line: "{class GUID} state hardware-IDs", the
 * state one of started, disabled or absent, the IDs comma-separated and optional. A device's
 * devInst is its line number, from 1. Built twice, as libsetupapi.so and libCfgMgr32.so, so that
 * Mono finds the functions that Program imports from setupapi.dll and CfgMgr32.dll. For the
 * SetLastError imports Mono reads errno, so every function sets errno before it returns.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DEVICES 256
#define LINE_LEN 1024

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_DATA 13
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define REG_MULTI_SZ 7
#define SPDRP_HARDWAREID 1

#define CR_SUCCESS 0x0
#define CR_INVALID_DEVNODE 0x5
#define CR_NO_SUCH_DEVINST 0xD
#define CR_FAILURE 0x13
#define DN_STARTED 0x8
#define DN_HAS_PROBLEM 0x400
#define CM_PROB_DISABLED 22

typedef struct
{
    uint32_t Data1;
    uint16_t Data2;
    uint16_t Data3;
    uint8_t Data4[8];
} GUID;

typedef struct
{
    uint32_t cbSize;
    GUID ClassGuid;
    uint32_t DevInst;
    uintptr_t Reserved;
} SP_DEVINFO_DATA;

typedef struct
{
    int count;
    char line[MAX_DEVICES][LINE_LEN];
} tree;

typedef struct
{
    char guid[64];
    char state[16];
    char ids[LINE_LEN];
} device;

/* Reads the file into a new tree, or returns NULL when it can't be read. */
static tree *load(void)
{
    const char *path = getenv("DEVICES_FILE");
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f)
        return NULL;
    tree *t = calloc(1, sizeof(tree));
    while (t->count < MAX_DEVICES && fgets(t->line[t->count], LINE_LEN, f))
    {
        t->line[t->count][strcspn(t->line[t->count], "\r\n")] = '\0';
        t->count++;
    }
    fclose(f);
    return t;
}

static int save(const tree *t)
{
    FILE *f = fopen(getenv("DEVICES_FILE"), "w");
    if (!f)
        return 0;
    for (int i = 0; i < t->count; i++)
        fprintf(f, "%s\n", t->line[i]);
    return fclose(f) == 0;
}

/* Splits line devInst (from 1) into its fields; returns 0 when there is no such line. */
static int parse(const tree *t, uint32_t devInst, device *d)
{
    memset(d, 0, sizeof(*d));
    if (devInst < 1 || devInst > (uint32_t)t->count)
        return 0;
    sscanf(t->line[devInst - 1], "%63s %15s %1023[^\n]", d->guid, d->state, d->ids);
    return 1;
}

void *SetupDiGetClassDevsW(const GUID *classGuid, const uint16_t *enumerator, void *parent, uint32_t flags)
{
    tree *t = load();
    errno = t ? 0 : ERROR_FILE_NOT_FOUND;
    return t ? (void *)t : INVALID_HANDLE_VALUE;
}

int SetupDiEnumDeviceInfo(void *set, uint32_t index, SP_DEVINFO_DATA *data)
{
    device d;
    if (!parse(set, index + 1, &d))
    {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    GUID *g = &data->ClassGuid;
    memset(g, 0, sizeof(*g));
    sscanf(d.guid, "{%8x-%4hx-%4hx-%2hhx%2hhx-%2hhx%2hhx%2hhx%2hhx%2hhx%2hhx}", &g->Data1, &g->Data2, &g->Data3,
        &g->Data4[0], &g->Data4[1], &g->Data4[2], &g->Data4[3], &g->Data4[4], &g->Data4[5], &g->Data4[6], &g->Data4[7]);
    data->DevInst = index + 1;
    errno = 0;
    return 1;
}

/* Hands out the hardware IDs as a REG_MULTI_SZ in UTF-16LE; the IDs are plain ASCII. */
int SetupDiGetDeviceRegistryPropertyW(void *set, const SP_DEVINFO_DATA *data, uint32_t property,
    uint32_t *regType, uint8_t *buffer, uint32_t bufferSize, uint32_t *requiredSize)
{
    device d;
    if (property != SPDRP_HARDWAREID || !parse(set, data->DevInst, &d) || d.ids[0] == '\0')
    {
        errno = ERROR_INVALID_DATA;
        return 0;
    }
    uint32_t length = (uint32_t)strlen(d.ids);
    uint32_t size = (length + 2) * 2;
    if (requiredSize)
        *requiredSize = size;
    if (regType)
        *regType = REG_MULTI_SZ;
    if (bufferSize < size)
    {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    for (uint32_t i = 0; i < size / 2; i++)
    {
        char c = i < length && d.ids[i] != ',' ? d.ids[i] : '\0';
        buffer[2 * i] = (uint8_t)c;
        buffer[2 * i + 1] = 0;
    }
    errno = 0;
    return 1;
}

int SetupDiDestroyDeviceInfoList(void *set)
{
    if (set == INVALID_HANDLE_VALUE)
    {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    free(set);
    errno = 0;
    return 1;
}

uint32_t CM_Get_DevNode_Status(uint32_t *status, uint32_t *problem, uint32_t devInst, uint32_t flags)
{
    device d;
    tree *t = load();
    uint32_t known = t ? parse(t, devInst, &d) : 0;
    uint32_t missing = t ? CR_INVALID_DEVNODE : CR_FAILURE;
    free(t);
    errno = 0;
    if (!known)
        return missing;
    if (strcmp(d.state, "started") == 0)
    {
        *status = DN_STARTED;
        *problem = 0;
    }
    else if (strcmp(d.state, "disabled") == 0)
    {
        *status = DN_HAS_PROBLEM;
        *problem = CM_PROB_DISABLED;
    }
    else
        return CR_NO_SUCH_DEVINST;
    return CR_SUCCESS;
}

/* Gives a present device the new state and writes the whole tree back at once. */
static uint32_t set_state(uint32_t devInst, const char *state)
{
    device d;
    tree *t = load();
    uint32_t result = CR_SUCCESS;
    if (!t)
        result = CR_FAILURE;
    else if (!parse(t, devInst, &d))
        result = CR_INVALID_DEVNODE;
    else if (strcmp(d.state, "absent") == 0)
        result = CR_NO_SUCH_DEVINST;
    else
    {
        snprintf(t->line[devInst - 1], LINE_LEN, "%s %s%s%s", d.guid, state, d.ids[0] ? " " : "", d.ids);
        if (!save(t))
            result = CR_FAILURE;
    }
    free(t);
    errno = 0;
    return result;
}

uint32_t CM_Enable_DevNode(uint32_t devInst, uint32_t flags)
{
    return set_state(devInst, "started");
}

uint32_t CM_Disable_DevNode(uint32_t devInst, uint32_t flags)
{
    return set_state(devInst, "disabled");
}
