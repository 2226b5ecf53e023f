/*
 * Stand-in for RCore.dll, the native screen capture library that ScreenCaptureService imports,
 * which can't be had here. It reads the screens of the X display named by DISPLAY, keeps the
 * properties, state, active screen and stream size it is given, and while frames are wanted
 * delivers frames on its own thread at 30 per second, every 30th one (and the first) a key frame.
 * A frame is not a real encoding: it starts with the header "RCF1", stream width, stream height,
 * frame number (little-endian int32 each), followed by filler whose length grows with the size.
 */
#include <X11/Xlib.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef void (*frame_cb)(void *data, int length, int is_key_frame);
typedef void (*log_cb)(const char *message, int level);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t worker;
static int worker_running;
static frame_cb on_frame;
static log_cb on_log;
static int state;            /* 0 none yet, 1 ready, -1 the last init failed */
static int need_frames;
static int screen = -1;
static int width, height, dpi_x, dpi_y, left, top;
static int stream_width, stream_height;
static char encoder[64] = "auto";
static int cursor;

static void log_message(const char *message, int level)
{
    if (on_log) on_log(message, level);
}

/* Fills the size of the given X screen; returns the number of screens, 0 without a display. */
static int read_screens(int number, int *w, int *h, int *dx, int *dy)
{
    Display *display = XOpenDisplay(NULL);
    if (!display) return 0;
    int count = ScreenCount(display);
    if (number >= 0 && number < count) {
        *w = DisplayWidth(display, number);
        *h = DisplayHeight(display, number);
        int mm = DisplayWidthMM(display, number);
        *dx = *dy = mm > 0 ? (int)(*w * 25.4 / mm + 0.5) : 96;
    }
    XCloseDisplay(display);
    return count;
}

static void *frame_loop(void *arg)
{
    (void)arg;
    int number = 0;
    for (;;) {
        pthread_mutex_lock(&lock);
        if (!worker_running) { pthread_mutex_unlock(&lock); break; }
        int deliver = need_frames && state == 1 && on_frame;
        int w = stream_width, h = stream_height;
        frame_cb cb = on_frame;
        pthread_mutex_unlock(&lock);
        if (deliver) {
            int key = number % 30 == 0;
            int length = 16 + (w / 8) * (h / 8) / (key ? 4 : 32);
            uint8_t *data = calloc(1, length);
            int32_t header[4] = {0x31464352, w, h, number};
            memcpy(data, header, sizeof header);
            for (int i = 16; i < length; i++) data[i] = (uint8_t)(i + number);
            cb(data, length, key);
            free(data);
            number++;
        } else {
            number = 0;
        }
        struct timespec pause = {0, 33 * 1000 * 1000};
        nanosleep(&pause, NULL);
    }
    return NULL;
}

int RCore_Init(int display_number)
{
    int w = 0, h = 0, dx = 0, dy = 0;
    int count = read_screens(display_number, &w, &h, &dx, &dy);
    pthread_mutex_lock(&lock);
    int ok = display_number >= 0 && display_number < count;
    if (ok) {
        screen = display_number;
        width = w; height = h; dpi_x = dx; dpi_y = dy; left = 0; top = 0;
        stream_width = w; stream_height = h;
        state = 1;
        if (!worker_running) {
            worker_running = 1;
            pthread_create(&worker, NULL, frame_loop, NULL);
        }
    } else {
        state = -1;
    }
    pthread_mutex_unlock(&lock);
    log_message(ok ? "screen initialised" : "screen can't be initialised", ok ? 2 : 4);
    return ok;
}

int RCore_Close(void)
{
    pthread_mutex_lock(&lock);
    int running = worker_running;
    worker_running = 0;
    need_frames = 0;
    state = 0;
    screen = -1;
    pthread_mutex_unlock(&lock);
    if (running) pthread_join(worker, NULL);
    return 1;
}

int RCore_PropsSet(const char *name, const char *value)
{
    if (!name || !value) return 0;
    pthread_mutex_lock(&lock);
    int known = 1;
    if (strcmp(name, "encoder") == 0) {
        strncpy(encoder, value, sizeof encoder - 1);
    } else if (strcmp(name, "cursor") == 0) {
        cursor = strcmp(value, "0") != 0;
    } else {
        known = 0;
    }
    pthread_mutex_unlock(&lock);
    return known;
}

int RCore_StateGet(void)
{
    pthread_mutex_lock(&lock);
    int value = state;
    pthread_mutex_unlock(&lock);
    return value;
}

int RCore_GetScreenSize(int *w, int *h, int *dx, int *dy, int *l, int *t)
{
    pthread_mutex_lock(&lock);
    *w = width; *h = height; *dx = dpi_x; *dy = dpi_y; *l = left; *t = top;
    int active = screen;
    pthread_mutex_unlock(&lock);
    return active >= 0;
}

/* Answers a BSTR (length prefix, UTF-16 text) freed by the caller's marshaller with free(). */
void RCore_GetScreenName(uint16_t **name)
{
    char text[32];
    pthread_mutex_lock(&lock);
    int length = snprintf(text, sizeof text, "SCREEN%d", screen);
    pthread_mutex_unlock(&lock);
    uint8_t *bstr = malloc(4 + 2 * (length + 1));
    *(uint32_t *)bstr = 2 * length;
    uint16_t *chars = (uint16_t *)(bstr + 4);
    for (int i = 0; i <= length; i++) chars[i] = (uint8_t)text[i];
    *name = chars;
}

int RCore_GetScreenCount(int force_check)
{
    (void)force_check;
    int w, h, dx, dy;
    return read_screens(-1, &w, &h, &dx, &dy);
}

void RCore_NeedFrames(int needed)
{
    pthread_mutex_lock(&lock);
    need_frames = needed;
    pthread_mutex_unlock(&lock);
}

void RCore_WebPageSize(int w, int h)
{
    pthread_mutex_lock(&lock);
    if (w > 0 && h > 0) { stream_width = w; stream_height = h; }
    pthread_mutex_unlock(&lock);
}

void RCore_OnFrameready(frame_cb cb)
{
    pthread_mutex_lock(&lock);
    on_frame = cb;
    pthread_mutex_unlock(&lock);
}

void RCore_OnLog(log_cb cb)
{
    pthread_mutex_lock(&lock);
    on_log = cb;
    pthread_mutex_unlock(&lock);
}
