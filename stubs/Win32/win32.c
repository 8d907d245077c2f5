/* Stand-in for the few Windows USER and common-control functions the package calls (user32,
 * comctl32), which Mono has not. Mono's WinForms draws on X11 and a control's Handle is its X
 * window, so the window functions do their work there. Mono's TreeView and ImageList have no
 * native counterpart, so the messages and overlays meant for them are not processed (0).
 * VSIntegrate.dll.config maps the DLL names to this library. */
#include <X11/Xlib.h>
#include <stdint.h>

static Display *display(void)
{
    static Display *d;
    if (!d)
        d = XOpenDisplay(NULL);
    return d;
}

int IsWindowVisible(intptr_t hwnd)
{
    XWindowAttributes a;
    Display *d = display();
    if (!d || !hwnd || !XGetWindowAttributes(d, (Window)hwnd, &a))
        return 0;
    return a.map_state == IsViewable;
}

/* The whole window is cleared and exposed again, so it repaints. */
int RedrawWindow(intptr_t hwnd, void *rect, intptr_t region, unsigned flags)
{
    Display *d = display();
    if (!d || !hwnd)
        return 0;
    XClearArea(d, (Window)hwnd, 0, 0, 0, 0, True);
    XFlush(d);
    return 1;
}

int SetForegroundWindow(intptr_t hwnd)
{
    Display *d = display();
    if (!d || !hwnd)
        return 0;
    XRaiseWindow(d, (Window)hwnd);
    XFlush(d);
    return 1;
}

intptr_t SendMessage(intptr_t hwnd, unsigned msg, uintptr_t wparam, void *lparam)
{
    return 0;
}

int ImageList_SetOverlayImage(intptr_t himl, int image, int overlay)
{
    return 0;
}
