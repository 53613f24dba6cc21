/*
 * Stand-in for the Windows host: the few user32 and kernel32 entry points that ScreenElf calls,
 * built as libuser32.so (and found as libkernel32.so and libKernel32.so too) by stubs/windows/run.
 *
 * - SystemParametersInfo(SPI_SETDESKWALLPAPER) records the wallpaper's path: a line on standard
 *   output and the file that STUB_WALLPAPER_FILE names. It fails when no file is at that path.
 * - The desktop is the window chain Progman -> SHELLDLL_DefView -> SysListView32, there while the
 *   file that STUB_DESKTOP_FILE names exists. That file holds the icons, one a line: "x y label".
 *   The list view answers LVM_GETITEMCOUNT, LVM_GETITEMPOSITION, LVM_GETITEMTEXT and
 *   LVM_SETITEMPOSITION, which writes the moved icon back to the file.
 *   Toggling auto-arrange prints its new state.
 * - The "desktop process" is the caller's own: its memory is allocated, copied and freed here,
 *   through handles that OpenProcess gives and CloseHandle closes. As on Windows, a closed handle
 *   allocates and frees nothing, and MEM_RELEASE takes a size of 0. StubRemoteBlocks, called by
 *   the tests alone, counts the blocks still allocated.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define SPI_SETDESKWALLPAPER 20
#define GWL_STYLE (-16)
#define LVS_AUTOARRANGE 256
#define WM_COMMAND 273
#define IDM_TOGGLEAUTOARRANGE 28737
#define LVM_GETITEMCOUNT 4100
#define LVM_SETITEMPOSITION 4111
#define LVM_GETITEMPOSITION 4112
#define LVM_GETITEMTEXT 4141
#define MEM_RELEASE 32768

enum { PROGMAN = 0x101, DEFVIEW = 0x102, LISTVIEW = 0x103 };

/* Laid out as Desktop.LVITEM in Program.cs. */
typedef struct {
    int mask, iItem, iSubItem, state, stateMask;
    char *pszText;
    int cchTextMax, iImage, lParam, iIndent;
} LVITEM;

typedef struct { int x, y; } POINT;

static struct { int x, y; char label[260]; } icons[256];
static int autoArrange = 1;
static char handles[64];
static int blocks;

static const char *desktop_file(void)
{
    const char *f = getenv("STUB_DESKTOP_FILE");
    return f ? f : "desktop.txt";
}

/* Reads the icons; -1 when there is no desktop file. */
static int load_icons(void)
{
    FILE *f = fopen(desktop_file(), "r");
    int n = 0;
    if (!f) return -1;
    while (n < 256 && fscanf(f, "%d %d %259[^\n]", &icons[n].x, &icons[n].y, icons[n].label) == 3)
        n++;
    fclose(f);
    return n;
}

static void save_icons(int n)
{
    FILE *f = fopen(desktop_file(), "w");
    if (!f) return;
    for (int i = 0; i < n; i++)
        fprintf(f, "%d %d %s\n", icons[i].x, icons[i].y, icons[i].label);
    fclose(f);
}

int SystemParametersInfo(int uAction, int uParam, const char *lpvParam, int fuWinIni)
{
    const char *out = getenv("STUB_WALLPAPER_FILE");
    FILE *f;
    if (uAction != SPI_SETDESKWALLPAPER || !lpvParam || access(lpvParam, F_OK) != 0)
        return 0;
    printf("wallpaper: %s\n", lpvParam);
    fflush(stdout);
    if (out && (f = fopen(out, "w"))) {
        fprintf(f, "%s\n", lpvParam);
        fclose(f);
    }
    return 1;
}

intptr_t FindWindowA(const char *cls, const char *name)
{
    return cls && strcasecmp(cls, "Progman") == 0 && access(desktop_file(), F_OK) == 0 ? PROGMAN : 0;
}

