/* Stand-in for the firewall driver's control library FwCtrl.dll. It filters nothing: it keeps the
   driver's state in the text file fwctrl.state beside this library, reads it back at every call and
   rewrites it at every change, so that separate processes (and tests) see the same state:
     enabled=0|1
     default=block|allow
     rule block=<0|1> outbound=<0|1> ports=<low>-<high> ip=<a.b.c.d> mask=<a.b.c.d>   (in the order added)
     interface <name>=0|1 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static int enabled, blockByDefault;
static char *rules, *interfaces; /* whole lines, each ending in \n */

static void Append(char **text, const char *line, size_t len)
{
	size_t old = *text ? strlen(*text) : 0;

	if (len == 0)
		return;
	*text = realloc(*text, old + len + 2);
	memcpy(*text + old, line, len);
	if (line[len - 1] != '\n')
		(*text)[old + len++] = '\n';
	(*text)[old + len] = 0;
}

static const char *StatePath(void)
{
	static char path[4096];
	Dl_info info;
	const char *slash;

	if (path[0] == 0 && dladdr((void *)StatePath, &info) && (slash = strrchr(info.dli_fname, '/')) != NULL)
		snprintf(path, sizeof path, "%.*s/fwctrl.state", (int)(slash - info.dli_fname), info.dli_fname);
	return path[0] ? path : "fwctrl.state";
}

static void Load(void)
{
	char line[1024];
	FILE *f = fopen(StatePath(), "r");

	enabled = blockByDefault = 0;
	free(rules);
	free(interfaces);
	rules = interfaces = NULL;
	if (f == NULL)
		return;
	while (fgets(line, sizeof line, f))
	{
		if (strncmp(line, "enabled=", 8) == 0)
			enabled = atoi(line + 8) != 0;
		else if (strncmp(line, "default=", 8) == 0)
			blockByDefault = strncmp(line + 8, "block", 5) == 0;
		else if (strncmp(line, "rule ", 5) == 0)
			Append(&rules, line, strlen(line));
		else if (strncmp(line, "interface ", 10) == 0)
			Append(&interfaces, line, strlen(line));
	}
	fclose(f);
}

/* Writes a new file and renames it over the old one, so a reader never sees half a state. */
static int Save(void)
{
	char temp[4200];
	FILE *f;

	snprintf(temp, sizeof temp, "%s.new", StatePath());
	if ((f = fopen(temp, "w")) == NULL)
		return 0;
	fprintf(f, "enabled=%d\ndefault=%s\n%s%s", enabled, blockByDefault ? "block" : "allow",
		rules ? rules : "", interfaces ? interfaces : "");
	if (fclose(f) != 0)
		return 0;
	return rename(temp, StatePath()) == 0;
}

int EnableFw(void)
{
	Load();
	enabled = 1;
	return Save();
}

int DisableFw(void)
{
	Load();
	enabled = 0;
	return Save();
}

int IsEnabledFw(void)
{
	Load();
	return enabled;
}

int ClearUserRules(int block)
{
	Load();
	free(rules);
	rules = NULL;
	blockByDefault = block != 0;
	return Save();
}

/* The C# side builds addresses and masks with the first octet in the high byte. */
int SetUserRulePortIP(int block, int outbound, uint32_t lowPort, uint32_t highPort, uint32_t ip, uint32_t mask)
{
	char line[200];

	Load();
	snprintf(line, sizeof line, "rule block=%d outbound=%d ports=%u-%u ip=%u.%u.%u.%u mask=%u.%u.%u.%u\n",
		block != 0, outbound != 0, lowPort, highPort,
		ip >> 24, (ip >> 16) & 255, (ip >> 8) & 255, ip & 255,
		mask >> 24, (mask >> 16) & 255, (mask >> 8) & 255, mask & 255);
	Append(&rules, line, strlen(line));
	return Save();
}

/* The interface's line, or NULL. */
static const char *FindInterface(const char *name)
{
	const char *line;
	size_t len = strlen(name);

	for (line = interfaces; line && *line; line = strchr(line, '\n') + 1)
		if (strncmp(line + 10, name, len) == 0 && line[10 + len] == '=')
			return line;
	return NULL;
}

static int SetInterface(const char *name, int on)
{
	char line[300];
	char *old;
	const char *found, *end;

	Load();
	snprintf(line, sizeof line, "interface %s=%d\n", name, on);
	if ((found = FindInterface(name)) == NULL)
		Append(&interfaces, line, strlen(line));
	else
	{
		old = interfaces;
		interfaces = NULL;
		end = strchr(found, '\n') + 1;
		Append(&interfaces, old, found - old);
		Append(&interfaces, line, strlen(line));
		Append(&interfaces, end, strlen(end));
		free(old);
	}
	return Save();
}

int IsEnabledFwInterface(const char *name)
{
	const char *line;

	Load();
	line = FindInterface(name);
	return line != NULL && line[10 + strlen(name) + 1] == '1';
}

int EnableFwInterface(const char *name)
{
	return SetInterface(name, 1);
}

int DisableFwInterface(const char *name)
{
	return SetInterface(name, 0);
}
