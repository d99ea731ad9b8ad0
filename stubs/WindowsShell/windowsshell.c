/*
 * Stand-in for the user32.dll and shlwapi.dll functions that Selmetra.Thermography.SmartView's MainForm and
 * ReportWizard call through DllImport: SetForegroundWindow, SetWindowPos (user32) and StrCmpLogicalW (shlwapi).
 * Mono maps both DLL names to this library with <dllmap> in Selmetra.Thermography.SmartView.exe.config.
 *
 * Window calls: under Mono's Windows Forms a window handle is the toolkit's own; there is no window manager
 * call to hand on to, so a call on a non-null handle succeeds and one on a null handle fails, as user32 does.
 * StrCmpLogicalW: the shell's "natural" order of two UTF-16 strings: runs of digits compare by their numeric
 * value (leading zeros ignored), other characters case-insensitively; returns -1, 0 or 1.
 */
#include <stdint.h>
#include <stddef.h>

int SetForegroundWindow(void *hWnd)
{
    return hWnd != NULL;
}

void *SetWindowPos(void *hWnd, void *hWndInsertAfter, int x, int y, int cx, int cy, unsigned int flags)
{
    (void)hWndInsertAfter; (void)x; (void)y; (void)cx; (void)cy; (void)flags;
    return hWnd != NULL ? (void *)1 : NULL;
}

static int is_digit(uint16_t c) { return c >= '0' && c <= '9'; }

static uint16_t fold(uint16_t c)
{
    if (c >= 'A' && c <= 'Z') return (uint16_t)(c - 'A' + 'a');
    if (c >= 0xC0 && c <= 0xDE && c != 0xD7) return (uint16_t)(c + 0x20);
    return c;
}

int StrCmpLogicalW(const uint16_t *a, const uint16_t *b)
{
    if (a == NULL || b == NULL)
        return a == b ? 0 : (a == NULL ? -1 : 1);
    while (*a && *b)
    {
        if (is_digit(*a) && is_digit(*b))
        {
            const uint16_t *sa = a, *sb = b;
            while (*sa == '0') sa++;
            while (*sb == '0') sb++;
            const uint16_t *ea = sa, *eb = sb;
            while (is_digit(*ea)) ea++;
            while (is_digit(*eb)) eb++;
            ptrdiff_t la = ea - sa, lb = eb - sb;
            if (la != lb) return la < lb ? -1 : 1;
            for (; sa < ea; sa++, sb++)
                if (*sa != *sb) return *sa < *sb ? -1 : 1;
            while (is_digit(*a)) a++;
            while (is_digit(*b)) b++;
            continue;
        }
        uint16_t ca = fold(*a), cb = fold(*b);
        if (ca != cb) return ca < cb ? -1 : 1;
        a++; b++;
    }
    if (*a) return 1;
    if (*b) return -1;
    return 0;
}
