/*
 * Stand-in for the FTDI D2XX driver (FTD2XX.dll) and the units behind its ports, for running the
 * program's tests under Mono. It is not the driver: it exports only the functions that
 * src/FTD2XX/FTDI.cs calls, and its "ports" are read from the text file named by the environment
 * variable FTD2XX_STUB_DEVICES, read again at every device-list call and at every open:
 *
 *   <port serial> <address> <unit serial> <model> <major.minor.revision> <hardware version>
 *       <channels> <loader> <port description...>
 *
 * Lines with the same port serial sit behind one port; '#' starts a comment. Each unit answers the
 * APT messages discovery sends (0x0005 information request, 0x0060 bay-used request to the rack at
 * 0x11), drops the ones that need no answer, and ignores those sent to an address with no unit. A
 * message to address 0 goes to the port's first unit. Bytes that are not a whole message the unit
 * knows, or that arrive while a loader command is half done, go to the first unit on the port whose
 * loader is one of stm32, pic, srec, fpga (apt units load through 0x001A/0x001C/0x001E messages).
 * What a unit is programmed with is appended to "<unit serial>.flash" in the device file's folder.
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define FT_OK 0
#define FT_INVALID_HANDLE 1
#define FT_DEVICE_NOT_FOUND 2
#define FT_DEVICE_ID 0x0403FAF0u
#define MAX_UNITS 32
#define MAX_PORTS 16
#define MAX_MEMORY 4096

typedef struct
{
    char port[16], serial[16], model[16], loader[8], description[64];
    int address, major, minor, revision, hardware, channels;
} Unit;

typedef struct
{
    char serial[16];
    Unit units[MAX_UNITS];
    int unitCount;
    unsigned char *rx;
    size_t rxLength;
    /* loader state */
    unsigned char command[600];
    size_t commandLength;
    int state, expect;
    unsigned long address;
    /* apt memory: word address and the 16 bytes held there */
    unsigned short memoryAddress[MAX_MEMORY];
    unsigned char memory[MAX_MEMORY][16];
    int memoryCount;
} Port;

static Unit units[MAX_UNITS];
static int unitCount;
static char ports[MAX_PORTS][16];
static int portCount;
static Port *open[MAX_PORTS];
static pthread_mutex_t listLock = PTHREAD_MUTEX_INITIALIZER;

static void ReadDeviceFile(void)
{
    const char *path = getenv("FTD2XX_STUB_DEVICES");
    char line[256];
    FILE *file;
    unitCount = portCount = 0;
    if (path == NULL || (file = fopen(path, "r")) == NULL)
    {
        return;
    }
    while (fgets(line, sizeof line, file) != NULL && unitCount < MAX_UNITS)
    {
        Unit *u = &units[unitCount];
        int used = 0, i;
        char *hash = strchr(line, '#');
        if (hash != NULL)
        {
            *hash = 0;
        }
        if (sscanf(line, "%15s %i %15s %15s %d.%d.%d %d %d %7s %n", u->port, &u->address, u->serial, u->model,
                   &u->major, &u->minor, &u->revision, &u->hardware, &u->channels, u->loader, &used) < 10)
        {
            continue;
        }
        snprintf(u->description, sizeof u->description, "%s", line + used);
        u->description[strcspn(u->description, "\r\n")] = 0;
        unitCount++;
        for (i = 0; i < portCount && strcmp(ports[i], u->port) != 0; i++)
        {
        }
        if (i == portCount && portCount < MAX_PORTS)
        {
            strcpy(ports[portCount++], u->port);
        }
    }
    fclose(file);
}

static const Unit *FirstUnitOfPort(const char *port)
{
    for (int i = 0; i < unitCount; i++)
    {
        if (strcmp(units[i].port, port) == 0)
        {
            return &units[i];
        }
    }
    return NULL;
}

static void Reply(Port *p, const unsigned char *bytes, size_t count)
{
    p->rx = realloc(p->rx, p->rxLength + count);
    memcpy(p->rx + p->rxLength, bytes, count);
    p->rxLength += count;
}

