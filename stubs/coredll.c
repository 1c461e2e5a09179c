/*
 * Stand-in for the device's coredll.dll: the few functions the program calls through DllImport.
 * Mapped for Mono by the <dllmap> entries of the program's App.config.
 *   FindWindow / ShowWindow: find a top-level X window by its name and iconify it (command 6).
 *   NLedGetDeviceInfo / NLedSetDevice: one notification LED whose state is printed on stderr.
 */
#include <stdio.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

static Display *display;

static Display *open_display(void)
{
    if (display == NULL)
        display = XOpenDisplay(NULL);
    return display;
}

static int has_name(Display *d, Window w, const char *name)
{
    char *text = NULL;
    int found = 0;
    if (XFetchName(d, w, &text) && text != NULL) {
        found = strcmp(text, name) == 0;
        XFree(text);
    }
    if (!found) {
        Atom utf8 = XInternAtom(d, "UTF8_STRING", False);
        Atom net_name = XInternAtom(d, "_NET_WM_NAME", False);
        Atom type;
        int format;
        unsigned long count, after;
        unsigned char *data = NULL;
        if (XGetWindowProperty(d, w, net_name, 0, 1024, False, utf8, &type, &format, &count, &after, &data) == Success && data != NULL) {
            found = strcmp((char *)data, name) == 0;
            XFree(data);
        }
    }
    return found;
}

static Window search(Display *d, Window parent, const char *name, int depth)
{
    Window root, up, *children = NULL, result = 0;
    unsigned int count, i;
    if (!XQueryTree(d, parent, &root, &up, &children, &count))
        return 0;
    for (i = 0; i < count && result == 0; i++)
        if (has_name(d, children[i], name))
            result = children[i];
    for (i = 0; i < count && result == 0 && depth > 0; i++)
        result = search(d, children[i], name, depth - 1);
    if (children != NULL)
        XFree(children);
    return result;
}

intptr_t FindWindow(const char *className, const char *windowName)
{
    Display *d = open_display();
    (void)className;
    if (d == NULL || windowName == NULL)
        return 0;
    return (intptr_t)search(d, DefaultRootWindow(d), windowName, 2);
}

int ShowWindow(intptr_t hwnd, int nCmdShow)
{
    Display *d = open_display();
    int ok;
    if (d == NULL || hwnd == 0 || nCmdShow != 6)
        return 0;
    ok = XIconifyWindow(d, (Window)hwnd, DefaultScreen(d)) != 0;
    XFlush(d);
    return ok;
}

typedef struct { uint32_t cLeds; } NLED_COUNT_INFO;
typedef struct {
    uint32_t LedNum;
    int32_t OffOnBlink;
    int32_t TotalCycleTime, OnTime, OffTime, MetaCycleOn, MetaCycleOff;
} NLED_SETTINGS_INFO;

int NLedGetDeviceInfo(short nID, NLED_COUNT_INFO *output)
{
    if (nID != 0 || output == NULL)
        return 0;
    output->cLeds = 1;
    return 1;
}

int NLedSetDevice(short nID, NLED_SETTINGS_INFO *settings)
{
    static const char *names[] = { "off", "on", "blink" };
    if (nID != 2 || settings == NULL || settings->LedNum != 0 || settings->OffOnBlink < 0 || settings->OffOnBlink > 2)
        return 0;
    fprintf(stderr, "LED %u: %s\n", settings->LedNum, names[settings->OffOnBlink]);
    fflush(stderr);
    return 1;
}
