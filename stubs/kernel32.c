/*
 * Stand-in for the file search of Windows' kernel32.dll: FindFirstFileEx, FindNextFile and
 * FindClose, as Program declares them (UTF-16 strings). It searches the real folder: backslashes
 * and slashes both separate, * and ? are Windows' case-insensitive wildcards ("*.*" matches every
 * name), and the matches come in name order.
 */
#include <ctype.h>
#include <dirent.h>
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define INVALID_HANDLE_VALUE ((void *)-1)

typedef struct {
	uint32_t dwFileAttributes;
	uint32_t ftCreationTime[2], ftLastAccessTime[2], ftLastWriteTime[2];
	uint32_t nFileSizeHigh, nFileSizeLow, dwReserved0, dwReserved1;
	uint16_t cFileName[260];
	uint16_t cAlternateFileName[14];
} WIN32_FIND_DATA;

typedef struct {
	char **names;
	size_t count, next;
} Search;

/* Converts between UTF-16 and UTF-8; the output is cut to fit and always ends in a zero. */
static void convert(const char *from, const char *to, const void *in, size_t size, void *out, size_t room) {
	iconv_t cd = iconv_open(to, from);
	char *input = (char *)in, *output = out;
	memset(out, 0, room);
	room -= 2;
	iconv(cd, &input, &size, &output, &room);
	iconv_close(cd);
}

/* Windows' wildcards: * any run of characters, ? one character; case does not count. */
static int matches(const char *pattern, const char *name) {
	if (*pattern == '*')
		return matches(pattern + 1, name) || (*name && matches(pattern, name + 1));
	if (!*pattern || !*name)
		return !*pattern && !*name;
	if (*pattern == '?') {
		// One character: its first byte and any UTF-8 continuation bytes.
		do
			name++;
		while ((*name & 0xC0) == 0x80);
		return matches(pattern + 1, name);
	}
	return tolower((unsigned char)*pattern) == tolower((unsigned char)*name) && matches(pattern + 1, name + 1);
}

static int by_name(const void *a, const void *b) {
	return strcmp(*(char *const *)a, *(char *const *)b);
}

int FindNextFile(void *handle, WIN32_FIND_DATA *data) {
	Search *search = handle;
	memset(data, 0, sizeof *data);
	if (search->next == search->count)
		return 0;
	const char *name = search->names[search->next++];
	convert("UTF-8", "UTF-16LE", name, strlen(name), data->cFileName, sizeof data->cFileName);
	return 1;
}

void *FindFirstFileEx(const uint16_t *fileName, int infoLevel, WIN32_FIND_DATA *data, int searchOp, void *filter,
                      uint32_t flags) {
	size_t length = 0;
	while (fileName[length])
		length++;
	char *spec = calloc(4 * length + 3, 1);
	convert("UTF-16LE", "UTF-8", fileName, 2 * length, spec, 4 * length + 3);

	// The folder is what comes before the last separator; the pattern, what follows it.
	for (char *c = spec; *c; c++)
		if (*c == '\\')
			*c = '/';
	char *slash = strrchr(spec, '/'), *pattern = slash ? slash + 1 : spec;
	const char *folder = !slash ? "." : slash == spec ? "/" : spec;
	if (slash)
		*slash = 0;
	if (!strcmp(pattern, "*.*"))
		pattern = "*";

	Search *search = calloc(1, sizeof *search);
	DIR *dir = opendir(folder);
	struct dirent *entry;
	while (dir && (entry = readdir(dir)))
		if (matches(pattern, entry->d_name)) {
			search->names = realloc(search->names, (search->count + 1) * sizeof *search->names);
			search->names[search->count++] = strdup(entry->d_name);
		}
	if (dir)
		closedir(dir);
	free(spec);

	if (!search->count) {
		free(search);
		return INVALID_HANDLE_VALUE;
	}
	qsort(search->names, search->count, sizeof *search->names, by_name);
	FindNextFile(search, data);
	return search;
}

int FindClose(void *handle) {
	Search *search = handle;
	while (search->count)
		free(search->names[--search->count]);
	free(search->names);
	free(search);
	return 1;
}
