/*
 * Turns the response held on an ObGestor into a printed receipt through a DevExpress report
 * template. Each entry point loads the template from Parametros.ModeloImpressao, lets GerenteDT
 * build the data set from the gestor, binds it and renders the document before any printing.
 * iniciaProcesso then hands the rendered report to ImprimeThread on a separate thread, which
 * chooses the user's printer, a saved settings file or the default printer. ConfigurarImpressora
 * and TesteUsuarioImpressao first load a sample response from disk into the gestor so the same
 * pipeline can run without a real sale.
 */
using CentralSAT.Objetos;
using CentralSAT.Suporte;
using System;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Printing;
using DevExpress.XtraReports;
using DevExpress.XtraReports.UI;
using System.IO;
using System.Net.Http;
using CentralSAT.DataBase;
namespace CentralSAT.Relatorio
{
    public class RelatorioRep
    {

        /// <summary>
        /// Copy count taken from GerenteDT in iniciaProcesso before the print thread starts, and
        /// read by ImprimeThread; any value above 1 gives exactly one extra copy, so a count of 3
        /// still prints twice.
        /// </summary>
        public int NumeroImpressoes=0;

        /// <summary>
        /// tipoImpressao is not read here. A failure while building shows a message saying the
        /// receipt was issued without printing; errors raised on the print thread are logged there.
        /// </summary>
        public void iniciaProcesso(ObGestor gestor, int tipoImpressao)
        {
            try
            {
                XtraReport report = XtraReport.FromFile(Parametros.ModeloImpressao, true);
                GerenteDT gDT = new GerenteDT(gestor);
                gDT.iniciar();
                report.ShowPrintStatusDialog = false;
                report.ShowPrintMarginsWarning = false;
                report.DataSource = gDT.DsRelatorio;
                // Pages are rendered here on the calling thread, so template or data errors reach
                // this method's catch rather than the print thread.
                report.CreateDocument();
                NumeroImpressoes = gDT.NumeroImpressoes;
                gestor.SetMensagemAlert("- Extrato Gerado [OK]\r\n- Imprimindo Extrato...",100);
                RequisicaoFactory requisicoes = RequisicaoFactory.getInstancia(gestor);
                String impressora = requisicoes.VerificaImpressoraUsuario();
                // A null result means no printer is tied to the user; ImprimeThread then falls
                // back to the saved settings file or the default printer.
                if (impressora==null) {
                    gestor.log.write("IMPRESSORA NAO DEFINIDA - IRA IMPRIMIR NA COMUM");
                }
                else
                {
                    gestor.log.write("IMPRESSORA DEFINIDA - " + impressora);
                }
                // Printing runs apart from the caller so iniciaProcesso returns once the document
                // is built; exceptions thrown here cannot reach the outer catch, so they are
                // written to a log of their own.
                Thread threadImpressao = new Thread(delegate () {
                    try
                    {
                        ImprimeThread(report, impressora);
                    }
                    catch (Exception exImp)
                    {
                        LogFile logErro = new LogFile(Parametros.EnderecoLog);
                        logErro.write("FALHA NA IMPRESSAO: " + exImp.ToString());
                        logErro.fechar();
                    }
                }) { IsBackground = true };
                // STA is needed because ImprimeThread may open the preview dialog, a Windows Forms
                // window; as a background thread it does not keep the process alive if the
                // application exits.
                threadImpressao.SetApartmentState(ApartmentState.STA);
                threadImpressao.Start();
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA NA MONTAGEM DO RELATORIO: " + ex.Message, ex);
                MessageBox.Show("Falha na montagem e impressão do Cupom [CUPOM EMITIDO COM SUCESSO - SEM IMPRESSÃO]: " + ex.Message, "ATENÇÃO");
            }

        }

        public void ImprimeThread(XtraReport report,String impressora)
        {
            LogFile log2 = new LogFile(Parametros.EnderecoLog);
            // When VerificaImpressao is set, nothing goes to a printer: a preview dialog is shown
            // instead and the copy count is not used.
            if (!Parametros.ConfiguracaoSAT.VerificaImpressao)
            {
                log2.write("ENVIANDO IMPRESSAO");
                if (impressora == null)
                {
                    log2.write("IMPRESSORA NAO DEFINIDA");
                    // This absolute path is the one read here, while ConfigurarImpressora saves to
                    // a path relative to the working directory.
                    if (File.Exists(@"c:\Servicos\CentralSATConf\impConf.prt"))
                    {
                        log2.write("ARQUIVO DE CONFIGURAÇÂO DA IMPRESSORA ENCONTRADO");
                        using (ReportPrintTool pt = new ReportPrintTool(report))
                        {
                            pt.LoadPrinterSettings(@"c:\Servicos\CentralSATConf\impConf.prt");
                            pt.Print();
                            if (NumeroImpressoes > 1)
                            {
                                pt.Print();
                            }
                        }
                    }
                    else
                    {
                        log2.write("ARQUIVO DE CONFIGURAÇÂO DA IMPRESSORA NÂO ENCONTRADO");
                        // With no settings file the report goes to the system default printer.
                        report.Print();
                        if (NumeroImpressoes > 1)
                        {
                            report.Print();
                        }

                    }
                }
                else
                {
                    log2.write("IMPRESSORA DEFINIDA - " + impressora);
                    report.PrinterName = impressora;
                    report.Print(impressora);
                    if (NumeroImpressoes > 1)
                    {
                        report.Print();
                    }
                }
            }
            else
            {
                log2.write("GERANDO VISUALIZAÇÃO DA IMPRESSAO");
                using (ReportPrintTool printTool = new ReportPrintTool(report))
                {
                    printTool.ShowRibbonPreviewDialog();
                }
            }
            log2.fechar();
        }

