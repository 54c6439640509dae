/*
 * Stand-in for the Windows user32.dll, built by gcc into libuser32.so, where Mono finds it for
 * DllImport("user32.dll"). It implements only the calls that MonitorTest makes:
 * EnumDisplayDevicesA, GetDisplayConfigBufferSizes, QueryDisplayConfig and
 * DisplayConfigGetDeviceInfo. The display adapters come from the environment variable
 * USER32_DISPLAYS, read at every call: entries "adapter|monitor description|friendly name"
 * separated by ';'. Adapter n has one monitor and one active path, from source n to target n.
 */
#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define QDC_ALL_PATHS 0x1
#define QDC_ONLY_ACTIVE_PATHS 0x2
#define DISPLAY_DEVICE_ATTACHED_TO_DESKTOP 0x1
#define DISPLAY_DEVICE_PRIMARY_DEVICE 0x4
#define DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME 1
#define DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME 2
#define DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE 1
#define DISPLAYCONFIG_MODE_INFO_TYPE_TARGET 2
#define ADAPTER_LUID 0x1000
#define TARGET_ID_BASE 0x100
#define MAX_DISPLAYS 16

typedef struct { uint32_t cb; char DeviceName[32]; char DeviceString[128]; uint32_t StateFlags;
                 char DeviceID[128]; char DeviceKey[128]; } DISPLAY_DEVICEA;
typedef struct { uint32_t LowPart; int32_t HighPart; } LUID;
typedef struct { LUID adapterId; uint32_t id; uint32_t modeInfoIdx; uint32_t statusFlags; } PATH_SOURCE_INFO;
typedef struct { LUID adapterId; uint32_t id; uint32_t modeInfoIdx; uint32_t outputTechnology;
                 uint32_t rotation; uint32_t scaling; uint32_t refreshRate[2]; uint32_t scanLineOrdering;
                 int32_t targetAvailable; uint32_t statusFlags; } PATH_TARGET_INFO;
typedef struct { PATH_SOURCE_INFO sourceInfo; PATH_TARGET_INFO targetInfo; uint32_t flags; } PATH_INFO;
typedef struct { uint32_t infoType; uint32_t id; LUID adapterId; uint64_t mode[6]; } MODE_INFO;
typedef struct { uint32_t type; uint32_t size; LUID adapterId; uint32_t id; } DEVICE_INFO_HEADER;
typedef struct { DEVICE_INFO_HEADER header; uint16_t viewGdiDeviceName[32]; } SOURCE_DEVICE_NAME;
typedef struct { DEVICE_INFO_HEADER header; uint32_t flags; uint32_t outputTechnology;
                 uint16_t edidManufactureId; uint16_t edidProductCodeId; uint32_t connectorInstance;
                 uint16_t monitorFriendlyDeviceName[64]; uint16_t monitorDevicePath[128]; } TARGET_DEVICE_NAME;

_Static_assert(sizeof(DISPLAY_DEVICEA) == 424, "DISPLAY_DEVICEA");
_Static_assert(sizeof(PATH_INFO) == 72, "DISPLAYCONFIG_PATH_INFO");
_Static_assert(sizeof(MODE_INFO) == 64, "DISPLAYCONFIG_MODE_INFO");
_Static_assert(sizeof(SOURCE_DEVICE_NAME) == 84, "DISPLAYCONFIG_SOURCE_DEVICE_NAME");
_Static_assert(sizeof(TARGET_DEVICE_NAME) == 420, "DISPLAYCONFIG_TARGET_DEVICE_NAME");

typedef struct { char adapter[32]; char monitor[128]; char friendly[64]; } display;

/* Copies at most size - 1 bytes of src and ends dst with a NUL. */
static void copy_text(char *dst, const char *src, size_t size)
{
    strncpy(dst, src ? src : "", size - 1);
    dst[size - 1] = '\0';
}

/* Copies ASCII text into a WCHAR field of count characters, ending it with a NUL. */
static void copy_wide(uint16_t *dst, const char *src, size_t count)
{
    size_t i;
    for (i = 0; i + 1 < count && src[i]; i++)
        dst[i] = (unsigned char)src[i];
    dst[i] = 0;
}

/* Parses USER32_DISPLAYS into out and returns how many adapters it names. */
static int read_displays(display *out)
{
    const char *value = getenv("USER32_DISPLAYS");
    char buffer[4096], *entry, *rest;
    int count = 0;
    if (!value)
        return 0;
    copy_text(buffer, value, sizeof buffer);
    for (entry = strtok_r(buffer, ";", &rest); entry && count < MAX_DISPLAYS; entry = strtok_r(NULL, ";", &rest))
    {
        char *adapter = entry, *monitor = strchr(adapter, '|'), *friendly = NULL;
        if (monitor)
        {
            *monitor++ = '\0';
            friendly = strchr(monitor, '|');
            if (friendly)
                *friendly++ = '\0';
        }
        copy_text(out[count].adapter, adapter, sizeof out[count].adapter);
        copy_text(out[count].monitor, monitor, sizeof out[count].monitor);
        copy_text(out[count].friendly, friendly, sizeof out[count].friendly);
        count++;
    }
    return count;
}

