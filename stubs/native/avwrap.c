/* Stand-in for the antivirus engine AVWrap.dll. InitializePath loads the signature list viruses.db:
   ASCII text = Base64(RC4(key = the UTF-8 key given to InitializeKey, data = UTF-8 plain text)), the
   plain text being entries "[id:]name=hexpattern;" where '*' in a pattern stands for any run of bytes.
   ScanFile looks for every pattern anywhere in a file and names the first one found as "<id>:<name>". */
#define _GNU_SOURCE
#include <ctype.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define DB_LOADED 42
#define RESULT_CHARS 64 /* the caller's StringBuilder(64), NUL included */

struct signature
{
	char *label;          /* "<id>:<name>" */
	unsigned char *bytes; /* the pattern's bytes, one part after another */
	size_t *lengths;      /* the length of each part between the '*'s */
	int parts;
};

static char *key;
static struct signature *signatures;
static int count;

/* Maps a regular file into memory (*size 0 and NULL for an empty one); -1 if it can't be read. */
static int MapFile(const char *path, unsigned char **data, size_t *size)
{
	struct stat st;
	int fd = open(path, O_RDONLY | O_NONBLOCK);

	*data = NULL;
	*size = 0;
	if (fd < 0)
		return -1;
	if (fstat(fd, &st) != 0 || !S_ISREG(st.st_mode))
	{
		close(fd);
		return -1;
	}
	if (st.st_size > 0)
	{
		*data = mmap(NULL, st.st_size, PROT_READ, MAP_PRIVATE, fd, 0);
		if (*data == MAP_FAILED)
		{
			close(fd);
			return -1;
		}
		*size = st.st_size;
	}
	close(fd);
	return 0;
}

