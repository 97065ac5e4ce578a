/*
 * Stand-in for powrprof.dll, the Windows power scheme API that 002's VistaPowerHelper imports.
 * Built as libpowrprof.so, which Mono loads for DllImport("powrprof.dll").
 *
 * It holds the power schemes: the active one, duplicates, friendly names, descriptions and the
 * AC and DC value indexes of settings. It starts from the three usual Windows schemes (Balanced,
 * Power saver, High performance) and keeps its state in a text file, so that one run sees what
 * the last one wrote: $POWRPROF_STUB_STATE, else ~/.powrprof-stub-state, else
 * /tmp/powrprof-stub-state. Only the entry points the code calls are here. Strings cross the
 * boundary as UTF-16 and are kept as UTF-8; GUIDs handed to the caller come from malloc, since
 * the caller frees them with Marshal.FreeHGlobal (free() under Mono).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ACCESS_SCHEME 0x10

#define MAX_SCHEMES 64
#define MAX_VALUES 32
#define MAX_TEXT 512

typedef struct
{
	uint32_t Data1;
	uint16_t Data2;
	uint16_t Data3;
	uint8_t Data4[8];
} GUID;

typedef struct
{
	GUID subgroup;
	GUID setting;
	uint32_t ac;
	uint32_t dc;
} value_t;

typedef struct
{
	GUID guid;
	char name[MAX_TEXT];
	char description[MAX_TEXT];
	int valueCount;
	value_t values[MAX_VALUES];
} scheme_t;

static GUID activeScheme;
static int schemeCount;
static scheme_t schemes[MAX_SCHEMES];

static const char *SUB_SLEEP = "238c9fa8-0aad-41ed-83f4-97be242c8f20";
static const char *STANDBYIDLE = "29f6c1db-86da-48c5-9fdb-f2b67b1f44da";
static const char *SUB_VIDEO = "7516b95f-f776-4464-8c53-06167f40cc99";
static const char *VIDEOIDLE = "3c0bc021-c8a8-4e07-a973-6b14cbcb2b7e";
static const char *SUB_DISK = "0012ee47-9041-4b5d-9b77-535fba8b1442";
static const char *DISKIDLE = "6738e2c4-e8a5-4a42-b16a-e040e769756e";
static const char *SUB_PROCESSOR = "54533251-82be-4824-96c1-47b60b740d00";
static const char *PROCTHROTTLEPOLICY = "57027304-4af6-4104-9260-e3d95248fc36";

static int parseGuid(const char *text, GUID *guid)
{
	unsigned int d[11];
	if (sscanf(text, "%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x",
			&d[0], &d[1], &d[2], &d[3], &d[4], &d[5], &d[6], &d[7], &d[8], &d[9], &d[10]) != 11)
		return 0;
	guid->Data1 = d[0];
	guid->Data2 = (uint16_t)d[1];
	guid->Data3 = (uint16_t)d[2];
	for (int i = 0; i < 8; i++)
		guid->Data4[i] = (uint8_t)d[3 + i];
	return 1;
}

static void formatGuid(const GUID *guid, char *text)
{
	sprintf(text, "%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x",
		guid->Data1, guid->Data2, guid->Data3, guid->Data4[0], guid->Data4[1], guid->Data4[2],
		guid->Data4[3], guid->Data4[4], guid->Data4[5], guid->Data4[6], guid->Data4[7]);
}

static GUID guidOf(const char *text)
{
	GUID guid;
	parseGuid(text, &guid);
	return guid;
}

static int sameGuid(const GUID *a, const GUID *b)
{
	return memcmp(a, b, sizeof(GUID)) == 0;
}

static scheme_t *findScheme(const GUID *guid)
{
	if (guid == NULL) return NULL;
	for (int i = 0; i < schemeCount; i++)
		if (sameGuid(&schemes[i].guid, guid)) return &schemes[i];
	return NULL;
}

static value_t *findValue(scheme_t *scheme, const GUID *subgroup, const GUID *setting, int create)
{
	static const GUID none;
	const GUID *sub = subgroup ? subgroup : &none;
	const GUID *set = setting ? setting : &none;
	for (int i = 0; i < scheme->valueCount; i++)
		if (sameGuid(&scheme->values[i].subgroup, sub) && sameGuid(&scheme->values[i].setting, set))
			return &scheme->values[i];
	if (!create || scheme->valueCount == MAX_VALUES) return NULL;
	value_t *value = &scheme->values[scheme->valueCount++];
	value->subgroup = *sub;
	value->setting = *set;
	value->ac = value->dc = 0;
	return value;
}

static scheme_t *addScheme(const char *guid, const char *name, const char *description)
{
	scheme_t *scheme = &schemes[schemeCount++];
	memset(scheme, 0, sizeof(*scheme));
	parseGuid(guid, &scheme->guid);
	snprintf(scheme->name, MAX_TEXT, "%s", name);
	snprintf(scheme->description, MAX_TEXT, "%s", description);
	return scheme;
}

static void setValue(scheme_t *scheme, const char *subgroup, const char *setting, uint32_t ac, uint32_t dc)
{
	GUID sub = guidOf(subgroup), set = guidOf(setting);
	value_t *value = findValue(scheme, &sub, &set, 1);
	value->ac = ac;
	value->dc = dc;
}

/* Timeouts in seconds (0 = never); processor throttle policy 0 none, 1 constant, 2 degrade, 3 adaptive. */
static void loadDefaults(void)
{
	scheme_t *scheme;
	schemeCount = 0;
	scheme = addScheme("381b4222-f694-41f0-9685-ff5bb260df2e", "Balanced",
		"Automatically balances performance with energy consumption on capable hardware.");
	setValue(scheme, SUB_SLEEP, STANDBYIDLE, 1800, 900);
	setValue(scheme, SUB_VIDEO, VIDEOIDLE, 600, 300);
	setValue(scheme, SUB_DISK, DISKIDLE, 1200, 600);
	setValue(scheme, SUB_PROCESSOR, PROCTHROTTLEPOLICY, 3, 3);
	scheme = addScheme("a1841308-3541-4fab-bc81-f71556f20b4a", "Power saver",
		"Saves energy by reducing your computer's performance where possible.");
	setValue(scheme, SUB_SLEEP, STANDBYIDLE, 900, 600);
	setValue(scheme, SUB_VIDEO, VIDEOIDLE, 300, 120);
	setValue(scheme, SUB_DISK, DISKIDLE, 1200, 600);
	setValue(scheme, SUB_PROCESSOR, PROCTHROTTLEPOLICY, 3, 2);
	scheme = addScheme("8c5e7fda-e8bf-4a96-9a85-a6e23a8c635c", "High performance",
		"Favors performance, but may use more energy.");
	setValue(scheme, SUB_SLEEP, STANDBYIDLE, 0, 3600);
	setValue(scheme, SUB_VIDEO, VIDEOIDLE, 900, 600);
	setValue(scheme, SUB_DISK, DISKIDLE, 1200, 600);
	setValue(scheme, SUB_PROCESSOR, PROCTHROTTLEPOLICY, 1, 1);
	activeScheme = schemes[0].guid;
}