        /// <summary>
        /// Shows a print dialog for a sample receipt, opening it with any earlier saved settings,
        /// and writes the resulting settings to impConf.prt. Replaces gestor.obRequisicao with a
        /// test request.
        /// </summary>
        public void ConfigurarImpressora(ObGestor gestor)
        {
            try
            {
                gestor.obRequisicao = new ObRequisicao();
                // GerenteDT builds its data from this request, so it is filled with operation code
                // "1" and the response read from cupom.txt.
                gestor.obRequisicao.Operacao = "1";
                gestor.obRequisicao.XmlResposta = GetXmlRespostaTeste();
                XtraReport report = XtraReport.FromFile(Parametros.ModeloImpressao, true);
                GerenteDT gDT = new GerenteDT(gestor);
                gDT.iniciar();
                report.ShowPrintStatusDialog = false;
                report.ShowPrintMarginsWarning = false;
                report.DataSource = gDT.DsRelatorio;
                report.CreateDocument();
                using (ReportPrintTool pt = new ReportPrintTool(report))
                {
                    if (File.Exists(@"..\impConf.prt"))
                    {
                        pt.LoadPrinterSettings(@"..\impConf.prt");
                    }
                    pt.PrintDialog();
                    // Settings are saved once the dialog closes, whatever the user chose in it.
                    pt.SavePrinterSettings(@"..\impConf.prt");
                }

            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA NA CONFIGURACAO DA IMPRESSORA PADRAO", ex);
                MessageBox.Show("Falha na Configuracao da impressora padrão: " + ex.Message, "ATENÇÃO");
            }
        }

        /// <summary>
        /// Prints one sample receipt to the named printer; returns true when the print call
        /// completes and false after logging and showing the error.
        /// </summary>
        public Boolean TesteUsuarioImpressao(ObGestor gestor,String impressora)
        {
            try
            {
                gestor.obRequisicao = new ObRequisicao();
                gestor.obRequisicao.Operacao = "1";
                gestor.obRequisicao.XmlResposta = GetXmlRespostaTeste();
                XtraReport report = XtraReport.FromFile(Parametros.ModeloImpressao, true);
                GerenteDT gDT = new GerenteDT(gestor);
                gDT.iniciar();
                report.ShowPrintStatusDialog = false;
                report.ShowPrintMarginsWarning = false;
                report.DataSource = gDT.DsRelatorio;
                report.CreateDocument();
                using (ReportPrintTool pt = new ReportPrintTool(report))
                {
                    pt.PrinterSettings.PrinterName=impressora;
                    pt.Print();
                }
                return true;
            }
            catch (Exception ex)
            {
                gestor.log.write("FALHA NO TESTE DE IMPRESSORA POR USUÁRIO", ex);
                MessageBox.Show("FALHA NO TESTE DE IMPRESSORA POR USUÁRIO [" + impressora + "]: " + ex.Message, "ATENÇÃO");
            }
            return false;
        }



        /// <summary>
        /// Builds a full gestor with emitter configuration and runs iniciaProcesso on the stored
        /// response as a receipt-sending operation.
        /// </summary>
        public void teste()
        {
            ObGestor gestor = new ObGestor();
            gestor.inicializar();
            gestor.DefineConfiguracaoEmitente();
            string xmlResposta = System.IO.File.ReadAllText(@"C:\\Servicos\\cupom.txt");
            gestor.obRequisicao = new ObRequisicao();
            // Operacao holds the enum's numeric value as text.
            gestor.obRequisicao.Operacao = Convert.ToString(Convert.ToInt32(CentralSAT.SAT.Operacoes.Operacoes.CodOp.ENVIO_CUPOM));
            gestor.obRequisicao.XmlResposta = xmlResposta;
            iniciaProcesso(gestor, 1);
            // iniciaProcesso returns after starting the print thread, so printing may still be
            // running when finalizar is called.
            gestor.finalizar();
        }

        public string GetXmlRespostaTeste()
        {
            // Reads the whole file; a missing file throws, which the callers' catch blocks log and
            // show.
            return System.IO.File.ReadAllText(@"C:\\Servicos\\cupom.txt");
        }

    }
}
