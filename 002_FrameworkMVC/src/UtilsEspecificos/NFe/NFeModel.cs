/*
 * Plain data model for an NF-e, the Brazilian electronic invoice. NFeModel gathers an
 * identification-and-totals block with issuer, recipient, delivery, transport, item, installment
 * and additional-information parts. Each part is a class made of public fields or simple
 * pass-through properties. Nothing here computes, validates or formats: totals, tax values, dates
 * and the access key are all filled in and read by other code. Only VersaoNfe and FinalidadeNFe
 * get values on construction; every other reference and list starts as null and every number as
 * zero.
 */
using System.Collections.Generic;


namespace FrameworkMVC.UtilsEspecificos.NFe
{
    #region Model Geral

    /// <summary>
    /// Only the version is needed to build one. Each part and both lists stay null until assigned,
    /// so readers must check for null before use.
    /// </summary>
    public class NFeModel
    {
        #region Atributos

        private IdentificacaoEValoresDaNFe _identificacaoEValoresDaNFe;
        private InformacoesEmitenteDestinatario _informacoesEmitente;
        private InformacoesEmitenteDestinatario _informacoesDestinatario;
        private InformacoesEntrega _informacoesEntrega;
        private InformacoesTransporte _informacoesTransporte;
        /// <summary>
        /// The two IList fields are never initialised here, so a fresh model has null item and
        /// installment lists, not empty ones.
        /// </summary>
        private IList<InformacaoItem> _itensNFe;
        private IList<DuplicataNFe> _duplicatasNFe;
        private InformacoesAdicionais _informacoesAdicionais;
        /// <summary>
        /// Stored exactly as given; nothing in this class derives it from the identification
        /// fields.
        /// </summary>
        private string _chaveAcessoGerada;
        private EnumVersaoNfe _versaoNfe;

        #region Propriedades

        /// <summary>
        /// Identificacoes e valores da NF-e(Nota Fiscal)
        /// </summary>
        public IdentificacaoEValoresDaNFe IdentificacaoEValoresDaNFe
        {
            get { return _identificacaoEValoresDaNFe; }
            set { _identificacaoEValoresDaNFe = value; }
        }

        /// <summary>
        /// Declaracoes do Emitente
        /// </summary>
        public InformacoesEmitenteDestinatario InformacoesEmitente
        {
            get { return _informacoesEmitente; }
            set { _informacoesEmitente = value; }
        }

        /// <summary>
        /// Declaracoes do Destinatario
        /// </summary>
        public InformacoesEmitenteDestinatario InformacoesDestinatario
        {
            get { return _informacoesDestinatario; }
            set { _informacoesDestinatario = value; }
        }

        /// <summary>
        /// Local de Entrega
        /// </summary>
        public InformacoesEntrega InformacoesEntrega
        {
            get { return _informacoesEntrega; }
            set { _informacoesEntrega = value; }
        }

        /// <summary>
        /// Informacoes de Transporte
        /// </summary>
        public InformacoesTransporte InformacoesTransporte
        {
            get { return _informacoesTransporte; }
            set { _informacoesTransporte = value; }
        }

        /// <summary>
        /// Itens da NF-e
        /// </summary>
        public IList<InformacaoItem> ItensNFe
        {
            get { return _itensNFe; }
            set { _itensNFe = value; }
        }

        /// <summary>
        /// Duplicatas/Vencimentos
        /// </summary>
        public IList<DuplicataNFe> DuplicatasNFe
        {
            get { return _duplicatasNFe; }
            set { _duplicatasNFe = value; }
        }

        /// <summary>
        /// Informacoes Adicionais
        /// </summary>
        public InformacoesAdicionais InformacoesAdicionais
        {
            get { return _informacoesAdicionais; }
            set { _informacoesAdicionais = value; }
        }

        /// <summary>
        /// Chave de Acesso gerada pelo sistema
        /// </summary>
        public string ChaveAcessoGerada
        {
            get { return _chaveAcessoGerada; }
            set { _chaveAcessoGerada = value; }
        }

        public EnumVersaoNfe VersaoNfe
        {
            get { return _versaoNfe; }
            set { _versaoNfe = value; }
        }

        #endregion

        #endregion

        /// <summary>
        /// There is no parameterless constructor, so code that needs one cannot create this type,
        /// and the version is always chosen at creation.
        /// </summary>
        public NFeModel(EnumVersaoNfe versao)
        {
            VersaoNfe = versao;
        }
    }
    #endregion

