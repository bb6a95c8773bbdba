/* Stands in for kernel32.dll's DeleteFileW, the one kernel32 call through which Telrevex.Common deletes files
   (DiskUtilities.DeleteFileLongPath). Mono sends every kernel32.dll import to its own compatibility entries, which lack
   DeleteFile; Telrevex.Common.dll.config (copied beside Telrevex.Common.dll) maps DeleteFile to this libkernel32.so.
   Like DeleteFileW it takes a UTF-16 path, deletes that file, and returns nonzero on success, zero (errno set) on failure. */
#include <errno.h>
#include <stdint.h>
#include <unistd.h>

int DeleteFileW(const uint16_t *path)
{
    char buf[4096];
    size_t n = 0;
    uint32_t c;
    for (; path != NULL && *path != 0; path++) {
        c = *path;
        if (c >= 0xD800 && c < 0xDC00 && path[1] >= 0xDC00 && path[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++path - 0xDC00);
        if (n + 4 >= sizeof buf) {
            errno = ENAMETOOLONG;
            return 0;
        }
        if (c < 0x80) {
            buf[n++] = (char)c;
        } else if (c < 0x800) {
            buf[n++] = (char)(0xC0 | c >> 6);
            buf[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            buf[n++] = (char)(0xE0 | c >> 12);
            buf[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            buf[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            buf[n++] = (char)(0xF0 | c >> 18);
            buf[n++] = (char)(0x80 | (c >> 12 & 0x3F));
            buf[n++] = (char)(0x80 | (c >> 6 & 0x3F));
            buf[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    buf[n] = '\0';
    return unlink(buf) == 0;
}
