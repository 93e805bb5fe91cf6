/* Stand-in for Windows' user32.dll, built into libuser32.so with libX11: the X window with the
 * input focus stands for the foreground window, its _NET_WM_PID for the owning process. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>

static Display *display;

static Display *open_display(void)
{
    if (!display)
        display = XOpenDisplay(NULL);
    return display;
}

/* The focused window, or the root window when the focus is None or PointerRoot. */
Window GetForegroundWindow(void)
{
    Window focus;
    int revert;
    XGetInputFocus(open_display(), &focus, &revert);
    if (focus == None || focus == PointerRoot)
        focus = DefaultRootWindow(display);
    return focus;
}

/* Sets *pid from _NET_WM_PID of the window or of its nearest ancestor that has it; a window no
 * process owns gives pid 1, since Windows' pid 0 (System Idle) has no counterpart here. */
int GetWindowThreadProcessId(Window window, int *pid)
{
    Atom pid_atom = XInternAtom(open_display(), "_NET_WM_PID", False);
    Window root, parent, *children;
    unsigned int count;

    *pid = 1;
    while (window != None) {
        Atom type;
        int format;
        unsigned long items, after;
        unsigned char *data = NULL;
        if (XGetWindowProperty(display, window, pid_atom, 0, 1, False, XA_CARDINAL, &type, &format,
                               &items, &after, &data) == Success && data) {
            int found = items == 1;
            if (found)
                *pid = (int)*(unsigned long *)data;
            XFree(data);
            if (found)
                return 0;
        }
        if (!XQueryTree(display, window, &root, &parent, &children, &count))
            break;
        if (children)
            XFree(children);
        window = window == root ? None : parent;
    }
    return 0;
}
