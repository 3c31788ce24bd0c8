/*
 * Stand-in for librtlsdr's open and close with one dongle at index 0, which can't be had here.
 * Built on Linux only, as librtlsdr.so.
 */
#include <stdint.h>

static int s_dongle;

int rtlsdr_open(void **dev, uint32_t index)
{
    if (index != 0) return -1;
    *dev = &s_dongle;
    return 0;
}

int rtlsdr_close(void *dev)
{
    return dev == &s_dongle ? 0 : -1;
}
