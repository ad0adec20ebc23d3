/*
 * Handles report maintenance requests and builds a default report layout. Each action asks
 * GetRepoFactory for a repository chosen by the dinamico flag and loads the report by id. The
 * delete, copy and layout saves throw through IxviniaWebException.LancarSeNulo when the report is
 * missing. The saves answer with a ConfirmResult serialized as JSON. GerarXmlRelatorioDinamico
 * runs the report's SQL commands into one DataSet and turns the resulting columns into a
 * DevExpress XtraReports layout XML string: a top margin band with column titles, a detail band of
 * bound fields and a footer that counts rows.
 */
using System;
using System.Data;
using System.Linq;
using System.Security;
using System.Text;
using System.Web;
using System.Web.Mvc;
using FrameworkMVC.Classes.Relatorio;
using FrameworkMVC.Classes.Relatorio.Services;
using FrameworkMVC.Classes.Relatorio.ValueObjects;
using FrameworkMVC.Code;
using FrameworkMVC.Models;
using FrameworkMVC.Repositorio;
using NHibernate.Linq;

namespace FrameworkMVC.Controllers
{
    public partial class RelatorioController : BaseController
    {

        #region Public Methods
        [HttpPost]
        public ActionResult ExcluirRelatorio(string idRelatorio, bool dinamico)
        {
            // The dinamico flag picks which repository is searched; the report is then removed
            // through that same repository.
            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            RelatorioBase relatorio = repo.GetRelatorio(idRelatorio);

            // Throws when the id matches no report, so RemoveRelatorio never gets a null. The id
            // is HTML encoded before it is put into the message.
            IxviniaWebException.LancarSeNulo<RelatorioBase>(relatorio, string.Format("O relatório: <b>{0}</b> não foi encontrado", HttpUtility.HtmlEncode(idRelatorio)), relatorio);

            repo.RemoveRelatorio(relatorio);

            var viewGenericaModel = new ViewGenericaModel { NomeView = "Index" };
            return View("ViewGenerica", viewGenericaModel);
        }

