// Stand-in for the NFe web service IxviniaServicoNFe: what it holds and how it answers. It keeps in memory each note
// it authorized (by access key), each batch (by receipt), the numbers voided and the events recorded against a note,
// and computes every answer from what it was sent and what it holds, in the reply shapes ServiceNFe reads.
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace NFeServiceStandIn;

class Nota
{
    public string Chave, CnpjEmit, CnpjDest, Protocolo, Recebimento;
    public int TipoAmbiente, Serie, Numero, Status;
    public decimal ValorProdutos, SomaItens;
    public long Nsu;
    public XElement NFe;
    public List<XElement> Eventos = new();
}

class Sefaz
{
    static readonly XNamespace Nfe = "http://www.portalfiscal.inf.br/nfe";
    readonly Dictionary<string, Nota> notas = new();
    readonly Dictionary<long, List<(string Chave, int Status)>> lotes = new();
    readonly List<(string Cnpj, int Serie, int Inicial, int Final)> inutilizadas = new();
    long sequencia;

    static readonly Dictionary<int, string> Motivos = new()
    {
        [100] = "Autorizado o uso da NF-e",
        [101] = "Cancelamento de NF-e homologado",
        [102] = "Inutilização de número homologado",
        [135] = "Evento registrado e vinculado a NF-e",
        [137] = "Nenhum documento localizado para o destinatário",
        [138] = "Documento localizado para o destinatário",
        [139] = "Pedido de download processado",
        [140] = "Download disponibilizado",
        [204] = "Rejeição: Duplicidade de NF-e",
        [206] = "Rejeição: NF-e já está inutilizada na base de dados da SEFAZ",
        [215] = "Rejeição: Falha no schema XML",
        [217] = "Rejeição: NF-e não consta na base de dados da SEFAZ",
        [218] = "Rejeição: NF-e já está cancelada na base de dados da SEFAZ",
        [222] = "Rejeição: Protocolo de autorização de uso difere do cadastrado",
        [241] = "Rejeição: Um número da faixa já foi utilizado",
        [489] = "Rejeição: CNPJ informado não é o destinatário da NF-e",
        [564] = "Rejeição: Total do produto difere do somatório dos itens",
    };

    public string Executar(string operacao, Dictionary<string, string> p) => operacao switch
    {
        "EnviarLote" => EnviarLote(p["cnpj"], int.Parse(p["tipoAmbiente"]), p["notasAProcessar"]),
        "ConsultarLote" => ConsultarLote(long.Parse(p["numeroRecibo"])),
        "ConsultarNFe" => ConsultarNFe(p["chaveAcesso"]),
        "CancelarNFe" => CancelarNFe(p["chaveAcesso"], p["numeroProtocolo"], p["justificativa"]),
        "CartaCorrecaoNFeXml" => CartaCorrecao(XElement.Parse(p["XmlCartaCorrecao"])),
        "InutilizarNFe" => Inutilizar(p["cnpj"], int.Parse(p["tipoAmbiente"]), p["anoInutilizacao"], int.Parse(p["serie"]),
            int.Parse(p["numeroInicial"]), int.Parse(p["numeroFinal"])),
        "ConsultarDistribuicaoDFeXML" => Distribuicao(XElement.Parse(p["XmlDistribuicaoDFeXml"])),
        "ManifestacaoDestinatarioXML" => Manifestacao(XElement.Parse(p["XmlManifestacao"])),
        "DownloadNFeXML" => Download(XElement.Parse(p["XmlDownloadNFe"])),
        "ImprimirDanfe" => Danfe(XElement.Parse(p["arquivoXml"])),
        "GetVersao" => "NFeService stand-in 1.0",
        _ => throw new NotSupportedException($"A operação {operacao} não é atendida por este stand-in")
    };

