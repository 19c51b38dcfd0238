/* Stand-in for SFM_SDK.dll, the fingerprint sensor library that 010 Z84SDK.SFM_SDK declares (its public UF_* calls).
 * UF_InitSocket opens a TCP connection to the sensor's IP and port (the sensor simulator, or anything that
 * accepts there) and keeps it until UF_CloseSocket; the sensor at that address keeps its users, their 384-byte
 * templates and admin levels, and its system parameters in memory for the run. Return codes are UF_RET_CODE. */
#include <stdint.h>
#include <string.h>
#include <stdio.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <sys/socket.h>

#define TEMPLATE_SIZE 384
#define MAX_TEMPLATES 500
#define MAX_USERS 100
#define MAX_USER_TEMPLATES 20
#define MAX_SENSORS 8

#define OK 0
#define ERR_NOT_FOUND (-102)
#define ERR_MEM_FULL (-106)
#define ERR_EXIST_ID (-107)
#define ERR_FINGER_LIMIT (-108)
#define ERR_UNSUPPORTED (-109)
#define ERR_INVALID_ID (-110)
#define ERR_INVALID_PARAMETER (-201)
#define ERR_CANNOT_OPEN_SOCKET (-302)
#define ERR_CANNOT_CONNECT_SOCKET (-303)

typedef struct
{
    uint32_t userID;
    uint8_t numOfTemplate;
    uint8_t adminLevel;
    uint8_t reserved[2];
} UFUserInfo;

typedef struct
{
    uint32_t id;
    uint8_t admin;
    int count;
    uint8_t templates[MAX_USER_TEMPLATES][TEMPLATE_SIZE];
} User;

typedef struct
{
    char address[80];
    uint32_t serial;
    int userCount;
    User users[MAX_USERS];
} Sensor;

static Sensor sensors[MAX_SENSORS];
static int sensorCount;
static Sensor *current;
static int sensorLink = -1;
static uint32_t scans;

static int templateTotal(void)
{
    int n = 0;
    for (int i = 0; i < current->userCount; i++)
        n += current->users[i].count;
    return n;
}

static User *findUser(uint32_t id)
{
    for (int i = 0; i < current->userCount; i++)
        if (current->users[i].id == id)
            return &current->users[i];
    return NULL;
}

int UF_InitSocket(const char *ip, int port, int asciiMode)
{
    struct sockaddr_in to;
    char address[80];
    if (sensorLink >= 0)
    {
        close(sensorLink);
        sensorLink = -1;
        current = NULL;
    }
    memset(&to, 0, sizeof to);
    to.sin_family = AF_INET;
    to.sin_port = htons((uint16_t)port);
    if (ip == NULL || inet_pton(AF_INET, ip, &to.sin_addr) != 1)
        return ERR_INVALID_PARAMETER;
    sensorLink = socket(AF_INET, SOCK_STREAM, 0);
    if (sensorLink < 0)
        return ERR_CANNOT_OPEN_SOCKET;
    if (connect(sensorLink, (struct sockaddr *)&to, sizeof to) != 0)
    {
        close(sensorLink);
        sensorLink = -1;
        return ERR_CANNOT_CONNECT_SOCKET;
    }
    snprintf(address, sizeof address, "%s:%d", ip, port);
    for (int i = 0; i < sensorCount; i++)
        if (strcmp(sensors[i].address, address) == 0)
            current = &sensors[i];
    if (current == NULL)
    {
        if (sensorCount == MAX_SENSORS)
            return ERR_MEM_FULL;
        current = &sensors[sensorCount++];
        strcpy(current->address, address);
        current->serial = 35200000 + sensorCount;
    }
    return OK;
}

int UF_CloseSocket(void)
{
    if (sensorLink >= 0)
        close(sensorLink);
    sensorLink = -1;
    current = NULL;
    return OK;
}

int UF_Delete(uint32_t userID)
{
    User *u;
    if (current == NULL)
        return ERR_CANNOT_CONNECT_SOCKET;
    u = findUser(userID);
    if (u == NULL)
        return ERR_NOT_FOUND;
    *u = current->users[--current->userCount];
    return OK;
}

int UF_DeleteAll(void)
{
    if (current == NULL)
        return ERR_CANNOT_CONNECT_SOCKET;
    current->userCount = 0;
    return OK;
}

int UF_GetNumOfTemplate(uint32_t *numOfTemplate)
{
    if (current == NULL)
        return ERR_CANNOT_CONNECT_SOCKET;
    *numOfTemplate = (uint32_t)templateTotal();
    return OK;
}

int UF_GetMaxNumOfTemplate(uint32_t *maxNumOfTemplate)
{
    if (current == NULL)
        return ERR_CANNOT_CONNECT_SOCKET;
    *maxNumOfTemplate = MAX_TEMPLATES;
    return OK;
}

