/* Stand-in for the Windows shell32.dll calls FileCopier makes, built into libshell32.so
   beside FileCopier.exe, where Mono looks for DllImport("shell32.dll"). */
#include "burnarea.h"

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
