/* Stand-in for IxviNiaSenhas.dll (CodificaString): encodes a text with a key for the report designer and report builder.
   Its own reversible encoding, not the maker's: each UTF-16 unit of the text as four hex digits (the key is not used).
   The report builder stand-in (stubs/ReportBuilder) reads it back. The result is a BSTR as Mono
   marshals one (byte length before the text, freed by the caller). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t u16;

static size_t tamanho(const u16 *s)
{
    size_t n = 0;
    while (s && s[n]) n++;
    return n;
}

u16 *CodificaString(const u16 *texto, const u16 *chave)
{
    static const char hex[] = "0123456789ABCDEF";
    size_t n = tamanho(texto);
    uint32_t *bstr = malloc(sizeof(uint32_t) + (4 * n + 1) * sizeof(u16));
    u16 *saida = (u16 *)(bstr + 1);
    if (!bstr) return NULL;
    bstr[0] = (uint32_t)(4 * n * sizeof(u16));
    for (size_t i = 0; i < n; i++) {
        u16 c = texto[i];
        for (int d = 0; d < 4; d++) saida[4 * i + d] = (u16)hex[(c >> (12 - 4 * d)) & 0xF];
    }
    saida[4 * n] = 0;
    return saida;
}
