/* Stand-in for the Windows API that SparkleClient imports (winspool.drv and kernel32), which this
 * machine lacks. The spooler calls write the bytes of each RAW document to <printer>.prn in the
 * working directory; AllocConsole and FreeConsole succeed and do nothing. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct { FILE *file; char name[256]; } printer;

int64_t OpenPrinter(const uint16_t *name, printer **handle, int32_t defaults)
{
    printer *p = calloc(1, sizeof(printer));
    size_t i = 0;
    for (; name[i] && i < sizeof(p->name) - 5; i++) p->name[i] = name[i] < 128 ? (char)name[i] : '_';
    snprintf(p->name + i, 5, ".prn");
    *handle = p;
    return 1;
}

int64_t StartDocPrinter(printer *p, int32_t level, void *docInfo)
{
    p->file = fopen(p->name, "ab");
    return p->file != NULL;
}

int64_t StartPagePrinter(printer *p) { return 1; }

int WritePrinter(printer *p, const void *bytes, uint32_t count, uint32_t *written)
{
    *written = p->file ? (uint32_t)fwrite(bytes, 1, count, p->file) : 0;
    return *written == count;
}

int64_t EndPagePrinter(printer *p) { return 1; }

int64_t EndDocPrinter(printer *p)
{
    if (p->file) fclose(p->file);
    p->file = NULL;
    return 1;
}

int64_t ClosePrinter(printer *p)
{
    free(p);
    return 1;
}

int AllocConsole(void) { return 1; }
int FreeConsole(void) { return 1; }
