/* Stand-in for the phone: a small adb device on 127.0.0.1:PORT (first argument, default 7100).
 * Its folder, named by $PHONE_DIR, holds the file "mode" ("normal" or "download") and receives
 * the flashed images. Booting plugs it into the adb server; "reboot:download" pulls it out until
 * the flashing tool writes "normal" into the mode file. */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <netinet/in.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define A_CNXN 0x4e584e43
#define A_OPEN 0x4e45504f
#define A_OKAY 0x59414b4f
#define A_CLSE 0x45534c43

static char modePath[4096];
static int port = 7100;

static void setMode(const char *mode) {
    FILE *f = fopen(modePath, "w");
    if (f) { fprintf(f, "%s\n", mode); fclose(f); }
}

static int isMode(const char *mode) {
    char line[16] = "";
    FILE *f = fopen(modePath, "r");
    if (f) { if (!fgets(line, sizeof line, f)) line[0] = 0; fclose(f); }
    return !strncmp(line, mode, strlen(mode));
}

static void adb(const char *command, const char *background) {
    char line[256];
    snprintf(line, sizeof line, "adb %s 127.0.0.1:%d >/dev/null 2>&1 %s", command, port, background);
    if (system(line) < 0) perror("adb");
}

static int readAll(int fd, void *buffer, size_t size) {
    for (size_t done = 0; done < size;) {
        ssize_t n = read(fd, (char *)buffer + done, size - done);
        if (n <= 0) return 0;
        done += n;
    }
    return 1;
}

/* Header: command, arg0, arg1, data length, data checksum (0: version 0x01000001 skips it),
 * magic = command ^ 0xffffffff, all little-endian. */
static void send_message(int fd, uint32_t command, uint32_t arg0, uint32_t arg1, const char *data, uint32_t length) {
    uint32_t header[6] = {command, arg0, arg1, length, 0, command ^ 0xffffffff};
    if (write(fd, header, sizeof header) < 0 || (length && write(fd, data, length) < 0)) perror("write");
}

/* Serves one connection of the adb server; returns 1 once the phone reboots into download mode. */
static int serve(int fd) {
    uint32_t header[6];
    char data[4096];
    while (readAll(fd, header, sizeof header)) {
        if (header[3] >= sizeof data || !readAll(fd, data, header[3])) break;
        data[header[3]] = 0;
        if (header[0] == A_CNXN) {
            send_message(fd, A_CNXN, 0x01000001, 4096, "device::", 9);
        } else if (header[0] == A_OPEN && !strcmp(data, "reboot:download")) {
            send_message(fd, A_OKAY, 1, header[1], NULL, 0);
            setMode("download");
            adb("disconnect", "");
            return 1;
        } else if (header[0] == A_OPEN) {
            send_message(fd, A_CLSE, 0, header[1], NULL, 0);
        }
    }
    return 0;
}

int main(int argc, char **argv) {
    const char *dir = getenv("PHONE_DIR");
    if (!dir) { fprintf(stderr, "PHONE_DIR is not set\n"); return 1; }
    if (argc > 1) port = atoi(argv[1]);
    snprintf(modePath, sizeof modePath, "%s/mode", dir);
    for (;;) {
        struct sockaddr_in address = {0};
        int one = 1, listener = socket(AF_INET, SOCK_STREAM | SOCK_CLOEXEC, 0), rebooted = 0;
        address.sin_family = AF_INET;
        address.sin_port = htons(port);
        address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
        setsockopt(listener, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
        if (bind(listener, (struct sockaddr *)&address, sizeof address) < 0 || listen(listener, 4) < 0) {
            perror("listen");
            return 1;
        }
        setMode("normal");
        adb("disconnect", "");
        adb("connect", "&");
        while (!rebooted) {
            int fd = accept4(listener, NULL, NULL, SOCK_CLOEXEC);
            if (fd < 0) continue;
            rebooted = serve(fd);
            close(fd);
        }
        close(listener);
        while (!isMode("normal")) usleep(100000);
        sleep(1); /* booting */
    }
}
