/* Stand-in for the settings-file calls of Windows' kernel32.dll, which does not exist here:
 * GetPrivateProfileString and WritePrivateProfileString on a real INI file ("[section]" lines,
 * then "key=value" lines; names match without regard to case). Mono reaches it through the
 * dllmap in App.config, passes strings as UTF-8 and paths with backslashes. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* The path with every backslash turned into '/'. */
static void unix_path(const char *file, char *path, size_t size)
{
	size_t i;
	for (i = 0; file[i] && i < size - 1; i++)
		path[i] = file[i] == '\\' ? '/' : file[i];
	path[i] = '\0';
}

/* The whole file as a string, or NULL when it cannot be read. */
static char *read_all(const char *path)
{
	FILE *f = fopen(path, "rb");
	char *text;
	long size;
	if (!f)
		return NULL;
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	fseek(f, 0, SEEK_SET);
	text = malloc(size + 1);
	text[fread(text, 1, size, f)] = '\0';
	fclose(f);
	return text;
}

static void trim(const char **s, const char **e)
{
	while (*s < *e && isspace((unsigned char)**s))
		(*s)++;
	while (*e > *s && isspace((unsigned char)(*e)[-1]))
		(*e)--;
}

static int same(const char *s, const char *e, const char *name)
{
	trim(&s, &e);
	return (size_t)(e - s) == strlen(name) && strncasecmp(s, name, e - s) == 0;
}

/* Whether the line [s, e) is a section header; *named says whether it is the section given. */
static int header(const char *s, const char *e, const char *section, int *named)
{
	trim(&s, &e);
	if (s == e || *s != '[' || e[-1] != ']')
		return 0;
	*named = same(s + 1, e - 1, section);
	return 1;
}

/* Whether the line [s, e) sets key; *value is then what follows the '='. */
static int entry(const char *s, const char *e, const char *key, const char **value)
{
	const char *eq = memchr(s, '=', e - s);
	if (!eq || !same(s, eq, key))
		return 0;
	*value = eq + 1;
	return 1;
}

/* Splits text into lines: [*s, *e) is the line without its '\n', *next the start of the next. */
static int next_line(const char **s, const char **e, const char **next)
{
	*s = *next;
	if (!**s)
		return 0;
	*e = strchr(*s, '\n');
	*next = *e ? *e + 1 : (*e = *s + strlen(*s));
	return 1;
}

/* Copies the key's value, or def when the file, section or key is missing, into ret: at most
 * size - 1 characters and a NUL. Returns the number of characters copied. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *file)
{
	char path[4096];
	char *text;
	const char *s, *e, *next, *value = def ? def : "", *end = value + strlen(value);
	int named = 0, n;

	unix_path(file, path, sizeof path);
	text = read_all(path);
	for (next = text ? text : ""; next_line(&s, &e, &next);)
	{
		if (!header(s, e, section, &named) && named && entry(s, e, key, &value))
		{
			end = e;
			trim(&value, &end);
			break;
		}
	}
	n = end - value;
	if (n > size - 1)
		n = size - 1;
	if (n < 0)
		n = 0;
	if (size > 0)
	{
		memcpy(ret, value, n);
		ret[n] = '\0';
	}
	free(text);
	return n;
}

/* Sets key to value in the section, creating the file, section or key as needed, or replacing
 * the key's old value. A NULL value removes the key. Returns nonzero on success. */
int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
	char path[4096];
	char *text;
	const char *s, *e, *next, *old;
	int named = 0, done = 0;
	FILE *f;

	unix_path(file, path, sizeof path);
	text = read_all(path);
	if (!text)
		text = strdup("");
	f = fopen(path, "wb");
	if (!f)
	{
		free(text);
		return 0;
	}
	for (next = text; next_line(&s, &e, &next);)
	{
		int was_named = named;
		if (header(s, e, section, &named))
		{
			/* The key was not in its section: it goes at the section's end. */
			if (was_named && !done && value)
				fprintf(f, "%s=%s\n", key, value);
			done |= was_named;
		}
		else if (named && !done && entry(s, e, key, &old))
		{
			if (value)
				fprintf(f, "%s=%s\n", key, value);
			done = 1;
			continue;
		}
		fwrite(s, 1, next - s, f);
	}
	if (!done && value)
	{
		if (*text && next[-1] != '\n')
			fputc('\n', f);
		if (!named)
			fprintf(f, "[%s]\n", section);
		fprintf(f, "%s=%s\n", key, value);
	}
	fclose(f);
	free(text);
	return 1;
}
