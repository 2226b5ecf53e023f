/*
 * Stand-in for the user32 input calls that InputInjector makes, which can't be had here. It
 * injects nothing: it records each call, one line each, appended to the file that
 * $USER32_STUB_LOG names (nothing is recorded when it is unset):
 *   SetCursorPos <x> <y> | mouse_event <flags> <data> | keybd_event <virtual key> <flags>
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static void record(const char *format, long a, long b)
{
    const char *path = getenv("USER32_STUB_LOG");
    if (!path || !*path) return;
    FILE *log = fopen(path, "a");
    if (!log) return;
    fprintf(log, format, a, b);
    fputc('\n', log);
    fclose(log);
}

int SetCursorPos(int x, int y)
{
    record("SetCursorPos %ld %ld", x, y);
    return 1;
}

void mouse_event(uint32_t flags, int dx, int dy, int data, uintptr_t extra)
{
    (void)dx; (void)dy; (void)extra;
    record("mouse_event %ld %ld", flags, data);
}

void keybd_event(uint8_t virtual_key, uint8_t scan_code, uint32_t flags, uintptr_t extra)
{
    (void)scan_code; (void)extra;
    record("keybd_event %ld %ld", virtual_key, flags);
}