static void statePath(char *path, size_t size)
{
	const char *env = getenv("POWRPROF_STUB_STATE");
	const char *home = getenv("HOME");
	if (env != NULL && env[0] != '\0') snprintf(path, size, "%s", env);
	else if (home != NULL && home[0] != '\0') snprintf(path, size, "%s/.powrprof-stub-state", home);
	else snprintf(path, size, "/tmp/powrprof-stub-state");
}

/*
 * File format, one item a line: "active GUID", then per scheme "scheme GUID", "name TEXT",
 * "description TEXT" and "value SUBGROUP SETTING AC DC".
 */
static void loadState(void)
{
	char path[4096], line[MAX_TEXT + 64];
	statePath(path, sizeof(path));
	FILE *file = fopen(path, "r");
	if (file == NULL)
	{
		loadDefaults();
		return;
	}
	schemeCount = 0;
	memset(&activeScheme, 0, sizeof(activeScheme));
	scheme_t *scheme = NULL;
	while (fgets(line, sizeof(line), file) != NULL)
	{
		line[strcspn(line, "\r\n")] = '\0';
		char *text = strchr(line, ' ');
		if (text == NULL) continue;
		*text++ = '\0';
		if (strcmp(line, "active") == 0) parseGuid(text, &activeScheme);
		else if (strcmp(line, "scheme") == 0) scheme = schemeCount < MAX_SCHEMES ? addScheme(text, "", "") : NULL;
		else if (scheme == NULL) continue;
		else if (strcmp(line, "name") == 0) snprintf(scheme->name, MAX_TEXT, "%s", text);
		else if (strcmp(line, "description") == 0) snprintf(scheme->description, MAX_TEXT, "%s", text);
		else if (strcmp(line, "value") == 0)
		{
			char sub[64], set[64];
			unsigned int ac, dc;
			if (sscanf(text, "%63s %63s %u %u", sub, set, &ac, &dc) == 4)
				setValue(scheme, sub, set, ac, dc);
		}
	}
	fclose(file);
}

