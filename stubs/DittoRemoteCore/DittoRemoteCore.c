/*
 * Stand-in for the native Ditto core (DittoRemoteCore), the maker's own library, which can't be had.
 * It stands for the Ditto API server and the room's receivers: the "API server" setting is the path of a
 * plain text rooms file on this machine (see rooms.txt beside this file), and the receivers and the devices
 * mirroring to them are read from it.  It offers only what DittoDirectorNative calls: the SQ objects
 * (strings, numbers, arrays, dictionaries, lists), the log, and the remote client with its callbacks,
 * which a worker thread delivers a moment after the call, as the network would.
 *
 * Rooms file, one entry a line, fields split by '|', receivers under their room, devices under their receiver:
 *   room|<code>|<name>|<None, OnScreenCode, OneTimeCode or Password>|<password or code>|<moderator active: yes/no>
 *   receiver|<name>|<reachable: yes/no>
 *   device|<client index>|<name>|<IP address>|<ConnectAndShow, ConnectAndHide or Prompt>
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <syslog.h>
#include <unistd.h>

#define NETWORK_LATENCY_US 20000

/* ---- SQ objects ---- */

typedef enum { OT_STRING, OT_NUMBER, OT_ARRAY, OT_DICTIONARY, OT_REMOTE_DEVICE } SQObjectType;

typedef struct SQObject {
    SQObjectType type;
    int refCount;
    void (*destroy)(struct SQObject *obj);
} SQObject;

typedef struct { SQObject base; char *chars; uint32_t length; } SQString;
typedef struct { SQObject base; int32_t value; } SQNumber;
typedef struct { SQObject base; void **items; uint32_t count; } SQArray;
typedef struct { SQObject base; SQArray *keys; SQArray *values; } SQDictionary;
typedef struct SQList { void *element; struct SQList *next; } SQList;

static pthread_mutex_t retainLock = PTHREAD_MUTEX_INITIALIZER;

static void *SQObjectCreate(size_t size, SQObjectType type, void (*destroy)(SQObject *))
{
    SQObject *obj = calloc(1, size);
    obj->type = type;
    obj->refCount = 1;
    obj->destroy = destroy;
    return obj;
}

void *SQObjectRetain(void *obj)
{
    if (obj != NULL) {
        pthread_mutex_lock(&retainLock);
        ((SQObject *)obj)->refCount++;
        pthread_mutex_unlock(&retainLock);
    }
    return obj;
}

void SQObjectRelease(void *obj)
{
    if (obj == NULL)
        return;
    pthread_mutex_lock(&retainLock);
    int left = --((SQObject *)obj)->refCount;
    pthread_mutex_unlock(&retainLock);
    if (left == 0) {
        if (((SQObject *)obj)->destroy != NULL)
            ((SQObject *)obj)->destroy(obj);
        free(obj);
    }
}

SQObjectType SQObjectGetType(void *obj)
{
    return ((SQObject *)obj)->type;
}

static void SQStringDestroy(SQObject *obj)
{
    free(((SQString *)obj)->chars);
}

SQString *SQStringWithCString(const char *cString, uint32_t length)
{
    SQString *str = SQObjectCreate(sizeof(SQString), OT_STRING, SQStringDestroy);
    str->chars = calloc(length + 1, 1);
    if (cString != NULL)
        memcpy(str->chars, cString, length);
    str->length = length;
    return str;
}

const char *SQStringCString(SQString *str)
{
    return str->chars;
}

uint32_t SQStringGetLength(SQString *str)
{
    return str->length;
}

static SQNumber *SQNumberWithSInt32(int32_t value)
{
    SQNumber *number = SQObjectCreate(sizeof(SQNumber), OT_NUMBER, NULL);
    number->value = value;
    return number;
}

int32_t SQNumberSInt32Value(SQNumber *number)
{
    return number->value;
}