        [HttpPost]
        public JsonResult SaveRelatorio(FrameworkMVC.Models.RelatorioModel.RelatorioDto relatorioDto, bool dinamico)
        {
            ConfirmResult result = new ConfirmResult();
            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            // A missing id is not an error here, unlike the other actions: the null result leads
            // to creation below.
            RelatorioBase relatorio = repo.GetRelatorio(relatorioDto.Id);

            // An id that isn't found creates a new report of the kind dinamico names. Only the title
            // is taken from the DTO.
            if (relatorio == null)
            {
                relatorio = dinamico ? (RelatorioBase)new RelatorioDinamico() : new Relatorio();
                relatorio.Id = relatorioDto.Id;
            }

            // This runs for both found and new reports, so an existing report keeps its lists and
            // XML and only its title changes.
            relatorio.Titulo = relatorioDto.Titulo;

            repo.SaveRelatorio(relatorio);

            // Sucesso is set only after SaveRelatorio returns; nothing here catches exceptions, so
            // a failing save ends the action with its exception rather than a false result.
            result.Sucesso = true;
            result.Mensagem = string.Format("Registro gravado com sucesso");

            return base.Json(result, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult SaveRelatorioCopia(string idRelatorio, string tituloNovoRelatorio, bool dinamico)
        {
            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            // The new id is built from the new title and the selected repository before the source
            // report is looked up, so it is computed even when the copy then stops on a missing
            // source.
            string idNovoRelatorio = GeraIdRelatorio(tituloNovoRelatorio, repo);

            ConfirmResult result = new ConfirmResult();
            RelatorioBase relatorioAntigo = repo.GetRelatorio(idRelatorio);

            IxviniaWebException.LancarSeNulo<RelatorioBase>(relatorioAntigo, string.Format("O relatório: <b>{0}</b> não foi encontrado", HttpUtility.HtmlEncode(idRelatorio)), relatorioAntigo);

            // The copy is created as a Relatorio whatever dinamico says, and it is saved through
            // the repository that flag selected. Only the command, link, parameter and rule lists
            // and the XML and XSD text fields are set from the source; layouts are not assigned
            // here.
            Relatorio relatorioNovo = new Relatorio();
            relatorioNovo.Id = idNovoRelatorio;
            relatorioNovo.Titulo = tituloNovoRelatorio;
            relatorioNovo.ListaComandosRelatorio = relatorioAntigo.ListaComandosRelatorio;
            relatorioNovo.ListaLigacoesRelatorio = relatorioAntigo.ListaLigacoesRelatorio;
            relatorioNovo.ListaParametrosRelatorio = relatorioAntigo.ListaParametrosRelatorio;
            relatorioNovo.ListaRegrasRelatorio = relatorioAntigo.ListaRegrasRelatorio;
            relatorioNovo.XmlComandos = relatorioAntigo.XmlComandos;
            relatorioNovo.XmlParametros = relatorioAntigo.XmlParametros;
            relatorioNovo.XmlRegras = relatorioAntigo.XmlRegras;
            relatorioNovo.XmlRelacionamentos = relatorioAntigo.XmlRelacionamentos;
            relatorioNovo.XsdComandos = relatorioAntigo.XsdComandos;
            repo.SaveRelatorio(relatorioNovo);

            result.Sucesso = true;
            result.Mensagem = string.Format("Registro gravado com sucesso");

            return base.Json(result, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult SaveLayoutRelatorio(FrameworkMVC.Models.LayoutRelatorioDto layoutRelatorioDto, bool dinamico)
        {
            ConfirmResult result = new ConfirmResult();
            RepoRelatorio repo = GetRepoFactory.NewRepoRelatorio(dinamico);
            // A layout lives inside a report, so the report is loaded first by IdRelatorio and the
            // layout is then looked up by its own Id within it.
            RelatorioBase relatorio = repo.GetRelatorio(layoutRelatorioDto.IdRelatorio);

            IxviniaWebException.LancarSeNulo<RelatorioBase>(relatorio, string.Format("O relatório: <b>{0}</b> não foi encontrado", HttpUtility.HtmlEncode(layoutRelatorioDto.IdRelatorio)), relatorio);

            //verifica se é um relatório parametrizado ou dinâmico para buscar o layout correto para editar
            LayoutRelatorioBase layoutRelatorio;
            // The exact runtime type decides this branch: only an object whose type is exactly
            // Relatorio takes the first path, and any other type is cast to RelatorioDinamico.
            if ((relatorio.GetType() == typeof(Relatorio)))
                layoutRelatorio = ((Relatorio)relatorio).LayoutsRelatorio.FirstOrDefault(x => x.Id == layoutRelatorioDto.Id); //busca o layout
            else
                layoutRelatorio = ((RelatorioDinamico)relatorio).LayoutsRelatorio.FirstOrDefault(x => x.Id == layoutRelatorioDto.Id); //busca o layout

            //verifica se vai editar algo existente ou inserir algo novo
            if (layoutRelatorio == null)
            {
                //verifica se é um relatório parametrizado ou dinâmico para editar o layout correto
                if ((relatorio.GetType() == typeof(Relatorio)))
                    layoutRelatorio = new LayoutRelatorio();
                else
                    layoutRelatorio = new LayoutRelatorioDinamico();
                
                // The new layout takes the DTO's Id, which is the same key the lookup above
                // compares against.
                layoutRelatorio.Id = layoutRelatorioDto.Id;
            }

            //preenche o layout com os novo valores
            layoutRelatorio.TipoRelatorio = layoutRelatorioDto.TipoRelatorio;
            // Every field is overwritten from the DTO for both new and existing layouts, so
            // whatever the DTO carries, including null or zero, replaces the stored value.
            layoutRelatorio.TipoSaidaRelatorio = layoutRelatorioDto.TipoSaidaRelatorio;
            layoutRelatorio.Titulo = layoutRelatorioDto.Titulo;
            layoutRelatorio.Help = layoutRelatorioDto.Help;
            layoutRelatorio.ModeloImpressoraPadrao = layoutRelatorioDto.ModeloImpressoraPadrao;
            layoutRelatorio.CppPadrao = layoutRelatorioDto.CppPadrao;
            layoutRelatorio.LppPadrao = layoutRelatorioDto.LppPadrao;
            layoutRelatorio.QtdLinhas = layoutRelatorioDto.QtdLinhas;
            layoutRelatorio.QtdColunas = layoutRelatorioDto.QtdColunas;

            //verifica se é um relatório parametrizado ou dinâmico para adicionar o layout na lista correta
            if ((relatorio.GetType() == typeof(Relatorio)))
                ((Relatorio)relatorio).AddLayout((LayoutRelatorio)layoutRelatorio);
            else
                ((RelatorioDinamico)relatorio).AddLayout((LayoutRelatorioDinamico)layoutRelatorio);

            //salva o relatorio na base de dados
            repo.SaveRelatorio(relatorio);

            // Reached only after AddLayout and SaveRelatorio have run. AddLayout is called for a
            // layout that was found in the list as well as for a new one.
            result.Sucesso = true;
            result.Mensagem = string.Format("Registro gravado com sucesso");

            return base.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the whole layout document as a string. idLayout becomes the report Name and
        /// DisplayName, tituloLayout becomes the header title label, and the report's commands are
        /// executed to learn the columns that become labels.
        /// </summary>
        public string GerarXmlRelatorioDinamico(RelatorioBase relatorio, string idLayout, string tituloLayout)
        {
            StringBuilder sbHeader = new StringBuilder();
            StringBuilder sbExtensions = new StringBuilder();
            StringBuilder sbControlsCabecalho = new StringBuilder();
            StringBuilder sbControlsColunas = new StringBuilder();
            StringBuilder sbControlsCorpo = new StringBuilder();
            StringBuilder sbControlsCampos = new StringBuilder();
            // itemId and ref1 continue the numbering of the fixed header items, which end at Item8
            // with Ref 17, so the first column title is Item9 with Ref 18. Refs 0 to 3 belong to
            // the object storage, the report, the extension item and the top margin band.
            var itemId = 9;
            var ref1 = 18;
            // headerHeight and detailHeight grow by 17 for each wrap to a new row of labels and
            // lose 14 at the end. printableAreaWidth is the X at which the following label moves
            // to a new row.
            var headerHeight = 75;
            var detailHeight = 15.63;
            int printableAreaWidth = 816;
            const double ESPACO_ENTRE_COLUNAS = 3;

            sbHeader.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?> ");
            // Text from callers or data goes through SecurityElement.Escape so characters such as
            // <, & and quotes cannot break the XML attributes. DataSource="#Ref-0" points to the
            // ObjectStorage entry with Ref 0 at the end of the document.
            sbHeader.AppendLine("<XtraReportsLayoutSerializer SerializerVersion=\"15.1.7.0\" Ref=\"1\" Name=\"" + SecurityElement.Escape(idLayout) + "\" ControlType=\"DevExpress.XtraReports.UI.XtraReport, DevExpress.XtraReports.v15.1, Version=15.1.7.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a\" DataSource=\"#Ref-0\" DisplayName=\"" + SecurityElement.Escape(idLayout) + "\" ScriptReferencesString=\"FrameworkMVC.FuncoesRelatorio.dll\" PageHeight=\"1100\" PageWidth=\"850\" Version=\"12.2\" Margins=\"15, 15, 75, 26\"> ");
            sbHeader.AppendLine("  <Extensions> ");
            sbHeader.AppendLine("    <Item1 Ref=\"2\" Key=\"StorageId\" Value=\"0\" /> ");
            sbHeader.AppendLine("  </Extensions> ");
            sbHeader.AppendLine("  <Bands> ");

            #region ControlsCabecalho

            sbControlsCabecalho.AppendLine("      <Controls> ");
            sbControlsCabecalho.AppendLine("        <Item1 Ref=\"4\" Name=\"lbCabecalhoLinha1\" ControlType=\"XRLine\" SizeF=\"796.9583,5\" LocationFloat=\"11.5416594, 0\" /> ");
            sbControlsCabecalho.AppendLine("        <Item2 Ref=\"5\" Name=\"lbCabecalhoEmpresa\" ControlType=\"XRLabel\" LocationFloat=\"11.5, 6.000033\" SizeF=\"461.625,15.16663\" WordWrap=\"false\" TextAlignment=\"TopLeft\" Font=\"Arial, 9pt, style=Bold\" Padding=\"2,2,0,0,100\" CanGrow=\"false\" Text=\"" + SecurityElement.Escape(ConfigurationApplication.EmpresaAtual.Nome) + "\"> ");
            sbControlsCabecalho.AppendLine("          <StylePriority Ref=\"6\" UseFont=\"false\" UseTextAlignment=\"false\" /> ");
            sbControlsCabecalho.AppendLine("        </Item2> ");
            sbControlsCabecalho.AppendLine("        <Item3 Ref=\"7\" Name=\"lbCabecalhoData\" ControlType=\"XRLabel\" LocationFloat=\"693.125, 6.12501955\" SizeF=\"43,15.04164\" Font=\"Arial, 9pt\" Padding=\"2,2,0,0,100\" Text=\"DATA:\"> ");
            sbControlsCabecalho.AppendLine("          <StylePriority Ref=\"8\" UseFont=\"false\" /> ");
            sbControlsCabecalho.AppendLine("        </Item3> ");
            sbControlsCabecalho.AppendLine("        <Item4 Ref=\"9\" ControlType=\"XRPageInfo\" Name=\"lbCabecalhoInfoData\" SizeF=\"68.24976,15.04164\" Font=\"Arial, 9pt\" Padding=\"2,2,0,0,100\" LocationFloat=\"740.2502, 6.12501955\" ForeColor=\"Black\" PageInfo=\"DateTime\" Format=\"{0:dd/MM/yyyy}\" TextAlignment=\"TopRight\"> ");
            sbControlsCabecalho.AppendLine("          <StylePriority Ref=\"10\" UseFont=\"false\" UseTextAlignment=\"false\" UseForeColor=\"false\" /> ");
            sbControlsCabecalho.AppendLine("        </Item4> ");
            sbControlsCabecalho.AppendLine("        <Item5 Ref=\"11\" Name=\"lbCabecalhoTitulo\" ControlType=\"XRLabel\" LocationFloat=\"11.5, 23.1666527\" SizeF=\"461.625,15.00001\" WordWrap=\"false\" Font=\"Arial, 9pt\" Padding=\"2,2,0,0,100\" CanGrow=\"false\" Text=\"" + SecurityElement.Escape(tituloLayout) + "\"> ");
            sbControlsCabecalho.AppendLine("          <StylePriority Ref=\"12\" UseFont=\"false\" /> ");
            sbControlsCabecalho.AppendLine("        </Item5> ");
            sbControlsCabecalho.AppendLine("        <Item6 Ref=\"13\" Name=\"lbCabecalhoPagina\" ControlType=\"XRLabel\" LocationFloat=\"693.125, 23.1666527\" SizeF=\"43,15.04164\" Font=\"Arial, 9pt\" Padding=\"2,2,0,0,100\" Text=\"PAG.:\"> ");
            sbControlsCabecalho.AppendLine("          <StylePriority Ref=\"14\" UseFont=\"false\" /> ");
            sbControlsCabecalho.AppendLine("        </Item6> ");
            sbControlsCabecalho.AppendLine("        <Item7 Ref=\"15\" ControlType=\"XRPageInfo\" Name=\"lbCabecalhoInfoPagina\" SizeF=\"68.24976,15\" Font=\"Arial, 9pt\" Padding=\"2,2,0,0,100\" LocationFloat=\"740.2502, 23.1666527\" TextAlignment=\"TopRight\"> ");
            sbControlsCabecalho.AppendLine("          <StylePriority Ref=\"16\" UseFont=\"false\" UseTextAlignment=\"false\" /> ");
            sbControlsCabecalho.AppendLine("        </Item7> ");
            sbControlsCabecalho.AppendLine("        <Item8 Ref=\"17\" Name=\"lbCabecalhoLinha2\" ControlType=\"XRLine\" SizeF=\"797,8.333332\" LocationFloat=\"11.5, 40.2083321\" /> ");

            #endregion

            // Column titles start at X 11.5, the left edge used by the header controls, and at Y
            // 50.21, below the second header line.
            var posicaoYColunas = 50.21;
            var posicaoXColunas = 11.5;
            DataSet dataSet = new DataSet();
            // Each command's SQL is first passed through ProcessadorRelatorioSql with the report's
            // rules and parameters, then run on the current connection into the shared DataSet.
            // The data is used only for table and column names and for string lengths that size
            // the labels; no row values end up in the XML.
            foreach (ComandoRelatorio comando in relatorio.ListaComandosRelatorio)
            {
                ProcessadorRelatorioSql objProcessaSql = new ProcessadorRelatorioSql(relatorio.ListaRegrasRelatorio, relatorio.ListaParametrosRelatorio, comando.Comando);
                var sqlEvaluated = objProcessaSql.Analisar();

                ExecutorConsultaSimples consulta = new ExecutorConsultaSimples(ConfigurationApplication.ConexaoBancoAtual.ConnectionString(), false);

                consulta.ExecutarDataSet(sqlEvaluated, comando.Id, null, dataSet);
            }

            double tamanhoColunaAproximado = 0;
            foreach (DataTable table in dataSet.Tables)
            {
                foreach (DataColumn column in table.Columns)
                {
                    // Widths use 8 units per character. Numeric types get at least 56 (8 × 7): a
                    // column named Id gets 56, and one named Quantidade (10 characters) gets 80.
                    // Other non-string types, such as dates, keep 8 × the name length.
                    tamanhoColunaAproximado = (8 * column.ColumnName.Length);

                    if (column.DataType == typeof(double)
                        || column.DataType == typeof(decimal)
                        || column.DataType == typeof(float)
                        || column.DataType == typeof(int)
                        || column.DataType == typeof(short)
                        || column.DataType == typeof(long)
                        || column.DataType == typeof(byte))
                    {
                        if (column.ColumnName.Length > 7)
                            tamanhoColunaAproximado = (8 * column.ColumnName.Length);
                        else
                            tamanhoColunaAproximado = 56;
                    }
                    else if (column.DataType == typeof(string))
                    {
                        // For strings, each non-empty row overwrites the width, so the last
                        // non-empty value decides it, not the longest: values "abc" then "a" give
                        // 8. DBNull converts to an empty string and is skipped. With no non-empty
                        // rows, the name-based width stays.
                        foreach (DataRow row in table.Rows.Cast<DataRow>().Where(p => p[column].ToString() != ""))
                        {
                            tamanhoColunaAproximado = (8 * Convert.ToString(row[column]).Length);
                        }
                    }

                    // Convert.ToString on a double follows the current culture, so under a culture
                    // with a comma decimal separator "50,21" becomes "50.21" through Replace, as
                    // the XML needs a dot. Each title label takes two Refs, its own and its
                    // StylePriority's.
                    sbControlsCorpo.AppendLine("        <Item" + Convert.ToString(itemId) + " Ref=\"" + Convert.ToString(ref1) + "\" Name=\"lb" + Convert.ToString(ref1) + "\" ControlType=\"XRLabel\" LocationFloat=\"" + Convert.ToString(posicaoXColunas).Replace(',', '.') + ", " + Convert.ToString(posicaoYColunas).Replace(',', '.') + "\" SizeF=\"" + Convert.ToString(tamanhoColunaAproximado).Replace(',', '.') + ",15\" WordWrap=\"false\" Font=\"Arial, 9pt, style=Bold\" Padding=\"2,2,0,0,100\" CanShrink=\"true\" AutoWidth=\"true\" Text=\"" + SecurityElement.Escape(Convert.ToString(column.ColumnName)) + "\"> ");
                    ref1++;
                    sbControlsCorpo.AppendLine("          <StylePriority Ref=\"" + Convert.ToString(ref1) + "\" UseFont=\"false\" /> ");
                    sbControlsCorpo.AppendLine("        </Item" + Convert.ToString(itemId) + "> ");
                    ref1++;

                    itemId++;
                    // The next label starts after this width plus 3. The wrap test runs after the
                    // label is placed, so a label may reach past 816 and only the next one moves
                    // down. Example: widths 400, 400 and 56 give X values 11.5, then 414.5, then
                    // 817.5; since 817.5 ≥ 816, the third label goes to X 11.5, 17 lower, and the
                    // top margin grows by 17.
                    posicaoXColunas += tamanhoColunaAproximado + ESPACO_ENTRE_COLUNAS;
                    if (posicaoXColunas >= printableAreaWidth)
                    {
                        posicaoXColunas = 11.5;
                        posicaoYColunas += 17;
                        headerHeight += 17;
                    }
                }
            }

            // With no wraps the top margin becomes 75 − 14 = 61; one wrap gives 78. It is written
            // into sbExtensions only now, because the loop had to count the wraps first.
            headerHeight -= 14;
            sbExtensions.AppendLine("     <Item1 Ref=\"3\" Name=\"topMarginBand1\" ControlType=\"TopMarginBand\" HeightF=\"" + Convert.ToString(headerHeight).Replace(',', '.') + "\"> ");

            // The closing line sits 2 below the last row of titles; after it, the top margin
            // band's Controls and Item1 elements are closed.
            posicaoYColunas += 2;
            sbControlsCorpo.AppendLine("        <Item" + Convert.ToString(itemId) + " Ref=\"" + Convert.ToString(ref1) + "\" Name=\"lbCabecalhoLinha3\" ControlType=\"XRLine\" SizeF=\"797,8.333332\" LocationFloat=\"11.5, " + Convert.ToString(posicaoYColunas).Replace(',', '.') + "\" /> ");
            sbControlsCorpo.AppendLine("      </Controls> ");
            sbControlsCorpo.AppendLine("    </Item1> ");

            // ref1 moves past the closing line's Ref. itemId restarts at 1 because the detail band
            // has its own Controls list, and Y restarts at 0 because control positions are
            // relative to their band.
            ref1++;
            itemId = 1;
            posicaoXColunas = 11.5;
            posicaoYColunas = 0;
            ref1++;

            foreach (DataTable table in dataSet.Tables)
            {
                foreach (DataColumn column in table.Columns)
                {
                    // Widths and wrapping repeat the title loop exactly, so each field label gets
                    // the same X as its title.
                    tamanhoColunaAproximado = (8 * column.ColumnName.Length);

                    if (column.DataType == typeof(double)
                        || column.DataType == typeof(decimal)
                        || column.DataType == typeof(float)
                        || column.DataType == typeof(int)
                        || column.DataType == typeof(short)
                        || column.DataType == typeof(long)
                        || column.DataType == typeof(byte))
                    {
                        if (column.ColumnName.Length > 7)
                            tamanhoColunaAproximado = (8 * column.ColumnName.Length);
                        else
                            tamanhoColunaAproximado = 56;
                    }
                    else if (column.DataType == typeof(string))
                    {
                        foreach (DataRow row in table.Rows.Cast<DataRow>().Where(p => p[column].ToString() != ""))
                        {
                            tamanhoColunaAproximado = (8 * Convert.ToString(row[column]).Length);
                        }
                    }

                    // Each field label takes three Refs: the label, its DataBindings item and its
                    // StylePriority. The binding's DataMember is TableName.ColumnName, which ties
                    // the label's Text to that column of the DataSet source.
                    sbControlsCampos.AppendLine("        <Item" + Convert.ToString(itemId) + " Ref=\"" + Convert.ToString(ref1) + "\" Name=\"lb" + Convert.ToString(ref1) + "\" ControlType=\"XRLabel\" LocationFloat=\"" + Convert.ToString(posicaoXColunas).Replace(',', '.') + ", " + Convert.ToString(posicaoYColunas).Replace(',', '.') + "\" SizeF=\"" + Convert.ToString(tamanhoColunaAproximado).Replace(',', '.') + ",13.625\" WordWrap=\"false\" Font=\"Arial, 8pt\" Padding=\"2,2,0,0,100\" CanShrink=\"true\" AutoWidth=\"true\" Text=\"lb" + Convert.ToString(ref1) + "\"> ");
                    sbControlsCampos.AppendLine("          <DataBindings> ");
                    ref1++;
                    sbControlsCampos.AppendLine("            <Item1 Ref=\"" + Convert.ToString(ref1) + "\" PropertyName=\"Text\" DataMember=\"" + SecurityElement.Escape(Convert.ToString(table.TableName + "." + column.ColumnName)) + "\" /> ");
                    ref1++;
                    sbControlsCampos.AppendLine("          </DataBindings> ");
                    sbControlsCampos.AppendLine("          <StylePriority Ref=\"" + Convert.ToString(ref1) + "\" UseFont=\"false\" /> ");
                    sbControlsCampos.AppendLine("        </Item" + Convert.ToString(itemId) + ">");
                    ref1++;

                    itemId++;
                    posicaoXColunas += tamanhoColunaAproximado + ESPACO_ENTRE_COLUNAS;
                    if (posicaoXColunas >= printableAreaWidth)
                    {
                        posicaoXColunas = 11.5;
                        posicaoYColunas += 17;
                        // The detail band grows by 17 per wrap, just as the top margin does.
                        detailHeight += 17;
                    }
                }
            }

            // Without wraps the detail band is 15.63 − 14 = 1.63 high; one wrap gives 18.63.
            detailHeight -= 14;
            // The field labels are appended inside the detail band only here, because the band's
            // height had to be known first.
            sbControlsColunas.AppendLine("    <Item2 Ref=\"" + Convert.ToString(ref1) + "\" ControlType=\"DetailBand\" Name=\"detailBand1\" HeightF=\"" + Convert.ToString(detailHeight).Replace(',', '.') + "\"> ");
            sbControlsColunas.AppendLine("      <Controls> ");
            sbControlsColunas.Append(sbControlsCampos);
            sbControlsColunas.AppendLine("      </Controls> ");
            sbControlsColunas.AppendLine("    </Item2> ");

            // The remaining bands are fixed: a bottom margin, then a report footer with a counting
            // label, a "Total:" label and a line.
            sbControlsColunas.AppendLine("    <Item3 Ref=\"" + Convert.ToString(ref1) + "\" Name=\"bottomMarginBand1\" ControlType=\"BottomMarginBand\" HeightF=\"25.70833\" /> ");
            ref1++;
            sbControlsColunas.AppendLine("    <Item4 Ref=\"" + Convert.ToString(ref1) + "\" ControlType=\"ReportFooterBand\" Name=\"ReportFooter\" HeightF=\"25.33335\"> ");
            ref1++;
            sbControlsColunas.AppendLine("      <Controls> ");
            sbControlsColunas.AppendLine("        <Item1 Ref=\"" + Convert.ToString(ref1) + "\" Name=\"lbRodapeContador\" ControlType=\"XRLabel\" LocationFloat=\"51.5, 10.33335\" SizeF=\"60.54166,15\" WordWrap=\"false\" Font=\"Arial, 9pt\" Padding=\"2,2,0,0,100\" CanGrow=\"false\" Text=\"lb" + Convert.ToString(ref1) + "\"> ");
            ref1++;
            sbControlsColunas.AppendLine("          <DataBindings> ");
            // The count label binds to the literal DataMember tabela.primeiroCampo, not to a
            // column taken from the DataSet; the Summary below counts with Running set to Report.
            sbControlsColunas.AppendLine("            <Item1 Ref=\"" + Convert.ToString(ref1) + "\" PropertyName=\"Text\" DataMember=\"" + "tabela.primeiroCampo" + "\" /> ");
            ref1++;
            sbControlsColunas.AppendLine("          </DataBindings> ");
            sbControlsColunas.AppendLine("          <StylePriority Ref=\"" + Convert.ToString(ref1) + "\" UseFont=\"false\" /> ");
            ref1++;
            sbControlsColunas.AppendLine("          <Summary Ref=\"" + Convert.ToString(ref1) + "\" FormatString=\"{0:#.}\" Running=\"Report\" Func=\"Count\" /> ");
            sbControlsColunas.AppendLine("        </Item1> ");
            ref1++;
            sbControlsColunas.AppendLine("        <Item2 Ref=\"" + Convert.ToString(ref1) + "\" Name=\"lbRodapeTotal\" ControlType=\"XRLabel\" LocationFloat=\"11.5, 10.33335\" SizeF=\"34.54167,14\" Font=\"Arial, 9pt\" Padding=\"2,2,0,0,100\" Text=\"Total:\"> ");
            ref1++;
            sbControlsColunas.AppendLine("          <StylePriority Ref=\"" + Convert.ToString(ref1) + "\" UseFont=\"false\" /> ");
            sbControlsColunas.AppendLine("        </Item2> ");
            ref1++;
            sbControlsColunas.AppendLine("        <Item3 Ref=\"" + Convert.ToString(ref1) + "\" Name=\"lbRodapeLinha1\" ControlType=\"XRLine\" SizeF=\"797,8.333334\" LocationFloat=\"11.5, 0\" /> ");
            sbControlsColunas.AppendLine("      </Controls> ");
            sbControlsColunas.AppendLine("    </Item4> ");
            sbControlsColunas.AppendLine("  </Bands> ");
            sbControlsColunas.AppendLine("  <ObjectStorage> ");
            // This is the entry with Ref 0 that DataSource="#Ref-0" in the root element points to;
            // it declares the type System.Data.DataSet.
            sbControlsColunas.AppendLine("    <Item1 ObjectType=\"DevExpress.XtraReports.Serialization.ObjectStorageInfo, DevExpress.XtraReports.v15.1\" Ref=\"0\" Content=\"~Xtra#NULL\" Type=\"System.Data.DataSet\" /> ");
            sbControlsColunas.AppendLine("  </ObjectStorage> ");
            sbControlsColunas.AppendLine("</XtraReportsLayoutSerializer> ");


            // The join order builds the document: root element and Bands opening, then the top
            // margin band opening, the fixed header controls, the column titles with their closing
            // tags, then the detail, bottom margin and footer bands. This concatenation is what
            // puts sbExtensions ahead of the header controls even though it was filled later.
            return sbHeader.ToString() + sbExtensions.ToString() + sbControlsCabecalho.ToString() + sbControlsCorpo.ToString() + sbControlsColunas.ToString();
        }



        #endregion
    }
}
