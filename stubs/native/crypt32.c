/*
 * Stand-in for the crypt32 calls that SignatureVerifier makes, which can't be had here.
 * CryptQueryObject finds the signature a PE file carries (the PKCS#7 signed data in the
 * certificate table of its optional header) and fails for a file that carries none;
 * CryptMsgGetParam hands back that signed message's bytes (CMSG_ENCODED_MESSAGE); CryptMsgClose
 * and CertCloseStore free what was opened. It checks no signature: SignatureVerifier does.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define CERT_QUERY_OBJECT_FILE 1
#define CMSG_ENCODED_MESSAGE 29
#define WIN_CERT_TYPE_PKCS_SIGNED_DATA 2

typedef struct { size_t length; uint8_t data[]; } message;
typedef struct { message *signed_message; } store;

static uint32_t u32(const uint8_t *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint16_t u16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }

/* The length of the DER element at p, header included; 0 when it is not one. */
static size_t der_length(const uint8_t *p, size_t available)
{
    if (available < 2 || p[0] != 0x30) return 0;
    if (p[1] < 0x80) return 2 + p[1];
    size_t bytes = p[1] & 0x7f, length = 0;
    if (bytes == 0 || bytes > 4 || available < 2 + bytes) return 0;
    for (size_t i = 0; i < bytes; i++) length = length << 8 | p[2 + i];
    return 2 + bytes + length;
}

/* Reads a UTF-16 path, as the caller passes it, into UTF-8 (BMP characters). */
static void path_of(const uint16_t *wide, char *path, size_t size)
{
    size_t n = 0;
    for (; *wide && n + 4 < size; wide++) {
        uint16_t c = *wide;
        if (c < 0x80) path[n++] = (char)c;
        else if (c < 0x800) { path[n++] = (char)(0xc0 | c >> 6); path[n++] = (char)(0x80 | (c & 0x3f)); }
        else { path[n++] = (char)(0xe0 | c >> 12); path[n++] = (char)(0x80 | (c >> 6 & 0x3f)); path[n++] = (char)(0x80 | (c & 0x3f)); }
    }
    path[n] = 0;
}

static message *pe_signature(const char *path)
{
    FILE *file = fopen(path, "rb");
    if (!file) return NULL;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    fseek(file, 0, SEEK_SET);
    uint8_t *pe = size > 0 ? malloc((size_t)size) : NULL;
    message *result = NULL;
    if (pe && fread(pe, 1, (size_t)size, file) == (size_t)size && size > 0x40 && pe[0] == 'M' && pe[1] == 'Z') {
        uint32_t header = u32(pe + 0x3c);
        if (header + 24 + 2 <= (uint64_t)size && memcmp(pe + header, "PE\0\0", 4) == 0) {
            const uint8_t *optional = pe + header + 24;
            uint16_t magic = u16(optional);
            uint32_t directories = magic == 0x20b ? 112 : magic == 0x10b ? 96 : 0;
            /* Data directory 4 is the certificate table; its address is a file offset. */
            uint64_t entry = header + 24 + directories + 4 * 8;
            if (directories && entry + 8 <= (uint64_t)size) {
                uint32_t offset = u32(pe + entry), length = u32(pe + entry + 4);
                if (offset && length >= 8 && (uint64_t)offset + length <= (uint64_t)size
                    && u16(pe + offset + 6) == WIN_CERT_TYPE_PKCS_SIGNED_DATA) {
                    size_t der = der_length(pe + offset + 8, length - 8);
                    if (der && der <= length - 8 && (result = malloc(sizeof *result + der))) {
                        result->length = der;
                        memcpy(result->data, pe + offset + 8, der);
                    }
                }
            }
        }
    }
    free(pe);
    fclose(file);
    return result;
}

int CryptQueryObject(uint32_t object_type, const uint16_t *object, uint32_t expected_content,
                     uint32_t expected_format, uint32_t flags, uint32_t *encoding, uint32_t *content_type,
                     uint32_t *format_type, void **cert_store, void **msg, const void **context)
{
    (void)expected_content; (void)expected_format; (void)flags;
    if (object_type != CERT_QUERY_OBJECT_FILE || !object) return 0;
    char path[4096];
    path_of(object, path, sizeof path);
    message *signed_message = pe_signature(path);
    if (!signed_message) return 0;

    store *opened = malloc(sizeof *opened);
    opened->signed_message = signed_message;
    if (encoding) *encoding = 0x00010001;  /* X509_ASN_ENCODING | PKCS_7_ASN_ENCODING */
    if (content_type) *content_type = 10;  /* CERT_QUERY_CONTENT_PKCS7_SIGNED_EMBED */
    if (format_type) *format_type = 1;     /* CERT_QUERY_FORMAT_BINARY */
    if (cert_store) *cert_store = opened;
    if (msg) *msg = signed_message;
    if (context) *context = NULL;
    return 1;
}

int CryptMsgGetParam(void *msg, uint32_t param_type, uint32_t index, void *data, uint32_t *data_length)
{
    message *signed_message = msg;
    if (!signed_message || !data_length || param_type != CMSG_ENCODED_MESSAGE || index != 0) return 0;
    if (data) {
        if (*data_length < signed_message->length) { *data_length = (uint32_t)signed_message->length; return 0; }
        memcpy(data, signed_message->data, signed_message->length);
    }
    *data_length = (uint32_t)signed_message->length;
    return 1;
}

int CryptMsgClose(void *msg)
{
    free(msg);
    return 1;
}

/* The store only points at the message, which CryptMsgClose frees. */
int CertCloseStore(void *cert_store, uint32_t flags)
{
    (void)flags;
    free(cert_store);
    return 1;
}