/* Decodes Base64, skipping white space; NULL if the text is not Base64. */
static unsigned char *Unbase64(const unsigned char *text, size_t length, size_t *size)
{
	static const char alphabet[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
	unsigned char *out = malloc(length / 4 * 3 + 4);
	unsigned int bits = 0, value = 0;
	size_t i, chars = 0, padding = 0;
	const char *c;

	*size = 0;
	for (i = 0; i < length; i++)
	{
		if (isspace(text[i]))
			continue;
		chars++;
		if (text[i] == '=' && padding < 2)
			padding++;
		else if (padding > 0 || text[i] == 0 || (c = strchr(alphabet, text[i])) == NULL)
		{
			free(out);
			return NULL;
		}
		else
		{
			value = value << 6 | (unsigned int)(c - alphabet);
			bits += 6;
			if (bits >= 8)
			{
				bits -= 8;
				out[(*size)++] = (unsigned char)(value >> bits);
			}
		}
	}
	if (chars % 4 != 0)
	{
		free(out);
		return NULL;
	}
	return out;
}

static void Rc4(const unsigned char *k, size_t keyLength, unsigned char *data, size_t size)
{
	unsigned char s[256], t;
	size_t i, j, n;

	for (i = 0; i < 256; i++)
		s[i] = (unsigned char)i;
	for (i = j = 0; i < 256; i++)
	{
		j = (j + s[i] + k[i % keyLength]) & 255;
		t = s[i], s[i] = s[j], s[j] = t;
	}
	for (i = j = n = 0; n < size; n++)
	{
		i = (i + 1) & 255;
		j = (j + s[i]) & 255;
		t = s[i], s[i] = s[j], s[j] = t;
		data[n] ^= s[(s[i] + s[j]) & 255];
	}
}

static void FreeSignatures(void)
{
	int i;

	for (i = 0; i < count; i++)
	{
		free(signatures[i].label);
		free(signatures[i].bytes);
		free(signatures[i].lengths);
	}
	free(signatures);
	signatures = NULL;
	count = 0;
}

static int IsNameChar(unsigned char c)
{
	return isalnum(c) || c == '_' || c >= 0x80 || (c != 0 && strchr(". #()-/", c) != NULL);
}

static int HexValue(char c)
{
	return isdigit((unsigned char)c) ? c - '0' : tolower((unsigned char)c) - 'a' + 10;
}

/* Adds the entry "[id:]name=pattern" (the ';' already cut off); 0 if it is not one. */
static int AddSignature(char *entry, int index)
{
	struct signature s = { 0 };
	char *name = entry, *p, *pattern, id[24];
	size_t length, part = 0; /* hex digits so far in the current part */

	for (p = entry; isdigit((unsigned char)*p); p++)
		;
	if (*p == ':')
		name = p + 1;
	if (*p != ':' || p == entry)
		snprintf(id, sizeof id, "%d", index);
	else
		snprintf(id, sizeof id, "%.*s", (int)(p - entry), entry);
	for (p = name; IsNameChar(*p); p++)
		;
	if (p == name || *p != '=' || p[1] == 0)
		return 0;
	*p = 0;
	pattern = p + 1;
	length = strlen(pattern);
	s.bytes = malloc(length / 2 + 1);
	s.lengths = calloc(length + 1, sizeof(size_t));
	for (p = pattern, length = 0; ; p++)
	{
		if (*p == '*' || *p == 0)
		{
			if (part % 2 != 0)
				break;
			s.parts++;
			part = 0;
			if (*p == 0)
				break;
		}
		else if (isxdigit((unsigned char)*p))
		{
			if (part++ % 2 == 0)
				s.bytes[length] = HexValue(*p) << 4;
			else
			{
				s.bytes[length++] |= HexValue(*p);
				s.lengths[s.parts]++;
			}
		}
		else
			break;
	}
	if (*p != 0 || part != 0)
	{
		free(s.bytes);
		free(s.lengths);
		return 0;
	}
	s.label = malloc(strlen(id) + strlen(name) + 2);
	sprintf(s.label, "%s:%s", id, name);
	signatures = realloc(signatures, (count + 1) * sizeof *signatures);
	signatures[count++] = s;
	return 1;
}

/* Takes in the whole list, entries separated by white space; 0 unless every entry is well formed. */
static int ParseSignatures(char *text)
{
	char *p = text, *end;
	int index = 0;

	for (;;)
	{
		while (isspace((unsigned char)*p))
			p++;
		if (*p == 0)
			return count > 0;
		if ((end = strchr(p, ';')) == NULL)
			return 0;
		*end = 0;
		if (!AddSignature(p, ++index))
			return 0;
		p = end + 1;
	}
}

int InitializeKey(const char *dbKey)
{
	free(key);
	key = dbKey ? strdup(dbKey) : NULL;
	return 1;
}

/* dbPath is viruses.db itself or the folder holding it. Returns 42 once the list is loaded. */
int InitializePath(const char *dbPath)
{
	char path[4096];
	unsigned char *text, *plain;
	size_t textSize, plainSize;
	struct stat st;
	int ok;

	FreeSignatures();
	if (key == NULL || *key == 0 || dbPath == NULL)
		return 0;
	if (stat(dbPath, &st) == 0 && S_ISDIR(st.st_mode))
		snprintf(path, sizeof path, "%s/viruses.db", dbPath);
	else
		snprintf(path, sizeof path, "%s", dbPath);
	if (MapFile(path, &text, &textSize) != 0)
		return 0;
	plain = Unbase64(text, textSize, &plainSize);
	if (text != NULL)
		munmap(text, textSize);
	if (plain == NULL)
		return 0;
	Rc4((const unsigned char *)key, strlen(key), plain, plainSize);
	plain[plainSize] = 0;
	ok = memchr(plain, 0, plainSize) == NULL && ParseSignatures((char *)plain);
	free(plain);
	if (!ok)
		FreeSignatures();
	return ok ? DB_LOADED : 0;
}

static int Matches(const unsigned char *data, size_t size, const struct signature *s)
{
	const unsigned char *at = data, *bytes = s->bytes, *hit;
	int i;

	for (i = 0; i < s->parts; i++)
	{
		if (s->lengths[i] == 0)
			continue;
		if (size - (at - data) < s->lengths[i])
			return 0;
		if ((hit = memmem(at, size - (at - data), bytes, s->lengths[i])) == NULL)
			return 0;
		at = hit + s->lengths[i];
		bytes += s->lengths[i];
	}
	return 1;
}

static char *Utf16ToUtf8(const uint16_t *text)
{
	size_t n = 0, i;
	char *out, *o;
	uint32_t c;

	while (text[n])
		n++;
	out = o = malloc(n * 3 + 1);
	for (i = 0; i < n; i++)
	{
		c = text[i];
		if (c >= 0xD800 && c < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
		if (c < 0x80)
			*o++ = c;
		else if (c < 0x800)
			*o++ = 0xC0 | c >> 6, *o++ = 0x80 | (c & 63);
		else if (c < 0x10000)
			*o++ = 0xE0 | c >> 12, *o++ = 0x80 | (c >> 6 & 63), *o++ = 0x80 | (c & 63);
		else
			*o++ = 0xF0 | c >> 18, *o++ = 0x80 | (c >> 12 & 63), *o++ = 0x80 | (c >> 6 & 63), *o++ = 0x80 | (c & 63);
	}
	*o = 0;
	return out;
}

/* Writes UTF-8 text as UTF-16 into out, at most max units with the closing NUL. */
static void Utf8ToUtf16(const char *text, uint16_t *out, size_t max)
{
	const unsigned char *p = (const unsigned char *)text;
	size_t n = 0;
	uint32_t c;
	int more;

	while (*p && n + 1 < max)
	{
		c = *p++;
		more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more)
			c &= 0x3F >> more;
		while (more-- > 0 && (*p & 0xC0) == 0x80)
			c = c << 6 | (*p++ & 0x3F);
		if (c < 0x10000)
			out[n++] = c;
		else if (n + 2 < max)
			c -= 0x10000, out[n++] = 0xD800 + (c >> 10), out[n++] = 0xDC00 + (c & 0x3FF);
		else
			break;
	}
	out[n] = 0;
}

/* Returns 1 and "<id>:<name>" in result when a pattern is found, 0 when the file is clean, -1 when
   it can't be read. */
int ScanFile(const uint16_t *path, uint16_t *result)
{
	unsigned char *data;
	size_t size;
	char *name;
	int i, found = 0;

	if (path == NULL)
		return -1;
	name = Utf16ToUtf8(path);
	i = MapFile(name, &data, &size);
	free(name);
	if (i != 0)
		return -1;
	for (i = 0; i < count && !found; i++)
		if (Matches(data, size, &signatures[i]))
		{
			Utf8ToUtf16(signatures[i].label, result, RESULT_CHARS);
			found = 1;
		}
	if (data != NULL)
		munmap(data, size);
	return found;
}
