/* Stand-in for Windows' oleaut32.dll, which this machine lacks: LoadTypeLib hands out a small COM
 * object for a type library file it can open, and RegisterTypeLib records the registration, the
 * library's path, as one line in registry.txt beside it, standing in for the registry. */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define TYPE_E_CANTLOADLIBRARY 0x80029C4AU
#define TYPE_E_REGISTRYACCESS 0x8002801CU
#define E_OUTOFMEMORY 0x8007000EU

typedef struct TypeLib
{
    void **vtbl;
    uint32_t references;
} TypeLib;

static uint32_t type_lib_add_ref(TypeLib *self)
{
    return ++self->references;
}

static uint32_t type_lib_release(TypeLib *self)
{
    uint32_t references = --self->references;
    if (references == 0)
    {
        free(self);
    }
    return references;
}

/* The object stands for whatever interface it is asked for. */
static uint32_t type_lib_query_interface(TypeLib *self, const void *iid, void **object)
{
    (void)iid;
    type_lib_add_ref(self);
    *object = self;
    return 0;
}

static void *type_lib_vtbl[] = { type_lib_query_interface, type_lib_add_ref, type_lib_release };

/* Converts UTF-16 text, as CharSet.Unicode passes it, to a new UTF-8 string. */
static char *to_utf8(const uint16_t *text)
{
    size_t in_left = 0;
    size_t out_left;
    char *in = (char *)text;
    char *result;
    char *out;
    iconv_t converter = iconv_open("UTF-8", "UTF-16LE");

    while (text[in_left / 2] != 0)
    {
        in_left += 2;
    }
    out_left = in_left * 2 + 1;
    result = out = calloc(out_left, 1);
    if (result != NULL)
    {
        iconv(converter, &in, &in_left, &out, &out_left);
    }
    iconv_close(converter);
    return result;
}

uint32_t LoadTypeLib(const uint16_t *file_name, TypeLib **type_lib)
{
    char *path = to_utf8(file_name);
    FILE *file = path != NULL ? fopen(path, "rb") : NULL;

    free(path);
    *type_lib = NULL;
    if (file == NULL)
    {
        return TYPE_E_CANTLOADLIBRARY;
    }
    fclose(file);
    *type_lib = malloc(sizeof(TypeLib));
    if (*type_lib == NULL)
    {
        return E_OUTOFMEMORY;
    }
    (*type_lib)->vtbl = type_lib_vtbl;
    (*type_lib)->references = 1;
    return 0;
}

uint32_t RegisterTypeLib(TypeLib *type_lib, const uint16_t *full_path, const uint16_t *help_dir)
{
    char *path = to_utf8(full_path);
    char *registry = path != NULL ? malloc(strlen(path) + sizeof("registry.txt")) : NULL;
    char *slash;
    FILE *file = NULL;

    (void)type_lib;
    (void)help_dir;
    if (registry != NULL)
    {
        strcpy(registry, path);
        slash = strrchr(registry, '/');
        strcpy(slash != NULL ? slash + 1 : registry, "registry.txt");
        file = fopen(registry, "a");
    }
    if (file != NULL)
    {
        fprintf(file, "%s\n", path);
        fclose(file);
    }
    free(registry);
    free(path);
    return file != NULL ? 0 : TYPE_E_REGISTRYACCESS;
}
