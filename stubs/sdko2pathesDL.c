/* Stand-in for the host system's native path library sdko2pathesDL.dll, which can't be had here.
   TranslateSDKO2Path replaces each %NAME% in a UTF-16 path with that environment variable's value. */
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

static size_t convert(const char *to, const char *from, char *in, size_t inLength, char *out, size_t outLength)
{
    iconv_t cd = iconv_open(to, from);
    size_t left = outLength;
    iconv(cd, &in, &inLength, &out, &left);
    iconv_close(cd);
    return outLength - left;
}

int TranslateSDKO2Path(const uint16_t *sourcePath, uint16_t **resultPath)
{
    uint16_t *result = malloc(2);
    size_t n = 0, i, j;
    for (i = 0; sourcePath[i]; i++)
    {
        if (sourcePath[i] != '%')
        {
            result = realloc(result, (n + 2) * 2);
            result[n++] = sourcePath[i];
            continue;
        }
        for (j = i + 1; sourcePath[j] && sourcePath[j] != '%'; j++);
        char name[4 * (j - i) + 1];
        name[convert("UTF-8", "UTF-16LE", (char *)(sourcePath + i + 1), 2 * (j - i - 1), name, sizeof name - 1)] = 0;
        const char *value = sourcePath[j] ? getenv(name) : NULL;
        if (!value)
        {
            free(result);
            return 0;
        }
        size_t length = strlen(value);
        result = realloc(result, (n + length + 1) * 2);
        n += convert("UTF-16LE", "UTF-8", (char *)value, length, (char *)(result + n), 2 * length) / 2;
        i = j;
    }
    result[n] = 0;
    *resultPath = result;
    return 1;
}
