/* Stand-in for Windows CE's coredll.dll and toolhelp.dll, the device's OS, for the calls that FirmwareInstall
 * and StartupShell make. Mono maps the DLL names to this library through <dllmap> in each program's App.config.
 * The memory division is kept in memory, so that what is set is read back; the toolhelp snapshot lists this
 * machine's processes from /proc. Display, backlight, audio and cursor calls do nothing and report success. */
#include <dirent.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MAX_PATH 260

static uint32_t store_pages = 4096, ram_pages = 4096;
static const uint32_t page_size = 4096;

int GetSystemMemoryDivision(uint32_t *store, uint32_t *ram, uint32_t *size)
{
	*store = store_pages;
	*ram = ram_pages;
	*size = page_size;
	return 1;
}

int SetSystemMemoryDivision(uint32_t store)
{
	uint32_t total = store_pages + ram_pages;
	if (store > total)
		return 3; /* Failed */
	store_pages = store;
	ram_pages = total - store;
	return 0; /* Changed */
}

int SetCursorPos(int x, int y) { return 1; }
void AudioUpdateFromRegistry(void) { }
int SetDevicePower(const char *device, int flags, int state) { return 0; }
void *GetDC(void *wnd) { static int dc; return &dc; }
int ReleaseDC(void *wnd, void *dc) { return 1; }
intptr_t ExtEscape(void *dc, int esc, int in_size, int in_data, int out_size, int *out_data) { return 1; }

typedef struct {
	int32_t dwSize, cntUsage, th32ProcessID, th32DefaultHeapID, th32ModuleID, cntThreads,
		th32ParentProcessID, pcPriClassBase, dwFlags;
	char szExeFile[MAX_PATH];
	int32_t th32MemoryBase, th32AccessKey;
} PROCESSENTRY32;

typedef struct {
	int count, next;
	int32_t *pids;
	char (*names)[MAX_PATH];
} snapshot;

void *CreateToolhelp32Snapshot(int flags, int pid)
{
	snapshot *s = calloc(1, sizeof(snapshot));
	DIR *proc = opendir("/proc");
	struct dirent *d;
	while (proc && (d = readdir(proc)) != NULL) {
		char link[64], exe[PATH_MAX];
		int id = atoi(d->d_name);
		ssize_t n;
		if (id <= 0)
			continue;
		snprintf(link, sizeof link, "/proc/%d/exe", id);
		if ((n = readlink(link, exe, sizeof exe - 1)) <= 0)
			continue; /* kernel threads have no executable */
		exe[n] = 0;
		s->pids = realloc(s->pids, (s->count + 1) * sizeof *s->pids);
		s->names = realloc(s->names, (s->count + 1) * sizeof *s->names);
		s->pids[s->count] = id;
		snprintf(s->names[s->count], MAX_PATH, "%s", strrchr(exe, '/') ? strrchr(exe, '/') + 1 : exe);
		s->count++;
	}
	if (proc)
		closedir(proc);
	return s;
}

int Process32Next(void *handle, PROCESSENTRY32 *entry)
{
	snapshot *s = handle;
	if (s->next >= s->count)
		return 0;
	entry->th32ProcessID = s->pids[s->next];
	snprintf(entry->szExeFile, MAX_PATH, "%s", s->names[s->next]);
	s->next++;
	return 1;
}

int Process32First(void *handle, PROCESSENTRY32 *entry)
{
	((snapshot *)handle)->next = 0;
	return Process32Next(handle, entry);
}

int CloseToolhelp32Snapshot(void *handle)
{
	snapshot *s = handle;
	free(s->pids);
	free(s->names);
	free(s);
	return 1;
}
