/*
 * Stand-in for the sandbox service's native library wEventNotify (exports wEventNotify_*),
 * built for Linux so that CsCore's P/Invoke calls run here through their real marshalling.
 * It does not sandbox anything: it keeps the service's state in memory and reads processes
 * from /proc. Calls that return bool return true on failure, as the callers expect.
 *
 * Settings, read from the environment as the real service reads its policy:
 *   WEVENTNOTIFY_ILLEGAL_PROCESSES    comma-separated process names that must be closed first
 *   WEVENTNOTIFY_REGISTERED_PROGRAMS  comma-separated process names of registered programs
 *   WEVENTNOTIFY_INVALID_INSTALL_TYPE 1: the installation cannot host the secure browser
 *   WEVENTNOTIFY_REBOOT_REQUIRED      1: a restart is pending
 *   WEVENTNOTIFY_SERVICE_STAMP        a file whose modification time is the service's start
 *   WEVENTNOTIFY_LOG                  the file the service log is appended to
 */
#include <dirent.h>
#include <pthread.h>
#include <signal.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define PATH_CHARS 260
#define MAX_SETTINGS 64

typedef struct { uint32_t pid; uint16_t image_path[PATH_CHARS]; uint16_t window_title[PATH_CHARS]; } process_info;
typedef struct { uint16_t display_name[PATH_CHARS]; uint16_t path[PATH_CHARS]; uint16_t arguments[PATH_CHARS]; } program_info;
typedef struct { uint32_t id; char path[4096]; } parent_setting;
typedef struct { int pid; int ppid; unsigned long long start; char name[256]; char exe[4096]; } proc_entry;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static parent_setting parents[MAX_SETTINGS];
static int parent_count = 0;
static uint32_t next_id = 1;
static bool active = false;
static unsigned long long activated_at = 0;
static time_t loaded_at = 0;

static void to_utf16(uint16_t *dst, const char *src)
{
    int i = 0;
    for (; src[i] && i < PATH_CHARS - 1; i++) dst[i] = (unsigned char)src[i];
    dst[i] = 0;
}

static void from_utf16(char *dst, size_t size, const uint16_t *src)
{
    size_t i = 0;
    for (; src && src[i] && i < size - 1; i++) dst[i] = src[i] < 128 ? (char)src[i] : '?';
    dst[i] = 0;
}

static bool setting_on(const char *name)
{
    const char *v = getenv(name);
    return v && strcmp(v, "1") == 0;
}

static bool in_list(const char *env, const char *name)
{
    const char *list = getenv(env);
    size_t n = strlen(name);
    while (list && *list) {
        const char *end = strchr(list, ',');
        size_t len = end ? (size_t)(end - list) : strlen(list);
        if (len == n && strncmp(list, name, n) == 0) return true;
        list = end ? end + 1 : NULL;
    }
    return false;
}

static unsigned long long now_ticks(void)
{
    double up = 0;
    FILE *f = fopen("/proc/uptime", "r");
    if (f) { if (fscanf(f, "%lf", &up) != 1) up = 0; fclose(f); }
    return (unsigned long long)(up * sysconf(_SC_CLK_TCK));
}

/* Reads every process of /proc; the caller frees the result. */
static int read_processes(proc_entry **out)
{
    int count = 0, size = 256;
    proc_entry *list = malloc(sizeof(proc_entry) * size);
    DIR *dir = opendir("/proc");
    struct dirent *d;
    while (dir && (d = readdir(dir)) != NULL) {
        char path[64], buf[1024];
        int pid = atoi(d->d_name);
        if (pid <= 0) continue;
        snprintf(path, sizeof path, "/proc/%d/stat", pid);
        FILE *f = fopen(path, "r");
        if (!f) continue;
        size_t n = fread(buf, 1, sizeof buf - 1, f);
        fclose(f);
        buf[n] = 0;
        char *open = strchr(buf, '('), *close = strrchr(buf, ')');
        if (!open || !close) continue;
        if (count == size) list = realloc(list, sizeof(proc_entry) * (size *= 2));
        proc_entry *e = &list[count];
        memset(e, 0, sizeof *e);
        e->pid = pid;
        snprintf(e->name, sizeof e->name, "%.*s", (int)(close - open - 1), open + 1);
        /* after ")": state ppid ... field 22 is the start time; a zombie no longer runs */
        char *p = close + 2;
        if (*p == 'Z') continue;
        for (int field = 3; *p && field <= 22; field++) {
            if (field == 4) e->ppid = atoi(p);
            if (field == 22) e->start = strtoull(p, NULL, 10);
            p = strchr(p, ' ');
            if (!p) break;
            p++;
        }
        snprintf(path, sizeof path, "/proc/%d/exe", pid);
        ssize_t len = readlink(path, e->exe, sizeof e->exe - 1);
        e->exe[len > 0 ? len : 0] = 0;
        count++;
    }
    if (dir) closedir(dir);
    *out = list;
    return count;
}

static bool is_parent(const proc_entry *e)
{
    for (int i = 0; i < parent_count; i++)
        if (e->exe[0] && strcmp(parents[i].path, e->exe) == 0) return true;
    return false;
}

/* A process started after activation below a registered parent. */
static bool is_sandboxed(proc_entry *all, int count, const proc_entry *e)
{
    if (!active || e->start < activated_at) return false;
    for (int ppid = e->ppid, depth = 0; ppid > 1 && depth < 64; depth++) {
        const proc_entry *parent = NULL;
        for (int i = 0; i < count; i++) if (all[i].pid == ppid) { parent = &all[i]; break; }
        if (!parent) return false;
        if (is_parent(parent)) return true;
        ppid = parent->ppid;
    }
    return false;
}