static void saveState(void)
{
	char path[4096], temp[4200], guid[40], sub[40], set[40];
	statePath(path, sizeof(path));
	snprintf(temp, sizeof(temp), "%s.tmp", path);
	FILE *file = fopen(temp, "w");
	if (file == NULL) return;
	formatGuid(&activeScheme, guid);
	fprintf(file, "active %s\n", guid);
	for (int i = 0; i < schemeCount; i++)
	{
		formatGuid(&schemes[i].guid, guid);
		fprintf(file, "scheme %s\nname %s\ndescription %s\n", guid, schemes[i].name, schemes[i].description);
		for (int j = 0; j < schemes[i].valueCount; j++)
		{
			formatGuid(&schemes[i].values[j].subgroup, sub);
			formatGuid(&schemes[i].values[j].setting, set);
			fprintf(file, "value %s %s %u %u\n", sub, set, schemes[i].values[j].ac, schemes[i].values[j].dc);
		}
	}
	fclose(file);
	rename(temp, path);
}

/* UTF-8 text to UTF-16 units with a terminating zero; returns the number of units written. */
static size_t toUtf16(const char *text, uint16_t *out)
{
	const unsigned char *s = (const unsigned char *)text;
	size_t n = 0;
	while (*s)
	{
		uint32_t c;
		if (*s < 0x80) c = *s++;
		else if ((*s & 0xe0) == 0xc0 && s[1]) { c = ((s[0] & 0x1f) << 6) | (s[1] & 0x3f); s += 2; }
		else if ((*s & 0xf0) == 0xe0 && s[1] && s[2]) { c = ((s[0] & 0x0f) << 12) | ((s[1] & 0x3f) << 6) | (s[2] & 0x3f); s += 3; }
		else if (s[1] && s[2] && s[3]) { c = ((s[0] & 0x07) << 18) | ((s[1] & 0x3f) << 12) | ((s[2] & 0x3f) << 6) | (s[3] & 0x3f); s += 4; }
		else break;
		if (c >= 0x10000)
		{
			c -= 0x10000;
			if (out) { out[n] = (uint16_t)(0xd800 + (c >> 10)); out[n + 1] = (uint16_t)(0xdc00 + (c & 0x3ff)); }
			n += 2;
		}
		else
		{
			if (out) out[n] = (uint16_t)c;
			n++;
		}
	}
	if (out) out[n] = 0;
	return n + 1;
}

/* count UTF-16 units (stopping early at a zero) to UTF-8 text of at most size bytes. */
static void fromUtf16(const uint16_t *in, size_t count, char *text, size_t size)
{
	size_t n = 0;
	for (size_t i = 0; i < count && in[i] != 0; i++)
	{
		uint32_t c = in[i];
		if (c >= 0xd800 && c < 0xdc00 && i + 1 < count && in[i + 1] >= 0xdc00 && in[i + 1] < 0xe000)
		{
			c = 0x10000 + ((c - 0xd800) << 10) + (in[i + 1] - 0xdc00);
			i++;
		}
		if (c == '\n' || c == '\r') c = ' ';
		char bytes[4];
		size_t len;
		if (c < 0x80) { bytes[0] = (char)c; len = 1; }
		else if (c < 0x800) { bytes[0] = (char)(0xc0 | (c >> 6)); bytes[1] = (char)(0x80 | (c & 0x3f)); len = 2; }
		else if (c < 0x10000) { bytes[0] = (char)(0xe0 | (c >> 12)); bytes[1] = (char)(0x80 | ((c >> 6) & 0x3f)); bytes[2] = (char)(0x80 | (c & 0x3f)); len = 3; }
		else { bytes[0] = (char)(0xf0 | (c >> 18)); bytes[1] = (char)(0x80 | ((c >> 12) & 0x3f)); bytes[2] = (char)(0x80 | ((c >> 6) & 0x3f)); bytes[3] = (char)(0x80 | (c & 0x3f)); len = 4; }
		if (n + len >= size) break;
		memcpy(text + n, bytes, len);
		n += len;
	}
	text[n] = '\0';
}

