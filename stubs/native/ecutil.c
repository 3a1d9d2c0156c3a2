/*
 * Stand-in for ecutil.dll, the program's native helper library, exporting only the entry points
 * the program calls (Cdecl, UTF-16 strings). Real work where a few Windows calls do it: profile
 * values under HKEY_CURRENT_USER\Software\<path>, file copy, MD5 digests, screen DPI, bringing a
 * window to the front and capturing the screen to a file (GDI+). Plain stand-ins: CreateQR gives
 * a blank white bitmap of the asked size, StretchImage leaves the file as it is.
 */
#include <windows.h>
#include <wincrypt.h>
#include <gdiplus.h>
#include <wchar.h>

#define EXPORT __declspec(dllexport)

static ULONG_PTR g_gdiplusToken = 0;

/* "IxroRia\EasyControl3\SET" -> "Software\IxroRia\EasyControl3\SET" */
static void RegPath(const wchar_t *appPath, wchar_t *out, size_t n)
{
    _snwprintf(out, n, L"Software\\%ls", appPath);
    out[n - 1] = 0;
}

EXPORT int GetRegInt(const wchar_t *appPath, const wchar_t *keyName, DWORD *outVal)
{
    wchar_t path[1024];
    DWORD size = sizeof(DWORD);
    RegPath(appPath, path, 1024);
    return RegGetValueW(HKEY_CURRENT_USER, path, keyName, RRF_RT_REG_DWORD, NULL, outVal, &size) == ERROR_SUCCESS;
}

/* outVal holds 2048 bytes */
EXPORT int GetRegString(const wchar_t *appPath, const wchar_t *keyName, wchar_t *outVal)
{
    wchar_t path[1024];
    DWORD size = 2048;
    RegPath(appPath, path, 1024);
    return RegGetValueW(HKEY_CURRENT_USER, path, keyName, RRF_RT_REG_SZ, NULL, outVal, &size) == ERROR_SUCCESS;
}

EXPORT int SetRegInt(const wchar_t *appPath, const wchar_t *keyName, DWORD val)
{
    wchar_t path[1024];
    RegPath(appPath, path, 1024);
    return RegSetKeyValueW(HKEY_CURRENT_USER, path, keyName, REG_DWORD, &val, sizeof(val)) == ERROR_SUCCESS;
}

/* val is a BSTR */
EXPORT int SetRegString(const wchar_t *appPath, const wchar_t *keyName, const wchar_t *val)
{
    wchar_t path[1024];
    RegPath(appPath, path, 1024);
    return RegSetKeyValueW(HKEY_CURRENT_USER, path, keyName, REG_SZ, val, (DWORD)((wcslen(val) + 1) * sizeof(wchar_t))) == ERROR_SUCCESS;
}

EXPORT void InitECUtil(void)
{
    GdiplusStartupInput input = { 1, NULL, FALSE, FALSE };
    if (g_gdiplusToken == 0)
        GdiplusStartup(&g_gdiplusToken, &input, NULL);
}

/* The encoder follows the file's extension: png, jpg/jpeg, otherwise bmp. */
static int SaveBitmap(HBITMAP hbm, const wchar_t *path)
{
    static const CLSID bmp = { 0x557cf400, 0x1a04, 0x11d3, { 0x9a, 0x73, 0x00, 0x00, 0xf8, 0x1e, 0xf3, 0x2e } };
    CLSID enc = bmp;
    const wchar_t *ext = wcsrchr(path, L'.');
    GpBitmap *img = NULL;
    int ok;
    if (ext && _wcsicmp(ext, L".png") == 0)
        enc.Data1 = 0x557cf406;
    else if (ext && (_wcsicmp(ext, L".jpg") == 0 || _wcsicmp(ext, L".jpeg") == 0))
        enc.Data1 = 0x557cf401;
    if (GdipCreateBitmapFromHBITMAP(hbm, NULL, &img) != Ok)
        return 0;
    ok = GdipSaveImageToFile((GpImage *)img, path, &enc, NULL) == Ok;
    GdipDisposeImage((GpImage *)img);
    return ok;
}

