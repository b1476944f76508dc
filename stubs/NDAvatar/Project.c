/* Stand-in for the avatar helper Project.exe, which tracks the avatar through the webcam: its
   "camera" is the text file that NDAVATAR_FRAMES names, read a line a frame, in turn. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define SERVER "NDAvatarServer"

typedef int (*MsgHandler)(const char *route, const void *data, int size);
int Initialize(const char *name, int server);
int RegMsgHandler(const char *name, MsgHandler func);
int WriteData(const char *name, const char *cache, const void *msg, int size);
int UpdateData(const char *name);
int CloseWRParameterCache(const char *name);

static int camera = 0;
static int running = 1;
static FILE *frames = NULL;
static char frame[256];

static int OnMessage(const char *route, const void *data, int size)
{
    if (strcmp(route, SERVER "_SwitchWebCamera") == 0 && size > 0)
        camera = ((const char *)data)[0] == '1';
    else if (strcmp(route, SERVER "_ApplicationData") == 0 && size == 4 && memcmp(data, "Quit", 4) == 0)
        running = 0;
    else if (strcmp(route, SERVER) == 0 && camera && frames != NULL)
    {
        if (fgets(frame, sizeof frame, frames) == NULL)
        {
            rewind(frames);
            if (fgets(frame, sizeof frame, frames) == NULL)
                return 1;
        }
        /* The whole buffer goes, as read: zero padded, with what longer lines left after the end. */
        frame[strcspn(frame, "\r\n")] = 0;
        WriteData(SERVER, SERVER "_AvatarData", frame, sizeof frame);
    }
    return 1;
}

int main(void)
{
    pid_t parent = getppid();
    const char *path = getenv("NDAVATAR_FRAMES");
    if (path != NULL)
        frames = fopen(path, "r");
    Initialize(SERVER, 1);
    RegMsgHandler(SERVER, OnMessage);
    while (running)
    {
        /* Ends with the program that started it, after taking what it left. */
        if (getppid() != parent)
            running = 0;
        UpdateData(SERVER);
        usleep(5000);
    }
    CloseWRParameterCache(SERVER);
    return 0;
}
