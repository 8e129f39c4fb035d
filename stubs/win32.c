/*
 * Stand-in for the two Windows DLL functions that TormeRa calls through P/Invoke:
 *   GetVolumeInformation (kernel32.dll), built as libkernel32.so: the volume serial
 *     number is the file system id that statvfs gives for the root path.
 *   AssocQueryString (Shlwapi.dll), built as libShlwapi.so: the program that opens
 *     http URLs is $BROWSER, else xdg-open.
 * Build: gcc -shared -fPIC -o libkernel32.so win32.c && gcc -shared -fPIC -o libShlwapi.so win32.c
 */
#include <stdlib.h>
#include <string.h>
#include <sys/statvfs.h>

int GetVolumeInformation(const char *rootPath, char *volumeName, int volumeNameSize,
                         unsigned int *serial, unsigned int *maxComponentLength,
                         unsigned int *fileSystemFlags, char *fileSystemName, int fileSystemNameSize)
{
    struct statvfs st;
    if (statvfs(rootPath && *rootPath ? rootPath : "/", &st) != 0)
        return 0;
    if (serial)
        *serial = (unsigned int)(st.f_fsid ^ (st.f_fsid >> 32));
    if (maxComponentLength)
        *maxComponentLength = (unsigned int)st.f_namemax;
    if (fileSystemFlags)
        *fileSystemFlags = 0;
    if (volumeName && volumeNameSize > 0)
        volumeName[0] = 0;
    if (fileSystemName && fileSystemNameSize > 0)
        fileSystemName[0] = 0;
    return 1;
}

#define S_OK 0
#define E_POINTER 0x80004003u
#define HRESULT_INSUFFICIENT_BUFFER 0x8007007Au

unsigned int AssocQueryString(int flags, int str, const char *assoc, const char *extra,
                              char *out, unsigned int *outSize)
{
    const char *browser = getenv("BROWSER");
    size_t len;
    if (browser == NULL || *browser == 0)
        browser = "xdg-open";
    if (outSize == NULL)
        return E_POINTER;
    len = strlen(browser);
    if (out == NULL || *outSize < len + 1) {
        *outSize = (unsigned int)(len + 1);
        return HRESULT_INSUFFICIENT_BUFFER;
    }
    memcpy(out, browser, len + 1);
    *outSize = (unsigned int)(len + 1);
    return S_OK;
}