    // A batch is refused as a whole when it can't be read or a note's issuer isn't the certificate's CNPJ; otherwise
    // each note gets its own result (authorized, or rejected as a duplicate, a voided number or a wrong total).
    string EnviarLote(string cnpj, int tipoAmbiente, string xml)
    {
        List<Nota> lidas;
        // The notes' XML signatures are not read here; the real service rejects an NF-e whose
        // signature is missing or invalid.
        try { lidas = XElement.Parse(xml).Descendants(Nfe + "NFe").Select(Ler).ToList(); }
        catch (Exception ex) when (ex is XmlException || ex is NullReferenceException || ex is FormatException)
        {
            return RetornoLote($"{Motivos[215]}: {ex.Message}");
        }
        if (lidas.Count == 0) return RetornoLote($"{Motivos[215]}: o lote não contém NF-e");
        var outro = lidas.FirstOrDefault(n => n.CnpjEmit != cnpj.PadLeft(14, '0'));
        if (outro != null) return RetornoLote($"Rejeição: CNPJ do emitente {outro.CnpjEmit} difere do CNPJ do certificado {cnpj}");

        var resultados = new List<(string Chave, int Status)>();
        foreach (var n in lidas)
        {
            n.Status = notas.ContainsKey(n.Chave) ? 204
                : inutilizadas.Any(i => i.Cnpj == n.CnpjEmit && i.Serie == n.Serie && n.Numero >= i.Inicial && n.Numero <= i.Final) ? 206
                : n.SomaItens != n.ValorProdutos ? 564 : 100;
            if (n.Status == 100)
            {
                n.TipoAmbiente = tipoAmbiente;
                n.Protocolo = Numero("1");
                n.Recebimento = Agora();
                n.Nsu = notas.Count + 1;
                notas[n.Chave] = n;
            }
            resultados.Add((n.Chave, n.Status));
        }
        string recibo = Numero("");
        lotes[long.Parse(recibo)] = resultados;
        return X("RetornoEnvioLote", X("StatusLote", "Enviado"), X("MensagemStatus", $"Lote recebido com sucesso: {lidas.Count} NF-e"),
            X("NumeroRecibo", recibo), X("NotasDoLote", lidas.Select(n => X("Nota", X("ChaveAcesso", n.Chave), X("XmlNota", n.NFe))))).ToString(SaveOptions.DisableFormatting);
    }

    static Nota Ler(XElement nfe)
    {
        var inf = nfe.Element(Nfe + "infNFe");
        var ide = inf.Element(Nfe + "ide");
        var dest = inf.Element(Nfe + "dest");
        return new Nota
        {
            Chave = inf.Attribute("Id").Value.Substring(3), NFe = nfe,
            CnpjEmit = inf.Element(Nfe + "emit").Element(Nfe + "CNPJ").Value,
            CnpjDest = (dest.Element(Nfe + "CNPJ") ?? dest.Element(Nfe + "CPF")).Value,
            Serie = int.Parse(ide.Element(Nfe + "serie").Value), Numero = int.Parse(ide.Element(Nfe + "nNF").Value),
            ValorProdutos = Decimal(Texto(inf.Element(Nfe + "total"), "vProd")),
            SomaItens = inf.Elements(Nfe + "det").Sum(d => Decimal(d.Element(Nfe + "prod").Element(Nfe + "vProd").Value))
        };
    }

    static string RetornoLote(string motivo) => X("RetornoEnvioLote", X("StatusLote", "NaoEnviado"), X("MensagemStatus", motivo)).ToString(SaveOptions.DisableFormatting);

    string ConsultarLote(long recibo)
    {
        if (!lotes.TryGetValue(recibo, out var resultados))
            return X("RetornoConsultaLote", X("StatusConsulta", "1"), X("MensagemStatus", $"Rejeição: recibo {recibo} não encontrado")).ToString(SaveOptions.DisableFormatting);
        return X("RetornoConsultaLote", X("StatusConsulta", "0"), X("StatusLote", "2"), X("MensagemStatus", "Lote processado"),
            X("NotasDoLote", resultados.Select(r => X("Nota", X("ChaveAcesso", r.Chave), X("StatusNota", r.Status), X("MensagemNota", Motivos[r.Status]),
                X("NumeroProtocolo", r.Status == 100 ? notas[r.Chave].Protocolo : ""),
                X("XmlDistribuicaoNota", r.Status == 100 ? NfeProc(notas[r.Chave]) : null))))).ToString(SaveOptions.DisableFormatting);
    }

    string ConsultarNFe(string chave)
    {
        if (!notas.TryGetValue(chave, out var n))
            return X("RetornoConsultaNFe", X("StatusConsulta", "0"), X("StatusNota", 217), X("Mensagem", Motivos[217])).ToString(SaveOptions.DisableFormatting);
        return X("RetornoConsultaNFe", X("StatusConsulta", "1"), X("StatusNota", n.Status), X("Mensagem", Motivos[n.Status]),
            X("NumeroProtocolo", n.Protocolo), X("XmlDistribuicaoNota", NfeProc(n)),
            X("XmlRetConsulta", N("retConsSitNFe", N("tpAmb", n.TipoAmbiente), N("cStat", n.Status), N("xMotivo", Motivos[n.Status]),
                N("chNFe", n.Chave), N("protNFe", Protocolo(n)), n.Eventos.Select(e => N("procEventoNFe", N("retEvento", e)))))).ToString(SaveOptions.DisableFormatting);
    }

    string CancelarNFe(string chave, string protocolo, string justificativa)
    {
        notas.TryGetValue(chave, out var n);
        // Cancellation has no deadline here; the real service refuses it once the period allowed
        // after authorization has passed.
        int status = n == null ? 217 : n.Status == 101 ? 218 : n.Protocolo != protocolo ? 222 : 135;
        XElement evento = null;
        if (status == 135)
        {
            n.Status = 101;
            evento = Evento(n, "110111", "Cancelamento", N("xJust", justificativa));
        }
        return RetornoEvento("RetornoCancelamento", "XmlRetornoConsulta", status, chave, n, evento);
    }

