/* Stand-in for newdev.dll, the Windows device installer. DiInstallDriver and DiUninstallDriverW
 * keep INF files in a driver store: the folder named by the environment variable DRIVER_STORE.
 * Paths come as UTF-16; a failure returns FALSE and leaves its Win32 error code in errno, which
 * .NET hands back as Marshal.GetLastWin32Error. src/ObdaRel.csproj builds it as newdev.dll.so. */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#define INSTALL_FOLDER 0x40
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_NO_MORE_ITEMS 259

typedef int BOOL;
typedef uint16_t WCHAR;

static void to_utf8(const WCHAR *in, char *out, size_t size)
{
    size_t n = 0;
    while (*in && n + 5 < size) {
        uint32_t c = *in++;
        if (c >= 0xD800 && c < 0xDC00 && *in >= 0xDC00 && *in < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*in++ - 0xDC00);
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

/* The store's copy of an INF: DRIVER_STORE/<file name>. 0, or a Win32 error code. */
static int store_path(const char *inf, char *out, size_t size)
{
    const char *store = getenv("DRIVER_STORE");
    const char *name = strrchr(inf, '/');
    if (store == NULL || *store == '\0')
        return ERROR_PATH_NOT_FOUND;
    mkdir(store, 0755);
    snprintf(out, size, "%s/%s", store, name ? name + 1 : inf);
    return 0;
}

static char *read_file(const char *path, long *length)
{
    FILE *f = fopen(path, "rb");
    char *data = NULL;
    if (f == NULL)
        return NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (*length = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0) {
        data = malloc(*length + 1);
        if (data != NULL && fread(data, 1, *length, f) != (size_t)*length) {
            free(data);
            data = NULL;
        }
    }
    fclose(f);
    if (data != NULL)
        data[*length] = '\0';
    return data;
}

/* True when a line of the INF is the Reboot directive. */
static int asks_reboot(char *data)
{
    for (char *line = strtok(data, "\r\n"); line != NULL; line = strtok(NULL, "\r\n")) {
        char *end;
        while (*line == ' ' || *line == '\t')
            line++;
        end = line + strlen(line);
        while (end > line && (end[-1] == ' ' || end[-1] == '\t'))
            *--end = '\0';
        if (strcasecmp(line, "Reboot") == 0)
            return 1;
    }
    return 0;
}

static int install_inf(const char *inf, int *reboot)
{
    char target[4096];
    long length, stored_length;
    char *data, *stored;
    FILE *f;
    int error = store_path(inf, target, sizeof target);
    if (error)
        return error;
    if ((data = read_file(inf, &length)) == NULL)
        return ERROR_FILE_NOT_FOUND;
    stored = read_file(target, &stored_length);
    if (stored != NULL && stored_length == length && memcmp(stored, data, length) == 0)
        error = ERROR_NO_MORE_ITEMS;
    else if ((f = fopen(target, "wb")) == NULL)
        error = ERROR_ACCESS_DENIED;
    else {
        size_t written = fwrite(data, 1, length, f);
        if (fclose(f) != 0 || written != (size_t)length)
            error = ERROR_ACCESS_DENIED;
        else if (asks_reboot(data))
            *reboot = 1;
    }
    free(stored);
    free(data);
    return error;
}

/* Every INF in the folder or below it; the first failure other than "already there" ends it. */
static int install_folder(const char *folder, int *reboot)
{
    DIR *dir = opendir(folder);
    struct dirent *entry;
    int error = 0;
    if (dir == NULL)
        return ERROR_FILE_NOT_FOUND;
    while (error == 0 && (entry = readdir(dir)) != NULL) {
        char path[4096];
        struct stat st;
        size_t n = strlen(entry->d_name);
        if (strcmp(entry->d_name, ".") == 0 || strcmp(entry->d_name, "..") == 0)
            continue;
        snprintf(path, sizeof path, "%s/%s", folder, entry->d_name);
        if (stat(path, &st) != 0)
            continue;
        if (S_ISDIR(st.st_mode))
            error = install_folder(path, reboot);
        else if (n > 4 && strcasecmp(entry->d_name + n - 4, ".inf") == 0)
            error = install_inf(path, reboot);
        if (error == ERROR_NO_MORE_ITEMS)
            error = 0;
    }
    closedir(dir);
    return error;
}

BOOL DiInstallDriver(void *hwndParent, const WCHAR *infPath, uint32_t flags, BOOL *needReboot)
{
    char path[4096];
    int reboot = 0, error;
    to_utf8(infPath, path, sizeof path);
    error = (flags & INSTALL_FOLDER) ? install_folder(path, &reboot) : install_inf(path, &reboot);
    if (needReboot != NULL)
        *needReboot = reboot;
    errno = error;
    return error == 0;
}

BOOL DiUninstallDriverW(void *hwndParent, const WCHAR *infPath, uint32_t flags, BOOL *needReboot)
{
    char path[4096], target[4096];
    int error;
    to_utf8(infPath, path, sizeof path);
    error = store_path(path, target, sizeof target);
    if (error == 0 && remove(target) != 0)
        error = ERROR_FILE_NOT_FOUND;
    if (needReboot != NULL)
        *needReboot = 0;
    errno = error;
    return error == 0;
}
