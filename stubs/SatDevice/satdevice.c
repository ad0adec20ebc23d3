/* Stand-in for the SAT fiscal device libraries SAT.dll (Tanca) and GERSAT.dll (Gertec). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define NSERIE "900004019"
#define CUF 35

typedef struct { char *p; size_t n, cap; } buf;

static char codigo[64], ultimaChave[48], primeiraChave[48], dhUltima[16];
static char tipoLan[16] = "DHCP", lanIP[40], lanMask[40], lanGW[40], lanDNS1[40], lanDNS2[40];
static int bloqueado, ncfe;
static char *ultimaVenda;                 /* CF-e of the last sale, kept for CancelarUltimaVenda */
static int sessoes[64], codigos[64], nsessoes;
static buf logsat;
static __thread buf resp;
static char arquivo[4096];                /* the state file: SATDEVICE_ESTADO, else satdevice.estado beside this library */

/* what the device keeps across restarts, in the state file: these fields, then the last sale and the log */
#define ESTADO X(ncfe) X(bloqueado) X(nsessoes) X(sessoes) X(codigos) X(ultimaChave) X(primeiraChave) X(dhUltima) \
               X(tipoLan) X(lanIP) X(lanMask) X(lanGW) X(lanDNS1) X(lanDNS2)

static void bput(buf *b, const char *s, size_t n)
{
    if (b->n + n + 16 > b->cap) {
        b->cap = (b->n + n + 16) * 2;
        b->p = realloc(b->p, b->cap);
    }
    memcpy(b->p + b->n, s, n);
    b->n += n;
    b->p[b->n] = 0;
}

static void bputs(buf *b, const char *s) { bput(b, s, strlen(s)); }

static void bprintf(buf *b, const char *fmt, ...)
{
    char tmp[1024];
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(tmp, sizeof tmp, fmt, ap);
    va_end(ap);
    bput(b, tmp, n < (int)sizeof tmp ? (size_t)n : sizeof tmp - 1);
}