    string CartaCorrecao(XElement pedido)
    {
        string chave = Texto(pedido, "chNFe");
        notas.TryGetValue(chave ?? "", out var n);
        int status = chave == null ? 215 : n == null ? 217 : n.Status == 101 ? 218 : 135;
        var evento = status == 135 ? Evento(n, "110110", "Carta de Correcao", N("xCorrecao", Texto(pedido, "xCorrecao"))) : null;
        return RetornoEvento("RetornoCartaCorrecao", "XmlRetornoConsulta", status, chave, n, evento);
    }

    // Only the note's recipient may state what became of it.
    string Manifestacao(XElement pedido)
    {
        string chave = Texto(pedido, "chNFe"), tipo = Texto(pedido, "tpEvento");
        notas.TryGetValue(chave ?? "", out var n);
        int status = chave == null || tipo == null ? 215 : n == null ? 217 : n.CnpjDest != (Texto(pedido, "CNPJ") ?? Texto(pedido, "CPF")) ? 489 : 135;
        var evento = status == 135 ? Evento(n, tipo, Texto(pedido, "descEvento"), Texto(pedido, "xJust") == null ? null : N("xJust", Texto(pedido, "xJust"))) : null;
        return RetornoEvento("RetornoManifestacao", "XmlRetorno", status, chave, n, evento);
    }

    string Inutilizar(string cnpj, int tipoAmbiente, string ano, int serie, int inicial, int final)
    {
        cnpj = cnpj.PadLeft(14, '0');
        bool usado = notas.Values.Any(n => n.CnpjEmit == cnpj && n.Serie == serie && n.Numero >= inicial && n.Numero <= final);
        int status = usado ? 241 : 102;
        if (status == 102) inutilizadas.Add((cnpj, serie, inicial, final));
        var infInut = N("infInut", N("tpAmb", tipoAmbiente), N("cStat", status), N("xMotivo", Motivos[status]), N("ano", ano), N("CNPJ", cnpj),
            N("serie", serie), N("nNFIni", inicial), N("nNFFin", final), N("dhRecbto", Agora()), status == 102 ? N("nProt", Numero("1")) : null);
        return X("RetornoInutilizacao", X("Status", status), X("Mensagem", Motivos[status]), X("XmlRetornoConsulta", N("retInutNFe", infInut))).ToString(SaveOptions.DisableFormatting);
    }

    // The notes addressed to the CNPJ asked for, after the last NSU it already has (or the one key it names), each
    // as a gzip'd nfeProc.
    string Distribuicao(XElement pedido)
    {
        string cnpj = Texto(pedido, "CNPJ") ?? Texto(pedido, "CPF"), chave = Texto(pedido, "chNFe");
        long ultimo = long.Parse(Texto(pedido, "ultNSU") ?? "0");
        var destinadas = notas.Values.Where(n => n.CnpjDest == cnpj).ToList();
        // Every matching note goes out in one answer here; the real distribution service sends at
        // most 50 documents per answer and the rest on later calls.
        var documentos = destinadas.Where(n => chave != null ? n.Chave == chave : n.Nsu > ultimo).OrderBy(n => n.Nsu).ToList();
        int status = documentos.Count > 0 ? 138 : 137;
        var retorno = N("retDistDFeInt", N("cStat", status), N("xMotivo", Motivos[status]), N("dhResp", Agora()),
            N("ultNSU", documentos.Select(n => n.Nsu).DefaultIfEmpty(ultimo).Max().ToString("D15")),
            N("maxNSU", destinadas.Select(n => n.Nsu).DefaultIfEmpty(0).Max().ToString("D15")),
            documentos.Count == 0 ? null : N("loteDistDFeInt", documentos.Select(n => N("docZip", new XAttribute("NSU", n.Nsu.ToString("D15")),
                new XAttribute("schema", "procNFe_v3.10.xsd"), Gzip(NfeProc(n).ToString(SaveOptions.DisableFormatting))))));
        return X("RetornoDistribuicao", X("Status", status), X("Mensagem", Motivos[status]), X("XmlRetorno", retorno)).ToString(SaveOptions.DisableFormatting);
    }

