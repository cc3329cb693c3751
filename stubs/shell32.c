/* Stand-in for the Windows shell32.dll calls FileCopier makes, built into libshell32.so
   beside FileCopier.exe, where Mono looks for DllImport("shell32.dll"): the burn area folder
   and the shell's file operations (copy, move, delete; no dialog, no recycle bin). */
#include "burnarea.h"
#include <stdint.h>
#include <dirent.h>
#include <fcntl.h>
#include <unistd.h>

#define CSIDL_CDBURN_AREA 59

/* ANSI form: Mono passes path as a UTF-8 buffer of MAX_PATH (260) bytes. Only the burn area is
   known here; any other folder id returns FALSE. */
int SHGetSpecialFolderPath(void *hwnd, char *path, int csidl, int create)
{
    (void)hwnd;
    (void)create;
    if (csidl != CSIDL_CDBURN_AREA) return 0;
    return burn_area(path, 260) == 0;
}

#define FO_MOVE 0x0001
#define FO_COPY 0x0002
#define FO_DELETE 0x0003
#define FOF_MULTIDESTFILES 0x0001

/* The layout FileUtils declares, with UTF-16 strings. */
typedef struct {
    void *hwnd;
    uint32_t wFunc;
    const uint16_t *pFrom;
    const uint16_t *pTo;
    uint16_t fFlags;
    int32_t fAnyOperationsAborted;
    void *hNameMappings;
    const uint16_t *lpszProgressTitle;
} SHFILEOPSTRUCT;

/* Copies one path of a null-ended list into path as UTF-8, backslashes turned into slashes.
   Gives the next path of the list, or NULL at the list's end or when path is too small. */
static const uint16_t *next_path(const uint16_t *list, char *path, size_t size)
{
    size_t n = 0;
    if (list == NULL || *list == 0) return NULL;
    for (; *list; list++) {
        uint32_t c = *list;
        if (c >= 0xD800 && c < 0xDC00 && list[1] >= 0xDC00 && list[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++list - 0xDC00);
        if (n + 5 > size) return NULL;
        if (c == '\\') c = '/';
        if (c < 0x80) {
            path[n++] = (char)c;
        } else if (c < 0x800) {
            path[n++] = (char)(0xC0 | (c >> 6));
            path[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            path[n++] = (char)(0xE0 | (c >> 12));
            path[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            path[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            path[n++] = (char)(0xF0 | (c >> 18));
            path[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            path[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            path[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    path[n] = '\0';
    return list + 1;
}

/* Creates the missing folders above path; 0 on success. */
static int make_parent(const char *path)
{
    char parent[4096];
    snprintf(parent, sizeof parent, "%s", path);
    if (strrchr(parent, '/')) *strrchr(parent, '/') = '\0';
    return *parent ? make_folders(parent) : 0;
}

/* Calls apply for each entry of the folder from, with the path of the same name below to. */
static int each_entry(const char *from, const char *to, int (*apply)(const char *, const char *))
{
    DIR *dir = opendir(from);
    struct dirent *entry;
    int result = 0;
    if (dir == NULL) return -1;
    while (result == 0 && (entry = readdir(dir)) != NULL) {
        char source[4096], target[4096];
        if (!strcmp(entry->d_name, ".") || !strcmp(entry->d_name, "..")) continue;
        snprintf(source, sizeof source, "%s/%s", from, entry->d_name);
        snprintf(target, sizeof target, "%s/%s", to, entry->d_name);
        result = apply(source, target);
    }
    closedir(dir);
    return result;
}

/* Copies a file, or a folder with all it holds, to the path to. */
static int copy_entry(const char *from, const char *to)
{
    char buffer[65536];
    struct stat st;
    ssize_t n;
    int in, out, result = 0;
    if (stat(from, &st) != 0) return -1;
    if (S_ISDIR(st.st_mode)) {
        if (mkdir(to, 0755) != 0 && errno != EEXIST) return -1;
        return each_entry(from, to, copy_entry);
    }
    in = open(from, O_RDONLY);
    if (in < 0) return -1;
    out = open(to, O_WRONLY | O_CREAT | O_TRUNC, st.st_mode & 0777);
    if (out < 0) {
        close(in);
        return -1;
    }
    while ((n = read(in, buffer, sizeof buffer)) > 0)
        if (write(out, buffer, n) != n) result = -1;
    if (n < 0) result = -1;
    close(in);
    return close(out) == 0 ? result : -1;
}

/* Moves from to the path to, across file systems too. */
static int move_entry(const char *from, const char *to)
{
    if (rename(from, to) == 0) return 0;
    if (errno != EXDEV || copy_entry(from, to) != 0) return -1;
    return remove_tree(from, 0);
}

/* FO_COPY (with FOF_MULTIDESTFILES), FO_MOVE and FO_DELETE, silently; no recycle bin.
   Returns 0 on success, non-zero when any step fails. */
int SHFileOperation(SHFILEOPSTRUCT *op)
{
    char from[4096], to[4096];
    const uint16_t *sources = op->pFrom, *targets = op->pTo;
    int result = 0;
    if (op->wFunc == FO_COPY && !(op->fFlags & FOF_MULTIDESTFILES)) return 1;
    if (op->wFunc == FO_MOVE && (next_path(targets, to, sizeof to) == NULL || make_folders(to) != 0))
        return 1;
    while (result == 0 && (sources = next_path(sources, from, sizeof from)) != NULL) {
        size_t n = strlen(from);
        switch (op->wFunc) {
        case FO_COPY:
            targets = next_path(targets, to, sizeof to);
            result = targets && make_parent(to) == 0 ? copy_entry(from, to) : -1;
            break;
        case FO_MOVE:
            /* A path ending in *.* stands for every entry of its folder. */
            if (n >= 4 && !strcmp(from + n - 4, "/*.*")) {
                from[n - 4] = '\0';
                result = each_entry(from, to, move_entry);
            } else {
                char target[4096];
                const char *name = strrchr(from, '/');
                snprintf(target, sizeof target, "%s/%s", to, name ? name + 1 : from);
                result = move_entry(from, target);
            }
            break;
        case FO_DELETE:
            result = remove_tree(from, 0);
            break;
        default:
            result = -1;
        }
    }
    return result == 0 ? 0 : 1;
}