/* Appends to "<unit serial>.flash" beside the device file: the bytes given, or else the text of format. */
static void Record(const Unit *u, const unsigned char *bytes, size_t count, const char *format, ...)
{
    const char *path = getenv("FTD2XX_STUB_DEVICES");
    const char *slash = path ? strrchr(path, '/') : NULL;
    char name[512];
    FILE *file;
    va_list args;
    snprintf(name, sizeof name, "%.*s%s.flash", slash ? (int)(slash - path + 1) : 0, path ? path : "", u->serial);
    if ((file = fopen(name, "ab")) == NULL)
    {
        return;
    }
    if (bytes != NULL)
    {
        fwrite(bytes, 1, count, file);
    }
    else
    {
        va_start(args, format);
        vfprintf(file, format, args);
        va_end(args);
    }
    fclose(file);
}

static void RecordBlock(const Unit *u, unsigned long address, int addressDigits, const unsigned char *data, size_t count)
{
    char text[1300];
    size_t i;
    for (i = 0; i < count && i < 640; i++)
    {
        sprintf(text + i * 2, "%02X", data[i]);
    }
    text[i * 2] = 0;
    Record(u, NULL, 0, "%0*lX %s\n", addressDigits, address, text);
}

/* ---- APT messages ---- */

static Unit *UnitAt(Port *p, int address)
{
    for (int i = 0; i < p->unitCount; i++)
    {
        if (p->units[i].address == address || (address == 0 && i == 0))
        {
            return &p->units[i];
        }
    }
    return NULL;
}

static void Header(unsigned char *h, int id, int p1, int p2, int destination, int source)
{
    h[0] = id & 0xFF;
    h[1] = id >> 8;
    h[2] = p1;
    h[3] = p2;
    h[4] = destination;
    h[5] = source;
}

static void MemoryAdvertisement(Port *p, const Unit *u, unsigned short wordAddress)
{
    unsigned char r[24];
    int i;
    Header(r, 0x001D, 18, 0, 0x80 | 0x00, u->address);
    r[6] = wordAddress & 0xFF;
    r[7] = wordAddress >> 8;
    memset(r + 8, 0xFF, 16);
    for (i = 0; i < p->memoryCount; i++)
    {
        if (p->memoryAddress[i] == wordAddress)
        {
            memcpy(r + 8, p->memory[i], 16);
        }
    }
    Reply(p, r, sizeof r);
}

/* Handles one whole message; returns 0 when the bytes are not one the units know. */
static size_t Message(Port *p, const unsigned char *b, size_t n)
{
    int id, destination, extra;
    Unit *u;
    if (n < 6)
    {
        return 0;
    }
    id = b[0] | (b[1] << 8);
    destination = b[4] & 0x7F;
    extra = (b[4] & 0x80) ? (b[2] | (b[3] << 8)) : 0;
    switch (id)
    {
    case 0x0005: case 0x0014: case 0x0017: case 0x0018: case 0x001A: case 0x001C: case 0x001E: case 0x0060:
        break;
    default:
        return 0;
    }
    if ((size_t)(6 + extra) > n)
    {
        return 0;
    }
    if ((u = UnitAt(p, destination)) == NULL)
    {
        return 6 + extra;
    }
    if (id == 0x0005)
    {
        unsigned char r[6 + 84];
        int32_t serial = atoi(u->serial);
        memset(r, 0, sizeof r);
        Header(r, 0x0006, 84, 0, 0x80 | b[5], u->address);
        memcpy(r + 6, &serial, 4);
        strncpy((char *)r + 6 + 4, u->model, 8);
        r[6 + 12] = 0x10;
        r[6 + 14] = u->revision;
        r[6 + 15] = u->minor;
        r[6 + 16] = u->major & 0xFF;
        r[6 + 17] = u->major >> 8;
        strncpy((char *)r + 6 + 18, u->description, 48);
        r[6 + 78] = u->hardware & 0xFF;
        r[6 + 82] = u->channels & 0xFF;
        Reply(p, r, sizeof r);
    }
    else if (id == 0x0060)
    {
        unsigned char r[6];
        Header(r, 0x0061, b[2], UnitAt(p, 0x21 + b[2]) != NULL ? 1 : 2, b[5], u->address);
        Reply(p, r, sizeof r);
    }
    else if (id == 0x001A)
    {
        unsigned char r[6];
        Header(r, 0x001B, 1, 0, b[5], u->address);
        Reply(p, r, sizeof r);
    }
    else if (id == 0x001C)
    {
        MemoryAdvertisement(p, u, b[2] | (b[3] << 8));
    }
    else if (id == 0x001E && extra >= 2)
    {
        unsigned short wordAddress = b[6] | (b[7] << 8);
        int i, count = extra - 2 > 16 ? 16 : extra - 2;
        for (i = 0; i < p->memoryCount && p->memoryAddress[i] != wordAddress; i++)
        {
        }
        if (i == p->memoryCount && p->memoryCount < MAX_MEMORY)
        {
            p->memoryAddress[p->memoryCount++] = wordAddress;
            memset(p->memory[i], 0xFF, 16);
        }
        if (i < MAX_MEMORY)
        {
            memcpy(p->memory[i], b + 8, count);
        }
        RecordBlock(u, wordAddress, 4, b + 8, count);
        MemoryAdvertisement(p, u, wordAddress);
    }
    return 6 + extra;
}

