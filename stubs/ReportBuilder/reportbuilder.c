/* Stand-in for dllReportBuilder.dll, the dot-matrix report builder (Imprimir): a shim that hands the call to the managed
   part of this stand-in (ReportBuilder.Construtor.Imprimir, ReportBuilder.dll beside this library) in the same Mono
   process, and returns its answer (the path of the text file, or the error) as a BSTR as Mono marshals one. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>

typedef uint16_t u16;

static MonoString *texto(const u16 *s)
{
    return s ? mono_string_from_utf16((mono_unichar2 *)s) : NULL;
}

static MonoArray *lista(u16 **itens, int n)
{
    MonoArray *a = mono_array_new(mono_domain_get(), mono_get_string_class(), n < 0 ? 0 : n);
    for (int i = 0; i < n; i++) mono_array_setref(a, i, texto(itens[i]));
    return a;
}

static u16 *bstr(MonoString *s)
{
    int n = s ? mono_string_length(s) : 0;
    uint32_t *p = malloc(sizeof(uint32_t) + (n + 1) * sizeof(u16));
    if (!p) return NULL;
    p[0] = (uint32_t)(n * sizeof(u16));
    if (n) memcpy(p + 1, mono_string_chars(s), n * sizeof(u16));
    ((u16 *)(p + 1))[n] = 0;
    return (u16 *)(p + 1);
}

/* ReportBuilder.dll: already loaded by the program (a reference of it), else from this library's folder */
static MonoAssembly *montador(void)
{
    MonoAssemblyName *nome = mono_assembly_name_new("ReportBuilder");
    MonoAssembly *a = mono_assembly_loaded(nome);
    mono_assembly_name_free(nome);
    if (!a) {
        Dl_info info;
        char caminho[4096];
        if (!dladdr((void *)montador, &info)) return NULL;
        snprintf(caminho, sizeof caminho, "%s", info.dli_fname);
        snprintf(caminho, sizeof caminho, "%s/ReportBuilder.dll", dirname(caminho));
        a = mono_domain_assembly_open(mono_domain_get(), caminho);
    }
    return a;
}

int Imprimir(u16 *server, u16 *database, u16 *usuario, u16 *senha, u16 *idRelatorio, u16 *idLayout, u16 *pastaTemp,
             u16 **aSqls, u16 **aUserName, int qtdSqls, u16 **aLigacoes, int qtdLigacoes, int qtdLinhas, int qtdColunas, u16 **msg)
{
    MonoAssembly *a = montador();
    MonoClass *classe = a ? mono_class_from_name(mono_assembly_get_image(a), "ReportBuilder", "Construtor") : NULL;
    MonoMethod *metodo = classe ? mono_class_get_method_from_name(classe, "Imprimir", 12) : NULL;
    MonoObject *erro = NULL, *r;
    void *args[12];
    if (!metodo) {
        *msg = bstr(mono_string_new(mono_domain_get(), "ReportBuilder.dll not found"));
        return 1;
    }
    args[0] = texto(server); args[1] = texto(database); args[2] = texto(usuario); args[3] = texto(senha);
    args[4] = texto(idRelatorio); args[5] = texto(idLayout); args[6] = texto(pastaTemp);
    args[7] = lista(aSqls, qtdSqls); args[8] = lista(aUserName, qtdSqls); args[9] = lista(aLigacoes, qtdLigacoes);
    args[10] = &qtdLinhas; args[11] = &qtdColunas;
    r = mono_runtime_invoke(metodo, NULL, args, &erro);
    if (erro) {
        MonoObject *e2 = NULL;
        *msg = bstr(mono_object_to_string(erro, &e2));
        return 1;
    }
    *msg = bstr((MonoString *)r);
    return 0;
}
