/*
 * Stand-in for 3M CodeFinder's interface library (cfint32.dll / cfint64.dll).
 * CodeFinder itself is another program on WinRecs machines and cannot be had here.
 * This library takes the packet the Bridge writes and answers with the packet's
 * lines after its AUTH: line, so the request file decides the reply (ERR:0..., an
 * error reply or an empty one). The reply is announced as the real tool does, by
 * posting the given message to the given window; under Mono's X11 WinForms that is
 * a ClientMessage of type _SWF_PostMessageAtom carrying the window and the message.
 */
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>

#define MAX_INSTANCES 16

static struct {
    int used;
    int window;
    int message;
    char *reply;
} instances[MAX_INSTANCES];

static int valid(int instance)
{
    return instance >= 1 && instance <= MAX_INSTANCES && instances[instance - 1].used;
}

int nInitInstance(int window, int message)
{
    for (int i = 0; i < MAX_INSTANCES; i++) {
        if (!instances[i].used) {
            instances[i].used = 1;
            instances[i].window = window;
            instances[i].message = message;
            instances[i].reply = NULL;
            return i + 1;
        }
    }
    return 0;
}

/* The lines after the first line that starts with AUTH:, or the whole packet without one. */
static char *make_reply(const char *packet)
{
    const char *start = packet;
    for (const char *line = packet; line && *line; ) {
        const char *next = strchr(line, '\n');
        if (strncmp(line, "AUTH:", 5) == 0) {
            start = next ? next + 1 : line + strlen(line);
            break;
        }
        line = next ? next + 1 : NULL;
    }
    return strdup(start);
}

static void post_message(int window, int message)
{
    Display *display = XOpenDisplay(NULL);
    if (!display)
        return;
    XEvent event;
    memset(&event, 0, sizeof(event));
    event.xclient.type = ClientMessage;
    event.xclient.display = display;
    event.xclient.window = (Window)(unsigned int)window;
    event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = (long)(unsigned int)window;
    event.xclient.data.l[1] = message;
    XSendEvent(display, (Window)(unsigned int)window, False, NoEventMask, &event);
    XFlush(display);
    XCloseDisplay(display);
}

int nWritePacket(const char *packet, int instance)
{
    if (!valid(instance) || !packet)
        return 0;
    free(instances[instance - 1].reply);
    instances[instance - 1].reply = make_reply(packet);
    post_message(instances[instance - 1].window, instances[instance - 1].message);
    return 1;
}

const char *sReadPacket(int instance)
{
    if (!valid(instance) || !instances[instance - 1].reply)
        return "";
    return instances[instance - 1].reply;
}

int nReleaseInstance(int instance)
{
    if (!valid(instance))
        return 0;
    free(instances[instance - 1].reply);
    instances[instance - 1].reply = NULL;
    instances[instance - 1].used = 0;
    return 1;
}
