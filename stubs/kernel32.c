/*
 * Stand-in for the geo calls of Windows' kernel32.dll, built into libkernel32.so and preloaded
 * (LD_PRELOAD), since Mono sends every kernel32.dll import to its own table. The nation is the one
 * of the machine's locale (LC_ALL, else LANG, as in en_US.UTF-8). A nation's id is this file's own
 * encoding of its two letters, not a Windows geo id, so GetGeoInfo computes the letters back from
 * it.
 */
#include <stdlib.h>
#include <string.h>

#define GEOCLASS_NATION 16
#define GEO_ISO2 4
#define GEOID_NOT_AVAILABLE (-1)
#define NATION_ID_BASE 0x10000

static int is_upper(char c)
{
    return c >= 'A' && c <= 'Z';
}

int GetUserGeoID(unsigned int GeoClass)
{
    const char *locale = getenv("LC_ALL");
    if (locale == NULL || *locale == '\0')
        locale = getenv("LANG");
    const char *nation = locale != NULL ? strchr(locale, '_') : NULL;

    if (GeoClass != GEOCLASS_NATION || nation == NULL || !is_upper(nation[1]) || !is_upper(nation[2]))
        return GEOID_NOT_AVAILABLE;
    return NATION_ID_BASE | (nation[1] << 8) | nation[2];
}

/* Writes the two letters and their terminating zero; answers that count, or 0 where it cannot. */
int GetGeoInfo(int GeoId, unsigned int GeoType, char *lpGeoData, int cchData, int language)
{
    char first = (char)((GeoId >> 8) & 0xFF), second = (char)(GeoId & 0xFF);

    if (GeoType != GEO_ISO2 || (GeoId & ~0xFFFF) != NATION_ID_BASE || !is_upper(first) || !is_upper(second)
        || lpGeoData == NULL || cchData < 3)
        return 0;
    lpGeoData[0] = first;
    lpGeoData[1] = second;
    lpGeoData[2] = '\0';
    return 3;
}