static void SQArrayDestroy(SQObject *obj)
{
    SQArray *array = (SQArray *)obj;
    for (uint32_t i = 0; i < array->count; i++)
        SQObjectRelease(array->items[i]);
    free(array->items);
}

static SQArray *SQArrayCreate(void)
{
    return SQObjectCreate(sizeof(SQArray), OT_ARRAY, SQArrayDestroy);
}

/* Takes over the caller's reference. */
static void SQArrayAdd(SQArray *array, void *obj)
{
    array->items = realloc(array->items, (array->count + 1) * sizeof(void *));
    array->items[array->count++] = obj;
}

static void SQArrayRemoveAtIndex(SQArray *array, uint32_t index)
{
    SQObjectRelease(array->items[index]);
    memmove(&array->items[index], &array->items[index + 1], (array->count - index - 1) * sizeof(void *));
    array->count--;
}

uint32_t SQArrayCount(SQArray *array)
{
    return array->count;
}

void *SQArrayObjectAtIndex(SQArray *array, uint32_t index)
{
    return index < array->count ? array->items[index] : NULL;
}

static void SQDictionaryDestroy(SQObject *obj)
{
    SQObjectRelease(((SQDictionary *)obj)->keys);
    SQObjectRelease(((SQDictionary *)obj)->values);
}

static SQDictionary *SQDictionaryCreate(void)
{
    SQDictionary *dictionary = SQObjectCreate(sizeof(SQDictionary), OT_DICTIONARY, SQDictionaryDestroy);
    dictionary->keys = SQArrayCreate();
    dictionary->values = SQArrayCreate();
    return dictionary;
}

/* Takes over the caller's reference to value. */
static void SQDictionarySetObjectForCKey(SQDictionary *dictionary, const char *key, void *value)
{
    SQArrayAdd(dictionary->keys, SQStringWithCString(key, (uint32_t)strlen(key)));
    SQArrayAdd(dictionary->values, value);
}

void *SQDictionaryObjectForCKey(SQDictionary *dictionary, const char *key)
{
    for (uint32_t i = 0; i < dictionary->keys->count; i++) {
        if (strcmp(((SQString *)dictionary->keys->items[i])->chars, key) == 0)
            return dictionary->values->items[i];
    }
    return NULL;
}

/* Appends newElement (num_bytes_to_copy 0: the pointer itself; else a copy of that many bytes); returns the head. */
SQList *SQListAppend(SQList *list, void *newElement, size_t num_bytes_to_copy)
{
    SQList *node = calloc(1, sizeof(SQList));
    node->element = newElement;
    if (num_bytes_to_copy > 0) {
        node->element = malloc(num_bytes_to_copy);
        memcpy(node->element, newElement, num_bytes_to_copy);
    }
    if (list == NULL)
        return node;
    SQList *last = list;
    while (last->next != NULL)
        last = last->next;
    last->next = node;
    return list;
}

/* Removes the first node holding elementToRemove; returns the head. */
SQList *SQListRemove(SQList *list, void *elementToRemove)
{
    for (SQList **link = &list; *link != NULL; link = &(*link)->next) {
        if ((*link)->element == elementToRemove) {
            SQList *node = *link;
            *link = node->next;
            free(node);
            break;
        }
    }
    return list;
}

/* ---- Log ---- */

typedef enum { SQLogLevelE, SQLogLevelW, SQLogLevelI, SQLogLevelD, SQLogLevelV } SQLogLevel;

static SQLogLevel logLevel = SQLogLevelI;
static bool logStarted, logToConsole, logToSystem;

void SQLogStart(SQLogLevel level)
{
    logLevel = level;
    logStarted = true;
}

void SQLogUpdateLevel(SQLogLevel level)
{
    logLevel = level;
}

void SQLogEnableConsoleOutput(void)
{
    logToConsole = true;
}

void SQLogEnableSystemOutput(void)
{
    openlog("DittoRemoteCore", LOG_PID, LOG_USER);
    logToSystem = true;
}