    #region Sub Models

    #region IdentificacaoEValoresDaNFe

    /// <summary>
    /// Header and totals of the invoice. Most members are public fields, so values are kept exactly
    /// as written, with no range or consistency checks.
    /// </summary>
    public class IdentificacaoEValoresDaNFe
    {
        public int IdNotaFiscal;
        public int IdEmpresa;
        public int FinalidadeNFe;
        public string IdTransportadora;
        public string IdEntidade;
        public int NumeroDocumento;
        public string Modelo;
        public int Serie;

        private IList<NotaFiscalReferenciada> _notasFiscaisReferenciadas;
        /// <summary>
        /// Notas fiscais referenciadas
        /// </summary>
        public IList<NotaFiscalReferenciada> NotasFiscaisReferenciadas
        {
            get => _notasFiscaisReferenciadas;
            set => _notasFiscaisReferenciadas = value;
        }

        private int _campoChaveNfe;
        public int CampoChaveNfe
        {
            get => _campoChaveNfe;
            set => _campoChaveNfe = value;
        }

        public int IndFormaPagto;
        public int TipoModalidadeFrete;
        /// <summary>
        /// Dates and times are kept as strings, so their format is whatever the caller supplies;
        /// nothing here parses or checks them.
        /// </summary>
        public string DataEmissao;
        /// <summary>
        /// Data e hora Saida/Entada obrigatorios para NFe versao 3.10
        /// </summary>
        public string DataSaidaEntrada;
        public string HoraSaidaEntrada;
        public int TipoMovimento;
        public string CodMunicipio;     // Para NF-e verison 3.10 não é obrigatório
        public string UFEmitente;
        public int CodUF;
        /// <summary>
        /// Held as a long, so leading zeros are not part of the value and must be restored by
        /// fixed-width formatting when it is written as text: a 14-digit 00123456000199 is stored
        /// as 123456000199.
        /// </summary>
        public long NumCNPJEmit;
        public string NatOperacao;

        #region Valores Nota Fiscal
        /// <summary>
        /// Invoice-level totals. This class does not add them up from the items, so the caller must
        /// keep them consistent with the per-item values in InformacaoItem.
        /// </summary>
        public decimal ValorBaseICMS;
        public decimal ValorICMS;
        public decimal ValorBaseICMSST;
        public decimal ValorICMSST;
        public decimal ValorPIS;
        public decimal ValorIPI;
        public decimal ValorII;
        public decimal ValorCOFINS;
        public decimal ValorProdutos;
        public decimal ValorServicos;
        public decimal ValorFrete;
        public decimal ValorSeguro;
        public decimal ValorDespesas;
        public decimal ValorDescProdutos;
        public decimal ValorDescServicos;
        public decimal ValorTotalNota;
        public decimal ValorFCP;
        public decimal ValorPartilhaICMSOrigem;
        public decimal ValorPartilhaICMSDestino;
        public decimal ValorICMSDesonerado;
        #endregion

        #region Parametros Do Sistema
        /// <summary>
        /// A second emission timestamp string, set independently of DataEmissao; neither is derived
        /// from the other.
        /// </summary>
        public string DataHoraEmissaoUtc;
        #endregion

        public IdentificacaoEValoresDaNFe()
        {
            // Starts at 1 so that a header built without setting it still has a value; callers can
            // overwrite it.
            FinalidadeNFe = 1;
        }
    }

    #endregion

    #region InformacoesEntrega

    /// <summary>
    /// Holds only location fields; the recipient's identity is kept in
    /// InformacoesEmitenteDestinatario.
    /// </summary>
    public class InformacoesEntrega
    {
        public string Logradouro;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public string CodMunicipio;
        public string NomeMunicipio;
        public string UF;
    }

    #endregion

    #region InformacoesEmitenteDestinatario

    /// <summary>
    /// The same type serves both issuer and recipient, so which fields are filled depends on the
    /// caller. Here NumCNPJ is a string, while the transport type holds it as a long.
    /// </summary>
    public class InformacoesEmitenteDestinatario
    {
        public string TipoPessoa;
        public string NumCNPJ;
        public string RazaoSocial;
        public string NomeFantasia;
        public string Logradouro;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public string CodMunicipio;
        public string NomeMunicipio;
        public string UF;
        public string CEP;
        public string CodPais;
        public string NomePais;
        public string TelefoneCom1;
        public string NumInscricaoEstadual;
        public string NumInscricaoMunicipal;
        public string CNAE;
        public string CRT;
        public string NumSuframa;
        public string Email;
        public string TipoContribuinte;
        /// <summary>
        /// Plain ints whose allowed values are not enforced here, and both default to 0.
        /// </summary>
        public int FlagConsumidorFinal;
        public int IdentificacaoDestinatario;

    }

