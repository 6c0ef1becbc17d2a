/* Stand-in for the flashing tool "Odin3 v1.85.exe", built under that name. Its controls are
 * unmapped top-level X windows, in the order the driver searches them. A file button opens an
 * "Open" dialog; Start copies each chosen image into the phone's folder ($PHONE_DIR) while the
 * phone is in download mode, and boots it when " Auto Reboot" is checked. Ends on SIGTERM. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static const char *slots[] = {"PIT", "BOOTLOADER", "PDA", "PHONE", "CSC"};
static Display *display;
static Window autoReboot, fileButtons[5], fileTexts[5], status, start;
static Window dialog, dialogText, dialogOpen;
static int dialogSlot;

static Window create(Window parent, const char *cls, const char *title) {
    Window w = XCreateSimpleWindow(display, parent, 0, 0, 10, 10, 0, 0, 0);
    XClassHint hint = {(char *)cls, (char *)cls};
    long pid = getpid();
    XSetClassHint(display, w, &hint);
    if (title) XStoreName(display, w, title);
    XChangeProperty(display, w, XInternAtom(display, "_NET_WM_PID", False), XA_CARDINAL, 32,
                    PropModeReplace, (unsigned char *)&pid, 1);
    return w;
}

static char *text(Window w) {
    char *name = NULL;
    XFetchName(display, w, &name);
    return name;
}

static void openDialog(int slot) {
    long limit = 260;
    if (dialog) XDestroyWindow(display, dialog);
    dialogSlot = slot;
    dialog = create(DefaultRootWindow(display), "#32770", "Open");
    dialogText = create(create(create(dialog, "ComboBoxEx32", NULL), "ComboBox", NULL), "Edit", "");
    dialogOpen = create(dialog, "Button", "&Open");
    XChangeProperty(display, dialogText, XInternAtom(display, "EM_LIMITTEXT", False), XA_INTEGER, 32,
                    PropModeReplace, (unsigned char *)&limit, 1);
}

static void confirmDialog(void) {
    char *typed = text(dialogText), *path = typed ? typed : "", unquoted[4096];
    size_t n = 0;
    for (; *path && n < sizeof unquoted - 1; path++)
        if (*path != '"') unquoted[n++] = *path;
    unquoted[n] = 0;
    XStoreName(display, fileTexts[dialogSlot], unquoted);
    if (typed) XFree(typed);
    XDestroyWindow(display, dialog);
    dialog = 0;
}

static int inDownloadMode(const char *phoneDir) {
    char path[4096], mode[16] = "";
    FILE *f;
    if (!phoneDir) return 0;
    snprintf(path, sizeof path, "%s/mode", phoneDir);
    if (!(f = fopen(path, "r"))) return 0;
    if (!fgets(mode, sizeof mode, f)) mode[0] = 0;
    fclose(f);
    return !strncmp(mode, "download", 8);
}

static void copy(const char *from, const char *to) {
    char buffer[65536];
    size_t n;
    FILE *in = fopen(from, "rb"), *out = in ? fopen(to, "wb") : NULL;
    while (out && (n = fread(buffer, 1, sizeof buffer, in)) > 0) fwrite(buffer, 1, n, out);
    if (out) fclose(out);
    if (in) fclose(in);
}

static void flash(const char *phoneDir) {
    char path[4096];
    Atom type; int format; unsigned long n, left; unsigned char *check = NULL;
    FILE *f;
    if (!inDownloadMode(phoneDir)) return;
    for (int i = 0; i < 5; i++) {
        char *image = text(fileTexts[i]);
        if (image && *image) {
            snprintf(path, sizeof path, "%s/%s", phoneDir, slots[i]);
            copy(image, path);
        }
        if (image) XFree(image);
    }
    XGetWindowProperty(display, autoReboot, XInternAtom(display, "BM_CHECK", False), 0, 1, False,
                       AnyPropertyType, &type, &format, &n, &left, &check);
    if (check && n == 1 && *(long *)check == 1) {
        snprintf(path, sizeof path, "%s/mode", phoneDir);
        if ((f = fopen(path, "w"))) { fputs("normal\n", f); fclose(f); }
    }
    if (check) XFree(check);
}

int main(void) {
    static const char *options[] = {" Re-Partition", " Auto Reboot", " F. Reset Time", " Flash Lock",
                                    " Phone EFS Clear", " Phone Bootloader Update"};
    const char *phoneDir = getenv("PHONE_DIR");
    Window root;
    Atom click;
    int shown = -1;
    if (!(display = XOpenDisplay(NULL))) return 1;
    root = DefaultRootWindow(display);
    click = XInternAtom(display, "BM_CLICK", False);
    for (int i = 0; i < 6; i++) {
        Window w = create(root, "Button", options[i]);
        if (i == 1) autoReboot = w;
    }
    create(root, "Button", "PIT");
    for (int i = 0; i < 5; i++) {
        fileButtons[i] = create(root, "Button", slots[i]);
        fileTexts[i] = create(root, "Edit", "");
    }
    create(root, "Button", "ID:COM");
    status = create(root, "RichEdit20W", "");
    start = create(root, "Button", "Start");
    XSync(display, False);

    for (;;) {
        struct pollfd fd = {ConnectionNumber(display), POLLIN, 0};
        int connected = inDownloadMode(phoneDir);
        if (connected != shown) {
            XStoreName(display, status, connected ? "0:[COM7] added" : "");
            shown = connected;
        }
        while (XPending(display)) {
            XEvent event;
            XNextEvent(display, &event);
            if (event.type != ClientMessage || event.xclient.message_type != click) continue;
            for (int i = 0; i < 5; i++)
                if (event.xclient.window == fileButtons[i]) openDialog(i);
            if (dialog && event.xclient.window == dialogOpen) confirmDialog();
            if (event.xclient.window == start) flash(phoneDir);
        }
        XSync(display, False);
        if (!XPending(display)) poll(&fd, 1, 100);
    }
}
