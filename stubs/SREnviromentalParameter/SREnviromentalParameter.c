/* Small working replacement for the shared-memory library SREnviromentalParameter.
   A message is a file /dev/shm/<server>.<s|c>.<cache>, for the server or the client side,
   written under a temporary name and renamed, so no reader sees half a message and a newer
   message on a cache replaces one not yet read. */
#include <dirent.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

enum { OK = 0, AlreadyInitialized = 1, NotInitialized = 2, UnKnown = -1 };
typedef int (*MsgHandler)(const char *route, const void *data, int size);

static struct { char name[128]; int server; MsgHandler handler; } joined[8];
static char data[65536];

/* The slot of a joined server name; "" finds a free slot. */
static int Find(const char *name)
{
    for (int i = 0; i < 8; ++i)
        if (strcmp(joined[i].name, name) == 0)
            return i;
    return -1;
}

/* Takes each message for one side, handing it to handler when there is one. */
static void Take(const char *name, char side, MsgHandler handler)
{
    char prefix[160], path[512], taken[512];
    snprintf(prefix, sizeof prefix, "%s.%c.", name, side);
    snprintf(taken, sizeof taken, "/dev/shm/%s.r%d", name, (int)getpid());
    DIR *dir = opendir("/dev/shm");
    struct dirent *entry;
    while (dir != NULL && (entry = readdir(dir)) != NULL)
    {
        snprintf(path, sizeof path, "/dev/shm/%s", entry->d_name);
        if (strncmp(entry->d_name, prefix, strlen(prefix)) != 0 || rename(path, taken) != 0)
            continue;
        FILE *file = fopen(taken, "rb");
        int size = (int)fread(data, 1, sizeof data, file);
        fclose(file);
        unlink(taken);
        if (handler != NULL)
            handler(entry->d_name + strlen(prefix), data, size);
    }
    if (dir != NULL)
        closedir(dir);
}

int Initialize(const char *name, int server)
{
    if (Find(name) >= 0)
        return AlreadyInitialized;
    int i = Find("");
    if (i < 0)
        return UnKnown;
    snprintf(joined[i].name, sizeof joined[i].name, "%s", name);
    joined[i].server = server;
    return OK;
}

int RegMsgHandler(const char *name, MsgHandler func)
{
    int i = Find(name);
    if (i < 0)
        return NotInitialized;
    joined[i].handler = func;
    return OK;
}

int WriteData(const char *name, const char *cache, const void *msg, int size)
{
    int i = Find(name);
    if (i < 0)
        return NotInitialized;
    char path[512], temp[512];
    snprintf(path, sizeof path, "/dev/shm/%s.%c.%s", name, joined[i].server ? 'c' : 's', cache);
    snprintf(temp, sizeof temp, "/dev/shm/%s.w%d", name, (int)getpid());
    FILE *file = fopen(temp, "wb");
    if (file == NULL)
        return UnKnown;
    fwrite(msg, 1, size, file);
    fclose(file);
    rename(temp, path);
    return OK;
}

/* Hands the messages left for this side to the handler; a client then asks the server for
   data with a message under the server's own name, answered by a later call. */
int UpdateData(const char *name)
{
    int i = Find(name);
    if (i < 0)
        return NotInitialized;
    Take(name, joined[i].server ? 's' : 'c', joined[i].handler);
    if (!joined[i].server)
        WriteData(name, name, "", 0);
    return OK;
}

/* Leaves the server name; a server's unread messages to the client go with it. */
int CloseWRParameterCache(const char *name)
{
    int i = Find(name);
    if (i < 0)
        return NotInitialized;
    if (joined[i].server)
        Take(name, 'c', NULL);
    joined[i].name[0] = 0;
    joined[i].handler = NULL;
    return OK;
}
