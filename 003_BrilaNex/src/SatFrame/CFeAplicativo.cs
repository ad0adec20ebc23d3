/*
 * Plain data classes for one sale document: SatModel gathers an identification block, issuer,
 * recipient, delivery address, item lines, payments, additional information, a key string, a
 * version and totals. There is no logic apart from the constructor storing the version. Callers
 * fill the public fields and properties, and any code that reads the model must allow for parts
 * that were never assigned.
 */
using System;
using System.Collections.Generic;

namespace BrilaNex.SatFrame
{
    /// <summary>
    /// Reference members start as null, including both lists, which are never created here. A
    /// caller must assign ItensSat and PagamentosSat before adding items or payments.
    /// </summary>
    public class SatModel
    {
       public IdentificacaoValoresSat IdentificacaoEValoresSat { get; set; }
       public InfoEmitente InfoEmitente { get; set; }
       public InfoDestinatario InfoDestinatario { get; set; }
       public InfoEntrega InfoEntrega { get; set; }
       public IList<InfoItem> ItensSat { get; set; }
       public IList<PagamentosSat> PagamentosSat { get; set; }
       public String InformacoesAdicionais { get; set; }
        /// <summary>
        /// Nothing in this class fills this value; it stays null until a caller assigns it.
        /// </summary>
        public String ChaveAcessoGerada { get; set; }
       public EnumVersaoSat VersaoSat { get; set; }
        public Total Total { get; set; }

        /// <summary>
        /// This is the only constructor, so every instance gets its version when created, and the
        /// setter lets it be changed later.
        /// </summary>
        public SatModel(EnumVersaoSat versao)
        {
            this.VersaoSat = versao;
        }

    }

    public class IdentificacaoValoresSat {
        public string CnpjEmpresaDesenvolvedora;
        public string NumeroCaixa;
        public string AssinaturaAplicativoComercial;
    }

   public class InfoEmitente {

    public string TipoPessoa;
    public string NumCpfCnpj;
    public string RazaoSocial;
    public string NomeFantasia;
    public string Logradouro;
    public string Numero;
    public string Complemento;
    public string Bairro;
    public string UF;
    public string CodMunicipio;
    public string NomeMunicipio;
    /// <summary>
    /// Stored as an int, so leading zeros are not kept: parsing "01001000" stores 1001000. Any code
    /// that needs the original digit count must pad the value again.
    /// </summary>
    public int Cep;
    public string NumInscricaoEstadual;
    public string NumInscricaoMunicipal;
    public string CodigoRegimeTributario;
    public string RegimeEspecialIssqn;
    public string RateioDescontoIssqn;
        
   }
   public class InfoDestinatario {
        public string TipoPessoa;
        public string NumCpfCnpj;
        public string RazaoSocial;
    }

   public class InfoEntrega {

    public string Logradouro;
    public string Numero;
    public string Complemento;
    public string Bairro;
    public string NomeMunicipio;
    public string UF;
   }
   public class InfoItem {
     
     public string CodProduto;
       
    public string CodEan;
    public string Descricao;
    public string Ncm;
    public string Cfop;

    public string UnidadeVenda;
    public decimal QuantAtendida;
    public decimal ValorLiquido;
    public string RegraCalculo;
    public decimal ValorTotal;
    public decimal ValorDesconto;
    public decimal ValorDespesas;
    public decimal ValorRateioDescontoSubTotal;
    public decimal ValorRateioAcrescimoSubTotal;
 
    /// <summary>
    /// This list is null unless assigned, like every reference field in this class, while unset
    /// decimal tax fields default to 0.
    /// </summary>
    public IList<InfoFisco> ObservacoesFisco;

    public decimal ValorAproximadoTributos;
    public int TipoOrigemFiscal;
    public string CstICMS;
    public decimal AliqICMS;
    public decimal ValorICMS;
    public string Csosn;
    public string CstPIS;
    public decimal ValorBasePis;
    public decimal QuantidadeBasePIS;
    public decimal ValorAliquotaPIS;
    public decimal AliqPIS;
    public decimal ValorPIS;
    public decimal ValorBasePISST;
    public decimal AliqPISST;
    public decimal QuantidadeBasePISST;
    public decimal ValorAliquotaPISST;
    public decimal ValorPISST;
    public string CstCOFINS;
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
    public decimal ValorDeducoesISSQN;
    public decimal ValorBaseISSQN;
    public decimal AliqISSQN;
    public decimal ValorISSQN;
    public string ItemListaServicosISSQN;
    public string CodTributacaoISSQN;
    public decimal NaturezaOperacaoISSQN;
    public int FlagIncentivoISSQN;


    public string InformacaoComplementar;
        
        

    }
   
   /// <summary>
   /// A name and content pair; unlike the other types here, it uses properties rather than public
   /// fields.
   /// </summary>
   public class InfoFisco {
        public String Campo { get; set; }
        public String ConteudoCampo { get; set; }
    }
    /// <summary>
    /// Valor and Troco default to 0 when not set.
    /// </summary>
    public class PagamentosSat {
        public string CodMeioPagto;
        public decimal Valor;
        public int CredenciadoraCartao;
        public decimal Troco;
    }

    /// <summary>
    /// Holds a single amount, vAcresSubtot; nothing here sums item values into it.
    /// </summary>
    public class Total
    {
        public decimal vAcresSubtot;
    }
}