static void base64(buf *b, const unsigned char *s, size_t n)
{
    static const char t[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    for (size_t i = 0; i < n; i += 3) {
        unsigned v = s[i] << 16 | (i + 1 < n ? s[i + 1] << 8 : 0) | (i + 2 < n ? s[i + 2] : 0);
        char q[4] = { t[v >> 18], t[v >> 12 & 63], i + 1 < n ? t[v >> 6 & 63] : '=', i + 2 < n ? t[v & 63] : '=' };
        bput(b, q, 4);
    }
}

static void agora(char *data, char *hora)
{
    time_t t = time(NULL);
    struct tm tm;
    localtime_r(&t, &tm);
    strftime(data, 9, "%Y%m%d", &tm);
    strftime(hora, 7, "%H%M%S", &tm);
}

/* ---- the state file ---- */

static void le(void)
{
    char tmp[4096];
    size_t n;
    FILE *f = fopen(arquivo, "rb");
    if (!f) return;
#define X(c) fread(&c, sizeof c, 1, f);
    ESTADO
#undef X
    if (fread(&n, sizeof n, 1, f) == 1 && n) {
        ultimaVenda = calloc(n + 1, 1);
        fread(ultimaVenda, 1, n, f);
    }
    while ((n = fread(tmp, 1, sizeof tmp, f)) > 0)
        bput(&logsat, tmp, n);
    fclose(f);
}

/* written whole to a new file that then takes the old one's place */
static void grava(void)
{
    char tmp[sizeof arquivo + 5];
    size_t n = ultimaVenda ? strlen(ultimaVenda) : 0;
    snprintf(tmp, sizeof tmp, "%s.novo", arquivo);
    FILE *f = fopen(tmp, "wb");
    if (!f) return;
#define X(c) fwrite(&c, sizeof c, 1, f);
    ESTADO
#undef X
    fwrite(&n, sizeof n, 1, f);
    fwrite(ultimaVenda ? ultimaVenda : "", 1, n, f);
    fwrite(logsat.p ? logsat.p : "", 1, logsat.n, f);
    fclose(f);
    rename(tmp, arquivo);
}

/* ---- reading the XML the program sends ---- */

static const char *busca(const char *s, const char *lim, const char *pat)
{
    size_t n = strlen(pat);
    for (; s && s + n <= lim; s++)
        if (!strncmp(s, pat, n))
            return s;
    return NULL;
}

/* start of the element <nome ...> or <nome/> in [s, lim) */
static const char *abre(const char *s, const char *lim, const char *nome)
{
    size_t n = strlen(nome);
    for (const char *p = s; (p = busca(p, lim, "<")) != NULL; p++)
        if (!strncmp(p + 1, nome, n) && strchr(" />", p[1 + n]))
            return p;
    return NULL;
}

/* just past the element that starts at q */
static const char *depois(const char *q, const char *lim, const char *nome)
{
    const char *e = strchr(q, '>');
    char fim[64];
    if (e[-1] == '/')
        return e + 1;
    snprintf(fim, sizeof fim, "</%s>", nome);
    e = busca(e, lim, fim);
    return e ? e + strlen(fim) : lim;
}

static void texto(const char *s, const char *lim, const char *nome, char *out, size_t n)
{
    const char *q = abre(s, lim, nome), *e;
    out[0] = 0;
    if (!q || (e = strchr(q, '>'))[-1] == '/')
        return;
    const char *f = busca(++e, lim, "<");
    if (f && (size_t)(f - e) < n) {
        memcpy(out, e, f - e);
        out[f - e] = 0;
    }
}

/* value of <nome> in [s, lim) as an integer with 'casas' decimals; 0 when absent */
static long long num(const char *s, const char *lim, const char *nome, int casas)
{
    char t[40];
    long long v = 0;
    int d = -1;
    texto(s, lim, nome, t, sizeof t);
    for (const char *p = t; (*p >= '0' && *p <= '9') || *p == '.'; p++) {
        if (*p == '.') { d = 0; continue; }
        if (d >= casas) continue;
        v = v * 10 + (*p - '0');
        if (d >= 0) d++;
    }
    for (d = d < 0 ? 0 : d; d < casas; d++)
        v *= 10;
    return v;
}

static const char *moeda(long long c)
{
    static __thread char s[16][32];
    static __thread int i;
    i = (i + 1) % 16;
    snprintf(s[i], sizeof s[i], "%s%lld.%02lld", c < 0 ? "-" : "", llabs(c) / 100, llabs(c) % 100);
    return s[i];
}

typedef struct { long long vProd, vItem, vDesc, vOutro, vICMS, vPIS, vCOFINS, vPISST, vCOFINSST, v12741; } valores;

/* PIS/COFINS amount of one group: base times rate (the SAT rate is a fraction with 4 decimals) */
static long long aliquota(const char *i, const char *ie, const char *grupo, const char *campo)
{
    const char *g = abre(i, ie, grupo);
    if (!g) return 0;
    const char *ge = depois(g, ie, grupo);
    return (num(g, ge, "vBC", 2) * num(g, ge, campo, 4) + 5000) / 10000;
}

/* what the device computes for one <det>: product value, item value and taxes */
static void item(const char *d, const char *de, valores *v)
{
    const char *p = abre(d, de, "prod"), *pe = depois(p, de, "prod");
    const char *i = abre(pe, de, "imposto"), *ie = i ? depois(i, de, "imposto") : de, *g;
    char regra[4];
    memset(v, 0, sizeof *v);
    if (!p) return;
    texto(p, pe, "indRegra", regra, sizeof regra);
    long long bruto = num(p, pe, "qCom", 4) * num(p, pe, "vUnCom", 3);
    v->vProd = regra[0] == 'T' ? bruto / 100000 : (bruto + 50000) / 100000;
    v->vDesc = num(p, pe, "vDesc", 2);
    v->vOutro = num(p, pe, "vOutro", 2);
    v->vItem = v->vProd - v->vDesc + v->vOutro - num(p, pe, "vRatDesc", 2) + num(p, pe, "vRatAcr", 2);
    v->v12741 = i ? num(i, ie, "vItem12741", 2) : 0;
    if (!i) return;
    if ((g = abre(i, ie, "ICMS00")) != NULL)
        v->vICMS = (v->vItem * num(g, ie, "pICMS", 2) + 5000) / 10000;
    else if ((g = abre(i, ie, "ICMSSN900")) != NULL)
        v->vICMS = num(g, ie, "vICMS", 2);
    v->vPIS = aliquota(i, ie, "PISAliq", "pPIS") + aliquota(i, ie, "PISOutr", "pPIS");
    v->vCOFINS = aliquota(i, ie, "COFINSAliq", "pCOFINS") + aliquota(i, ie, "COFINSOutr", "pCOFINS");
    v->vPISST = aliquota(i, ie, "PISST", "pPIS");
    v->vCOFINSST = aliquota(i, ie, "COFINSST", "pCOFINS");
}

/* ---- what the device adds to a CF-e ---- */

typedef struct { char chave[45], cNF[7], dEmi[9], hEmi[7], doc[16], qr[512]; long long vCFe; int nCFe; } emissao;

static void chave(emissao *e, const char *cnpj)
{
    int soma = 0, peso = 2;
    snprintf(e->cNF, sizeof e->cNF, "%06u", (unsigned)rand() % 1000000u);
    snprintf(e->chave, sizeof e->chave, "%02d%.4s%014lld59%s%06d%s", CUF, e->dEmi + 2, atoll(cnpj), NSERIE, e->nCFe, e->cNF);
    for (int i = 42; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
        soma += (e->chave[i] - '0') * peso;
    e->chave[43] = '0' + (11 - soma % 11 >= 10 ? 0 : 11 - soma % 11);
    e->chave[44] = 0;
}

static void assinatura(emissao *e)
{
    char dados[160];
    buf b = { 0 };
    snprintf(dados, sizeof dados, "%s|%s%s|%s|%s", e->chave, e->dEmi, e->hEmi, moeda(e->vCFe), e->doc);
    base64(&b, (const unsigned char *)dados, strlen(dados));
    snprintf(e->qr, sizeof e->qr, "%s", b.p);
    free(b.p);
}

/* the buyer's CNPJ or CPF (from dest, if any), the access key and the QR signature */
static void identifica(emissao *e, const char *cnpj, const char *dest, const char *fim)
{
    e->doc[0] = 0;
    if (dest) {
        texto(dest, depois(dest, fim, "dest"), "CNPJ", e->doc, sizeof e->doc);
        if (!e->doc[0])
            texto(dest, depois(dest, fim, "dest"), "CPF", e->doc, sizeof e->doc);
    }
    chave(e, cnpj);
    assinatura(e);
}

static void ide(buf *o, const emissao *e, int comAmbiente)
{
    bprintf(o, "<cUF>%d</cUF><cNF>%s</cNF><mod>59</mod><nserieSAT>%s</nserieSAT><nCFe>%06d</nCFe><dEmi>%s</dEmi><hEmi>%s</hEmi><cDV>%c</cDV>",
            CUF, e->cNF, NSERIE, e->nCFe, e->dEmi, e->hEmi, e->chave[43]);
    if (comAmbiente)
        bputs(o, "<tpAmb>2</tpAmb>");
}

/* copies the input up to q and moves the cursor there */
static void ate(buf *o, const char **p, const char *q)
{
    if (!q) return;
    bput(o, *p, q - *p);
    *p = q;
}

/* a sale: returns 0 and the completed CF-e in o, or the refusal code */
static int venda(const char *x, buf *o, emissao *e)
{
    if (!x) return 10;
    const char *fim = x + strlen(x), *p = x, *q, *d;
    const char *emit = abre(x, fim, "emit"), *dest = abre(x, fim, "dest"), *tot = abre(x, fim, "total");
    valores v, s = { 0 };
    char cnpj[20];
    if (!abre(x, fim, "infCFe") || !abre(x, fim, "ide") || !emit || !tot || !abre(x, fim, "det"))
        return 10;
    for (d = abre(x, tot, "det"); d; d = abre(depois(d, tot, "det"), tot, "det")) {
        item(d, depois(d, tot, "det"), &v);
        s.vProd += v.vProd; s.vItem += v.vItem; s.vDesc += v.vDesc; s.vOutro += v.vOutro; s.vICMS += v.vICMS;
        s.vPIS += v.vPIS; s.vCOFINS += v.vCOFINS; s.vPISST += v.vPISST; s.vCOFINSST += v.vCOFINSST; s.v12741 += v.v12741;
    }
    const char *tote = depois(tot, fim, "total"), *acr = abre(tot, tote, "DescAcrEntr");
    e->vCFe = s.vItem + num(tot, tote, "vAcresSubtot", 2) - num(tot, tote, "vDescSubtot", 2);
    long long pago = 0;
    for (q = abre(tote, fim, "vMP"); q; q = abre(q + 1, fim, "vMP"))
        pago += num(q, fim, "vMP", 2);
    if (pago < e->vCFe)
        return 10;
    texto(emit, fim, "CNPJ", cnpj, sizeof cnpj);
    identifica(e, cnpj, dest, fim);

    q = abre(p, fim, "infCFe");
    ate(o, &p, q);
    bprintf(o, "<infCFe Id=\"CFe%s\" versao=\"0.07\" versaoSB=\"010000\"", e->chave);
    p = q + 7;
    q = strchr(abre(p, fim, "ide"), '>') + 1;
    ate(o, &p, q);
    ide(o, e, 1);
    q = abre(p, fim, "numeroCaixa");
    ate(o, &p, q ? q : busca(p, fim, "</ide>"));
    bprintf(o, "<assinaturaQRCODE>%s</assinaturaQRCODE>", e->qr);
    while ((d = abre(p, tot, "det")) != NULL) {
        const char *de = depois(d, tot, "det");
        item(d, de, &v);
        if ((q = busca(d, de, "</vUnCom>")) != NULL) {
            ate(o, &p, q + 9);
            bprintf(o, "<vProd>%s</vProd>", moeda(v.vProd));
        }
        if ((q = busca(p, de, "<obsFiscoDet")) != NULL || (q = busca(p, de, "</prod>")) != NULL) {
            ate(o, &p, q);
            bprintf(o, "<vItem>%s</vItem>", moeda(v.vItem));
        }
        ate(o, &p, de);
    }
    ate(o, &p, tot);
    bprintf(o, "<total><ICMSTot><vICMS>%s</vICMS><vProd>%s</vProd><vDesc>%s</vDesc><vPIS>%s</vPIS><vCOFINS>%s</vCOFINS>"
               "<vPISST>%s</vPISST><vCOFINSST>%s</vCOFINSST><vOutro>%s</vOutro></ICMSTot><vCFe>%s</vCFe>",
            moeda(s.vICMS), moeda(s.vProd), moeda(s.vDesc), moeda(s.vPIS), moeda(s.vCOFINS),
            moeda(s.vPISST), moeda(s.vCOFINSST), moeda(s.vOutro), moeda(e->vCFe));
    if (acr)
        bput(o, acr, depois(acr, tote, "DescAcrEntr") - acr);
    bprintf(o, "<vCFeLei12741>%s</vCFeLei12741></total>", moeda(s.v12741));
    p = tote;
    if ((q = busca(p, fim, "</pgto>")) != NULL) {
        ate(o, &p, q);
        bprintf(o, "<vTroco>%s</vTroco>", moeda(pago - e->vCFe));
    }
    ate(o, &p, fim);
    return 0;
}

/* replaces the element 'nome' after the cursor with the text r..re */
static void troca(buf *o, const char **p, const char *fim, const char *nome, const char *r, const char *re)
{
    const char *q = abre(*p, fim, nome);
    if (!q) return;
    ate(o, p, q);
    bput(o, r, re - r);
    *p = depois(q, fim, nome);
}

/* the cancellation CF-e for the last sale */
static void cancelamento(const char *x, const char *ch, buf *o, emissao *e)
{
    const char *v = ultimaVenda, *vf = v + strlen(v), *fim = x + strlen(x), *p = x, *q;
    const char *emit = abre(v, vf, "emit"), *dest = abre(v, vf, "dest");
    char cnpj[20], dEmi[9], hEmi[7], tot[64];
    texto(emit, vf, "CNPJ", cnpj, sizeof cnpj);
    texto(v, vf, "dEmi", dEmi, sizeof dEmi);
    texto(v, vf, "hEmi", hEmi, sizeof hEmi);
    e->vCFe = num(abre(v, vf, "total"), vf, "vCFe", 2);
    identifica(e, cnpj, dest, vf);

    q = abre(p, fim, "infCFe");
    ate(o, &p, q);
    bprintf(o, "<infCFe Id=\"CFe%s\" chCanc=\"%s\" versao=\"0.07\"><dEmi>%s</dEmi><hEmi>%s</hEmi>", e->chave, ch, dEmi, hEmi);
    p = strchr(q, '>') + 1;
    q = abre(p, fim, "ide");
    if (q) {
        ate(o, &p, strchr(q, '>') + 1);
        ide(o, e, 0);
        q = abre(p, fim, "numeroCaixa");
        ate(o, &p, q ? q : busca(p, fim, "</ide>"));
        bprintf(o, "<assinaturaQRCODE>%s</assinaturaQRCODE>", e->qr);
    }
    troca(o, &p, fim, "emit", emit, depois(emit, vf, "emit"));
    if (dest)
        troca(o, &p, fim, "dest", dest, depois(dest, vf, "dest"));
    snprintf(tot, sizeof tot, "<total><vCFe>%s</vCFe></total>", moeda(e->vCFe));
    troca(o, &p, fim, "total", tot, tot + strlen(tot));
    ate(o, &p, fim);
}

/* ---- replies ---- */

/* the activation code the device holds: SATDEVICE_CODIGO_ATIVACAO, else the program's default one; and its state */
static void carrega(void)
{
    if (codigo[0]) return;
    const char *c = getenv("SATDEVICE_CODIGO_ATIVACAO"), *e = getenv("SATDEVICE_ESTADO"), *b;
    Dl_info i;
    snprintf(codigo, sizeof codigo, "%s", c && *c ? c : "12345678");
    srand((unsigned)time(NULL));
    if (e && *e)
        snprintf(arquivo, sizeof arquivo, "%s", e);
    else if (dladdr((void *)carrega, &i) && (b = strrchr(i.dli_fname, '/')) != NULL)
        snprintf(arquivo, sizeof arquivo, "%.*s/satdevice.estado", (int)(b - i.dli_fname), i.dli_fname);
    else
        strcpy(arquivo, "satdevice.estado");
    le();
}

static int confere(const char *cod) { carrega(); return cod && !strcmp(cod, codigo); }

/* "sessao|EEEEE|" followed by the rest; the session and its code go to the session list and log */
static const char *responde(const char *funcao, int sessao, int cod, const char *fmt, ...)
{
    char tmp[1024], data[9], hora[7];
    va_list ap;
    carrega();
    resp.n = 0;
    bprintf(&resp, "%d|%05d|", sessao, cod);
    va_start(ap, fmt);
    vsnprintf(tmp, sizeof tmp, fmt, ap);
    va_end(ap);
    bputs(&resp, tmp);
    sessoes[nsessoes % 64] = sessao;
    codigos[nsessoes++ % 64] = cod;
    agora(data, hora);
    bprintf(&logsat, "%s %s sessao %d %s %05d\n", data, hora, sessao, funcao, cod);
    grava();
    return resp.p;
}

static const char *recusa(const char *funcao, int sessao, int base)
{
    return responde(funcao, sessao, base + 1, "Codigo de ativacao invalido|0000|");
}

/* appends the base64 fields of an issued CF-e to the reply */
static void completaResposta(const buf *o, const emissao *e, int teste)
{
    char data[9], hora[7];
    agora(data, hora);
    base64(&resp, (const unsigned char *)o->p, o->n);
    if (teste)
        bprintf(&resp, "|%s%s|%06d|CFe%s", data, hora, e->nCFe, e->chave);
    else
        bprintf(&resp, "|%s%s|CFe%s|%s|%s|%s", data, hora, e->chave, moeda(e->vCFe), e->doc, e->qr);
}

const char *ConsultarSAT(int sessao)
{
    return responde("ConsultarSAT", sessao, 8000, "SAT em operacao|0000|");
}

const char *ConsultarStatusOperacional(int sessao, const char *cod)
{
    char data[9], hora[7];
    if (!confere(cod)) return recusa("ConsultarStatusOperacional", sessao, 10000);
    agora(data, hora);
    return responde("ConsultarStatusOperacional", sessao, 10000,
                    "Resposta com Sucesso|0000|Consulta efetuada|%s|%s|%s|00:00:00:00:00:00|%s|%s|%s|%s|CONECTADO|ALTO|1 GB|%zu KB|%s%s|01.00.00|00.07|%s|%s|%s|%s|%s|20240101|20290101|%d",
                    NSERIE, tipoLan, lanIP, lanMask, lanGW, lanDNS1, lanDNS2, logsat.n / 1024 + 1, data, hora,
                    ultimaChave, primeiraChave, ultimaChave, dhUltima, dhUltima, bloqueado ? 2 : 0);
}

const char *EnviarDadosVenda(int sessao, const char *cod, const char *xml)
{
    buf o = { 0 };
    emissao e;
    int r;
    if (!confere(cod)) return responde("EnviarDadosVenda", sessao, 6001, "0000|Codigo de ativacao invalido|0000||");
    if (bloqueado) return responde("EnviarDadosVenda", sessao, 6006, "0000|SAT bloqueado pelo contribuinte|0000||");
    agora(e.dEmi, e.hEmi);
    e.nCFe = ncfe + 1;
    if ((r = venda(xml, &o, &e)) != 0) {
        free(o.p);
        return responde("EnviarDadosVenda", sessao, 6000 + r, "0000|Erro de validacao do conteudo|0000||");
    }
    ncfe++;
    free(ultimaVenda);
    ultimaVenda = strdup(o.p);
    snprintf(ultimaChave, sizeof ultimaChave, "CFe%s", e.chave);
    if (!primeiraChave[0]) strcpy(primeiraChave, ultimaChave);
    snprintf(dhUltima, sizeof dhUltima, "%s%s", e.dEmi, e.hEmi);
    responde("EnviarDadosVenda", sessao, 6000, "0000|Emitido com sucesso + conteudo notas.|0000|Autorizado|");
    completaResposta(&o, &e, 0);
    free(o.p);
    return resp.p;
}

const char *CancelarUltimaVenda(int sessao, const char *cod, const char *ch, const char *xml)
{
    buf o = { 0 };
    emissao e;
    if (!confere(cod)) return responde("CancelarUltimaVenda", sessao, 7001, "0000|Codigo de ativacao invalido|0000||");
    if (bloqueado) return responde("CancelarUltimaVenda", sessao, 7003, "0000|SAT bloqueado pelo contribuinte|0000||");
    if (!xml || !abre(xml, xml + strlen(xml), "infCFe"))
        return responde("CancelarUltimaVenda", sessao, 7007, "0000|Erro de validacao do conteudo|0000||");
    if (!ultimaVenda || !ch || strcmp(ch, ultimaChave))
        return responde("CancelarUltimaVenda", sessao, 7002, "0000|Cupom invalido: nao e o ultimo CF-e emitido|0000||");
    agora(e.dEmi, e.hEmi);
    e.nCFe = ++ncfe;
    cancelamento(xml, ch, &o, &e);
    free(ultimaVenda);
    ultimaVenda = NULL;
    snprintf(ultimaChave, sizeof ultimaChave, "CFe%s", e.chave);
    snprintf(dhUltima, sizeof dhUltima, "%s%s", e.dEmi, e.hEmi);
    responde("CancelarUltimaVenda", sessao, 7000, "0000|Cupom cancelado com sucesso + conteudo CF-e-SAT cancelado.|0000|Autorizado|");
    completaResposta(&o, &e, 0);
    free(o.p);
    return resp.p;
}

const char *TesteFimAFim(int sessao, const char *cod, const char *xml)
{
    buf o = { 0 };
    emissao e;
    if (!confere(cod)) return recusa("TesteFimAFim", sessao, 9000);
    agora(e.dEmi, e.hEmi);
    e.nCFe = ncfe + 1;
    if (venda(xml, &o, &e)) {
        free(o.p);
        return responde("TesteFimAFim", sessao, 9099, "Erro de validacao do conteudo|0000|");
    }
    responde("TesteFimAFim", sessao, 9000, "Emitido com sucesso|0000||");
    completaResposta(&o, &e, 1);
    free(o.p);
    return resp.p;
}

const char *ConfigurarInterfaceDeRede(int sessao, const char *cod, const char *xml)
{
    const char *fim = xml ? xml + strlen(xml) : NULL;
    if (!confere(cod)) return recusa("ConfigurarInterfaceDeRede", sessao, 12000);
    if (!xml || !abre(xml, fim, "tipoLan")) return responde("ConfigurarInterfaceDeRede", sessao, 12099, "Erro desconhecido|0000|");
    texto(xml, fim, "tipoLan", tipoLan, sizeof tipoLan);
    texto(xml, fim, "lanIP", lanIP, sizeof lanIP);
    texto(xml, fim, "lanMask", lanMask, sizeof lanMask);
    texto(xml, fim, "lanGW", lanGW, sizeof lanGW);
    texto(xml, fim, "lanDNS1", lanDNS1, sizeof lanDNS1);
    texto(xml, fim, "lanDNS2", lanDNS2, sizeof lanDNS2);
    return responde("ConfigurarInterfaceDeRede", sessao, 12000, "Rede Configurada com Sucesso|0000|");
}

const char *AtivarSAT(int sessao, int subComando, const char *cod, const char *cnpj, int cUF)
{
    carrega();
    return responde("AtivarSAT", sessao, 4003, "SAT ja ativado|0000|");
}

const char *AssociarAssinatura(int sessao, const char *cod, const char *cnpjs, const char *assinatura)
{
    if (!confere(cod)) return recusa("AssociarAssinatura", sessao, 13000);
    if (!cnpjs || strlen(cnpjs) != 28) return responde("AssociarAssinatura", sessao, 13004, "CNPJ da SH ou do contribuinte invalido|0000|");
    return responde("AssociarAssinatura", sessao, 13000, "Assinatura do AC Registrada|0000|");
}

const char *ConsultarNumeroSessao(int sessao, const char *cod, int consultada)
{
    if (!confere(cod)) return recusa("ConsultarNumeroSessao", sessao, 11000);
    for (int i = nsessoes - 1; i >= 0 && i >= nsessoes - 64; i--)
        if (sessoes[i % 64] == consultada)
            return responde("ConsultarNumeroSessao", sessao, 11000, "Sessao %d respondida com %05d|0000|", consultada, codigos[i % 64]);
    return responde("ConsultarNumeroSessao", sessao, 11003, "Sessao nao existe|0000|");
}

const char *ExtrairLogs(int sessao, const char *cod)
{
    if (!confere(cod)) return recusa("ExtrairLogs", sessao, 15000);
    responde("ExtrairLogs", sessao, 15000, "Transferencia completa|0000||");
    base64(&resp, (const unsigned char *)logsat.p, logsat.n);
    return resp.p;
}

const char *BloquearSAT(int sessao, const char *cod)
{
    if (!confere(cod)) return recusa("BloquearSAT", sessao, 16000);
    if (bloqueado) return responde("BloquearSAT", sessao, 16002, "SAT ja bloqueado|0000|");
    bloqueado = 1;
    return responde("BloquearSAT", sessao, 16000, "Equipamento SAT bloqueado com sucesso|0000|");
}

const char *DesbloquearSAT(int sessao, const char *cod)
{
    if (!confere(cod)) return recusa("DesbloquearSAT", sessao, 17000);
    if (!bloqueado) return responde("DesbloquearSAT", sessao, 17004, "SAT ja desbloqueado|0000|");
    bloqueado = 0;
    return responde("DesbloquearSAT", sessao, 17000, "Equipamento SAT desbloqueado com sucesso|0000|");
}

const char *AtualizarSoftwareSAT(int sessao, const char *cod)
{
    if (!confere(cod)) return recusa("AtualizarSoftwareSAT", sessao, 14000);
    return responde("AtualizarSoftwareSAT", sessao, 14000, "Software atualizado com sucesso|0000|");
}

const char *TrocarCodigoDeAtivacao(int sessao, const char *cod, int opcao, const char *novo, const char *conf)
{
    if (!confere(cod)) return recusa("TrocarCodigoDeAtivacao", sessao, 18000);
    if (!novo || !conf || strcmp(novo, conf) || strlen(novo) < 8 || strlen(novo) >= sizeof codigo)
        return responde("TrocarCodigoDeAtivacao", sessao, 18099, "Novo codigo e confirmacao invalidos|0000|");
    strcpy(codigo, novo);
    return responde("TrocarCodigoDeAtivacao", sessao, 18000, "Codigo de ativacao alterado com sucesso|0000|");
}
