/* Stand-in for the Windows shell (user32.dll and shell32.dll) so that the
 * program runs under Mono on Linux. It is built twice, as libuser32.so and
 * libshell32.so, and holds only the functions the program calls. It keeps one
 * taskbar in memory: its edge and rectangle, at first on the bottom edge,
 * 48 pixels high and as wide as the X screen. Keys are read from the X server.
 * SHELL_STUB_NO_MOTION=1 in the environment turns the motion preference off. */
#include <stdint.h>
#include <stdlib.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct
{
    uint32_t cbSize;
    void *hWnd;
    uint32_t uCallbackMessage;
    uint32_t uEdge;
    RECT rc;
    intptr_t lParam;
} APPBARDATA;

enum { ABE_BOTTOM = 3, ABM_SETPOS = 3, ABM_GETTASKBARPOS = 5, SPI_GETCLIENTAREAANIMATION = 0x1042, VK_ESCAPE = 0x1B };

static void *const tray = (void *)0x10010;
static int placed;
static uint32_t edge;
static RECT rect;

static Display *display(void)
{
    static Display *open;
    if (!open) open = XOpenDisplay(NULL);
    return open;
}

void *FindWindowW(const uint16_t *className, const uint16_t *windowName)
{
    static const char name[] = "Shell_TrayWnd";
    (void)windowName;
    for (int i = 0; className && className[i] == (uint16_t)name[i]; i++)
        if (!name[i]) return tray;
    return NULL;
}

uint32_t GetDpiForWindow(void *window)
{
    return window == tray ? 96 : 0;
}

uintptr_t SHAppBarMessage(uint32_t message, APPBARDATA *data)
{
    if (message == ABM_SETPOS)
    {
        edge = data->uEdge;
        rect = data->rc;
        placed = 1;
        return 1;
    }
    if (message != ABM_GETTASKBARPOS) return 0;
    if (!placed)
    {
        Display *x = display();
        if (!x) return 0;
        int width = DisplayWidth(x, DefaultScreen(x)), height = DisplayHeight(x, DefaultScreen(x));
        edge = ABE_BOTTOM;
        rect = (RECT){ 0, height - 48, width, height };
        placed = 1;
    }
    data->uEdge = edge;
    data->rc = rect;
    return 1;
}

int SystemParametersInfoW(uint32_t action, uint32_t parameter, void *value, uint32_t flags)
{
    const char *off = getenv("SHELL_STUB_NO_MOTION");
    (void)parameter; (void)flags;
    if (action != SPI_GETCLIENTAREAANIMATION) return 0;
    *(int32_t *)value = !(off && off[0] == '1');
    return 1;
}

/* Bit 15 is set while the key is down. Other virtual keys below 0x80 share
 * their codes with the X key symbols of the same letters and digits. */
int16_t GetAsyncKeyState(int key)
{
    char keys[32];
    Display *x = display();
    if (!x) return 0;
    KeyCode code = XKeysymToKeycode(x, key == VK_ESCAPE ? XK_Escape : (KeySym)key);
    XQueryKeymap(x, keys);
    return code && (keys[code / 8] & (1 << (code % 8))) ? (int16_t)0x8000 : 0;
}
