/*
 * Stand-in for PdfLib, which writes the whiteboard's pages into a PDF file. It accepts the calls
 * and writes nothing: CreatePdf hands back a handle, AddPage and ClosePdf take it (UTF-16 paths).
 */
#include <stdlib.h>

#define EXPORT __declspec(dllexport)

EXPORT void *CreatePdf(const wchar_t *filePath)
{
    (void)filePath;
    return malloc(1);
}

EXPORT void AddPage(void *pdf, const wchar_t *imagePath)
{
    (void)pdf; (void)imagePath;
}

EXPORT void ClosePdf(void *pdf)
{
    free(pdf);
}