    string Download(XElement pedido)
    {
        string chave = Texto(pedido, "chNFe");
        notas.TryGetValue(chave ?? "", out var n);
        int status = n == null ? 217 : n.CnpjDest != Texto(pedido, "CNPJ") ? 489 : 140;
        var retorno = N("retDownloadNFe", N("cStat", 139), N("xMotivo", Motivos[139]), N("dhResp", Agora()),
            N("retNFe", N("chNFe", chave), N("cStat", status), N("xMotivo", Motivos[status]), status == 140 ? N("procNFe", NfeProc(n)) : null));
        return X("RetornoDownload", X("Status", 139), X("Mensagem", Motivos[139]), X("XmlRetorno", retorno)).ToString(SaveOptions.DisableFormatting);
    }

    // A plain-text DANFE of the note it is given (the print itself is the caller's).
    static string Danfe(XElement xml)
    {
        var inf = xml.DescendantsAndSelf(Nfe + "infNFe").First();
        var linhas = new List<string>
        {
            "DANFE - Documento Auxiliar da Nota Fiscal Eletrônica",
            $"Chave de acesso: {inf.Attribute("Id").Value.Substring(3)}   Protocolo: {Texto(xml, "nProt")}",
            $"Emitente: {Texto(inf.Element(Nfe + "emit"), "xNome")} CNPJ {Texto(inf.Element(Nfe + "emit"), "CNPJ")}",
            $"Destinatário: {Texto(inf.Element(Nfe + "dest"), "xNome")}   NF-e {Texto(inf, "nNF")} série {Texto(inf, "serie")}"
        };
        linhas.AddRange(inf.Elements(Nfe + "det").Select(d =>
            $"{d.Attribute("nItem").Value} {Texto(d, "cProd")} {Texto(d, "xProd")} {Texto(d, "qCom")} {Texto(d, "uCom")} x {Texto(d, "vUnCom")} = {Texto(d, "vProd")}"));
        linhas.Add($"Valor total da nota: {Texto(inf, "vNF")}");
        return string.Join("\n", linhas);
    }

    XElement Evento(Nota n, string tipo, string descricao, XElement detalhe)
    {
        // The sequence number is counted here from the events of the same type already held on the
        // note, plus one; the real service takes nSeqEvento from the request and rejects an event
        // it has already registered.
        var evento = N("infEvento", N("tpAmb", n.TipoAmbiente), N("cStat", 135), N("xMotivo", Motivos[135]), N("chNFe", n.Chave),
            N("tpEvento", tipo), N("xEvento", descricao), N("nSeqEvento", n.Eventos.Count(e => Texto(e, "tpEvento") == tipo) + 1),
            N("dhRegEvento", Agora()), N("nProt", Numero("1")), detalhe);
        n.Eventos.Add(evento);
        return evento;
    }

    static string RetornoEvento(string raiz, string elementoXml, int status, string chave, Nota n, XElement evento) =>
        X(raiz, X("Status", status), X("Mensagem", Motivos[status]), X("ChaveAcesso", chave), n == null ? null : X("StatusNota", n.Status),
            evento == null ? null : X(elementoXml, N("retEnvEvento", N("cStat", 128), N("xMotivo", "Lote de evento processado"), N("retEvento", evento)))).ToString(SaveOptions.DisableFormatting);

    static XElement NfeProc(Nota n) => N("nfeProc", new XAttribute("versao", n.NFe.Element(Nfe + "infNFe").Attribute("versao").Value), n.NFe, N("protNFe", Protocolo(n)));

    /// <summary>
    /// digVal here is the SHA-1 of the whole NFe element's text; in the real authorization protocol
    /// it is the DigestValue of the note's XML signature.
    /// </summary>
    static XElement Protocolo(Nota n) => N("infProt", N("tpAmb", n.TipoAmbiente), N("verAplic", "NFeService"), N("chNFe", n.Chave),
        N("dhRecbto", n.Recebimento), N("nProt", n.Protocolo),
        N("digVal", Convert.ToBase64String(SHA1.HashData(Encoding.UTF8.GetBytes(n.NFe.ToString(SaveOptions.DisableFormatting))))),
        N("cStat", 100), N("xMotivo", Motivos[100]));

    // Receipts and protocols: 15 digits, the year and a running number.
    string Numero(string prefixo) => prefixo + DateTime.Now.ToString("yy") + (++sequencia).ToString().PadLeft(13 - prefixo.Length, '0');

    static string Gzip(string texto)
    {
        var saida = new MemoryStream();
        using (var gzip = new GZipStream(saida, CompressionMode.Compress)) gzip.Write(Encoding.UTF8.GetBytes(texto));
        return Convert.ToBase64String(saida.ToArray());
    }

    static string Texto(XElement raiz, string nome) => raiz?.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == nome)?.Value;
    static decimal Decimal(string valor) => decimal.Parse(valor, CultureInfo.InvariantCulture);
    static string Agora() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
    static XElement X(string nome, params object[] conteudo) => new XElement(nome, conteudo);
    static XElement N(string nome, params object[] conteudo) => new XElement(Nfe + nome, conteudo);
}