void SQLogMessage(SQLogLevel level, const char *tag, const char *message)
{
    static const char letters[] = "EWIDV";
    static const int priorities[] = { LOG_ERR, LOG_WARNING, LOG_INFO, LOG_DEBUG, LOG_DEBUG };
    if (!logStarted || level > logLevel)
        return;
    if (logToConsole)
        fprintf(stderr, "%c/%s: %s\n", letters[level], tag, message);
    if (logToSystem)
        syslog(priorities[level], "%s: %s", tag, message);
}

static void logf_(SQLogLevel level, const char *format, ...)
{
    char message[512];
    va_list args;
    va_start(args, format);
    vsnprintf(message, sizeof(message), format, args);
    va_end(args);
    SQLogMessage(level, "DittoRemoteCore", message);
}

/* ---- Remote client ---- */

typedef enum { DTConfigSearchStatusStarted, DTConfigSearchStatusFailed, DTConfigSearchStatusSucceeded } DTConfigSearchStatus;
typedef enum { DTRemoteSecurityTypeNone, DTRemoteSecurityTypeOnScreenCode, DTRemoteSecurityTypeOneTimeCode, DTRemoteSecurityTypePassword } DTRemoteSecurityType;
typedef enum { ConnectAndShow, ConnectAndHide, Prompt } DTConnectionStartupVisibility;

typedef struct DTRemoteDevice {
    SQObject base;
    SQString *name;
    bool reachable;
    bool connected;
    SQArray *connections; /* of SQDictionary: clientIndex, name, ipAddress, startupVisibility */
} DTRemoteDevice;

typedef struct DTRemoteClient DTRemoteClient;

typedef struct DTRemoteClientCallbacks {
    void (*configSearchStatus)(DTRemoteClient *client, DTConfigSearchStatus status, void *context);
    void (*deviceWantsAuth)(DTRemoteClient *client, DTRemoteDevice *device, void *context);
    void (*deviceConnected)(DTRemoteClient *client, DTRemoteDevice *device, void *context);
    void (*deviceDisconnected)(DTRemoteClient *client, DTRemoteDevice *device, int error, void *context);
    void (*deviceListUpdated)(DTRemoteClient *client, void *context);
    void (*moderatorAlreadyExists)(DTRemoteClient *client, void *context);
    void (*moderatorControlsDisabled)(DTRemoteClient *client, void *context);
    void (*moderatorSecurityChanged)(DTRemoteClient *client, void *context);
} DTRemoteClientCallbacks;

typedef enum {
    EventConfigSearchStatus, EventDeviceWantsAuth, EventDeviceConnected, EventDeviceDisconnected,
    EventDeviceListUpdated, EventModeratorAlreadyExists, EventModeratorControlsDisabled, EventModeratorSecurityChanged
} EventType;

typedef struct Event {
    EventType type;
    DTConfigSearchStatus status;
    DTRemoteDevice *device;
    int error;
    struct Event *next;
} Event;

typedef struct Room {
    SQString *code;
    SQString *name;
    DTRemoteSecurityType securityType;
    char secret[128];
    bool moderatorActive;
    SQList *receivers; /* of DTRemoteDevice, one reference each */
} Room;

struct DTRemoteClient {
    char roomsFile[1024];
    char clientName[256];
    pthread_mutex_t lock;
    pthread_cond_t eventsWaiting;
    Event *events;
    DTRemoteClientCallbacks callbacks;
    void *context;
    DTConfigSearchStatus configStatus;
    Room room;
    bool enableApproveDeny;
};

#define DEVICE_DISCONNECTED_NOT_REACHABLE 1

static void DTRemoteDeviceDestroy(SQObject *obj)
{
    SQObjectRelease(((DTRemoteDevice *)obj)->name);
    SQObjectRelease(((DTRemoteDevice *)obj)->connections);
}