    #endregion

    #region InformacoesTransporte

    /// <summary>
    /// Carrier data with the same address layout as the issuer and recipient type. NumCNPJ is a
    /// long here, so copying it from the string form requires a conversion, and copying it back
    /// requires zero padding.
    /// </summary>
    public class InformacoesTransporte
    {
        public string TipoPessoa;
        public long NumCNPJ;
        public string RazaoSocial;
        public string NomeFantasia;
        public string Logradouro;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public string CodMunicipio;
        public string NomeMunicipio;
        public string UF;
        public string CEP;
        public string CodPais;
        public string NomePais;
        public string TelefoneCom1;
        public string NumInscricaoEstadual;
        public string NumInscricaoMunicipal;
        /// <summary>
        /// Null until assigned. Each Embalagem holds the species, brand, numbering, gross and net
        /// weight, quantity and seal list of one entry.
        /// </summary>
        public List<Embalagem> ListaEmbalagens;

        /// <summary>
        /// Nested type, so outside code names it InformacoesTransporte.Embalagem.
        /// </summary>
        public class Embalagem
        {
            public string Especie;
            public string Marca;
            public string Numeracao;
            public decimal PesoBruto;
            public decimal PesoLiquido;
            public int Quantidade;
            /// <summary>
            /// Null until assigned, like ListaEmbalagens.
            /// </summary>
            public List<string> Lacres;
        }
    }

    #endregion

    #region InformacaoItem

    /// <summary>
    /// One invoice line: product data, an import-declaration group and separate groups for ICMS,
    /// ICMS-ST, PIS, COFINS, IPI, import tax, FCP, interstate sharing and Simples Nacional. Each
    /// group stores base, rate and value side by side, and none of them is computed from the others
    /// here.
    /// </summary>
    public class InformacaoItem
    {
        public string CodProduto;
        public string Descricao;
        public string Classificacao;
        public string EXTIPI; 
        public string IdCFOP;
        public decimal QuantAtendida;
        public string UnidadeVenda;
        /// <summary>
        /// Gross, net and total values are stored separately, and this class does not relate them
        /// to QuantAtendida or to each other.
        /// </summary>
        public decimal ValorBruto;
        public decimal ValorLiquido;
        public decimal ValorTotal;
        public decimal ValorFrete;
        public decimal ValorSeguro;
        public decimal ValorDespesas;
        public decimal ValorDesconto;
        public int IndTot;

        #region Grupo de Declaração de Importação

        public string ExNumeroDI;
        public decimal ExDataRegistroDI;
        public string ExLocalDesembaraco;
        public string ExUFDesembaraco;
        public decimal ExDataDesembaraco;
        public string CodExportador;
        public int ExNumeroItemAdicao;
        public int NumeroSequencialItemAdicao;
        public string CodFabricanteEstrangeiro;
        public decimal ValorDescontoItemDaDI;

        #endregion

        /// <summary>
        /// Like the next field, a plain string that stays null when not supplied.
        /// </summary>
        public string PedidoCompraCliente;      // Utilizado apenas na exportacao.
        public string IdItemPedidoCompra;       // Utilizado apenas na exportacao.

	    public int TipoOrigemFiscal;
	    public string CstICMS;
        public string ModalidadeBaseICMS;
        public decimal ValorBaseICMS;
        public decimal AliqICMS;
        public decimal AliqComplementarICMS;
        public decimal ValorICMS;
        public decimal ModalidadeBaseICMSST;
        public decimal ValorBaseICMSST;
        public decimal PercReducaoBaseICMS;
        public decimal AliqICMSST;
        public decimal PercMvaICMSST;
        public decimal PercReducaoBaseICMSST;
        public decimal ValorICMSST;

        public string CstPIS;
        public decimal AliqPIS;
        public decimal AliqComplementarPIS;
        public decimal ValorBasePis;
        public decimal ValorPIS;

