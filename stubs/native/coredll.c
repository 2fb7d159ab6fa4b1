/* Stand-in for Windows CE's coredll.dll: the calls the suite makes into the phone's core library.
   Window and device calls are no-ops, times are converted for real, the pointer position comes from
   the X server and CreateProcess starts a program from the app folder or PATH. */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>
#include <X11/Xlib.h>

#define TICKS_PER_SECOND 10000000LL
#define SECONDS_1601_TO_1970 11644473600LL

typedef struct
{
	uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

typedef struct
{
	int32_t x, y;
} POINT;

void *GetForegroundWindow(void)
{
	return NULL;
}

int SetForegroundWindow(void *hwnd)
{
	return 1;
}

void keybd_event(uint8_t vk, uint8_t scan, uint32_t flags, uint32_t extra)
{
}

/* One id per distinct name, from 0xC000 on; the name's hash picks the id, so a name gets the same
   id in every process unless two names collide. */
static char *messageNames[0x4000];

uint32_t RegisterWindowMessage(const char *name)
{
	uint32_t hash = 5381, i, slot;
	const char *p;

	if (name == NULL || *name == 0)
		return 0;
	for (p = name; *p; p++)
		hash = hash * 33 + (unsigned char)*p;
	for (i = 0; i < 0x4000; i++)
	{
		slot = (hash + i) % 0x4000;
		if (messageNames[slot] == NULL)
			messageNames[slot] = strdup(name);
		if (strcmp(messageNames[slot], name) == 0)
			return 0xC000 + slot;
	}
	return 0;
}

/* The caller divides by four, as the phone reports the points at four times the resolution. */
int GetMouseMovePoints(POINT *points, uint32_t count, uint32_t *retrieved)
{
	Display *display;
	Window root, child;
	int rootX, rootY, winX, winY;
	unsigned int mask;

	if (count < 1 || (display = XOpenDisplay(NULL)) == NULL)
		return 0;
	XQueryPointer(display, DefaultRootWindow(display), &root, &child, &rootX, &rootY, &winX, &winY, &mask);
	XCloseDisplay(display);
	points[0].x = rootX * 4;
	points[0].y = rootY * 4;
	*retrieved = 1;
	return 1;
}

int ActivateDeviceEx(const char *regPath, void *regEnts, int numRegEnts, void *param)
{
	return 1;
}

int DeactivateDevice(void *handle)
{
	return 1;
}

/* Waking the device at a time is the phone's job. */
int CeRunAppAtTime(const char *appName, const SYSTEMTIME *time)
{
	return 1;
}

int FileTimeToLocalFileTime(const int64_t *fileTime, int64_t *localFileTime)
{
	time_t t = (time_t)(*fileTime / TICKS_PER_SECOND - SECONDS_1601_TO_1970);
	struct tm tm;

	if (localtime_r(&t, &tm) == NULL)
		return 0;
	*localFileTime = *fileTime + (int64_t)tm.tm_gmtoff * TICKS_PER_SECOND;
	return 1;
}

int FileTimeToSystemTime(const int64_t *fileTime, SYSTEMTIME *st)
{
	time_t t;
	struct tm tm;

	if (*fileTime < 0)
		return 0;
	t = (time_t)(*fileTime / TICKS_PER_SECOND - SECONDS_1601_TO_1970);
	if (gmtime_r(&t, &tm) == NULL)
		return 0;
	st->wYear = tm.tm_year + 1900;
	st->wMonth = tm.tm_mon + 1;
	st->wDayOfWeek = tm.tm_wday;
	st->wDay = tm.tm_mday;
	st->wHour = tm.tm_hour;
	st->wMinute = tm.tm_min;
	st->wSecond = tm.tm_sec;
	st->wMilliseconds = (*fileTime % TICKS_PER_SECOND) / 10000;
	return 1;
}

uint32_t GetLastError(void)
{
	return 0;
}

/* There are no phone libraries (smsmsint.dll) on this desktop. */
void *LoadLibrary(const char *name)
{
	return NULL;
}

int FreeLibrary(void *module)
{
	return 1;
}

int FormatMessageW(int flags, int source, int messageId, int languageId, void **buffer, int size, int *arguments)
{
	*buffer = NULL;
	return 0;
}

/* delete[] of a buffer handed out by the configuration manager; exported under its C++ name
   ??_V@YAXPAXABUnothrow_t@std@@@Z, which the Makefile writes over this placeholder of the same
   length and hash. */
void DeleteArray(void *ptr, void *junk) __asm__("coredll_DeleteArray_aaaabxxtoqp");

void DeleteArray(void *ptr, void *junk)
{
	free(ptr);
}

/* Finds the program: a Linux path as given, else its file name (after the last \ or /) in the
   folder of this library, in any case, else in PATH. */
static int FindProgram(const char *image, char *path, size_t size)
{
	const char *name = image, *p;
	char *dirs, *dir, *save;
	Dl_info info;
	DIR *d;
	struct dirent *e;
	int found = 0;

	for (p = image; *p; p++)
		if (*p == '\\' || *p == '/')
			name = p + 1;
	if (*name == 0)
		return 0;
	if (strchr(image, '/') != NULL && access(image, F_OK) == 0)
		return snprintf(path, size, "%s", image) < (int)size;
	if (dladdr((void *)FindProgram, &info) && strrchr(info.dli_fname, '/') != NULL)
	{
		snprintf(path, size, "%.*s", (int)(strrchr(info.dli_fname, '/') - info.dli_fname), info.dli_fname);
		if ((d = opendir(path)) != NULL)
		{
			while (!found && (e = readdir(d)) != NULL)
				if (strcasecmp(e->d_name, name) == 0)
					found = snprintf(path + strlen(path), size - strlen(path), "/%s", e->d_name) > 0;
			closedir(d);
			if (found)
				return 1;
		}
	}
	dirs = strdup(getenv("PATH") ? getenv("PATH") : "");
	for (dir = strtok_r(dirs, ":", &save); !found && dir != NULL; dir = strtok_r(NULL, ":", &save))
		found = snprintf(path, size, "%s/%s", dir, name) < (int)size && access(path, X_OK) == 0;
	free(dirs);
	return found;
}

/* Starts the program with the words of cmdLine as its arguments (a .exe through mono), detached so
   that it is not left a zombie. Returns 0 if the program can't be found or started. */
int CreateProcess(const char *imageName, const char *cmdLine, void *processAttributes, void *threadAttributes,
	int inheritHandles, int creationFlags, void *environment, void *currentDir, uint8_t *startupInfo, void *processInfo)
{
	char path[4096], *args, *word, *save, *argv[64], failed;
	int argc = 0, fd[2];
	size_t len;
	pid_t pid;
	ssize_t got;

	if (imageName == NULL || !FindProgram(imageName, path, sizeof path))
		return 0;
	len = strlen(path);
	if (len > 4 && strcasecmp(path + len - 4, ".exe") == 0)
		argv[argc++] = "mono";
	argv[argc++] = path;
	args = strdup(cmdLine ? cmdLine : "");
	for (word = strtok_r(args, " \t", &save); word != NULL && argc < 63; word = strtok_r(NULL, " \t", &save))
		argv[argc++] = word;
	argv[argc] = NULL;

	if (pipe2(fd, O_CLOEXEC) != 0)
	{
		free(args);
		return 0;
	}
	pid = fork();
	if (pid == 0)
	{
		if ((pid = fork()) == 0)
		{
			execvp(argv[0], argv);
			write(fd[1], "x", 1);
		}
		else if (pid < 0)
			write(fd[1], "x", 1);
		_exit(0);
	}
	close(fd[1]);
	while (pid > 0 && waitpid(pid, NULL, 0) < 0 && errno == EINTR)
		;
	while ((got = read(fd[0], &failed, 1)) < 0 && errno == EINTR)
		;
	close(fd[0]);
	free(args);
	return pid > 0 && got == 0;
}
