/* Stand-in for Windows' urlmon.dll, which this machine lacks: it keeps the process's user agent
 * for BridaFenClass.GetUserAgent and ChangeUserAgent. Built as liburlmon.so, with libUrlmon.so
 * linked to the same file so both DllImport names share one user agent. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define URLMON_OPTION_USERAGENT 0x10000001
#define E_OUTOFMEMORY 0x8007000EU
#define E_INVALIDARG 0x80070057U

static char *user_agent = NULL;

static const char *current_user_agent(void)
{
    return user_agent != NULL ? user_agent : "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 10.0)";
}

/* Copies the user agent with its terminating zero into buffer. length holds the buffer's size
 * and is set to the size the user agent needs; when that is more, nothing is copied. */
uint32_t ObtainUserAgentString(int32_t option, char *buffer, int32_t *length)
{
    const char *agent = current_user_agent();
    int32_t needed = (int32_t)strlen(agent) + 1;
    int32_t capacity = *length;

    (void)option;
    *length = needed;
    if (buffer == NULL || capacity < needed)
    {
        return E_OUTOFMEMORY;
    }
    memcpy(buffer, agent, needed);
    return 0;
}

/* Replaces the user agent with the first length bytes of buffer. */
int32_t UrlMkSetSessionOption(int32_t option, const char *buffer, int32_t length, int32_t reserved)
{
    char *copy;

    (void)reserved;
    if (option != URLMON_OPTION_USERAGENT || buffer == NULL || length < 0)
    {
        return (int32_t)E_INVALIDARG;
    }
    copy = malloc((size_t)length + 1);
    if (copy == NULL)
    {
        return (int32_t)E_OUTOFMEMORY;
    }
    memcpy(copy, buffer, (size_t)length);
    copy[length] = '\0';
    free(user_agent);
    user_agent = copy;
    return 0;
}