/* With device NULL it lists the adapters; with an adapter name, that adapter's single monitor. */
int EnumDisplayDevicesA(const char *device, uint32_t devNum, DISPLAY_DEVICEA *info, uint32_t flags)
{
    display displays[MAX_DISPLAYS];
    int count = read_displays(displays), i;
    (void)flags;
    if (info->cb < offsetof(DISPLAY_DEVICEA, DeviceID))
        return 0;
    if (!device)
    {
        if (devNum >= (uint32_t)count)
            return 0;
        copy_text(info->DeviceName, displays[devNum].adapter, sizeof info->DeviceName);
        info->DeviceString[0] = '\0';
        info->StateFlags = DISPLAY_DEVICE_ATTACHED_TO_DESKTOP | (devNum == 0 ? DISPLAY_DEVICE_PRIMARY_DEVICE : 0);
        return 1;
    }
    for (i = 0; i < count; i++)
    {
        if (devNum == 0 && strcmp(device, displays[i].adapter) == 0)
        {
            copy_text(info->DeviceName, displays[i].adapter, sizeof info->DeviceName - 10);
            strcat(info->DeviceName, "\\Monitor0");
            copy_text(info->DeviceString, displays[i].monitor, sizeof info->DeviceString);
            info->StateFlags = DISPLAY_DEVICE_ATTACHED_TO_DESKTOP;
            return 1;
        }
    }
    return 0;
}

int GetDisplayConfigBufferSizes(uint32_t flags, uint32_t *numPaths, uint32_t *numModes)
{
    display displays[MAX_DISPLAYS];
    int count = read_displays(displays);
    if (flags != QDC_ALL_PATHS && flags != QDC_ONLY_ACTIVE_PATHS)
        return ERROR_INVALID_PARAMETER;
    *numPaths = count;
    *numModes = 2 * count;
    return ERROR_SUCCESS;
}

/* Writes one path per adapter, with a source mode and a target mode for each. */
int QueryDisplayConfig(uint32_t flags, uint32_t *numPaths, PATH_INFO *paths, uint32_t *numModes, MODE_INFO *modes, void *topology)
{
    display displays[MAX_DISPLAYS];
    int count = read_displays(displays), i;
    (void)topology;
    if (flags != QDC_ALL_PATHS && flags != QDC_ONLY_ACTIVE_PATHS)
        return ERROR_INVALID_PARAMETER;
    if (*numPaths < (uint32_t)count || *numModes < 2 * (uint32_t)count)
        return ERROR_INSUFFICIENT_BUFFER;
    for (i = 0; i < count; i++)
    {
        memset(&paths[i], 0, sizeof paths[i]);
        paths[i].sourceInfo.adapterId.LowPart = ADAPTER_LUID;
        paths[i].sourceInfo.id = i;
        paths[i].sourceInfo.modeInfoIdx = 2 * i;
        paths[i].targetInfo.adapterId.LowPart = ADAPTER_LUID;
        paths[i].targetInfo.id = TARGET_ID_BASE + i;
        paths[i].targetInfo.modeInfoIdx = 2 * i + 1;
        paths[i].targetInfo.targetAvailable = 1;
        memset(&modes[2 * i], 0, 2 * sizeof modes[0]);
        modes[2 * i].infoType = DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE;
        modes[2 * i].id = i;
        modes[2 * i].adapterId.LowPart = ADAPTER_LUID;
        modes[2 * i + 1].infoType = DISPLAYCONFIG_MODE_INFO_TYPE_TARGET;
        modes[2 * i + 1].id = TARGET_ID_BASE + i;
        modes[2 * i + 1].adapterId.LowPart = ADAPTER_LUID;
    }
    *numPaths = count;
    *numModes = 2 * count;
    return ERROR_SUCCESS;
}

/* Answers the source's GDI device name or the target's monitor friendly name. */
int DisplayConfigGetDeviceInfo(DEVICE_INFO_HEADER *header)
{
    display displays[MAX_DISPLAYS];
    int count = read_displays(displays);
    uint32_t index;
    if (header->adapterId.LowPart != ADAPTER_LUID || header->adapterId.HighPart != 0)
        return ERROR_INVALID_PARAMETER;
    if (header->type == DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME && header->size == sizeof(SOURCE_DEVICE_NAME)
        && header->id < (uint32_t)count)
    {
        copy_wide(((SOURCE_DEVICE_NAME *)header)->viewGdiDeviceName, displays[header->id].adapter, 32);
        return ERROR_SUCCESS;
    }
    index = header->id - TARGET_ID_BASE;
    if (header->type == DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME && header->size == sizeof(TARGET_DEVICE_NAME)
        && header->id >= TARGET_ID_BASE && index < (uint32_t)count)
    {
        TARGET_DEVICE_NAME *target = (TARGET_DEVICE_NAME *)header;
        memset((char *)target + sizeof *header, 0, sizeof *target - sizeof *header);
        copy_wide(target->monitorFriendlyDeviceName, displays[index].friendly, 64);
        return ERROR_SUCCESS;
    }
    return ERROR_INVALID_PARAMETER;
}
