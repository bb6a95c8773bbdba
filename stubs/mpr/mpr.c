/* Stands in for mpr.dll, the Windows network connection function WNetAddConnection2 that UNCAccessWithCredentials calls.
   The network is the folder named by SYSTEMUPDATE_SHARES: <server>/<share>/ holds a share's files and <server>/<share>.account
   the user and password it takes (a line each; a share without one takes the caller's own account, no credentials).
   Connecting \\server\share (or a folder in it) with those credentials links the share as connected/<server>/<share>,
   where stubs/iomap finds its paths (Mono reaches \\server\share\x as /server/share/x); once connected, the share takes
   no credentials. Built as libmpr.so, which Mono loads for "mpr.dll". */
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_BAD_NET_NAME 67
#define ERROR_NO_NETWORK 1222
#define ERROR_LOGON_FAILURE 1326

/* NETRESOURCE as the caller marshals it (ANSI strings). */
typedef struct {
    int scope, type, display_type, usage;
    const char *local_name, *remote_name, *comment, *provider;
} NetResource;

/* The next line of f without its line end, in buf; "" at the end of the file. */
static const char *line(FILE *f, char *buf, size_t len)
{
    if (fgets(buf, (int)len, f) == NULL) buf[0] = '\0';
    buf[strcspn(buf, "\r\n")] = '\0';
    return buf;
}

static int same(const char *given, const char *expected)
{
    return given != NULL && strcmp(given, expected) == 0;
}

int WNetAddConnection2(NetResource *resource, const char *password, const char *user, int flags)
{
    const char *network = getenv("SYSTEMUPDATE_SHARES"), *remote;
    char server[NAME_MAX + 1], share[NAME_MAX + 1], target[PATH_MAX], path[PATH_MAX + 16], name[256], word[256];
    struct stat st;
    FILE *account;
    size_t n;

    if (network == NULL || resource == NULL || (remote = resource->remote_name) == NULL)
        return ERROR_NO_NETWORK;
    /* \\server\share, or a folder in it */
    remote += strspn(remote, "\\/");
    n = strcspn(remote, "\\/");
    if (n == 0 || n > NAME_MAX) return ERROR_BAD_NET_NAME;
    memcpy(server, remote, n); server[n] = '\0';
    remote += n + strspn(remote + n, "\\/");
    n = strcspn(remote, "\\/");
    if (n == 0 || n > NAME_MAX) return ERROR_BAD_NET_NAME;
    memcpy(share, remote, n); share[n] = '\0';

    snprintf(target, sizeof target, "%s/%s/%s", network, server, share);
    if (stat(target, &st) != 0 || !S_ISDIR(st.st_mode))
        return ERROR_BAD_NET_NAME;
    /* A share that is connected already takes no credentials: the connection's own are used. */
    snprintf(path, sizeof path, "%s/connected/%s/%s", network, server, share);
    if (user == NULL && password == NULL && stat(path, &st) == 0)
        return 0;
    snprintf(path, sizeof path, "%s.account", target);
    if ((account = fopen(path, "r")) != NULL) {
        int granted = same(user, line(account, name, sizeof name)) && same(password, line(account, word, sizeof word));
        fclose(account);
        if (!granted) return ERROR_LOGON_FAILURE;
    }

    snprintf(path, sizeof path, "%s/connected", network);
    mkdir(path, 0755);
    snprintf(path, sizeof path, "%s/connected/%s", network, server);
    mkdir(path, 0755);
    snprintf(path, sizeof path, "%s/connected/%s/%s", network, server, share);
    if (symlink(target, path) != 0 && errno != EEXIST)
        return ERROR_NO_NETWORK;
    return 0;
}
