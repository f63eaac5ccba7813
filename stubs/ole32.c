/*
 * Stand-in for Windows' COM activation (ole32.dll): CoCreateInstance. For the player's class ID it
 * creates the player stand-in's application object (iTunes.Player in iTunes.dll, beside this
 * library) inside the running Mono and hands out its COM interface; any other class ID is not
 * registered.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#include <mono/jit/jit.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>

typedef struct {
	uint32_t Data1;
	uint16_t Data2, Data3;
	uint8_t Data4[8];
} GUID;

typedef int32_t HRESULT;
typedef HRESULT (*QueryInterface)(void *self, const GUID *iid, void **object);
typedef uint32_t (*Release)(void *self);

#define S_OK 0
#define E_FAIL ((HRESULT)0x80004005)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)

static const GUID CLSID_iTunesApp = { 0xDC0C2640, 0x1415, 0x4644, { 0x87, 0x5C, 0x6F, 0x4D, 0x76, 0x98, 0x39, 0xBA } };

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **object) {
	Dl_info info;
	char folder[PATH_MAX], path[PATH_MAX];
	MonoObject *exception = NULL;

	*object = NULL;
	if (memcmp(clsid, &CLSID_iTunesApp, sizeof(GUID)) != 0)
		return REGDB_E_CLASSNOTREG;

	// iTunes.dll lies in the folder this library was loaded from.
	if (!dladdr((void *)CoCreateInstance, &info))
		return E_FAIL;
	snprintf(folder, sizeof folder, "%s", info.dli_fname);
	snprintf(path, sizeof path, "%s/iTunes.dll", dirname(folder));

	MonoDomain *domain = mono_domain_get();
	MonoAssembly *assembly = mono_domain_assembly_open(domain, path);
	if (!assembly)
		return E_FAIL;
	MonoClass *player = mono_class_from_name(mono_assembly_get_image(assembly), "iTunes", "Player");
	if (!player)
		return E_FAIL;

	MonoObject *app = mono_object_new(domain, player);
	mono_runtime_invoke(mono_class_get_method_from_name(player, ".ctor", 0), app, NULL, &exception);
	if (exception)
		return E_FAIL;

	// Marshal.GetIUnknownForObject gives the object's COM interface, an IntPtr.
	MonoClass *marshal = mono_class_from_name(mono_get_corlib(), "System.Runtime.InteropServices", "Marshal");
	void *args[] = { app };
	MonoObject *pointer = mono_runtime_invoke(mono_class_get_method_from_name(marshal, "GetIUnknownForObject", 1),
	                                          NULL, args, &exception);
	if (exception)
		return E_FAIL;

	void *unknown = *(void **)mono_object_unbox(pointer);
	void **vtable = *(void ***)unknown;
	HRESULT result = ((QueryInterface)vtable[0])(unknown, iid, object);
	((Release)vtable[2])(unknown);
	return result;
}
