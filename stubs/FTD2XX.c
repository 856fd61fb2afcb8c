/* FTD2XX.c: stands in for FTD2XX.DLL, the FTDI D2XX driver (the few calls of src/MPI/ClassFtdiApi.cs),
 * built as a Linux shared object of that name: one FT232R adapter whose COM port is the stand-in bus.
 *
 * Environment: FTD2XX_COM_PORT   COM port number of the adapter (default 3: COM3)
 *              FTD2XX_SERIAL     its serial number (default GV000001)
 * Types as in ftd2xx.h on Windows: DWORD and ULONG 32 bits, LONG 32 bits, FT_HANDLE a pointer.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT	__attribute__((visibility("default")))

typedef uint32_t DWORD;
typedef int32_t LONG;
typedef uint32_t FT_STATUS;
typedef void *FT_HANDLE;

enum { FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED };

#define FT_FLAGS_OPENED		1
#define FT_DEVICE_232R		5
#define LIB_VERSION		0x00030215	/* 3.02.15 */
#define DRIVER_VERSION		0x00021228	/* 2.12.28 */

static struct adapter {
	DWORD type, id, loc_id;
	const char *description;
	int open;
} adapter = { FT_DEVICE_232R, 0x04036001, 0x0111, "Galviren MPI USB", 0 };

static const char *serial(void)
{
	const char *s = getenv("FTD2XX_SERIAL");

	return s && *s ? s : "GV000001";
}

static LONG com_port(void)
{
	const char *s = getenv("FTD2XX_COM_PORT");

	return s && *s ? (LONG)atoi(s) : 3;
}

static void copy(void *dst, const char *src, size_t size)
{
	if (dst) {
		strncpy(dst, src, size - 1);
		((char *)dst)[size - 1] = 0;
	}
}

EXPORT FT_STATUS FT_CreateDeviceInfoList(DWORD *num)
{
	*num = 1;
	return FT_OK;
}

/* serial number: 16 bytes, description: 64 bytes, as in the D2XX programmer's guide */
EXPORT FT_STATUS FT_GetDeviceInfoDetail(DWORD index, DWORD *flags, DWORD *type, DWORD *id,
	DWORD *loc_id, void *serial_number, void *description, FT_HANDLE *handle)
{
	if (index != 0)
		return FT_DEVICE_NOT_FOUND;
	*flags = adapter.open ? FT_FLAGS_OPENED : 0;
	*type = adapter.type;
	*id = adapter.id;
	*loc_id = adapter.loc_id;
	copy(serial_number, serial(), 16);
	copy(description, adapter.description, 64);
	*handle = adapter.open ? &adapter : NULL;
	return FT_OK;
}

EXPORT FT_STATUS FT_Open(int device, FT_HANDLE *handle)
{
	if (device != 0)
		return FT_DEVICE_NOT_FOUND;
	adapter.open = 1;
	*handle = &adapter;
	return FT_OK;
}

EXPORT FT_STATUS FT_Close(FT_HANDLE handle)
{
	if (handle != &adapter || !adapter.open)
		return FT_INVALID_HANDLE;
	adapter.open = 0;
	return FT_OK;
}

EXPORT FT_STATUS FT_GetComPortNumber(FT_HANDLE handle, LONG *port)
{
	if (handle != &adapter || !adapter.open)
		return FT_INVALID_HANDLE;
	*port = com_port();
	return FT_OK;
}

EXPORT FT_STATUS FT_GetLibraryVersion(DWORD *version)
{
	*version = LIB_VERSION;
	return FT_OK;
}

EXPORT FT_STATUS FT_GetDriverVersion(FT_HANDLE handle, DWORD *version)
{
	if (handle != &adapter || !adapter.open)
		return FT_INVALID_HANDLE;
	*version = DRIVER_VERSION;
	return FT_OK;
}