uint32_t PowerEnumerate(void *rootPowerKey, const GUID *schemeGuid, const GUID *subgroupGuid,
	uint32_t accessFlags, uint32_t index, uint8_t *buffer, uint32_t *bufferSize)
{
	if (accessFlags != ACCESS_SCHEME || bufferSize == NULL) return ERROR_INVALID_PARAMETER;
	loadState();
	if (index >= (uint32_t)schemeCount) return ERROR_NO_MORE_ITEMS;
	if (buffer == NULL || *bufferSize < sizeof(GUID))
	{
		*bufferSize = sizeof(GUID);
		return ERROR_MORE_DATA;
	}
	memcpy(buffer, &schemes[index].guid, sizeof(GUID));
	*bufferSize = sizeof(GUID);
	return ERROR_SUCCESS;
}

uint32_t PowerGetActiveScheme(void *rootPowerKey, GUID **activeSchemeGuid)
{
	if (activeSchemeGuid == NULL) return ERROR_INVALID_PARAMETER;
	loadState();
	*activeSchemeGuid = malloc(sizeof(GUID));
	**activeSchemeGuid = activeScheme;
	return ERROR_SUCCESS;
}

uint32_t PowerSetActiveScheme(void *rootPowerKey, const GUID *schemeGuid)
{
	loadState();
	if (findScheme(schemeGuid) == NULL) return ERROR_FILE_NOT_FOUND;
	activeScheme = *schemeGuid;
	saveState();
	return ERROR_SUCCESS;
}

uint32_t PowerDuplicateScheme(void *rootPowerKey, const GUID *sourceSchemeGuid, GUID **destinationSchemeGuid)
{
	if (destinationSchemeGuid == NULL) return ERROR_INVALID_PARAMETER;
	loadState();
	scheme_t *source = findScheme(sourceSchemeGuid);
	if (source == NULL) return ERROR_FILE_NOT_FOUND;
	if (schemeCount == MAX_SCHEMES) return ERROR_INVALID_PARAMETER;
	scheme_t *copy = &schemes[schemeCount++];
	*copy = *source;
	FILE *random = fopen("/dev/urandom", "rb");
	if (random == NULL || fread(&copy->guid, sizeof(GUID), 1, random) != 1)
	{
		if (random != NULL) fclose(random);
		schemeCount--;
		return ERROR_INVALID_PARAMETER;
	}
	fclose(random);
	copy->guid.Data3 = (uint16_t)((copy->guid.Data3 & 0x0fff) | 0x4000);
	copy->guid.Data4[0] = (uint8_t)((copy->guid.Data4[0] & 0x3f) | 0x80);
	*destinationSchemeGuid = malloc(sizeof(GUID));
	**destinationSchemeGuid = copy->guid;
	saveState();
	return ERROR_SUCCESS;
}

static uint32_t readValueIndex(const GUID *schemeGuid, const GUID *subgroupGuid, const GUID *settingGuid, uint32_t *valueIndex, int dc)
{
	if (valueIndex == NULL) return ERROR_INVALID_PARAMETER;
	loadState();
	scheme_t *scheme = findScheme(schemeGuid);
	value_t *value = scheme ? findValue(scheme, subgroupGuid, settingGuid, 0) : NULL;
	if (value == NULL) return ERROR_FILE_NOT_FOUND;
	*valueIndex = dc ? value->dc : value->ac;
	return ERROR_SUCCESS;
}

uint32_t PowerReadACValueIndex(void *rootPowerKey, const GUID *schemeGuid, const GUID *subgroupGuid, const GUID *settingGuid, uint32_t *valueIndex)
{
	return readValueIndex(schemeGuid, subgroupGuid, settingGuid, valueIndex, 0);
}

uint32_t PowerReadDCValueIndex(void *rootPowerKey, const GUID *schemeGuid, const GUID *subgroupGuid, const GUID *settingGuid, uint32_t *valueIndex)
{
	return readValueIndex(schemeGuid, subgroupGuid, settingGuid, valueIndex, 1);
}

