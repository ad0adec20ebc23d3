/*
 * Turns the XML response of a SAT operation into a DataSet named CupomFiscal that the receipt
 * report prints from. The constructor stores the gestor and copies its response, and iniciar must
 * then be called to fill the report. iniciar parses the response into ds0 and builds the
 * single-row HeaderRodape table, which holds the issuer data, access key, QR code, totals,
 * payments and footer. For a sale (ENVIO_CUPOM) it also builds the Conteudo table, with one row
 * per product. Header fields are cut from the raw XML string with Cortes, while item and tax
 * values are read from the tables that DataSet.ReadXml infers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

using CentralSAT.Suporte;
using CentralSAT.Objetos;
using CentralSAT.SAT.Operacoes;
using CentralSAT.DataBase;
using System.Windows.Forms;


using System.Data.SqlClient;

namespace CentralSAT.Relatorio {
    /// <summary>
    /// Each instance serves one request: the constructor reads the response from gestor, and
    /// iniciar fills DsRelatorio, dtHeaderRodape and NumeroImpressoes for the report.
    /// </summary>
    public class GerenteDT    {
        // Propridades
        public string xmlResposta;
        /// <summary>
        /// Holds HeaderRodape, which is added only if header building succeeds, and Conteudo, which
        /// is added only for sales; the tables are found by these names.
        /// </summary>
        public DataSet DsRelatorio;
        /// <summary>
        /// Has exactly one row; the values are added by position, so their order must match the
        /// column order defined in montaDtHeaderRodape.
        /// </summary>
        public System.Data.DataTable dtHeaderRodape;

        /// <summary>
        /// ReadXml infers this from the response, giving tables named after XML elements such as
        /// prod, imposto and ObsFiscoDet.
        /// </summary>
        private DataSet ds0;
        private ObGestor gestor;
        /// <summary>
        /// Computed once in montaDtHeaderRodape and copied into the ValorImpostoAproximado column;
        /// it stays 0 if the calculation fails.
        /// </summary>
        decimal ValorImpostoAproximado;

        /// <summary>
        /// Starts at 1. It becomes 2 when a payment condition is found for the receipt, and goes
        /// back to 1 if the customer-detail block replaces that text.
        /// </summary>
        public int NumeroImpressoes;


        /// <summary>
        /// The response is copied into xmlResposta here, so a response that changes on the request
        /// after construction is still read by iniciar through gestor.obRequisicao.
        /// </summary>
        public GerenteDT(ObGestor gestor) {
            this.gestor = gestor;
            xmlResposta = gestor.obRequisicao.XmlResposta;
            DsRelatorio = new DataSet();
            DsRelatorio.DataSetName = "CupomFiscal";            
            NumeroImpressoes = 1;
            
        }

        /// <summary>
        /// Order matters here: ds0 must be loaded before montaDtHeaderRodape runs, because that
        /// method calls MontaValorImpostoAproximado, which reads ds0.
        /// </summary>
        public void iniciar() {
                        
            ds0 = new DataSet("CUPOM");
            // The string is encoded as UTF-8 bytes so that ReadXml can read it through a stream; a
            // malformed response throws here, outside any catch in this class.
            ds0.ReadXml(new MemoryStream(Encoding.UTF8.GetBytes(gestor.obRequisicao.XmlResposta)));

            
            //INI - Definir o Datatable no HeaderRodape referente ao Relatorio   
            montaDtHeaderRodape();
            //FIM - Definir o Datatable no HeaderRodape referente ao Relatorio

            if (Convert.ToInt32(gestor.obRequisicao.Operacao) == Convert.ToInt32(Operacoes.CodOp.ENVIO_CUPOM)) {
                // Item rows exist only for a sale, so a cancellation report carries only the
                // header table.
                montaConteudo();
            }             
        }

        /// <summary>
        /// Sums the approximate tax over the items: each item value is multiplied by its percentage
        /// and divided by 100. For example, an item of 10,00 at 15 adds 1,50 to the total.
        /// </summary>
        private decimal MontaValorImpostoAproximado() {
            List<decimal> LstPercentuais = new List<decimal>();
            List<double> LstVredItens = new List<double>();

            decimal resultado = 0;

            // Calculando Impostos
            try {
                
                //Percorrendo a tabela imposto para obter todos os impostos dos itens            
                foreach (System.Data.DataRow dr in ds0.Tables["imposto"].Rows) {
                    try {
                        // Rows with no vItem12741 value, or one that cannot be read, are skipped
                        // by the empty catch, so the list can be shorter than the product list.
                        decimal decpcImpostosItemAtual = CentralSAT.Suporte.Funcoes.GetValueDecimal(dr["vItem12741"]);
                        LstPercentuais.Add(decpcImpostosItemAtual);
                    } catch (Exception) { }
                }

                //Percorrendo a tabela de produtos para obter o valor de cada um                
                foreach (System.Data.DataRow dr in ds0.Tables["prod"].Rows) {
                    LstVredItens.Add(Convert.ToDouble(dr.Field<string>("vItem").Replace(".", ",")));
                }
                         
                // Percentages and item values are paired by position, so the i-th imposto row is
                // applied to the i-th prod row; the loop count comes from the percentage list.
                for (int i = 0; i < LstPercentuais.Count; i++) {
                    // Division by 100 turns the percentage into a fraction. The double item value
                    // is converted back to decimal so that the sum stays in decimal.
                    resultado += Convert.ToDecimal(LstVredItens[i]) * (LstPercentuais[i] / 100);                    
                }

                //Validanto valor para impressao total em monetario
                resultado = Convert.ToDecimal(Funcoes.formataDinheiro(Convert.ToString(resultado)));
            } catch (Exception) { }

            return resultado;
        }

        /// <summary>
        /// Método responsável por extrair os campos do cabeçalho e do rodapé do relatório de xml.resposta
        /// </summary>
        private void montaDtHeaderRodape() {

            #region [ Extraindo os dados no xml.resposta ]    

            //xml.resposta - preenchido quando envia corretamente a venda para a SEFAZ

            try {
                string FormaPagamento ="";
                string CondicaoDetalhePagamento = "";
                // Computed first so that the value is ready when the row is added at the end of
                // this method.
                ValorImpostoAproximado = MontaValorImpostoAproximado();

                // The markers start as non-empty so that the while loop runs at least once.
                string mp1 = "xxx", mp2 = "xxx";
                Cortes cortaxml = new Cortes(gestor.obRequisicao.XmlResposta); ;
                // Each pass reads the next cMP/vMP pair from the same Cortes, so the loop relies
                // on successive ExtraiDado2 calls moving forward. It stops when no further cMP is
                // found. Each payment becomes a line of the form "Dinheiro: R$ 10.00".
                while (mp1.Length != 0) //Percorrendo todas as ocorrências de pagamento
                {
                    mp1 = cortaxml.ExtraiDado2("<cMP>", "</cMP>", false);
                    mp2 = cortaxml.ExtraiDado2("<vMP>", "</vMP>", false);
                    //Concatenando as formas de pagamentos
                    gestor.log.write("CODN: "+ mp1);
                    // The last pass finds nothing and returns an empty code, which this check
                    // keeps out of the text.
                    if (mp1.Length > 0)
                        FormaPagamento += NomeFormaPagamentoCupom(mp1, gestor) + ": R$ " + mp2 + "\r\n";

                }
                gestor.log.write("XML RESP  REPORT: "+ xmlResposta);


                //P1 ATE P5 : Cabeçalho
                //P6 ATE P257 : ITENS DA VENDA

                //P43: NumeroChavedeAcesso - 44 caracteres
                //P44: DataHora Emissão (CFe) - AAAAMMDDHHMMSS


                //P64: Código de Seguraça do Contribuinte - 8 caracteres numéricos

                //dtHeaderRodape
                #region [ Definicao do DataTable para o Header e Rodape ]

                dtHeaderRodape = new DataTable();
                dtHeaderRodape.TableName = "HeaderRodape";
                dtHeaderRodape.Columns.Add("logo");                
                dtHeaderRodape.Columns.Add("NomeFantasia");
                dtHeaderRodape.Columns.Add("RazaoSocial");
                dtHeaderRodape.Columns.Add("Endereco");
                dtHeaderRodape.Columns.Add("CNPJ");
                dtHeaderRodape.Columns.Add("IE");
                dtHeaderRodape.Columns.Add("IM");
                dtHeaderRodape.Columns.Add("Titulo");
                dtHeaderRodape.Columns.Add("SatNumero");

                dtHeaderRodape.Columns.Add("DataHora");
                dtHeaderRodape.Columns.Add("ChaveConsulta");
                dtHeaderRodape.Columns.Add("CodigoBarras");
                dtHeaderRodape.Columns.Add("QRCode");
                dtHeaderRodape.Columns.Add("NroCupom");

                dtHeaderRodape.Columns.Add("valorTotalProduto");
                dtHeaderRodape.Columns.Add("valorTotal");
                dtHeaderRodape.Columns.Add("valorDescontos");
                dtHeaderRodape.Columns.Add("documentoAdquirente");
                dtHeaderRodape.Columns.Add("InfoEmpresa");
                dtHeaderRodape.Columns.Add("tpAmbiente");
                dtHeaderRodape.Columns.Add("ValorImpostoAproximado");
                dtHeaderRodape.Columns.Add("CondicaoPagamento");
                dtHeaderRodape.Columns.Add("CondicaoPagamentoDetalhes");
                #endregion

                
                // A second Cortes over the copied response; the tags below are read in document
                // order on this one instance.
                Cortes corta = new Cortes(xmlResposta);                                

                //Extraindo os dados identificados no leiaute
                string NumeroChave = corta.ExtraiDado2("<infCFe Id=\"", "\"", false).Substring(3);
                // The value of cNF is discarded; the call only moves the reading position forward,
                // past that tag.
                corta.ExtraiDado2("<cNF>", "</cNF>", false);
                string NumeroSAT = corta.ExtraiDado2("<nserieSAT>", "</nserieSAT>", false);
                string NroCupom = corta.ExtraiDado2("<nCFe>", "</nCFe>", false);
                string DataEmissao = corta.ExtraiDado2("<dEmi>", "</dEmi>", false);
                string HoraEmissao = corta.ExtraiDado2("<hEmi>", "</hEmi>", false);
                string tpAmb = corta.ExtraiDado2("<tpAmb>", "</tpAmb>", false);
                string ChaveDeSeguranca = corta.ExtraiDado2("<assinaturaQRCODE>", "</assinaturaQRCODE>", false);

                //Montando a string para Impressão do Documento CPF/CNPJ
                string documentoAdquirente = "", NomeCliente = "", NumeroDocumento = "";
                // When dest holds neither CNPJ nor CPF, the document, the name and the formatted
                // document stay empty. The QR code then gets an empty field, and the customer
                // block is skipped unless a name is present.
                string dest = corta.ExtraiDado2("<dest>", "</dest>", false);
                if (dest.Contains("<CNPJ>")) {
                    // A separate Cortes searches only inside the dest fragment, so these reads do
                    // not move the main position.
                    Cortes c1 = new Cortes(dest);
                    NumeroDocumento = c1.ExtraiDado2("<CNPJ>", "</CNPJ>", false);
                    NomeCliente = c1.ExtraiDado2("<xNome>", "</xNome>", false);                    
                    // Going through UInt64 lets the digit mask restore leading zeros. For example,
                    // the CPF path turns "01234567890" into 1234567890, which the mask prints as
                    // 012.345.678-90.
                    documentoAdquirente = Convert.ToUInt64(NumeroDocumento).ToString(@"00\.000\.000\/0000\-00");
                } else if (dest.Contains("<CPF>")) {
                    Cortes c1 = new Cortes(dest);
                    NumeroDocumento = c1.ExtraiDado2("<CPF>", "</CPF>", false);
                    NomeCliente = c1.ExtraiDado2("<xNome>", "</xNome>", false);   
                    documentoAdquirente = Convert.ToUInt64(NumeroDocumento).ToString(@"000\.000\.000\-00");
                }

                //Totalizando o valor do CupomFiscal
                string valorTotalProduto = "", valorTotal = "", valorDescontos = "", vICMS = "";
                decimal descontos = 0;

                // Every tag below is read with a new Cortes over this total block, so each search
                // starts at the beginning of the block and the order of the ifs does not matter.
                string Extraido = corta.ExtraiDado2("<total>", "</total>", false);
                gestor.log.write("TOTAL> " + Extraido);
                //Extraindo valor dos impostos

                if (Extraido.Contains("<vICMS>")) {
                    Cortes c1 = new Cortes(Extraido);
                    // vICMS is reused as a scratch string for each tax and discount value. Only
                    // its last assignment, the net discount on the line that follows the ifs,
                    // reaches the report.
                    vICMS = c1.ExtraiDado2("<vICMS>", "</vICMS>", false).Replace(".", ",");
                    gestor.log.write("vICMS> " + vICMS);
                }

                if (Extraido.Contains("<vProd>")) {
                    Cortes c1 = new Cortes(Extraido);
                    valorTotalProduto = c1.ExtraiDado2("<vProd>", "</vProd>", false).Replace(".", ",");
                    valorTotalProduto = Funcoes.formataDinheiro(valorTotalProduto);
                    gestor.log.write("valorTotalProduto> " + valorTotalProduto);
                }
                
                if (Extraido.Contains("<vDesc>")) {
                    Cortes c1 = new Cortes(Extraido);
                    vICMS = c1.ExtraiDado2("<vDesc>", "</vDesc>", false).Replace(".", ",");
                    vICMS = Funcoes.formataDinheiro(vICMS);
                    // vDesc is the only value that raises the discount; PIS, COFINS and PISST are
                    // logged but not added to anything.
                    descontos += Convert.ToDecimal(vICMS);
                    gestor.log.write("valorDescontos> " + vICMS);
                }

                if (Extraido.Contains("<vPIS>")) {
                    Cortes c1 = new Cortes(Extraido);
                    vICMS = c1.ExtraiDado2("<vPIS>", "</vPIS>", false).Replace(".", ",");
                    vICMS = Funcoes.formataDinheiro(vICMS);
                    gestor.log.write("vPIS> " + vICMS);
                }
                if (Extraido.Contains("<vCOFINS>")) {
                    Cortes c1 = new Cortes(Extraido);
                    vICMS = c1.ExtraiDado2("<vCOFINS>", "</vCOFINS>", false).Replace(".", ",");
                    vICMS = Funcoes.formataDinheiro(vICMS);
                    gestor.log.write("vCOFINS> " + vICMS);
                }
                if (Extraido.Contains("<vPISST>")) {
                    Cortes c1 = new Cortes(Extraido);
                    vICMS = c1.ExtraiDado2("<vPISST>", "</vPISST>", false).Replace(".", ",");
                    vICMS = Funcoes.formataDinheiro(vICMS);
                    gestor.log.write("vPISST> " + vICMS);
                }

                if (Extraido.Contains("<vOutro>")) {
                    Cortes c1 = new Cortes(Extraido);
                    vICMS = c1.ExtraiDado2("<vOutro>", "</vOutro>", false).Replace(".", ",");
                    vICMS = Funcoes.formataDinheiro(vICMS);
                    // vOutro and vAcresSubtot are surcharges, so they are taken off the sum of
                    // vDesc: the printed discount figure is the discount net of surcharges.
                    descontos -= Convert.ToDecimal(vICMS);
                    gestor.log.write("vOutro> " + vICMS);
                }
                if (Extraido.Contains("<vAcresSubtot>")) {
                    Cortes c1 = new Cortes(Extraido);
                    vICMS = c1.ExtraiDado2("<vAcresSubtot>", "</vAcresSubtot>", false).Replace(".", ",");
                    vICMS = Funcoes.formataDinheiro(vICMS);
                    descontos -= Convert.ToDecimal(vICMS);
                    gestor.log.write("vAcresSubtot> " + vICMS);
                }
                //Extrair o valor total da venda
                if (Extraido.Contains("<vCFe>")) {
                    Cortes c1 = new Cortes(Extraido);
                    // If vCFe is missing, valorTotal stays empty, and that empty value goes into
                    // the QR code and the total column.
                    valorTotal = c1.ExtraiDado2("<vCFe>", "</vCFe>", false).Replace(".", ",");
                    valorTotal = Funcoes.formataDinheiro(valorTotal);
                    gestor.log.write("valorTotal> " + valorTotal);
                }                
                // The final value in the discount column is vDesc minus vOutro minus vAcresSubtot.
                // For example, vDesc 5,00 and vOutro 1,00 give 4,00, and a surcharge with no
                // discount gives a negative figure.
                vICMS = Funcoes.formataDinheiro(Convert.ToString(descontos));

                #endregion


                #region [ Formatar os dados extraidos p/ impressao ]

                //Formatando os dados para impressão
                string ChaveImp = NumeroChave.Substring(0, 4) + " " + NumeroChave.Substring(4, 4) + " " + NumeroChave.Substring(8, 4) + " "
                                + NumeroChave.Substring(12, 4) + " " + NumeroChave.Substring(16, 4) + " " + NumeroChave.Substring(20, 4) + " "
                                + NumeroChave.Substring(24, 4) + " " + NumeroChave.Substring(28, 4) + " " + NumeroChave.Substring(32, 4) + " "
                                + NumeroChave.Substring(36, 4) + " " + NumeroChave.Substring(40, 4);                

                //Montagem do QRCode da venda
                string QRCode = NumeroChave + "|" + DataEmissao + HoraEmissao + "|" + valorTotal+ "|";
                if (documentoAdquirente.Length > 0)
                    QRCode += NumeroDocumento + "|";
                else
                    QRCode += "|";
                QRCode += ChaveDeSeguranca;

                //configuração do rodapé
                string tipoCupom = "";
                //Se a operação for a "VENDA"
                if (Convert.ToInt32(gestor.obRequisicao.Operacao) == Convert.ToInt32(Operacoes.CodOp.ENVIO_CUPOM)) {
                    tipoCupom = "VENDA";
                    // Runs only for a sale. When the configured option is on and
                    // VerificaCondPagamento fills p for this receipt number, the HTML detail block
                    // is built and two copies are requested.
                    if (Parametros.DetalheCondPagamento) {
                        ObCondPagamentoRelatorio p = new ObCondPagamentoRelatorio();
                        p.NumCupom = NroCupom;
                        if (RequisicaoFactory.getInstancia(gestor).VerificaCondPagamento(p)) {
                            NumeroImpressoes = 2;
                            CondicaoDetalhePagamento = "<span style=\"font-family:verdana; font-size:7\">";
                            CondicaoDetalhePagamento += "<br/><b>Condição:</b> " + p.NomeCondPagamento
                            + "<br/><b>Cliente:</b> " + p.CodEntidade + " - " + p.NomeEntidade
                            + "<br/><b>CPF/CNPJ:</b> " + Funcoes.FormataCpfCnpj(p.NumCNPJ)
                            + "<br/><b>End:</b> " + p.Endereco
                            + "<br/><b>Bairro:</b> " + p.Bairro
                            + "<br/><b>Cidade:</b> " + p.NomeCidade + " - " + p.CodEstado
                            + "</span>";
                        }
                    }
                    // Runs after the payment condition block, so when there is a customer it
                    // replaces that text outright and resets the number of copies to 1.
                    if (Parametros.DetalheCliente) {
                        //se tiver algum cliente setado
                        if (!string.IsNullOrEmpty(NomeCliente) || !string.IsNullOrEmpty(documentoAdquirente)) {
                            NumeroImpressoes = 1;
                            CondicaoDetalhePagamento = "<span style=\"font-family:verdana; font-size:7\">";
                            CondicaoDetalhePagamento += "<br/><b>Cliente:</b> " + NomeCliente
                            + "<br/><b>CPF/CNPJ:</b> " + documentoAdquirente
                            + "</span>";
                        }
                    }
                    // infCpl is appended after whichever block was chosen, so it is printed even
                    // when neither option produced any text.
                    string infCpl = corta.ExtraiDado2("<infCpl>", "</infCpl>", false);
                    if (!string.IsNullOrEmpty(infCpl))
                        CondicaoDetalhePagamento += "<br/><span style=\"font-family:verdana; font-size:7\"><b>" + infCpl + "</b></span>";

                } else if (Convert.ToInt32(gestor.obRequisicao.Operacao) == Convert.ToInt32(Operacoes.CodOp.CANCELA_CUPOM)) {
                    tipoCupom = "CANCELAMENTO";
                }




                // Empty when there is no issuer configuration; otherwise it is set to city /
                // phone.
                string informacoesEmpresa = "";

                if (gestor.ConfiguracaoEmitente != null)
                {
                    informacoesEmpresa = gestor.ConfiguracaoEmitente.Cidade + " / " + gestor.ConfiguracaoEmitente.Telefone;
                }
                
                #endregion
                
                gestor.log.write($"TESTE VALORES -  ValorImpostoAproximado Calc:" + ValorImpostoAproximado);
                // The values are positional. Note that ChaveImp goes into ChaveConsulta and the
                // raw key into CodigoBarras, and that vICMS holds the net discount for
                // valorDescontos. The issuer CNPJ is masked the same way as the buyer's.
                dtHeaderRodape.Rows.Add(new Object[] {
                    gestor.ConfiguracaoEmitente.Logo,
                    gestor.ConfiguracaoEmitente.NomeFantasia,
                    gestor.ConfiguracaoEmitente.RazaoSocial,
                    gestor.ConfiguracaoEmitente.Endereco,
                    Convert.ToUInt64(gestor.ConfiguracaoEmitente.CNPJ_CLI).ToString(@"00\.000\.000\/0000\-00"),
                    gestor.ConfiguracaoEmitente.IE,
                    gestor.ConfiguracaoEmitente.IM,
                    tipoCupom,
                    NumeroSAT,
                    Funcoes.formataDataHoraSat(DataEmissao, HoraEmissao),

                    ChaveImp,
                    NumeroChave,
                    QRCode,
                    NroCupom,

                    valorTotalProduto,
                    valorTotal,
                    vICMS,
                    documentoAdquirente,
                    informacoesEmpresa,
                    tpAmb,
                    ValorImpostoAproximado,
                    FormaPagamento,
                    CondicaoDetalhePagamento                    
                });
                // Reached only when nothing above throws; otherwise the catch logs the failure and
                // DsRelatorio is left without HeaderRodape.
                DsRelatorio.Tables.Add(dtHeaderRodape);



            } catch (Exception ex) {


                gestor.log.write("FALHA: ", ex);
            }

        }

        /// <summary>
        /// Método responsável por extrair as informações dos itens do resposta e inserir no relatório
        /// </summary>
        private void montaConteudo() {
            // Builds one Conteudo row for each row of the prod table, numbered from 1 in document
            // order. The description gets the manufacturer number, NCM and CEST added in front
            // where they are present.
            DataTable dtConteudo;

            try {
                #region [Definir Datatable]
                dtConteudo = new DataTable();
                dtConteudo.TableName = "Conteudo";

                dtConteudo.Columns.Add("Numero");
                dtConteudo.Columns.Add("Codigo");
                dtConteudo.Columns.Add("Descricao");
                dtConteudo.Columns.Add("Quantidade");
                dtConteudo.Columns.Add("Unidade");
                dtConteudo.Columns.Add("Sinal");
                dtConteudo.Columns.Add("Valor1");
                dtConteudo.Columns.Add("Valor2");
                dtConteudo.Columns.Add("Valor3");
                #endregion

                #region [ Extraíndo dados ]
                int i = 1;

                System.Data.DataRowCollection ObsFiscoRows = null;
                // ObsFiscoDet exists only when the response has observation elements, so a null
                // collection means no CEST lookup.
                if(ds0.Tables["ObsFiscoDet"] != null) {
                    ObsFiscoRows = ds0.Tables["ObsFiscoDet"].Rows;
                }
                
                // The factory is fetched once, outside the loop; it is asked for the manufacturer
                // number of each product code.
                RequisicaoFactory factory = RequisicaoFactory.getInstancia(gestor);


                foreach (System.Data.DataRow dr in ds0.Tables["prod"].Rows) {
                    string qCom = dr.Field<string>("qCom");                    
                    //Removendo os zeros à direita das casas decimais da quantidade
                    if (qCom.Contains(".")) {
                        string[] tmp = qCom.Split('.');
                        while (tmp[1].EndsWith("0") || tmp[1].EndsWith("."))
                            tmp[1] = tmp[1].Substring(0, tmp[1].Length - 1);

                        if (tmp[1].Length > 0)
                            qCom = tmp[0] + "." + tmp[1];
                        else
                            qCom = tmp[0];
                    }

                    string cProd = dr.Field<string>("cProd");           //Código
                    string nFabricanteProduto = factory.GetNumFabricanteProduto(cProd);
                    string xProd = dr.Field<string>("xProd");           //Descrição
                    if (!string.IsNullOrEmpty(nFabricanteProduto)) {
                        // The number is added only if the description does not already contain it,
                        // so it is never repeated.
                        if(!xProd.Contains(nFabricanteProduto)) {
                            xProd = nFabricanteProduto + "-" + xProd;
                        }
                    }                         

                    string ncm = dr.Field<string>("NCM");               //NCM
                    if (!string.IsNullOrEmpty(ncm)) {                        
                        // The prefixes stack in this order. With a manufacturer number, an NCM and
                        // a CEST, the description becomes "#cest#ncm#manufacturer-description".
                        xProd = formatNCM(ncm) + "#" + xProd;
                    }                    

                    string cest = "";
                    if (ObsFiscoRows != null) {
                        foreach (DataRow ObsFiscoRow in ObsFiscoRows) {
                            // Matches observations to the current product by the prod_Id key that
                            // ReadXml adds to relate child rows. Since i starts at 1, i - 1 is the
                            // zero-based position of the product, and that is the value compared.
                            if (ObsFiscoRow.Field<int>("prod_Id") == i - 1 && ObsFiscoRow.Field<string>("xCampoDet").Equals("Cod. CEST")) {
                                // Dots and spaces are removed so that formatCest gets bare digits
                                // and can apply its own grouping.
                                cest = ObsFiscoRow.Field<string>("xTextoDet").Replace(".", "").Replace(" ", "");
                                xProd = "#" + formatCest(cest) + "#" + xProd;
                            }
                        }
                    }
                    
                    // The three values change the decimal point to a comma before formataDinheiro;
                    // the quantity keeps its point.
                    dtConteudo.Rows.Add(new Object[] {
                        i,                                      //Número
                        cProd,                                  //Código    //COD_ITEM
                        xProd,                                  //Descrição //DESCR_ITEM
                        qCom,                                   //Quantidade    //QTD
                        dr.Field<string>("uCom"),               //Unidade   //UN_MEDIDA
                        "+",                                    //Sinal
                        Funcoes.formataDinheiro(dr.Field<string>("vUnCom").Replace(".", ",")),         //Valor1
                        Funcoes.formataDinheiro(dr.Field<string>("vProd").Replace(".", ",")),       //Valor2
                        Funcoes.formataDinheiro(dr.Field<string>("vItem").Replace(".", ","))//Valor3
                    });                    
                    i++;                                         
                }
                //Adicionando os datatable ao dataset para rastreá-los no xml
                DsRelatorio.Tables.Add(dtConteudo);


                #endregion
            }catch(Exception ex) {
                // Any failure means Conteudo is never added to DsRelatorio, so the report has no
                // item rows.
                gestor.log.write("FALHA CONTEUDO", ex);
            }           
        }

        /// <summary>
        /// Groups the CEST digits as 2.3.rest. For example, "2800100" becomes "28.001.00" and "123"
        /// becomes "12.3"; fewer than three characters are returned as they are.
        /// </summary>
        public string formatCest(string cest) {
            if(cest.Length >= 6) {
                return cest.Substring(0, 2) + "." + cest.Substring(2, 3) + "." + cest.Substring(5);
            }
            else if (cest.Length >= 3) {
                return cest.Substring(0, 2) + "." + cest.Substring(2);
            }
            return cest;
        }

        /// <summary>
        /// Groups the NCM digits as 4.2.rest. For example, "22021000" becomes "2202.10.00" and
        /// "22021" becomes "2202.1"; fewer than five characters are returned as they are.
        /// </summary>
        public string formatNCM(string ncm) {
            if (ncm.Length >= 7) {
                return ncm.Substring(0, 4) + "." + ncm.Substring(4, 2)+ "."+ ncm.Substring(6);
            }
            else if (ncm.Length >= 5) {
                return ncm.Substring(0, 4) + "." + ncm.Substring(4);
            }
            return ncm;
        }
        /// <summary>
        /// Maps a payment code to its printed name by matching its first characters. Any code not
        /// listed, including an empty one, falls through to "Outros". The gestor is used only to
        /// log an exception before it is rethrown.
        /// </summary>
        public string NomeFormaPagamentoCupom(String codigo, ObGestor gestor) {
            try {
                if (codigo.StartsWith("01")) {
                    return "Dinheiro";
                } else if (codigo.StartsWith("02")) {
                    return "Cheque";
                } else if (codigo.StartsWith("03")) {
                    return "Cartão de Crédito";
                } else if (codigo.StartsWith("04")) {
                    return "Cartão de Débito";
                } else if (codigo.StartsWith("05")) {
                    return "Crédito Loja";
                } else if (codigo.StartsWith("10")) {
                    return "Vale Alimentação";
                } else if (codigo.StartsWith("11")) {
                    return "Vale Refeição";
                } else if (codigo.StartsWith("12")) {
                    return "Vale Presente";
                } else if (codigo.StartsWith("13")) {
                    return "Vale Combustível";
                } else if (codigo.StartsWith("99")) {
                    return "Outros";
                }
            } catch (Exception ex) {
                gestor.log.write("Falha getTipoRecebimento", ex);
                throw ex;
            }
            return "Outros";
        }
    }
}
