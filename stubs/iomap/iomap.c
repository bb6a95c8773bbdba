/* Stands in for the Windows file system's path handling (what Mono's removed MONO_IOMAP gave):
   loaded with LD_PRELOAD into a Mono process, it maps '\' to '/' in the paths of file-system calls, and a name that is
   not there to the one that differs only in case, so the program's Windows paths ("dir\\local\\collect\\X.dll") reach
   the files they name, and a share's (\\server\share) to the network folder of stubs/mpr; as a Mono profiler too
   (MONO_ENV_OPTIONS=--profile=iomap), it has Path split them at '\'. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <dirent.h>
#include <fcntl.h>
#include <limits.h>
#include <stdarg.h>
#include <stdio.h>
#include <strings.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <unistd.h>
#include <utime.h>

/* Replaces the name (one component of buf, ended by '\0') with the entry of its folder that differs only in case. */
static int match_case(char *buf, char *name)
{
    DIR *d; struct dirent *e; char c = *name; int found = 0;
    if (name > buf) *name = '\0';
    d = opendir(name > buf ? buf : ".");
    *name = c;
    if (d == NULL) return 0;
    while (!found && (e = readdir(d)) != NULL)
        if (strcasecmp(e->d_name, name) == 0) { memcpy(name, e->d_name, strlen(name)); found = 1; }
    closedir(d);
    return found;
}

/* Windows names ignore case (MONO_IOMAP=case did the same): each component that is not there takes the name
   of the entry that differs only in case; the first that matches none stays. */
static void fix_case(char *buf)
{
    char *name = buf, *end, c;
    for (;;) {
        while (*name == '/') name++;
        if (*name == '\0') return;
        end = name + strcspn(name, "/");
        c = *end; *end = '\0';
        if (faccessat(AT_FDCWD, buf, F_OK, AT_SYMLINK_NOFOLLOW) != 0 && !match_case(buf, name)) { *end = c; return; }
        *end = c; name = end;
    }
}

/* A Windows share \\server\share, which Mono reaches as /server/share, is on the network that SYSTEMUPDATE_SHARES names:
   its paths are found there once stubs/mpr has connected it (as connected/server/share). */
static void map_share(char *buf)
{
    const char *network = getenv("SYSTEMUPDATE_SHARES");
    char share[PATH_MAX];
    size_t n;
    if (network == NULL || buf[0] != '/' || faccessat(AT_FDCWD, buf, F_OK, AT_SYMLINK_NOFOLLOW) == 0) return;
    n = strcspn(buf + 1, "/") + 1;
    if (buf[n] == '\0') return;
    n += strcspn(buf + n + 1, "/") + 1;
    if (snprintf(share, sizeof share, "%s/connected%.*s", network, (int)n, buf) >= (int)sizeof share
        || faccessat(AT_FDCWD, share, F_OK, 0) != 0
        || snprintf(share, sizeof share, "%s/connected%s", network, buf) >= (int)sizeof share) return;
    strcpy(buf, share);
    fix_case(buf);
}

static const char *map(const char *path, char *buf)
{
    size_t i, n;
    if (path == NULL || (n = strlen(path)) >= PATH_MAX
        || (strchr(path, '\\') == NULL && faccessat(AT_FDCWD, path, F_OK, AT_SYMLINK_NOFOLLOW) == 0))
        return path;
    for (i = 0; i <= n; i++)
        buf[i] = path[i] == '\\' ? '/' : path[i];
    fix_case(buf);
    map_share(buf);
    return buf;
}

#define REAL(name) static __typeof__(&name) real; if (!real) real = (__typeof__(&name))dlsym(RTLD_NEXT, #name)

#define ONE_PATH(ret, name, params, args)                          \
    ret name params { char b[PATH_MAX]; REAL(name); path = map(path, b); return real args; }
#define TWO_PATHS(ret, name, params, args)                         \
    ret name params { char b1[PATH_MAX], b2[PATH_MAX]; REAL(name);   \
        from = map(from, b1); to = map(to, b2); return real args; }

int open(const char *path, int flags, ...)
{
    char b[PATH_MAX]; mode_t mode = 0; va_list ap; REAL(open);
    if (flags & (O_CREAT | O_TMPFILE)) { va_start(ap, flags); mode = va_arg(ap, mode_t); va_end(ap); }
    return real(map(path, b), flags, mode);
}
int open64(const char *path, int flags, ...)
{
    char b[PATH_MAX]; mode_t mode = 0; va_list ap; REAL(open64);
    if (flags & (O_CREAT | O_TMPFILE)) { va_start(ap, flags); mode = va_arg(ap, mode_t); va_end(ap); }
    return real(map(path, b), flags, mode);
}
int openat(int dir, const char *path, int flags, ...)
{
    char b[PATH_MAX]; mode_t mode = 0; va_list ap; REAL(openat);
    if (flags & (O_CREAT | O_TMPFILE)) { va_start(ap, flags); mode = va_arg(ap, mode_t); va_end(ap); }
    return real(dir, map(path, b), flags, mode);
}
ONE_PATH(FILE *, fopen, (const char *path, const char *mode), (path, mode))
ONE_PATH(FILE *, fopen64, (const char *path, const char *mode), (path, mode))
ONE_PATH(int, creat, (const char *path, mode_t mode), (path, mode))
ONE_PATH(int, stat, (const char *path, struct stat *st), (path, st))
ONE_PATH(int, lstat, (const char *path, struct stat *st), (path, st))
ONE_PATH(int, stat64, (const char *path, struct stat64 *st), (path, st))
ONE_PATH(int, lstat64, (const char *path, struct stat64 *st), (path, st))
ONE_PATH(int, __xstat, (int ver, const char *path, struct stat *st), (ver, path, st))
ONE_PATH(int, __lxstat, (int ver, const char *path, struct stat *st), (ver, path, st))
ONE_PATH(int, __xstat64, (int ver, const char *path, struct stat64 *st), (ver, path, st))
ONE_PATH(int, __lxstat64, (int ver, const char *path, struct stat64 *st), (ver, path, st))
ONE_PATH(int, access, (const char *path, int mode), (path, mode))
/* Windows code creates "a\\b\\c" in one call where the folders between do not exist yet:
   the managed side saw one name, so the folders between are made here. */
