/*
 * Stand-in for newdev.dll, the Windows driver-install API, which this host does not have.
 * It is built into libnewdev.so beside ObdaRel.exe, where Mono finds it for "newdev.dll".
 * DiInstallDriverW records the INF path and flags as a line of the driver-store file named by
 * DRIVER_STORE (nothing is recorded when it is unset) and reports a needed reboot when the INF
 * holds a line reading "Reboot"; DiUninstallDriverW removes that path's line. A path that does
 * not exist fails with ERROR_FILE_NOT_FOUND (errno 2), which Marshal.GetLastWin32Error reads.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

typedef int BOOL;
typedef uint16_t WCHAR;

#define ERROR_FILE_NOT_FOUND 2
#define MAX_LINE 8192

/* UTF-16 (as Windows passes it) to the UTF-8 that Linux paths use. */
static void to_utf8(const WCHAR *in, char *out, size_t size)
{
    size_t n = 0;
    for (; *in && n + 4 < size; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | c >> 6);
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | c >> 12);
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | c >> 18);
            out[n++] = (char)(0x80 | (c >> 12 & 0x3F));
            out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
}

/* Whether the INF holds the Reboot directive on a line of its own. */
static BOOL asks_reboot(const char *inf)
{
    char line[MAX_LINE];
    BOOL reboot = 0;
    FILE *f = fopen(inf, "r");
    if (!f)
        return 0;
    while (!reboot && fgets(line, sizeof line, f)) {
        char *start = line + strspn(line, " \t");
        size_t len = strcspn(start, " \t\r\n");
        reboot = len == 6 && strncasecmp(start, "Reboot", 6) == 0 && start[len + strspn(start + len, " \t\r\n")] == '\0';
    }
    fclose(f);
    return reboot;
}

static BOOL open_path(const WCHAR *inf_path, char *path, size_t size)
{
    to_utf8(inf_path, path, size);
    if (access(path, F_OK) != 0) {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    return 1;
}

BOOL DiInstallDriverW(void *hwnd, const WCHAR *inf_path, uint32_t flags, BOOL *need_reboot)
{
    char path[4096];
    const char *store = getenv("DRIVER_STORE");
    (void)hwnd;
    if (!open_path(inf_path, path, sizeof path))
        return 0;
    if (store) {
        FILE *f = fopen(store, "a");
        if (!f)
            return 0;
        fprintf(f, "%s\t%u\n", path, flags);
        fclose(f);
    }
    if (need_reboot)
        *need_reboot = asks_reboot(path);
    return 1;
}

BOOL DiUninstallDriverW(void *hwnd, const WCHAR *inf_path, uint32_t flags, BOOL *need_reboot)
{
    char path[4096], line[MAX_LINE];
    char *kept = NULL;
    size_t kept_len = 0, path_len;
    const char *store = getenv("DRIVER_STORE");
    FILE *f;
    (void)hwnd;
    (void)flags;
    if (!open_path(inf_path, path, sizeof path))
        return 0;
    if (need_reboot)
        *need_reboot = 0;
    if (!store || !(f = fopen(store, "r")))
        return 1;
    path_len = strlen(path);
    while (fgets(line, sizeof line, f)) {
        size_t len = strlen(line);
        if (strncmp(line, path, path_len) == 0 && line[path_len] == '\t')
            continue;
        kept = realloc(kept, kept_len + len + 1);
        memcpy(kept + kept_len, line, len + 1);
        kept_len += len;
    }
    fclose(f);
    if (!(f = fopen(store, "w"))) {
        free(kept);
        return 0;
    }
    if (kept)
        fputs(kept, f);
    fclose(f);
    free(kept);
    return 1;
}