int UF_GetSysParameter(int parameter, uint32_t *value)
{
    if (current == NULL)
        return ERR_CANNOT_CONNECT_SOCKET;
    switch (parameter)
    {
    case 0x64: *value = TEMPLATE_SIZE; return OK;
    case 0x6E: memcpy(value, "A2.1", 4); return OK; /* the version's characters, last one first */
    case 0x6F: *value = current->serial; return OK;
    case 0x73: *value = (uint32_t)templateTotal(); return OK;
    case 0x74: *value = (uint32_t)(MAX_TEMPLATES - templateTotal()); return OK;
    }
    return ERR_UNSUPPORTED;
}

/* Fills one record per user where the caller gives a buffer (it sizes it); the counts always. */
int UF_GetAllUserInfo(UFUserInfo *userInfo, uint32_t *numOfUser, uint32_t *numOfTemplate)
{
    if (current == NULL)
        return ERR_CANNOT_CONNECT_SOCKET;
    for (int i = 0; userInfo != NULL && i < current->userCount; i++)
    {
        memset(&userInfo[i], 0, sizeof userInfo[i]);
        userInfo[i].userID = current->users[i].id;
        userInfo[i].numOfTemplate = (uint8_t)current->users[i].count;
        userInfo[i].adminLevel = current->users[i].admin;
    }
    *numOfUser = (uint32_t)current->userCount;
    *numOfTemplate = (uint32_t)templateTotal();
    return OK;
}

/* A finger placed on the sensor: each scan gives a template of its own. */
int UF_ScanTemplate(uint8_t *templateData, uint32_t *templateSize, uint32_t *imageQuality)
{
    uint32_t x;
    if (current == NULL)
        return ERR_CANNOT_CONNECT_SOCKET;
    x = 2463534242u + ++scans * 2654435761u;
    for (int i = 0; i < TEMPLATE_SIZE; i++)
    {
        x ^= x << 13;
        x ^= x >> 17;
        x ^= x << 5;
        templateData[i] = (uint8_t)x;
    }
    *templateSize = TEMPLATE_SIZE;
    *imageQuality = 60 + x % 40;
    return OK;
}

int UF_ReadTemplate(uint32_t userID, uint32_t *numOfTemplate, uint8_t *templateData)
{
    User *u;
    if (current == NULL)
        return ERR_CANNOT_CONNECT_SOCKET;
    u = findUser(userID);
    if (u == NULL)
        return ERR_NOT_FOUND;
    memcpy(templateData, u->templates, (size_t)u->count * TEMPLATE_SIZE);
    *numOfTemplate = (uint32_t)u->count;
    return OK;
}

/* Option 0 or 0x70 (check ID) makes a new user; 0x71 (add new) and 0x74 (continue) add to a user. */
static int enroll(uint32_t userID, int option, int count, const uint8_t *templates)
{
    User *u;
    if (current == NULL)
        return ERR_CANNOT_CONNECT_SOCKET;
    if (userID == 0)
        return ERR_INVALID_ID;
    if (templates == NULL || count < 1)
        return ERR_INVALID_PARAMETER;
    u = findUser(userID);
    if (option == 0 || option == 0x70)
    {
        if (u != NULL)
            return ERR_EXIST_ID;
        if (current->userCount == MAX_USERS)
            return ERR_MEM_FULL;
    }
    else if (option == 0x71 || option == 0x74)
    {
        if (u == NULL)
            return ERR_NOT_FOUND;
    }
    else
        return ERR_UNSUPPORTED;
    if (templateTotal() + count > MAX_TEMPLATES)
        return ERR_MEM_FULL;
    if ((u == NULL ? 0 : u->count) + count > MAX_USER_TEMPLATES)
        return ERR_FINGER_LIMIT;
    if (u == NULL)
    {
        u = &current->users[current->userCount++];
        memset(u, 0, sizeof *u);
        u->id = userID;
    }
    memcpy(u->templates[u->count], templates, (size_t)count * TEMPLATE_SIZE);
    u->count += count;
    return OK;
}

int UF_EnrollTemplate(uint32_t userID, int option, uint8_t *templateData)
{
    return enroll(userID, option, 1, templateData);
}

int UF_EnrollMultipleTemplates(uint32_t userID, int option, int numOfTemplate, uint32_t templateSize, uint8_t *templateData, uint32_t *enrollID)
{
    int code;
    if (templateSize != TEMPLATE_SIZE)
        return ERR_INVALID_PARAMETER;
    code = enroll(userID, option, numOfTemplate, templateData);
    if (code == OK && enrollID != NULL)
        *enrollID = userID;
    return code;
}