static bool make_list(bool sandboxed, uint32_t *count, void **list)
{
    proc_entry *all;
    int n = read_processes(&all);
    process_info *result = calloc(n > 0 ? n : 1, sizeof(process_info));
    uint32_t found = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < n; i++) {
        bool match = sandboxed ? is_sandboxed(all, n, &all[i]) : in_list("WEVENTNOTIFY_ILLEGAL_PROCESSES", all[i].name);
        if (!match) continue;
        result[found].pid = (uint32_t)all[i].pid;
        to_utf16(result[found].image_path, all[i].exe[0] ? all[i].exe : all[i].name);
        to_utf16(result[found].window_title, all[i].name);
        found++;
    }
    pthread_mutex_unlock(&lock);
    free(all);
    *count = found;
    *list = result;
    return false;
}

bool wEventNotify_IsExistedSandbox(void)
{
    return active;
}

bool wEventNotify_GetSandboxProcessList(uint32_t *count, void **list)
{
    return make_list(true, count, list);
}

bool wEventNotify_GetIllegalProcessList(uint32_t *count, void **list)
{
    return make_list(false, count, list);
}

bool wEventNotify_GetRunningProgramList(uint32_t *count, void **list)
{
    proc_entry *all;
    int n = read_processes(&all);
    program_info *result = calloc(n > 0 ? n : 1, sizeof(program_info));
    uint32_t found = 0;
    for (int i = 0; i < n; i++) {
        if (!in_list("WEVENTNOTIFY_REGISTERED_PROGRAMS", all[i].name)) continue;
        to_utf16(result[found].display_name, all[i].name);
        to_utf16(result[found].path, all[i].exe);
        to_utf16(result[found].arguments, "");
        found++;
    }
    free(all);
    *count = found;
    *list = result;
    return false;
}

void wEventNotify_ReleaseSandboxProcessMemory(void *list)
{
    free(list);
}

static bool alive(int pid)
{
    char path[64], state = 0;
    snprintf(path, sizeof path, "/proc/%d/stat", pid);
    FILE *f = fopen(path, "r");
    if (!f) return false;
    if (fscanf(f, "%*d (%*[^)]) %c", &state) != 1) state = 0;
    fclose(f);
    return state != 0 && state != 'Z';
}

bool wEventNotify_RequestKillProcess(uint32_t count, const int32_t *pids, uint32_t timeout_ms)
{
    for (uint32_t i = 0; i < count; i++) kill(pids[i], SIGTERM);
    for (uint32_t waited = 0;; waited += 50) {
        bool remain = false;
        for (uint32_t i = 0; i < count; i++) remain |= alive(pids[i]);
        if (!remain) return false;
        if (waited >= timeout_ms) return true;
        usleep(50 * 1000);
    }
}

bool wEventNotify_AddProcessSetting(const uint16_t *path, uint32_t *id)
{
    pthread_mutex_lock(&lock);
    bool failed = parent_count == MAX_SETTINGS;
    if (!failed) {
        parents[parent_count].id = next_id++;
        from_utf16(parents[parent_count].path, sizeof parents[0].path, path);
        *id = parents[parent_count++].id;
    }
    pthread_mutex_unlock(&lock);
    return failed;
}

bool wEventNotify_DelProcessSetting(uint32_t id)
{
    bool failed = true;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < parent_count; i++) {
        if (parents[i].id != id) continue;
        parents[i] = parents[--parent_count];
        failed = false;
        break;
    }
    pthread_mutex_unlock(&lock);
    return failed;
}

bool wEventNotify_IsSandboxEnabled(void)
{
    return active;
}

bool wEventNotify_IsInvalidInstallType(void)
{
    return setting_on("WEVENTNOTIFY_INVALID_INSTALL_TYPE");
}

bool wEventNotify_IsRebootRequired(void)
{
    return setting_on("WEVENTNOTIFY_REBOOT_REQUIRED");
}

/* The service refuses an activation without a server to take the policy from. */
bool wEventNotify_Activate(const uint16_t *server)
{
    if (!server || !server[0]) return true;
    pthread_mutex_lock(&lock);
    active = true;
    activated_at = now_ticks();
    pthread_mutex_unlock(&lock);
    return false;
}

bool wEventNotify_Deactivate(void)
{
    pthread_mutex_lock(&lock);
    active = false;
    pthread_mutex_unlock(&lock);
    return false;
}

/* Seconds since the epoch at which the service last started. */
bool wEventNotify_GetServiceStartTime(uint64_t *time_value)
{
    const char *stamp = getenv("WEVENTNOTIFY_SERVICE_STAMP");
    struct stat st;
    if (!loaded_at) loaded_at = time(NULL);
    *time_value = stamp && stat(stamp, &st) == 0 ? (uint64_t)st.st_mtime : (uint64_t)loaded_at;
    return false;
}

void wEventNotify_WriteLog(const uint16_t *message)
{
    const char *file = getenv("WEVENTNOTIFY_LOG");
    char text[4096];
    FILE *f = file ? fopen(file, "a") : NULL;
    if (!f) return;
    from_utf16(text, sizeof text, message);
    fprintf(f, "%s\n", text);
    fclose(f);
}
