/*
 * Data containers for one SAT sale document. SatModel gathers identification, issuer, recipient,
 * delivery data, items, payments, totals, additional text and the access key; the other classes
 * are public-field holders with no behaviour. Only VersaoSat is set by the constructor; every
 * other member starts as null or zero, and nothing here checks or computes the values. Item data
 * carries separate base, rate and amount groups for ICMS, PIS, COFINS and ISSQN, plus their ST
 * variants for PIS and COFINS.
 */
using System;
using System.Collections.Generic;

namespace FrameworkMVC.UtilsEspecificos.SAT
{
    public class SatModel
    {
        public IdentificacaoValoresSat IdentificacaoEValoresSat { get; set; }
        public InfoEmitente InfoEmitente { get; set; }
        public InfoDestinatario InfoDestinatario { get; set; }
        public InfoEntrega InfoEntrega { get; set; }
        /// <summary>
        /// The lists are not created here and stay null until the caller assigns them.
        /// </summary>
        public IList<InfoItem> ItensSat { get; set; }
        public IList<PagamentosSat> PagamentosSat { get; set; }
        public string InformacoesAdicionais { get; set; }
        public string ChaveAcessoGerada { get; set; }
        /// <summary>
        /// Set by the constructor but still publicly settable afterwards.
        /// </summary>
        public EnumVersaoSat VersaoSat { get; set; }
        public Total Total { get; set; }

        public SatModel(EnumVersaoSat versao)
        {
            VersaoSat = versao;
        }
    }

    public class IdentificacaoValoresSat
    {
        /// <summary>
        /// Public fields rather than properties, as in most classes below; InfoFisco is the
        /// exception.
        /// </summary>
        public String CnpjEmpresaDesenvolvedora;
        public String NumeroCaixa;
        public String AssinaturaAplicativoComercial;
    }


    public class InfoEmitente
    {
        public String TipoPessoa;
        public String NumCpfCnpj;
        public String RazaoSocial;
        public String NomeFantasia;
        public String Logradouro;
        public String Numero;
        public String Complemento;
        public String Bairro;
        public String UF;
        public String CodMunicipio;
        public String NomeMunicipio;
        /// <summary>
        /// Stored as an int, so a code that begins with zero loses that digit when written back as
        /// text.
        /// </summary>
        public int Cep;
        public String NumInscricaoEstadual;
        public String NumInscricaoMunicipal;
        public String CodigoRegimeTributario;
        public String RegimeEspecialIssqn;
        public String RateioDescontoIssqn;
    }


    public class InfoDestinatario
    {
        public String TipoPessoa;
        public String NumCpfCnpj;
        public String RazaoSocial;
    }

    public class InfoEntrega
    {
        public String Logradouro;
        public String Numero;
        public String Complemento;
        public String Bairro;
        public String NomeMunicipio;
        public String UF;
    }

    public class InfoItem
    {
        public String CodProduto;
        public String CodEan;
        public String Descricao;
        public String Ncm;
        public String Cfop;
        public String UnidadeVenda;
        /// <summary>
        /// Quantities and amounts are decimal, so fractional quantities and exact currency values
        /// are kept without binary rounding.
        /// </summary>
        public decimal QuantAtendida;
        public decimal ValorLiquido;
        public String RegraCalculo;
        public decimal ValorTotal;
        public decimal ValorDesconto;
        public decimal ValorDespesas;
        public decimal ValorRateioDescontoSubTotal;
        public decimal ValorRateioAcrescimoSubTotal;
        /// <summary>
        /// Holds name and content pairs and is null until assigned.
        /// </summary>
        public IList<InfoFisco> ObservacoesFisco;
        public decimal ValorAproximadoTributos;

        /// <summary>
        /// Numeric, unlike the string tax situation codes below.
        /// </summary>
        public Int32 TipoOrigemFiscal;

        public String CstICMS;

        public decimal AliqICMS;
        public decimal ValorICMS;
        public String Csosn;

        public String CstPIS;
        public decimal ValorBasePis;
        /// <summary>
        /// PIS keeps two kinds of base side by side: a value base with AliqPIS, and a quantity base
        /// with ValorAliquotaPIS.
        /// </summary>
        public decimal QuantidadeBasePIS;
        public decimal ValorAliquotaPIS;

        public decimal AliqPIS;

        public decimal ValorPIS;
        public decimal ValorBasePISST;
        public decimal AliqPISST;
        public decimal QuantidadeBasePISST;
        public decimal ValorAliquotaPISST;
        public decimal ValorPISST;

        /// <summary>
        /// COFINS mirrors the PIS layout field for field, including the ST group.
        /// </summary>
        public String CstCOFINS;
        public decimal ValorBaseCOFINS;
        public decimal QuantidadeBaseCOFINS;
        public decimal ValorAliquotaCOFINS;

        public decimal AliqCOFINS;
        public decimal ValorCOFINS;
        public decimal ValorBaseCOFINSST;
        public decimal AliqCOFINSST;
        public decimal QuantidadeBaseCOFINSST;
        public decimal ValorAliquotaCOFINSST;
        public decimal ValorCOFINSST;

        /// <summary>
        /// ISSQN adds deductions and service-list codes. NaturezaOperacaoISSQN is decimal and
        /// FlagIncentivoISSQN is an integer flag.
        /// </summary>
        public decimal ValorDeducoesISSQN;
        public decimal ValorBaseISSQN;
        public decimal AliqISSQN;
        public decimal ValorISSQN;
        public String ItemListaServicosISSQN;
        public String CodTributacaoISSQN;
        public decimal NaturezaOperacaoISSQN;
        public Int32 FlagIncentivoISSQN;

        public String InformacaoComplementar;
    }

    /// <summary>
    /// Uses auto-properties, unlike the field-based classes around it.
    /// </summary>
    public class InfoFisco
    {
        public string Campo { get; set; }
        public string ConteudoCampo { get; set; }
    }

    public class PagamentosSat
    {
        public String CodMeioPagto;
        public decimal Valor;
        /// <summary>
        /// Numeric card acquirer code, held next to the payment value and change.
        /// </summary>
        public Int32 CredenciadoraCartao;
        public decimal Troco;
    }

    public class Total
    {
        /// <summary>
        /// Carries only a subtotal surcharge amount; the other totals are kept on items and
        /// payments.
        /// </summary>
        public decimal vAcresSubtot;
    }
}
