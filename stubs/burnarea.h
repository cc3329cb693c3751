/* Stand-in for where the Windows shell keeps the CD burn area: the folder named by the
   environment variable CDBURN_AREA, else $HOME/.cdburn_area. Also the file helpers that
   shell32.c and ole32.c share. */
#ifndef BURNAREA_H
#define BURNAREA_H

#define _XOPEN_SOURCE 700

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <ftw.h>
#include <sys/stat.h>

/* Creates every missing folder of path, as mkdir -p does; 0 on success. */
static int make_folders(const char *path)
{
    char buf[4096];
    size_t i, n = strlen(path);
    if (n == 0 || n >= sizeof buf) return -1;
    memcpy(buf, path, n + 1);
    for (i = 1; i <= n; i++) {
        if (buf[i] == '/' || buf[i] == '\0') {
            char c = buf[i];
            buf[i] = '\0';
            if (mkdir(buf, 0755) != 0 && errno != EEXIST) return -1;
            buf[i] = c;
        }
    }
    return 0;
}

/* Writes the burn area's folder into path, creating it when missing; 0 on success. */
static int burn_area(char *path, size_t size)
{
    const char *area = getenv("CDBURN_AREA");
    const char *home = getenv("HOME");
    int n;
    if (area && *area)
        n = snprintf(path, size, "%s", area);
    else
        n = snprintf(path, size, "%s/.cdburn_area", home ? home : "/tmp");
    if (n < 0 || (size_t)n >= size) return -1;
    return make_folders(path);
}

static int keep_root;

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    (void)st;
    (void)flag;
    if (keep_root && ftw->level == 0) return 0;
    return remove(path);
}

/* Removes path with all it holds; with keep set, only what it holds. 0 on success. */
static int remove_tree(const char *path, int keep)
{
    keep_root = keep;
    return nftw(path, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
}

#endif