/* ---- loaders ---- */

enum
{
    Idle, Stm32Address, Stm32Data, Stm32Erase, Stm32GoAddress, PicFrame, PicEscape, FpgaImage
};

static const unsigned char Ack = 0x79, Nack = 0x1F;

static unsigned char Xor(const unsigned char *b, size_t n)
{
    unsigned char x = 0;
    while (n-- > 0)
    {
        x ^= *b++;
    }
    return x;
}

static void Stm32Byte(Port *p, const Unit *u, unsigned char c)
{
    static const unsigned char commands[] = { 0x00, 0x01, 0x02, 0x11, 0x21, 0x31, 0x44, 0x63, 0x73, 0x82, 0x92 };
    unsigned char *b = p->command;
    b[p->commandLength++] = c;
    switch (p->state)
    {
    case Idle:
        if (p->commandLength == 1 && c == 0x7F)
        {
            Reply(p, &Ack, 1);
            p->commandLength = 0;
        }
        else if (p->commandLength == 2)
        {
            p->commandLength = 0;
            if ((b[0] ^ b[1]) != 0xFF)
            {
                Reply(p, &Nack, 1);
                break;
            }
            Reply(p, &Ack, 1);
            if (b[0] == 0x00)
            {
                unsigned char count = sizeof commands, version = 0x31;
                Reply(p, &count, 1);
                Reply(p, &version, 1);
                Reply(p, commands, sizeof commands);
                Reply(p, &Ack, 1);
            }
            else if (b[0] == 0x31 || b[0] == 0x21)
            {
                p->state = b[0] == 0x31 ? Stm32Address : Stm32GoAddress;
            }
            else if (b[0] == 0x44)
            {
                p->state = Stm32Erase;
            }
        }
        break;
    case Stm32Address:
    case Stm32GoAddress:
        if (p->commandLength == 5)
        {
            int ok = Xor(b, 4) == b[4];
            Reply(p, ok ? &Ack : &Nack, 1);
            p->address = ((unsigned long)b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
            p->state = ok && p->state == Stm32Address ? Stm32Data : Idle;
            p->commandLength = 0;
        }
        break;
    case Stm32Data:
        if (p->commandLength == (size_t)b[0] + 3)
        {
            int ok = Xor(b, p->commandLength - 1) == b[p->commandLength - 1];
            if (ok)
            {
                RecordBlock(u, p->address, 8, b + 1, b[0] + 1);
            }
            Reply(p, ok ? &Ack : &Nack, 1);
            p->state = Idle;
            p->commandLength = 0;
        }
        break;
    case Stm32Erase:
        if (p->commandLength >= 2 && p->commandLength == (size_t)(((b[0] << 8) | b[1]) + 1) * 2 + 3)
        {
            Reply(p, Xor(b, p->commandLength - 1) == b[p->commandLength - 1] ? &Ack : &Nack, 1);
            p->state = Idle;
            p->commandLength = 0;
        }
        break;
    }
}

static void PicCommand(Port *p, const Unit *u)
{
    unsigned char *b = p->command;
    size_t n = p->commandLength;
    unsigned char sum = 0, reply[5];
    size_t i;
    for (i = 0; i < n; i++)
    {
        sum += b[i];
    }
    if (n < 2 || sum != 0)
    {
        return;
    }
    if (b[0] == 0x02 && n >= 6)
    {
        RecordBlock(u, b[2] | (b[3] << 8) | ((unsigned long)b[4] << 16), 6, b + 5, n - 6);
    }
    if (b[0] == 0x02 || b[0] == 0x03 || b[0] == 0x08)
    {
        reply[0] = reply[1] = 0x55;
        reply[2] = b[0];
        reply[3] = (unsigned char)(0x100 - b[0]);
        reply[4] = 0x04;
        Reply(p, reply, sizeof reply);
    }
}

static void PicByte(Port *p, const Unit *u, unsigned char c)
{
    switch (p->state)
    {
    case Idle:
        p->expect = c == 0x55 ? p->expect + 1 : 0;
        if (p->expect == 2)
        {
            p->state = PicFrame;
            p->commandLength = 0;
        }
        break;
    case PicEscape:
        p->state = PicFrame;
        p->command[p->commandLength++] = c;
        break;
    case PicFrame:
        if (c == 0x05)
        {
            p->state = PicEscape;
        }
        else if (c == 0x04)
        {
            PicCommand(p, u);
            p->state = Idle;
            p->expect = 0;
            p->commandLength = 0;
        }
        else if (p->commandLength < sizeof p->command)
        {
            p->command[p->commandLength++] = c;
        }
        break;
    }
}

static void Loader(Port *p, const unsigned char *b, size_t n)
{
    const Unit *u = NULL;
    for (int i = 0; i < p->unitCount && u == NULL; i++)
    {
        if (strstr("stm32 pic srec fpga", p->units[i].loader) != NULL)
        {
            u = &p->units[i];
        }
    }
    if (u == NULL)
    {
        return;
    }
    if (strcmp(u->loader, "srec") == 0)
    {
        Record(u, b, n, NULL);
    }
    else if (strcmp(u->loader, "fpga") == 0)
    {
        int command = n == 2 && b[1] == '\n' ? b[0] : 0;
        if (p->state == FpgaImage)
        {
            if (command == 'c')
            {
                p->state = Idle;
            }
            else
            {
                Record(u, b, n, NULL);
            }
        }
        else if (command == 'c')
        {
            unsigned char version[27];
            memset(version, ' ', sizeof version);
            memcpy(version, u->model, strlen(u->model) < 27 ? strlen(u->model) : 27);
            Reply(p, version, sizeof version);
        }
        else if (command == 'p')
        {
            p->state = FpgaImage;
        }
    }
    else
    {
        for (size_t i = 0; i < n; i++)
        {
            if (strcmp(u->loader, "stm32") == 0)
            {
                Stm32Byte(p, u, b[i]);
            }
            else
            {
                PicByte(p, u, b[i]);
            }
        }
    }
}

static int LoaderBusy(const Port *p)
{
    return p->state != Idle || p->commandLength > 0 || p->expect > 0;
}

/* ---- D2XX entry points ---- */

static Port *Handle(void *handle)
{
    for (int i = 0; i < MAX_PORTS; i++)
    {
        if (open[i] != NULL && open[i] == handle)
        {
            return open[i];
        }
    }
    return NULL;
}

static int IsOpen(const char *serial)
{
    for (int i = 0; i < MAX_PORTS; i++)
    {
        if (open[i] != NULL && strcmp(open[i]->serial, serial) == 0)
        {
            return 1;
        }
    }
    return 0;
}

unsigned int FT_CreateDeviceInfoList(unsigned int *numberOfDevices)
{
    pthread_mutex_lock(&listLock);
    ReadDeviceFile();
    *numberOfDevices = portCount;
    pthread_mutex_unlock(&listLock);
    return FT_OK;
}

unsigned int FT_GetDeviceInfoDetail(unsigned int index, unsigned int *flags, unsigned int *type, unsigned int *id,
                                    unsigned int *locationId, char *serialNumber, char *description, void **handle)
{
    const Unit *u;
    pthread_mutex_lock(&listLock);
    if ((int)index >= portCount)
    {
        pthread_mutex_unlock(&listLock);
        return FT_DEVICE_NOT_FOUND;
    }
    u = FirstUnitOfPort(ports[index]);
    *flags = IsOpen(ports[index]) ? 1 : 0;
    *type = 5;
    *id = FT_DEVICE_ID;
    *locationId = index + 1;
    snprintf(serialNumber, 16, "%s", ports[index]);
    snprintf(description, 64, "%s", u->description);
    *handle = NULL;
    pthread_mutex_unlock(&listLock);
    return FT_OK;
}

unsigned int FT_OpenEx(const char *serialNumber, unsigned int flags, void **handle)
{
    Port *p;
    int slot;
    (void)flags;
    pthread_mutex_lock(&listLock);
    ReadDeviceFile();
    for (slot = 0; slot < MAX_PORTS && open[slot] != NULL; slot++)
    {
    }
    if (slot == MAX_PORTS || FirstUnitOfPort(serialNumber) == NULL || IsOpen(serialNumber))
    {
        pthread_mutex_unlock(&listLock);
        return FT_DEVICE_NOT_FOUND;
    }
    p = calloc(1, sizeof *p);
    snprintf(p->serial, sizeof p->serial, "%s", serialNumber);
    for (int i = 0; i < unitCount; i++)
    {
        if (strcmp(units[i].port, serialNumber) == 0)
        {
            p->units[p->unitCount++] = units[i];
        }
    }
    open[slot] = p;
    *handle = p;
    pthread_mutex_unlock(&listLock);
    return FT_OK;
}

unsigned int FT_Close(void *handle)
{
    for (int i = 0; i < MAX_PORTS; i++)
    {
        if (open[i] != NULL && open[i] == handle)
        {
            free(open[i]->rx);
            free(open[i]);
            open[i] = NULL;
            return FT_OK;
        }
    }
    return FT_INVALID_HANDLE;
}

unsigned int FT_Purge(void *handle, unsigned int mask)
{
    Port *p = Handle(handle);
    if (p == NULL)
    {
        return FT_INVALID_HANDLE;
    }
    if (mask & 1)
    {
        p->rxLength = 0;
    }
    return FT_OK;
}

unsigned int FT_Read(void *handle, unsigned char *buffer, unsigned int bytesToRead, unsigned int *bytesReturned)
{
    Port *p = Handle(handle);
    size_t count;
    if (p == NULL)
    {
        return FT_INVALID_HANDLE;
    }
    count = bytesToRead < p->rxLength ? bytesToRead : p->rxLength;
    memcpy(buffer, p->rx, count);
    memmove(p->rx, p->rx + count, p->rxLength - count);
    p->rxLength -= count;
    *bytesReturned = (unsigned int)count;
    return FT_OK;
}

unsigned int FT_Write(void *handle, const unsigned char *buffer, unsigned int bytesToWrite, unsigned int *bytesWritten)
{
    Port *p = Handle(handle);
    size_t done = 0, used;
    if (p == NULL)
    {
        return FT_INVALID_HANDLE;
    }
    while (done < bytesToWrite)
    {
        if (!LoaderBusy(p) && (used = Message(p, buffer + done, bytesToWrite - done)) > 0)
        {
            done += used;
            continue;
        }
        Loader(p, buffer + done, bytesToWrite - done);
        break;
    }
    *bytesWritten = bytesToWrite;
    return FT_OK;
}

unsigned int FT_GetQueueStatus(void *handle, unsigned int *bytesInRxQueue)
{
    Port *p = Handle(handle);
    if (p == NULL)
    {
        return FT_INVALID_HANDLE;
    }
    *bytesInRxQueue = (unsigned int)p->rxLength;
    return FT_OK;
}

static unsigned int Accept(void *handle)
{
    return Handle(handle) != NULL ? FT_OK : FT_INVALID_HANDLE;
}

unsigned int FT_SetBaudRate(void *handle, unsigned int baudRate) { (void)baudRate; return Accept(handle); }
unsigned int FT_SetDataCharacteristics(void *handle, unsigned char wordLength, unsigned char stopBits, unsigned char parity) { (void)wordLength; (void)stopBits; (void)parity; return Accept(handle); }
unsigned int FT_SetFlowControl(void *handle, unsigned short flowControl, unsigned char xon, unsigned char xoff) { (void)flowControl; (void)xon; (void)xoff; return Accept(handle); }
unsigned int FT_SetRts(void *handle) { return Accept(handle); }
unsigned int FT_ResetDevice(void *handle) { return Accept(handle); }
unsigned int FT_SetTimeouts(void *handle, unsigned int readTimeOut, unsigned int writeTimeOut) { (void)readTimeOut; (void)writeTimeOut; return Accept(handle); }
unsigned int FT_SetBitMode(void *handle, unsigned char mask, unsigned char mode) { (void)mask; (void)mode; return Accept(handle); }