int mkdir(const char *path, mode_t mode)
{
    char b[PATH_MAX], *p; const char *m; REAL(mkdir);
    m = map(path, b);
    if (strchr(path, '\\') == NULL) return real(m, mode);
    for (p = strchr(b + 1, '/'); p != NULL; p = strchr(p + 1, '/')) {
        *p = '\0'; real(b, mode); *p = '/';
    }
    return real(b, mode);
}
ONE_PATH(int, rmdir, (const char *path), (path))
ONE_PATH(int, unlink, (const char *path), (path))
ONE_PATH(int, chdir, (const char *path), (path))
ONE_PATH(int, chmod, (const char *path, mode_t mode), (path, mode))
ONE_PATH(int, utime, (const char *path, const struct utimbuf *t), (path, t))
ONE_PATH(int, utimes, (const char *path, const struct timeval t[2]), (path, t))
ONE_PATH(int, truncate, (const char *path, off_t len), (path, len))
ONE_PATH(DIR *, opendir, (const char *path), (path))
ONE_PATH(char *, realpath, (const char *path, char *resolved), (path, resolved))
ONE_PATH(ssize_t, readlink, (const char *path, char *out, size_t len), (path, out, len))
TWO_PATHS(int, rename, (const char *from, const char *to), (from, to))
TWO_PATHS(int, link, (const char *from, const char *to), (from, to))
TWO_PATHS(int, symlink, (const char *from, const char *to), (from, to))

/* The program runs from its mapped path; an argument naming a file (as Mono passes a managed program to the runtime that
   runs it) is mapped too, as MONO_IOMAP did with the program of a new process, so the program's folder is its own. */
int execve(const char *path, char *const argv[], char *const envp[])
{
    char b[PATH_MAX], **args; const char *m; int i, n, rc; REAL(execve);
    for (n = 0; argv[n] != NULL; n++) ;
    if ((args = malloc((n + 1) * sizeof *args)) == NULL) return real(map(path, b), argv, envp);
    for (i = 0; i <= n; i++) {
        args[i] = argv[i];
        if (i > 0 && i < n && strchr(argv[i], '\\') != NULL && (m = map(argv[i], b)) != argv[i]
            && faccessat(AT_FDCWD, m, F_OK, 0) == 0)
            args[i] = strdup(m);
    }
    rc = real(map(path, b), args, envp);
    free(args);
    return rc;
}

/* Mono under MONO_IOMAP took '\' for Path's alternate directory separator, so Path.GetFileName, GetDirectoryName and
   Combine split the program's Windows paths as Windows does. Loaded as a Mono profiler (MONO_ENV_OPTIONS=--profile=iomap
   finds this in the preloaded library), it sets the same once the runtime has started. */
typedef struct { int unused; } MonoProfiler;
extern void *mono_profiler_create(MonoProfiler *) __attribute__((weak));
extern void mono_profiler_set_runtime_initialized_callback(void *, void (*)(MonoProfiler *)) __attribute__((weak));
extern void mono_profiler_set_domain_loaded_callback(void *, void (*)(MonoProfiler *, void *)) __attribute__((weak));
extern void *mono_domain_get(void) __attribute__((weak));
extern void *mono_get_corlib(void) __attribute__((weak));
extern void *mono_class_from_name(void *, const char *, const char *) __attribute__((weak));
extern void *mono_class_vtable(void *, void *) __attribute__((weak));
extern void mono_runtime_class_init(void *) __attribute__((weak));
extern void *mono_class_get_field_from_name(void *, const char *) __attribute__((weak));
extern void mono_field_static_set_value(void *, void *, void *) __attribute__((weak));
extern void mono_field_static_get_value(void *, void *, void *) __attribute__((weak));
extern char *mono_array_addr_with_size(void *, int, uintptr_t) __attribute__((weak));

static void windows_separators(MonoProfiler *prof, void *domain)
{
    void *corlib = mono_get_corlib(), *path, *vtable, *chars;
    unsigned short backslash = '\\';
    /* The first domain is made before the core library is there: it is set up once the runtime has started. */
    if (corlib == NULL || (path = mono_class_from_name(corlib, "System.IO", "Path")) == NULL
        || (vtable = mono_class_vtable(domain, path)) == NULL) return;
    mono_runtime_class_init(vtable);
    mono_field_static_set_value(vtable, mono_class_get_field_from_name(path, "AltDirectorySeparatorChar"), &backslash);
    /* PathSeparatorChars holds { DirectorySeparatorChar, AltDirectorySeparatorChar, VolumeSeparatorChar }. */
    mono_field_static_get_value(vtable, mono_class_get_field_from_name(path, "PathSeparatorChars"), &chars);
    memcpy(mono_array_addr_with_size(chars, sizeof backslash, 1), &backslash, sizeof backslash);
}

static void runtime_initialized(MonoProfiler *prof)
{
    windows_separators(prof, mono_domain_get());
}

void mono_profiler_init_iomap(const char *desc)
{
    void *handle;
    if (mono_profiler_create == NULL) return;
    handle = mono_profiler_create(NULL);
    mono_profiler_set_runtime_initialized_callback(handle, runtime_initialized);
    mono_profiler_set_domain_loaded_callback(handle, windows_separators);
}