static uint32_t writeValueIndex(const GUID *schemeGuid, const GUID *subgroupGuid, const GUID *settingGuid, uint32_t valueIndex, int dc)
{
	loadState();
	scheme_t *scheme = findScheme(schemeGuid);
	if (scheme == NULL) return ERROR_FILE_NOT_FOUND;
	value_t *value = findValue(scheme, subgroupGuid, settingGuid, 1);
	if (value == NULL) return ERROR_INVALID_PARAMETER;
	if (dc) value->dc = valueIndex;
	else value->ac = valueIndex;
	saveState();
	return ERROR_SUCCESS;
}

uint32_t PowerWriteACValueIndex(void *rootPowerKey, const GUID *schemeGuid, const GUID *subgroupGuid, const GUID *settingGuid, uint32_t valueIndex)
{
	return writeValueIndex(schemeGuid, subgroupGuid, settingGuid, valueIndex, 0);
}

uint32_t PowerWriteDCValueIndex(void *rootPowerKey, const GUID *schemeGuid, const GUID *subgroupGuid, const GUID *settingGuid, uint32_t valueIndex)
{
	return writeValueIndex(schemeGuid, subgroupGuid, settingGuid, valueIndex, 1);
}

/* Names and descriptions are held for schemes only, so a subgroup or setting is not found. */
static uint32_t readText(const GUID *schemeGuid, const GUID *subgroupGuid, const GUID *settingGuid, uint8_t *buffer, uint32_t *bufferSize, int description)
{
	if (bufferSize == NULL) return ERROR_INVALID_PARAMETER;
	loadState();
	scheme_t *scheme = findScheme(schemeGuid);
	if (scheme == NULL || subgroupGuid != NULL || settingGuid != NULL) return ERROR_FILE_NOT_FOUND;
	const char *text = description ? scheme->description : scheme->name;
	uint32_t needed = (uint32_t)(toUtf16(text, NULL) * sizeof(uint16_t));
	if (buffer == NULL || *bufferSize < needed)
	{
		*bufferSize = needed;
		return ERROR_MORE_DATA;
	}
	toUtf16(text, (uint16_t *)buffer);
	*bufferSize = needed;
	return ERROR_SUCCESS;
}

uint32_t PowerReadFriendlyName(void *rootPowerKey, const GUID *schemeGuid, const GUID *subgroupGuid, const GUID *settingGuid, uint8_t *buffer, uint32_t *bufferSize)
{
	return readText(schemeGuid, subgroupGuid, settingGuid, buffer, bufferSize, 0);
}

uint32_t PowerReadDescription(void *rootPowerKey, const GUID *schemeGuid, const GUID *subgroupGuid, const GUID *settingGuid, uint8_t *buffer, uint32_t *bufferSize)
{
	return readText(schemeGuid, subgroupGuid, settingGuid, buffer, bufferSize, 1);
}

static uint32_t writeText(const GUID *schemeGuid, const GUID *subgroupGuid, const GUID *settingGuid, const uint8_t *buffer, uint32_t bufferSize, int description)
{
	if (buffer == NULL) return ERROR_INVALID_PARAMETER;
	loadState();
	scheme_t *scheme = findScheme(schemeGuid);
	if (scheme == NULL || subgroupGuid != NULL || settingGuid != NULL) return ERROR_FILE_NOT_FOUND;
	fromUtf16((const uint16_t *)buffer, bufferSize / sizeof(uint16_t),
		description ? scheme->description : scheme->name, MAX_TEXT);
	saveState();
	return ERROR_SUCCESS;
}

uint32_t PowerWriteFriendlyName(void *rootPowerKey, const GUID *schemeGuid, const GUID *subgroupGuid, const GUID *settingGuid, const uint8_t *buffer, uint32_t bufferSize)
{
	return writeText(schemeGuid, subgroupGuid, settingGuid, buffer, bufferSize, 0);
}

uint32_t PowerWriteDescription(void *rootPowerKey, const GUID *schemeGuid, const GUID *subgroupGuid, const GUID *settingGuid, const uint8_t *buffer, uint32_t bufferSize)
{
	return writeText(schemeGuid, subgroupGuid, settingGuid, buffer, bufferSize, 1);
}