        public string CstCOFINS;
        public decimal AliqCOFINS;
        public decimal AliqComplementarCOFINS;
        public decimal ValorBaseCOFINS;
        public decimal ValorCOFINS;

        public string CstIPI;
        public string CodEnquadramentoIPI;
        public decimal AliqIPI;
        public decimal ValorBaseIPI;
        public decimal ValorIPI;

        public decimal ValorBaseII;
        public decimal AliqII;
        public decimal ValorII;
        public decimal ValorDespesaAduaneira;
        public decimal ValorIOF;

        public string CEST;

        #region Grupo de Responsabilidade do Recolhimento do ICMS-ST retido anteriormente
        /// <summary>
        /// Already-retained ICMS-ST amounts, stored apart from ValorBaseICMSST and ValorICMSST of
        /// this item, so filling one pair does not affect the other.
        /// </summary>
        public decimal ValorBaseIcmsStRetido;
        public decimal ValorIcmsStRetido;
        #endregion

        #region Grupo de Inf. da UF de Destino (FCP, Difal e Partilha)

        /// <summary>
        /// Percentual do Fundo de Combate a Pobreza
        /// </summary>
        public decimal AliqFCP;

        /// <summary>
        /// Valor do Fundo de Combate a Pobreza
        /// </summary>
        public decimal ValorFCP;

        /// <summary>
        /// Tag obrigatoria para vendas a consumidor final de outro Estado.
        /// Aliquota interna do Estado de destino sobre a BaseICMS.
        /// </summary>
        public decimal AliqICMSDestino;

        /// <summary>
        /// Percentual do ICMS na origem
        /// </summary>
        public decimal PercPartilhaICMSOrigem;

        /// <summary>
        /// Percentual do ICMS no destino
        /// </summary>
        public decimal PercPartilhaICMSDestino;

        /// <summary>
        /// Valor do ICMS na origem
        /// </summary>
        public decimal ValorPartilhaICMSOrigem;

        /// <summary>
        /// Valor do ICMS no destino
        /// </summary>
        public decimal ValorPartilhaICMSDestino;

        #endregion

        #region Grupo Dados Do ICMS Tributado para Simples Nacional

        /// <summary>
        /// Codigo de Situacao da Operacao - Simples Nacional.
        /// </summary>
        public string Csosn;

        #region Grupo de Credito de ICMS - Decreto 55598
        /// <summary>
        /// Rate and credit value for Simples Nacional; both stay 0 when not set.
        /// </summary>
        public decimal AliqCalculoCreditoSimplesNacional;
        public decimal ValorCreditoIcmsSimplesNacional;
        #endregion

        #endregion

    }
    #endregion

    #region InformacoesAdicionais

    /// <summary>
    /// Two free-text notes behind pass-through properties; either can be null.
    /// </summary>
    public class InformacoesAdicionais
    {
        private string _infoFisco;
        private string _infoComplementar;

        public string InfoFisco
        {
            get => _infoFisco;
            set => _infoFisco = value;
        }

        public string InfoComplementar
        {
            get => _infoComplementar;
            set => _infoComplementar = value;
        }
    }
    #endregion

    #region Duplicata

    /// <summary>
    /// One installment. DataVencimento is a string whose format is up to the caller, and Valor
    /// defaults to 0.
    /// </summary>
    public class DuplicataNFe
    {
        public string Numero;
        public string DataVencimento;
        public decimal Valor;
    }

    #endregion

    #region NotaFiscalReferenciada

    /// <summary>
    /// Reference to another document. TipoDocumentoReferenciado gives its kind, and the other
    /// fields cover an access key, an issuer-and-number reference and a fiscal-coupon reference.
    /// Nothing here checks that only the fields suited to the chosen kind are filled.
    /// </summary>
    public class NotaFiscalReferenciada
    {
        public TipoRefDocumento TipoDocumentoReferenciado;
        public string ChaveAcesso;
        public int CodUFEmitente;
        /// <summary>
        /// Kept as a string, with no year or month format enforced here.
        /// </summary>
        public string AnoMesEmissao;
        public string CnpjEmitente;
        public string CpfEmitente;
        public string ModeloCupomFiscal;
        public int Modelo;
        public int Serie;
        public int NumeroDocumento;
        public string NumInscricaoEstadual;
        public int SeqCupomFiscal;
        public int NumeroCupomFiscalCOO;
    }

    #endregion

    #endregion
}