static void RoomClear(Room *room)
{
    SQObjectRelease(room->code);
    SQObjectRelease(room->name);
    while (room->receivers != NULL) {
        SQObjectRelease(room->receivers->element);
        room->receivers = SQListRemove(room->receivers, room->receivers->element);
    }
    memset(room, 0, sizeof(Room));
}

static char *Trim(char *text)
{
    while (*text == ' ' || *text == '\t')
        text++;
    char *end = text + strlen(text);
    while (end > text && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n'))
        *--end = '\0';
    return text;
}

static int SplitFields(char *line, char **fields, int maxFields)
{
    int count = 0;
    for (char *field = line; field != NULL && count < maxFields; count++) {
        char *separator = strchr(field, '|');
        if (separator != NULL)
            *separator++ = '\0';
        fields[count] = Trim(field);
        field = separator;
    }
    return count;
}

static int ParseName(const char *text, const char *const *names, int count)
{
    for (int i = 0; i < count; i++) {
        if (strcmp(text, names[i]) == 0)
            return i;
    }
    return -1;
}

static SQString *SQStringFromC(const char *text)
{
    return SQStringWithCString(text, (uint32_t)strlen(text));
}

/* Reads the room with this code, its receivers and their devices, from the rooms file; false when it is not there. */
static bool LoadRoom(const char *roomsFile, const char *code, Room *room)
{
    static const char *const securityNames[] = { "None", "OnScreenCode", "OneTimeCode", "Password" };
    static const char *const visibilityNames[] = { "ConnectAndShow", "ConnectAndHide", "Prompt" };
    memset(room, 0, sizeof(Room));
    FILE *file = fopen(roomsFile, "r");
    if (file == NULL) {
        logf_(SQLogLevelE, "Unable to read the rooms file %s", roomsFile);
        return false;
    }

    char line[1024];
    char *fields[6];
    bool inRoom = false;
    DTRemoteDevice *receiver = NULL;
    while (fgets(line, sizeof(line), file) != NULL) {
        int count = SplitFields(line, fields, 6);
        if (count == 6 && strcmp(fields[0], "room") == 0) {
            if (inRoom)
                break;
            int security = ParseName(fields[3], securityNames, 4);
            inRoom = strcmp(fields[1], code) == 0 && security >= 0;
            if (inRoom) {
                room->code = SQStringFromC(fields[1]);
                room->name = SQStringFromC(fields[2]);
                room->securityType = (DTRemoteSecurityType)security;
                snprintf(room->secret, sizeof(room->secret), "%s", fields[4]);
                room->moderatorActive = strcmp(fields[5], "yes") == 0;
            }
        } else if (inRoom && count == 3 && strcmp(fields[0], "receiver") == 0) {
            receiver = SQObjectCreate(sizeof(DTRemoteDevice), OT_REMOTE_DEVICE, DTRemoteDeviceDestroy);
            receiver->name = SQStringFromC(fields[1]);
            receiver->reachable = strcmp(fields[2], "yes") == 0;
            receiver->connections = SQArrayCreate();
            room->receivers = SQListAppend(room->receivers, receiver, 0);
        } else if (inRoom && receiver != NULL && count == 5 && strcmp(fields[0], "device") == 0) {
            int visibility = ParseName(fields[4], visibilityNames, 3);
            SQDictionary *connection = SQDictionaryCreate();
            SQDictionarySetObjectForCKey(connection, "clientIndex", SQNumberWithSInt32(atoi(fields[1])));
            SQDictionarySetObjectForCKey(connection, "name", SQStringFromC(fields[2]));
            SQDictionarySetObjectForCKey(connection, "ipAddress", SQStringFromC(fields[3]));
            SQDictionarySetObjectForCKey(connection, "startupVisibility", SQNumberWithSInt32(visibility < 0 ? Prompt : visibility));
            SQArrayAdd(receiver->connections, connection);
        }
    }
    fclose(file);
    return room->code != NULL;
}

/* Queues a callback for the worker thread; the client lock is held. */
static void QueueEvent(DTRemoteClient *client, EventType type, DTRemoteDevice *device, DTConfigSearchStatus status, int error)
{
    Event *event = calloc(1, sizeof(Event));
    event->type = type;
    event->device = SQObjectRetain(device);
    event->status = status;
    event->error = error;
    Event **last = &client->events;
    while (*last != NULL)
        last = &(*last)->next;
    *last = event;
    pthread_cond_signal(&client->eventsWaiting);
}

static void DeliverEvent(DTRemoteClient *client, Event *event)
{
    DTRemoteClientCallbacks *callbacks = &client->callbacks;
    void *context = client->context;
    switch (event->type) {
    case EventConfigSearchStatus:
        if (callbacks->configSearchStatus) callbacks->configSearchStatus(client, event->status, context);
        break;
    case EventDeviceWantsAuth:
        if (callbacks->deviceWantsAuth) callbacks->deviceWantsAuth(client, event->device, context);
        break;
    case EventDeviceConnected:
        if (callbacks->deviceConnected) callbacks->deviceConnected(client, event->device, context);
        break;
    case EventDeviceDisconnected:
        if (callbacks->deviceDisconnected) callbacks->deviceDisconnected(client, event->device, event->error, context);
        break;
    case EventDeviceListUpdated:
        if (callbacks->deviceListUpdated) callbacks->deviceListUpdated(client, context);
        break;
    case EventModeratorAlreadyExists:
        if (callbacks->moderatorAlreadyExists) callbacks->moderatorAlreadyExists(client, context);
        break;
    case EventModeratorControlsDisabled:
        if (callbacks->moderatorControlsDisabled) callbacks->moderatorControlsDisabled(client, context);
        break;
    case EventModeratorSecurityChanged:
        if (callbacks->moderatorSecurityChanged) callbacks->moderatorSecurityChanged(client, context);
        break;
    }
}

static void *EventThread(void *argument)
{
    DTRemoteClient *client = argument;
    for (;;) {
        pthread_mutex_lock(&client->lock);
        while (client->events == NULL)
            pthread_cond_wait(&client->eventsWaiting, &client->lock);
        pthread_mutex_unlock(&client->lock);

        usleep(NETWORK_LATENCY_US);

        pthread_mutex_lock(&client->lock);
        Event *event = client->events;
        client->events = event->next;
        pthread_mutex_unlock(&client->lock);

        DeliverEvent(client, event);
        SQObjectRelease(event->device);
        free(event);
    }
    return NULL;
}

DTRemoteClient *DTRemoteClientCreate(SQString *apiServer, SQString *clientName)
{
    DTRemoteClient *client = calloc(1, sizeof(DTRemoteClient));
    snprintf(client->roomsFile, sizeof(client->roomsFile), "%s", apiServer != NULL ? apiServer->chars : "");
    snprintf(client->clientName, sizeof(client->clientName), "%s", clientName != NULL ? clientName->chars : "");
    pthread_mutex_init(&client->lock, NULL);
    pthread_cond_init(&client->eventsWaiting, NULL);
    client->configStatus = DTConfigSearchStatusFailed;
    client->enableApproveDeny = true;

    pthread_t thread;
    pthread_create(&thread, NULL, EventThread, client);
    pthread_detach(thread);
    logf_(SQLogLevelI, "Client %s created for the API server %s", client->clientName, client->roomsFile);
    return client;
}

void DTRemoteClientSetCallbackContext(DTRemoteClient *client, void *context)
{
    client->context = context;
}

void DTRemoteClientSetCallbacks(DTRemoteClient *client, const DTRemoteClientCallbacks *callbacks)
{
    client->callbacks = *callbacks;
}

bool DTRemoteClientGetConfigWithRoomCode(DTRemoteClient *client, SQString *roomCode)
{
    if (roomCode == NULL || roomCode->length == 0)
        return false;

    pthread_mutex_lock(&client->lock);
    QueueEvent(client, EventConfigSearchStatus, NULL, DTConfigSearchStatusStarted, 0);
    RoomClear(&client->room);
    bool found = LoadRoom(client->roomsFile, roomCode->chars, &client->room);
    client->configStatus = found ? DTConfigSearchStatusSucceeded : DTConfigSearchStatusFailed;
    QueueEvent(client, EventConfigSearchStatus, NULL, client->configStatus, 0);
    pthread_mutex_unlock(&client->lock);
    logf_(SQLogLevelI, "Room code %s %s", roomCode->chars, found ? "found" : "not found");
    return true;
}

DTConfigSearchStatus DTRemoteClientGetConfigStatus(DTRemoteClient *client)
{
    return client->configStatus;
}

SQString *DTRemoteClientGetRoomName(DTRemoteClient *client)
{
    return client->room.name;
}

DTRemoteSecurityType DTRemoteClientGetSecurityType(DTRemoteClient *client)
{
    return client->room.securityType;
}

/* Reads the room again, as the receivers answer now, and asks every reachable receiver for the moderator's auth. */
void DTRemoteClientConnectToDevices(DTRemoteClient *client)
{
    pthread_mutex_lock(&client->lock);
    if (client->configStatus != DTConfigSearchStatusSucceeded) {
        pthread_mutex_unlock(&client->lock);
        return;
    }

    Room current;
    if (!LoadRoom(client->roomsFile, client->room.code->chars, &current)) {
        QueueEvent(client, EventDeviceDisconnected, NULL, 0, DEVICE_DISCONNECTED_NOT_REACHABLE);
    } else if (current.securityType == DTRemoteSecurityTypeNone) {
        QueueEvent(client, EventModeratorControlsDisabled, NULL, 0, 0);
    } else if (current.moderatorActive) {
        QueueEvent(client, EventModeratorAlreadyExists, NULL, 0, 0);
    } else if (current.securityType != client->room.securityType) {
        QueueEvent(client, EventModeratorSecurityChanged, NULL, 0, 0);
    } else {
        RoomClear(&client->room);
        client->room = current;
        memset(&current, 0, sizeof(Room)); /* handed over to the client */
        int reachable = 0;
        for (SQList *item = client->room.receivers; item != NULL; item = item->next) {
            DTRemoteDevice *receiver = item->element;
            if (receiver->reachable) {
                QueueEvent(client, EventDeviceWantsAuth, receiver, 0, 0);
                reachable++;
            }
        }
        if (reachable == 0)
            QueueEvent(client, EventDeviceDisconnected, client->room.receivers ? client->room.receivers->element : NULL, 0, DEVICE_DISCONNECTED_NOT_REACHABLE);
    }
    RoomClear(&current);
    pthread_mutex_unlock(&client->lock);
}

void DTRemoteClientSendRoomPassword(DTRemoteClient *client, SQString *password)
{
    pthread_mutex_lock(&client->lock);
    bool right = password != NULL && strcmp(password->chars, client->room.secret) == 0;
    for (SQList *item = client->room.receivers; item != NULL; item = item->next) {
        DTRemoteDevice *receiver = item->element;
        if (!receiver->reachable)
            continue;
        receiver->connected = right;
        QueueEvent(client, right ? EventDeviceConnected : EventDeviceWantsAuth, receiver, 0, 0);
    }
    pthread_mutex_unlock(&client->lock);
    logf_(SQLogLevelI, "Moderator %s", right ? "authenticated" : "refused");
}

/* The app asked for it: nothing is reported. */
void DTRemoteClientDisconnectFromDevices(DTRemoteClient *client)
{
    pthread_mutex_lock(&client->lock);
    for (SQList *item = client->room.receivers; item != NULL; item = item->next)
        ((DTRemoteDevice *)item->element)->connected = false;
    pthread_mutex_unlock(&client->lock);
}

bool DTRemoteClientIsAnyReceiverConnected(DTRemoteClient *client)
{
    bool any = false;
    pthread_mutex_lock(&client->lock);
    for (SQList *item = client->room.receivers; item != NULL; item = item->next)
        any = any || ((DTRemoteDevice *)item->element)->connected;
    pthread_mutex_unlock(&client->lock);
    return any;
}

/* The room's receivers; the list belongs to the client. */
SQList *DTRemoteClientGetDevices(DTRemoteClient *client)
{
    return client->room.receivers;
}

bool DTRemoteClientGetEnableApproveDeny(DTRemoteClient *client)
{
    return client->enableApproveDeny;
}

static void SetStartupVisibility(SQDictionary *connection, DTConnectionStartupVisibility visibility)
{
    ((SQNumber *)SQDictionaryObjectForCKey(connection, "startupVisibility"))->value = visibility;
}

/* Turned off, every device waiting for approval is let in. */
void DTRemoteClientSetEnableApproveDeny(DTRemoteClient *client, bool enable)
{
    pthread_mutex_lock(&client->lock);
    client->enableApproveDeny = enable;
    if (!enable) {
        for (SQList *item = client->room.receivers; item != NULL; item = item->next) {
            SQArray *connections = ((DTRemoteDevice *)item->element)->connections;
            for (uint32_t i = 0; i < connections->count; i++) {
                if (SQNumberSInt32Value(SQDictionaryObjectForCKey(connections->items[i], "startupVisibility")) == Prompt)
                    SetStartupVisibility(connections->items[i], ConnectAndShow);
            }
        }
    }
    QueueEvent(client, EventDeviceListUpdated, NULL, 0, 0);
    pthread_mutex_unlock(&client->lock);
}

static int FindConnection(DTRemoteDevice *device, int clientIndex)
{
    for (uint32_t i = 0; i < device->connections->count; i++) {
        if (SQNumberSInt32Value(SQDictionaryObjectForCKey(device->connections->items[i], "clientIndex")) == clientIndex)
            return (int)i;
    }
    return -1;
}

/* Approve lets a device waiting for approval show; deny turns it away. */
void DTRemoteClientApproveDenyReceiverConnection(DTRemoteClient *client, DTRemoteDevice *device, int clientIndex, bool isApprove)
{
    pthread_mutex_lock(&client->lock);
    int index = FindConnection(device, clientIndex);
    if (index >= 0) {
        if (isApprove)
            SetStartupVisibility(device->connections->items[index], ConnectAndShow);
        else
            SQArrayRemoveAtIndex(device->connections, (uint32_t)index);
        QueueEvent(client, EventDeviceListUpdated, NULL, 0, 0);
    }
    pthread_mutex_unlock(&client->lock);
}

/* Drops a device that mirrors to the receiver. */
void DTRemoteClientDisconnectReceiverConnection(DTRemoteClient *client, DTRemoteDevice *device, int clientIndex)
{
    pthread_mutex_lock(&client->lock);
    int index = FindConnection(device, clientIndex);
    if (index >= 0) {
        SQArrayRemoveAtIndex(device->connections, (uint32_t)index);
        QueueEvent(client, EventDeviceListUpdated, NULL, 0, 0);
    }
    pthread_mutex_unlock(&client->lock);
}

SQString *DTRemoteDeviceGetName(DTRemoteDevice *device)
{
    return device->name;
}

bool DTRemoteDeviceGetIsConnected(DTRemoteDevice *device)
{
    return device->connected;
}

/* The devices mirroring to a connected receiver (none while it is not connected); the caller releases the array. */
SQArray *DTRemoteDeviceGetConnections(DTRemoteDevice *device)
{
    SQArray *connections = SQArrayCreate();
    if (device->connected) {
        for (uint32_t i = 0; i < device->connections->count; i++)
            SQArrayAdd(connections, SQObjectRetain(device->connections->items[i]));
    }
    return connections;
}
