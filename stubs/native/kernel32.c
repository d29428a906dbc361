/* Stand-in for the kernel32.dll function that DeskPcWs P/Invokes (GetLocalTime), built as libkernel32.so.
   Mono's own config sends every kernel32.dll import to Mono itself, so DeskPcWs's App.config maps kernel32.dll
   to this library (found through LD_LIBRARY_PATH). */
#include <stdint.h>
#include <sys/time.h>
#include <time.h>

typedef struct
{
    int16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

void GetLocalTime(SYSTEMTIME *st)
{
    struct timeval tv;
    struct tm local;
    gettimeofday(&tv, NULL);
    localtime_r(&tv.tv_sec, &local);
    st->wYear = (int16_t)(local.tm_year + 1900);
    st->wMonth = (int16_t)(local.tm_mon + 1);
    st->wDayOfWeek = (int16_t)local.tm_wday;
    st->wDay = (int16_t)local.tm_mday;
    st->wHour = (int16_t)local.tm_hour;
    st->wMinute = (int16_t)local.tm_min;
    st->wSecond = (int16_t)local.tm_sec;
    st->wMilliseconds = (int16_t)(tv.tv_usec / 1000);
}