EXPORT int CaptureScreen(const wchar_t *savePath, int hasAlpha)
{
    int w = GetSystemMetrics(SM_CXSCREEN), h = GetSystemMetrics(SM_CYSCREEN);
    HDC screen = GetDC(NULL);
    HDC mem = CreateCompatibleDC(screen);
    HBITMAP hbm = CreateCompatibleBitmap(screen, w, h);
    HGDIOBJ old = SelectObject(mem, hbm);
    int ok;
    (void)hasAlpha;
    InitECUtil();
    BitBlt(mem, 0, 0, w, h, screen, 0, 0, SRCCOPY | CAPTUREBLT);
    SelectObject(mem, old);
    ok = SaveBitmap(hbm, savePath);
    DeleteObject(hbm);
    DeleteDC(mem);
    ReleaseDC(NULL, screen);
    return ok;
}

EXPORT int GetDPI(void)
{
    HDC screen = GetDC(NULL);
    int dpi = GetDeviceCaps(screen, LOGPIXELSX);
    ReleaseDC(NULL, screen);
    return dpi;
}

EXPORT HBITMAP CreateQR(const wchar_t *str, int width)
{
    HDC screen = GetDC(NULL);
    HDC mem = CreateCompatibleDC(screen);
    HBITMAP hbm = CreateCompatibleBitmap(screen, width, width);
    HGDIOBJ old = SelectObject(mem, hbm);
    RECT rc = { 0, 0, width, width };
    (void)str;
    FillRect(mem, &rc, (HBRUSH)GetStockObject(WHITE_BRUSH));
    SelectObject(mem, old);
    DeleteDC(mem);
    ReleaseDC(NULL, screen);
    return hbm;
}

EXPORT void StretchImage(const wchar_t *filePath, int width, int height, int keepRatio)
{
    (void)filePath; (void)width; (void)height; (void)keepRatio;
}

EXPORT int ECCopyFile(const wchar_t *fileSrc, const wchar_t *fileDst)
{
    return CopyFileW(fileSrc, fileDst, FALSE) != 0;
}

/* MD5 of the bytes as 32 lowercase hex digits, UTF-16, NUL-terminated. */
typedef BOOL (*FeedFn)(HCRYPTHASH hash, void *ctx);

static int Md5Hex(FeedFn feed, void *ctx, wchar_t *out)
{
    HCRYPTPROV prov = 0;
    HCRYPTHASH hash = 0;
    BYTE digest[16];
    DWORD len = sizeof(digest);
    int ok = 0, i;
    out[0] = 0;
    if (!CryptAcquireContextW(&prov, NULL, NULL, PROV_RSA_FULL, CRYPT_VERIFYCONTEXT))
        return 0;
    if (CryptCreateHash(prov, CALG_MD5, 0, 0, &hash)) {
        if (feed(hash, ctx) && CryptGetHashParam(hash, HP_HASHVAL, digest, &len, 0)) {
            for (i = 0; i < 16; i++)
                swprintf(out + i * 2, 3, L"%02x", digest[i]);
            ok = 1;
        }
        CryptDestroyHash(hash);
    }
    CryptReleaseContext(prov, 0);
    return ok;
}

struct Mem { const BYTE *data; int len; };

static BOOL FeedMem(HCRYPTHASH hash, void *ctx)
{
    struct Mem *m = (struct Mem *)ctx;
    return CryptHashData(hash, m->data, (DWORD)m->len, 0);
}

static BOOL FeedFile(HCRYPTHASH hash, void *ctx)
{
    BYTE buf[65536];
    DWORD nr;
    BOOL ok = TRUE;
    HANDLE f = CreateFileW((const wchar_t *)ctx, GENERIC_READ, FILE_SHARE_READ, NULL, OPEN_EXISTING, 0, NULL);
    if (f == INVALID_HANDLE_VALUE)
        return FALSE;
    while (ok && ReadFile(f, buf, sizeof(buf), &nr, NULL) && nr > 0)
        ok = CryptHashData(hash, buf, nr, 0);
    CloseHandle(f);
    return ok;
}

EXPORT int ECGetFileMD5(const wchar_t *filePath, wchar_t *ptrMd5)
{
    return Md5Hex(FeedFile, (void *)filePath, ptrMd5);
}

EXPORT void ECGetMD5(const void *data, int len, wchar_t *pMd5)
{
    struct Mem m = { (const BYTE *)data, len };
    Md5Hex(FeedMem, &m, pMd5);
}

EXPORT void ECSetWindowFront(HWND hWnd)
{
    if (IsIconic(hWnd))
        ShowWindow(hWnd, SW_RESTORE);
    BringWindowToTop(hWnd);
    SetForegroundWindow(hWnd);
}
