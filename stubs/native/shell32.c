/*
 * Stand-in for shell32's SHGetKnownFolderPath, which WritingFilesService asks for the Downloads
 * folder and which can't be had here. For the Downloads id it answers the user's Downloads folder
 * ($XDG_DOWNLOAD_DIR, else $HOME/Downloads, made if missing) as UTF-16 text in memory the caller
 * frees; for any other id it answers nothing.
 * Mono's DllImport does not apply PreserveSig = false: the call arrives as (id, flags, token) and
 * the value returned is read as the path itself, so the path is returned rather than an HRESULT.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } guid;

static const guid downloads = {0x374DE290, 0x123F, 0x4565, {0x91, 0x64, 0x39, 0xC4, 0x92, 0x5E, 0x46, 0x7B}};

uint16_t *SHGetKnownFolderPath(const guid *id, uint32_t flags, void *token)
{
    (void)flags; (void)token;
    if (!id || memcmp(id, &downloads, sizeof downloads) != 0) return NULL;

    const char *folder = getenv("XDG_DOWNLOAD_DIR");
    char buffer[4096];
    if (!folder || !*folder) {
        const char *home = getenv("HOME");
        if (!home || strlen(home) + 11 > sizeof buffer) return NULL;
        strcpy(buffer, home);
        strcat(buffer, "/Downloads");
        folder = buffer;
    }
    mkdir(folder, 0755);

    /* The path's UTF-8 bytes become UTF-16 text, which is what the caller reads. */
    size_t in_left = strlen(folder) + 1, out_left = 2 * in_left;
    uint16_t *text = malloc(out_left);
    iconv_t convert = iconv_open("UTF-16LE", "UTF-8");
    if (!text || convert == (iconv_t)-1) { free(text); return NULL; }
    char *in = (char *)folder, *out = (char *)text;
    size_t result = iconv(convert, &in, &in_left, &out, &out_left);
    iconv_close(convert);
    if (result == (size_t)-1) { free(text); return NULL; }
    return text;
}
