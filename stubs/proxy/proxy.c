/* Stands in for proxy.dll, the vendor's native runner of IA's custom collectors (metadata.xml CLTTYPE 1 and 2, the ones
   IA -register adds), which IA's NativeStub calls as Execute(name, path): name is the collector library, path the XML
   file the collector writes its SECTION to. Like RegularStub does for CLTTYPE 0, it loads the library and calls its
   Execute with path, returning what Execute returns: a .NET collector's public static Execute(string) runs in the calling
   Mono runtime (through Mono's embedding API), a native collector's exported int Execute(const char *path) is called
   directly. -1: no library or no Execute; -2: Execute threw. Built as libproxy.so, which Mono loads for "proxy.dll". */
#include <dlfcn.h>
#include <limits.h>
#include <string.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/attrdefs.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>
#include <mono/metadata/threads.h>
#include <mono/metadata/tokentype.h>

static int execute_native(const char *file, const char *path)
{
    void *library = dlopen(file, RTLD_NOW | RTLD_LOCAL);
    int (*execute)(const char *) = library == NULL ? NULL : (int (*)(const char *))dlsym(library, "Execute");
    return execute == NULL ? -1 : execute(path);
}

int Execute(const char *name, const char *path)
{
    char file[PATH_MAX];
    size_t i;
    MonoDomain *domain = mono_domain_get();
    MonoAssembly *assembly;
    MonoImage *image;
    int row, rows;

    if (strlen(name) >= sizeof file)
        return -1;
    for (i = 0; i <= strlen(name); i++) /* the Windows path IA builds, with '\' */
        file[i] = name[i] == '\\' ? '/' : name[i];
    mono_thread_attach(domain);
    assembly = mono_domain_assembly_open(domain, file);
    if (assembly == NULL)
        return execute_native(file, path);
    image = mono_assembly_get_image(assembly);
    rows = mono_image_get_table_rows(image, MONO_TABLE_TYPEDEF);
    for (row = 1; row <= rows; row++) {
        MonoClass *klass = mono_class_get(image, MONO_TOKEN_TYPE_DEF | row);
        MonoMethod *method = klass == NULL ? NULL
            : mono_class_get_method_from_name_flags(klass, "Execute", 1, MONO_METHOD_ATTR_STATIC | MONO_METHOD_ATTR_PUBLIC);
        if (method != NULL) {
            void *args[1];
            MonoObject *exception = NULL, *result;
            args[0] = mono_string_new(domain, path);
            result = mono_runtime_invoke(method, NULL, args, &exception);
            return exception != NULL || result == NULL ? -2 : *(int *)mono_object_unbox(result);
        }
    }
    return -1;
}
