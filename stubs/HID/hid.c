/* Stand-in for the Windows hid.dll and setupapi.dll calls of radika's HID radio tuners (HIDRadioTuner.cs)
 * and the two kernel32 calls they make on a device (CreateFileW, CloseHandle). Mono maps hid.dll and
 * setupapi.dll to this library through radika.exe.config (<dllmap>), and those kernel32 entries through
 * <dllentry>. There is one plain device for each (vendor, product, version) of the tuner plug-ins, which the
 * SetupDi enumeration lists under a plain path. A device keeps the last frequency it is sent and answers
 * the status reads from it with a strong signal; every report it is sent is written to the file named by
 * RADIKA_HID_LOG when that is set ("path feature|output" and the bytes in hex, one report a line), so a run
 * can see which band and frequency reached the device. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SIGNAL 0xC0

struct device
{
	const char *path;
	uint16_t vendor, product, version;
	int frequency;
};

/* RDPC-101 and the Thanko USB SW/FM/AM radio carry the same IDs, so they find the same device. */
static struct device devices[] = {
	{ "radioshark1", 0x077D, 0x627A, 0x0001, 0 },
	{ "radioshark2", 0x077D, 0x627A, 0x0010, 0 },
	{ "rdpc101-thanko", 0x10C4, 0x818A, 0x0100, 0 },
	{ "pca-rcu2", 0x117F, 0x5205, 0x0100, 0 },
};
#define DEVICE_COUNT (sizeof devices / sizeof devices[0])

/* SP_DEVICE_INTERFACE_DATA; Reserved keeps the device's index. */
struct interface_data
{
	uint32_t size;
	unsigned char guid[16];
	uint32_t flags;
	uintptr_t reserved;
};

/* HIDD_ATTRIBUTES */
struct attributes
{
	uint32_t size;
	uint16_t vendor, product, version;
};

void HidD_GetHidGuid(unsigned char *guid)
{
	memset(guid, 0, 16);
}

void *SetupDiGetClassDevsW(const void *guid, const uint16_t *enumerator, void *parent, uint32_t flags)
{
	(void)guid; (void)enumerator; (void)parent; (void)flags;
	return devices;
}

int SetupDiEnumDeviceInterfaces(void *set, void *info, const void *guid, uint32_t index, struct interface_data *data)
{
	(void)set; (void)info; (void)guid;
	if (index >= DEVICE_COUNT) return 0;
	data->reserved = index;
	return 1;
}

/* The detail is cbSize (4 bytes) followed by the path in UTF-16. */
int SetupDiGetDeviceInterfaceDetailW(void *set, const struct interface_data *data, unsigned char *detail, uint32_t size, uint32_t *required, void *info)
{
	const char *path = devices[data->reserved].path;
	uint32_t length = strlen(path) + 1, need = 4 + 2 * length;
	(void)set; (void)info;
	if (required != NULL) *required = need;
	if (detail == NULL || size < need) return 0;
	for (uint32_t i = 0; i < length; i++) ((uint16_t *)(detail + 4))[i] = (unsigned char)path[i];
	return 1;
}

int SetupDiDestroyDeviceInfoList(void *set)
{
	(void)set;
	return 1;
}

/* The handle is the device itself; a path of no device gives INVALID_HANDLE_VALUE. */
void *CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security, uint32_t creation, uint32_t flags, void *template)
{
	(void)access; (void)share; (void)security; (void)creation; (void)flags; (void)template;
	for (size_t d = 0; d < DEVICE_COUNT; d++)
	{
		const char *path = devices[d].path;
		size_t i = 0;
		while (path[i] != '\0' && name[i] == (unsigned char)path[i]) i++;
		if (path[i] == '\0' && name[i] == 0) return &devices[d];
	}
	return (void *)(intptr_t)-1;
}

/* A device keeps its frequency while no handle is open. */
int CloseHandle(void *handle)
{
	(void)handle;
	return 1;
}

unsigned char HidD_GetAttributes(const struct device *device, struct attributes *attributes)
{
	attributes->vendor = device->vendor;
	attributes->product = device->product;
	attributes->version = device->version;
	return 1;
}

static unsigned char sent(struct device *device, const char *kind, const unsigned char *report, uint32_t length)
{
	const char *log = getenv("RADIKA_HID_LOG");
	FILE *f = log != NULL && *log != '\0' ? fopen(log, "a") : NULL;
	if (f != NULL)
	{
		fprintf(f, "%s %s", device->path, kind);
		for (uint32_t i = 0; i < length; i++) fprintf(f, " %02x", report[i]);
		fputc('\n', f);
		fclose(f);
	}
	/* A tuning report carries the frequency big-endian: in bytes 1-2 (report 0x02, 0x04-0x06) or in
	 * bytes 3-4 after 0xF0 0x20/0x40 (0xFFFF there only selects the band). */
	if (length > 4 && report[0] == 0xF0 && (report[1] == 0x20 || report[1] == 0x40))
	{
		int frequency = report[3] << 8 | report[4];
		if (frequency != 0xFFFF) device->frequency = frequency;
	}
	else if (length > 2 && (report[0] == 0x02 || (report[0] >= 0x04 && report[0] <= 0x06)))
	{
		device->frequency = report[1] << 8 | report[2];
	}
	return 1;
}

/* report[0] is the report ID asked for; the rest is filled with the tuner's state. */
static unsigned char answer(const struct device *device, unsigned char *report, uint32_t length)
{
	unsigned char id = length > 0 ? report[0] : 0;
	if (length > 1) memset(report + 1, 0, length - 1);
	if (id == 0xF2 && length > 5)
	{
		/* status: [0] 0x80 while seeking, [2-3] frequency, [4] signal, [5] stereo/present */
		report[0] = 0x00;
		report[2] = device->frequency >> 8;
		report[3] = device->frequency;
		report[4] = SIGNAL;
		report[5] = 1;
	}
	else if (id == 0x12 && length > 4)
	{
		/* status: [1] state (0x01 idle), [2] signal, [3-4] frequency */
		report[1] = 0x01;
		report[2] = SIGNAL;
		report[3] = device->frequency >> 8;
		report[4] = device->frequency;
	}
	else if (length > 2)
	{
		/* signal report: [1] present, [2] strength */
		report[1] = 1;
		report[2] = SIGNAL;
	}
	return 1;
}

unsigned char HidD_SetFeature(struct device *device, const unsigned char *report, uint32_t length)
{
	return sent(device, "feature", report, length);
}

unsigned char HidD_GetFeature(struct device *device, unsigned char *report, uint32_t length)
{
	return answer(device, report, length);
}

unsigned char HidD_SetOutputReport(struct device *device, const unsigned char *report, uint32_t length)
{
	return sent(device, "output", report, length);
}

unsigned char HidD_GetInputReport(struct device *device, unsigned char *report, uint32_t length)
{
	return answer(device, report, length);
}
