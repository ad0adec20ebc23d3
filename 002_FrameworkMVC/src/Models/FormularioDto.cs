/*
 * Turns a configured Formulario into a flat data object. GetDto copies the form's scalar settings
 * and converts each child collection through that child type's own GetDto. It picks one of two
 * component builders depending on whether the form has a Layout. GetDtoWithDataTable first calls
 * GetDto and then fills each matching field's Valor from a DataTable, formatting dates and
 * Base64-encoding binary data. The constructor stamps a token built from the current company and
 * user ids in ConfigurationApplication, which FormularioAutenticado later compares against the
 * same ids read again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FrameworkMVC.Classes;
using FrameworkMVC.Code;
using System.Data;

namespace FrameworkMVC.Models
{
    public class FormularioDto
    {
        #region PROPRIEDADES
        public string Id { get; set; }

        public TipoFormulario TipoFormulario { get; set; }

        public Formulario.ETipoPesquisa TipoPesquisa { get; set; }

        public Formulario.EFormaRenderizacaoDados RenderizacaoDados { get; set; }

        public string RenderizacaoDadosStr { get; set; }

        public string Titulo { get; set; }

        public bool ExibirTitulo { get; set; }

        public bool FlagUtilizaTransacao { get; set; }

        public bool FlagCarregaGridAutomaticamente { get; set; }

        public bool FlagCarregaDetailAutomaticamente { get; set; }

        /// <summary>
        /// Comando String SQL utilizado para ordenar as listas.
        /// Exemplo: SELECT * FROM NOME_TEBALA ORDEM BY > OrdemSelect <
        /// </summary>
        public string OrdemSelect { get; set; }

        #region COLEÇÕES
        /// <summary>
        /// Not created by the constructor, so it stays null until GetDto or a caller assigns it;
        /// GetCampo and GetDtoWithDataTable both need it set.
        /// </summary>
        public IEnumerable<CampoFormularioDto> ListaCampos { get; set; }

        public IList<CampoChaveDto> ListaCamposChave { get; set; }

        /// <summary>
        /// GetDto fills this from the same CamposChave source as ListaCamposChave, but as its own
        /// list.
        /// </summary>
        public IList<CampoChaveDto> ListaFiltrosCamposChave { get; set; }
        #endregion COLEÇÕES

        public List<RelacionamentoMasterDetailDto> ListaRelacionamentoMasterDetail { get; set; }

        public IEnumerable<ObjetoHtmlDto> ListaObjetosHtml { get; set; }

        public IEnumerable<ComponenteHtml> ListaComponentesHtml { get; set; }

        public bool PossuiPai { get; set; }

        public TipoOperacaoEnum TipoOperacao { get; set; }

        /// <summary>
        /// A public field rather than a property; the constructor creates it empty and GetDto never
        /// fills it.
        /// </summary>
        public List<ParametroEvento> ParametrosEventos;

        /// <summary>
        /// Assinatura da empresa e usuário.
        /// </summary>
        public string IdAutenticacao { get; set; }

        /// <summary>
        /// Eventos de formulário.
        /// </summary>
        public IList<EventoObjetoDto> ListaEventos { get; set; }

        /// <summary>
        /// Validação de formulário.
        /// </summary>
        public IList<ValidacaoDto> ListaValidacoes { get; set; }

        public List<String> EtapasFormulario { get; set; }

        public int EtapaAtual { get; set; }

        public Formulario.ConfiguracaoAdicionalFormulario ConfiguracaoAdicional { get; set; }

        public string FormaPesquisa { get; set; }

        public Nullable<Formulario.EExibePesquisa> ExibePesquisa { get; set; }

        public string TabelaLog { get; set; }
        #endregion PROPRIEDADES
        
        /// <summary>
        /// Rebuilds the token the same way the constructor did and compares it by ordinal string
        /// equality. It returns false if the current company or user has changed since the object
        /// was built or IdAutenticacao was assigned. For example, company 12 and user 3 give "123".
        /// </summary>
        public bool FormularioAutenticado()
        {
            return this.IdAutenticacao == Convert.ToString(ConfigurationApplication.EmpresaAtual.IdEmpresa) + Convert.ToString(ConfigurationApplication.UsuarioAtual.IdUsuario);
        }

        /// <summary>
        /// Creates every collection except ListaCampos, ListaCamposChave, ListaFiltrosCamposChave
        /// and EtapasFormulario, which stay null here. Reading IdEmpresa and IdUsuario throws if
        /// EmpresaAtual or UsuarioAtual is null, so a current company and user must be set before
        /// construction.
        /// </summary>
        public FormularioDto()
        {
            ListaRelacionamentoMasterDetail = new List<RelacionamentoMasterDetailDto>();
            ListaObjetosHtml = new List<ObjetoHtmlDto>();
            ListaComponentesHtml = new List<ComponenteHtml>();
            ListaEventos = new List<EventoObjetoDto>();
            ListaValidacoes = new List<ValidacaoDto>();
            this.ConfiguracaoAdicional = new Formulario.ConfiguracaoAdicionalFormulario();
            this.ParametrosEventos = new List<ParametroEvento>();

            /** RECUPERAR A EMPRESA E USUÁRIO DO USUÁRIO LOGADO. **/
            this.IdAutenticacao = Convert.ToString(ConfigurationApplication.EmpresaAtual.IdEmpresa) + Convert.ToString(ConfigurationApplication.UsuarioAtual.IdUsuario);
        }

        /// <summary>
        /// Retorna os dados resumidos do objeto CampoFormularioDto.
        /// </summary>
        /// <param name="nomeCampo">Id do objeto HTML na página WebPage.</param>
        /// <returns>Objeto CampoFormularioDto.</returns>
        public virtual CampoFormularioDto GetCampo(string nomeCampo)
        {
            // Matching ignores case under the invariant culture. If two fields share an Id, the
            // first one in list order is returned.
            CampoFormularioDto campo = this.ListaCampos.FirstOrDefault(x => x.Id.Equals(nomeCampo, StringComparison.InvariantCultureIgnoreCase));
            // A missing field raises IxviniaWebException instead of returning null, so callers
            // never receive null from this method.
            if (campo == null)
                throw new IxviniaWebException(string.Format("Não é possível recuperar o campo {0}. O mesmo não se encontra na lista de campos do Formulário.", nomeCampo));

            return campo;
        }

        public static FormularioDto GetDto(Formulario formulario)
        {
            FormularioDto dto = new FormularioDto();
            dto.Id = formulario.Id;
            dto.TipoFormulario = formulario.TipoFormulario;
            dto.TipoPesquisa = formulario.TipoPesquisa;
            dto.RenderizacaoDados = formulario.RenderizacaoDados;
            dto.RenderizacaoDadosStr = formulario.RenderizacaoDados.ToString();
            dto.Titulo = formulario.Titulo;
            dto.ExibirTitulo = formulario.ExibirTitulo;
            dto.FlagUtilizaTransacao = formulario.FlagUtilizaTransacao;
            dto.FlagCarregaGridAutomaticamente = formulario.FlagCarregaGridAutomaticamente;
            dto.FlagCarregaDetailAutomaticamente = formulario.FlagCarregaDetailAutomaticamente;
            // A null OrdemSelect on the form is stored as an empty string, so the value set here
            // is never null.
            dto.OrdemSelect = formulario.OrdemSelect ?? string.Empty;

            #region COLEÇÕES
            // Each CampoFormulario becomes its own CampoFormularioDto, in the form's order. These
            // are the objects whose Valor GetDtoWithDataTable later fills.
            dto.ListaCampos = formulario.CamposFormulario.ToList().Select(campo => CampoFormularioDto.GetDto(campo)).ToList();

            dto.ListaCamposChave = formulario.CamposChave.ToList().Select(campoChave => CampoChaveDto.GetDto(campoChave)).ToList();
            
            dto.ListaFiltrosCamposChave = formulario.CamposChave.ToList().Select(campoChave => CampoChaveDto.GetDto(campoChave)).ToList();
            #endregion COLEÇÕES
            
            dto.ListaObjetosHtml = formulario.ObjetosHtml.ToList().Select(objHtml => ObjetoHtmlDto.GetDto(objHtml)).ToList();

            /* Montar uma lista. */
            if (formulario.Layout == null)
                dto.ListaComponentesHtml = ComponenteHtml.GetComponentesHtml(formulario);
            else
                dto.ListaComponentesHtml = ComponenteHtml.GetComponentesHtmlCshtml(formulario);


            // Only events of type Formulario are kept. They are appended to the list the
            // constructor created, not to a new one.
            foreach (var eventObj in formulario.EventosObjeto.Where(x => x.TipoEvento == FrameworkMVC.Classes.ObjetoHtml.EventoObjeto.TipoEventoEnum.Formulario))
            {
                dto.ListaEventos.Add(EventoObjetoDto.GetDto(eventObj));
            }

            dto.ListaValidacoes = formulario.Validacoes.ToList().Select(objHtml => ValidacaoDto.GetDto(objHtml)).ToList();

            // Replaces the ConfiguracaoAdicional object the constructor created with the form's
            // own value.
            dto.ConfiguracaoAdicional = formulario.ConfiguracaoAdicional;

            // Stores the enum member's name rather than its number. Enum.GetName returns null when
            // the value is not a defined member.
            dto.FormaPesquisa = Enum.GetName(typeof(Formulario.EFormaPesquisa), formulario.FormaPesquisa);
            dto.ExibePesquisa = formulario.ExibePesquisa;

            dto.TabelaLog = formulario.TabelaLog;

            dto.EtapasFormulario = formulario.EtapasFormulario;
            dto.EtapaAtual = formulario.EtapaAtual;

            return dto;
        }

        public static FormularioDto GetDtoWithDataTable(Formulario formulario, DataTable dt)
        {
            // Every row is written in turn, so when the table has several rows the last row's
            // values win. An empty table leaves every Valor as GetDto produced it.
            FormularioDto dto = FormularioDto.GetDto(formulario);
            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn column in dt.Columns)
                {
                    // Columns are matched to fields by CampoTabela, ignoring case, and only the
                    // first matching field is filled. A column with no matching field is skipped.
                    CampoFormularioDto campo = dto.ListaCampos.FirstOrDefault(x => x.CampoTabela.Equals(column.ColumnName, StringComparison.InvariantCultureIgnoreCase));
                    if (campo != null)
                    {
                        // The field's own Tipo decides the text format, not the column type. In
                        // these custom formats, "/" and ":" become the current culture's date and
                        // time separators.
                        if (column.DataType == typeof(DateTime))
                        {
                            string strData = string.Empty;
                            if (campo.Tipo == CampoFormulario.TipoBanco.Time)
                            {
                                strData = (row[column.ColumnName] != DBNull.Value) ? ((DateTime)row[column.ColumnName]).ToString("HH:mm:ss") : "";
                            }
                            else if (campo.Tipo == CampoFormulario.TipoBanco.Date)
                            {
                                strData = (row[column.ColumnName] != DBNull.Value) ? ((DateTime)row[column.ColumnName]).ToString("dd/MM/yyyy") : "";
                            }
                            else
                            {
                                // For fields that are neither Time nor Date, the time part is kept
                                // only when it is non-zero. A value at exactly 00:00:00.000 prints
                                // as "dd/MM/yyyy", while one at 08:30:00 prints as "dd/MM/yyyy
                                // HH:mm:ss".
                                if (row[column.ColumnName] != DBNull.Value)
                                {
                                    DateTime dtConvertida = (DateTime)row[column.ColumnName];
                                    if (dtConvertida.Hour > 0 || dtConvertida.Minute > 0 || dtConvertida.Second > 0 || dtConvertida.Millisecond > 0)
                                    {
                                        strData = dtConvertida.ToString("dd/MM/yyyy HH:mm:ss");
                                    }
                                    else
                                    {
                                        strData = dtConvertida.ToString("dd/MM/yyyy");
                                    }
                                }
                                else
                                {
                                    strData = "";
                                }
                            }

                            campo.Valor = strData;
                        }
                        else if (column.DataType == typeof(byte[]))
                        {
                            // Binary columns are stored as Base64 text, and a DBNull becomes an
                            // empty string.
                            byte[] valueBytes = (row[column.ColumnName] != DBNull.Value) ? (byte[])row[column.ColumnName] : null;
                            string strData = (row[column.ColumnName] != DBNull.Value) ? Convert.ToBase64String(valueBytes) : "";
                            campo.Valor = strData;
                        }
                        else
                        {
                            // All other types go through Convert.ToString, which formats numbers
                            // with the current culture. A DBNull becomes an empty string.
                            campo.Valor = (row[column.ColumnName] != DBNull.Value) ? Convert.ToString(row[column.ColumnName]) : "";
                        }
                    }
                }
            }
            return dto;
        }

    }
}
