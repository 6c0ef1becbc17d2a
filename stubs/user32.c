/* Stand-in for Windows' user32.dll over X11, loaded by Mono as libuser32.so for
 * [DllImport("user32.dll")]. A window handle is an X window id; the parent 0 is the root.
 * Check state and an edit's text limit are integer window properties, window text is WM_NAME,
 * and a button click is a ClientMessage sent to the client that created the button. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <stdint.h>
#include <string.h>

#define WM_SETTEXT 0x000C
#define WM_GETTEXT 0x000D
#define WM_GETTEXTLENGTH 0x000E
#define EM_GETLIMITTEXT 0x00D5
#define BM_GETCHECK 0x00F0
#define BM_SETCHECK 0x00F1
#define BM_CLICK 0x00F5

static Display *display;
static Window active;

/* A window that has gone away answers BadWindow; Xlib's default handler would end the process. */
static int ignore_error(Display *d, XErrorEvent *e) { (void)d; (void)e; return 0; }

static Display *open_display(void) {
    if (!display) {
        XInitThreads();
        display = XOpenDisplay(NULL);
        XSetErrorHandler(ignore_error);
    }
    return display;
}

static long get_long(Window w, const char *name) {
    Atom type; int format; unsigned long n, left; unsigned char *data = NULL; long value = 0;
    Atom property = XInternAtom(open_display(), name, False);
    if (XGetWindowProperty(display, w, property, 0, 1, False,
                           AnyPropertyType, &type, &format, &n, &left, &data) == Success && data) {
        if (n == 1 && format == 32) value = *(long *)data;
        XFree(data);
    }
    return value;
}

static int matches(Window w, const char *cls, const char *title) {
    int ok = 1;
    if (cls) {
        XClassHint hint = {0};
        ok = XGetClassHint(display, w, &hint) && hint.res_class && !strcmp(hint.res_class, cls);
        if (hint.res_name) XFree(hint.res_name);
        if (hint.res_class) XFree(hint.res_class);
    }
    if (ok && title) {
        char *name = NULL;
        ok = XFetchName(display, w, &name) && !strcmp(name, title);
        if (name) XFree(name);
    }
    return ok;
}

Window FindWindowEx(Window parent, Window after, const char *cls, const char *title) {
    Window root, up, *children = NULL, found = 0;
    unsigned int n, i = 0;
    open_display();
    if (!XQueryTree(display, parent ? parent : DefaultRootWindow(display), &root, &up, &children, &n))
        return 0;
    if (after) {
        while (i < n && children[i] != after) i++;
        i++;
    }
    for (; i < n && !found; i++)
        if (matches(children[i], cls, title)) found = children[i];
    if (children) XFree(children);
    return found;
}

intptr_t SendMessage(Window w, unsigned int msg, int wp, intptr_t lp) {
    char *name = NULL;
    intptr_t result = 0;
    open_display();
    switch (msg) {
    case BM_GETCHECK:
        return get_long(w, "BM_CHECK");
    case EM_GETLIMITTEXT:
        return get_long(w, "EM_LIMITTEXT");
    case BM_SETCHECK: {
        long value = wp;
        XChangeProperty(display, w, XInternAtom(display, "BM_CHECK", False), XA_INTEGER, 32,
                        PropModeReplace, (unsigned char *)&value, 1);
        break;
    }
    case BM_CLICK: {
        XEvent event = {0};
        event.xclient.type = ClientMessage;
        event.xclient.window = w;
        event.xclient.message_type = XInternAtom(display, "BM_CLICK", False);
        event.xclient.format = 32;
        XSendEvent(display, w, False, 0, &event);
        break;
    }
    case WM_SETTEXT:
        result = XStoreName(display, w, (const char *)lp) != 0;
        break;
    case WM_GETTEXTLENGTH:
    case WM_GETTEXT:
        if (XFetchName(display, w, &name) && name) {
            result = strlen(name);
            if (msg == WM_GETTEXT && wp > 0) {
                if (result > wp - 1) result = wp - 1;
                memcpy((char *)lp, name, result);
                ((char *)lp)[result] = 0;
            }
            XFree(name);
        }
        break;
    }
    XSync(display, False);
    return result;
}

int PostMessage(Window w, unsigned int msg, int wp, intptr_t lp) {
    SendMessage(w, msg, wp, lp);
    return 1;
}

int IsWindow(Window w) {
    XWindowAttributes attributes;
    return w && XGetWindowAttributes(open_display(), w, &attributes) != 0;
}

Window SetActiveWindow(Window w) {
    Window previous = active;
    if (!IsWindow(w)) return 0;
    active = w;
    return previous;
}

unsigned int GetWindowThreadProcessId(Window w, unsigned int *pid) {
    *pid = IsWindow(w) ? (unsigned int)get_long(w, "_NET_WM_PID") : 0;
    return *pid;
}