intptr_t FindWindowExA(intptr_t parent, int childAfter, const char *cls, const char *name)
{
    if (!cls) return 0;
    if (parent == PROGMAN && strcasecmp(cls, "SHELLDLL_DefView") == 0) return DEFVIEW;
    if (parent == DEFVIEW && strcasecmp(cls, "SysListView32") == 0) return LISTVIEW;
    return 0;
}

intptr_t GetParent(intptr_t hWnd)
{
    return hWnd == LISTVIEW ? DEFVIEW : hWnd == DEFVIEW ? PROGMAN : 0;
}

int GetWindowLongA(intptr_t hWnd, int nIndex)
{
    return hWnd == LISTVIEW && nIndex == GWL_STYLE && autoArrange ? LVS_AUTOARRANGE : 0;
}

intptr_t GetWindowThreadProcessId(intptr_t hWnd, int *lpdwProcessId)
{
    *lpdwProcessId = getpid();
    return 1;
}

int SendMessageA(intptr_t hWnd, int msg, int wParam, intptr_t lParam)
{
    int n;
    if (hWnd == DEFVIEW && msg == WM_COMMAND && wParam == IDM_TOGGLEAUTOARRANGE) {
        autoArrange = !autoArrange;
        printf("auto-arrange: %s\n", autoArrange ? "on" : "off");
        fflush(stdout);
        return 0;
    }
    if (hWnd != LISTVIEW || (n = load_icons()) < 0) return 0;
    if (msg == LVM_GETITEMCOUNT) return n;
    if (wParam < 0 || wParam >= n) return 0;
    switch (msg) {
    case LVM_GETITEMPOSITION:
        ((POINT *)lParam)->x = icons[wParam].x;
        ((POINT *)lParam)->y = icons[wParam].y;
        return 1;
    case LVM_GETITEMTEXT: {
        LVITEM *item = (LVITEM *)lParam;
        if (item->cchTextMax <= 0) return 0;
        snprintf(item->pszText, item->cchTextMax, "%s", icons[wParam].label);
        return (int)strlen(item->pszText);
    }
    case LVM_SETITEMPOSITION:
        icons[wParam].x = (short)(lParam & 0xffff);
        icons[wParam].y = (short)((lParam >> 16) & 0xffff);
        save_icons(n);
        return 1;
    }
    return 0;
}

static int is_open(intptr_t h)
{
    return h > 0 && h < 64 && handles[h];
}

intptr_t OpenProcess(int dwDesiredAccess, int bInheritHandle, int dwProcessId)
{
    if (dwProcessId != getpid()) return 0;
    for (int i = 1; i < 64; i++)
        if (!handles[i]) {
            handles[i] = 1;
            return i;
        }
    return 0;
}

void *VirtualAllocEx(intptr_t hProcess, int lpAddress, int dwSize, int flAllocationType, int flProtect)
{
    if (!is_open(hProcess) || dwSize <= 0) return NULL;
    blocks++;
    return calloc(1, dwSize);
}

int VirtualFreeEx(intptr_t hProcess, void *lpAddress, int dwSize, int dwFreeType)
{
    if (!is_open(hProcess) || !lpAddress || (dwFreeType == MEM_RELEASE && dwSize != 0)) return 0;
    free(lpAddress);
    blocks--;
    return 1;
}

int StubRemoteBlocks(void)
{
    return blocks;
}

int ReadProcessMemory(intptr_t hProcess, const void *lpBaseAddress, void *lpBuffer, int nSize, int *lpNumberOfBytesRead)
{
    memcpy(lpBuffer, lpBaseAddress, nSize);
    *lpNumberOfBytesRead = nSize;
    return 1;
}

int WriteProcessMemory(intptr_t hProcess, void *lpBaseAddress, const void *lpBuffer, int nSize, int *lpNumberOfBytesWritten)
{
    memcpy(lpBaseAddress, lpBuffer, nSize);
    *lpNumberOfBytesWritten = nSize;
    return 1;
}

int CloseHandle(intptr_t hObject)
{
    if (!is_open(hObject)) return 0;
    handles[hObject] = 0;
    return 1;
}
