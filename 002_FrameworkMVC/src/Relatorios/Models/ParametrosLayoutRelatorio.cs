using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FrameworkMVC.Relatorios.Models
{
    /// <summary>
    /// Only members marked DataMember take part in data-contract serialization; EmitDefaultValue =
    /// false leaves out null strings and lists and a false Dinamico, so receivers must treat a
    /// missing member as its default.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ParametrosLayoutRelatorio
    {
        #region Campos

        private string _Conexao;
        private string _IdRelatorio;
        private string _IdLayout;

        /// <summary>
        /// When false, DataSet, Ligacoes and DadosServidor are still allocated but are meant to be
        /// used only for dynamic reports.
        /// </summary>
        private bool _Dinamico;
        private DadosServidor _DadosServidor;
        private List<ComandoSelect> _DataSet;
        private List<LigacaoSelect> _Ligacoes;
        private List<ImagemRelatorio> _Imagens;

        #endregion
        #region Propriedades

        /// <summary>
        /// Conexão é utilizado dentro do próprio arquivo (.repx). retirado do arquivo(.config) do Serviço
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Conexao
        {
            get { return _Conexao; }
            set { _Conexao = value; }
        }

        /// <summary>
        /// Nome referente a tabela banco de dados onde será armazenado os Layouts, customizados pelo cliente
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string IdRelatorio
        {
            get { return _IdRelatorio; }
            set { _IdRelatorio = value; }
        }

        /// <summary>
        /// Caminho do arquivo (.repx), arquivo este que contém toda estrutura da Relatório para visualização e Impressão
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string IdLayout
        {
            get { return _IdLayout; }
            set { _IdLayout = value; }
        }

        /// <summary>
        /// Bool, indica se é a criação de um Relatório DataSet/Dinamico, 
        /// caso seja true, os campos (DataSet) e (DadosServidor) serão utilizados, passando como paramento.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool Dinamico
        {
            get { return _Dinamico; }
            set { _Dinamico = value; }
        }

        /// <summary>
        /// Classe com os parametros do servidor, para comandos de seleção.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DadosServidor DadosServidor
        {
            get { return _DadosServidor; }
            set { _DadosServidor = value; }
        }

        /// <summary>
        /// Lista de sqls que serão utilizados dentro do relatório.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<ComandoSelect> DataSet
        {
            get { return _DataSet; }
            set { _DataSet = value; }
        }

        /// <summary>
        /// Lista de links(para detalhe).
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<LigacaoSelect> Ligacoes
        {
            get { return _Ligacoes; }
            set { _Ligacoes = value; }
        }

        /// <summary>
        /// Lista com imagens para utilizar nos relatórios.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<ImagemRelatorio> Imagens
        {
            get { return _Imagens; }
            set { _Imagens = value; }
        }

        #endregion
        #region Construtores

        /// <summary>
        /// Every list and DadosServidor start non-null here, so callers can add commands, links and
        /// images without checking for null first.
        /// </summary>
        public ParametrosLayoutRelatorio()
        {
            // Commands are created empty; each Nome is what LigacaoSelect.ComandoPai and
            // ComandoFilho must match.
            DataSet = new List<ComandoSelect>();
            Ligacoes = new List<LigacaoSelect>();
            DadosServidor = new DadosServidor();
            // obtém imagens caso tenha configuração para lista de imagens
            Imagens = MvcApplication.Configuracao.ConfiguracaoRelatorio != null
                ? MvcApplication.Configuracao.ConfiguracaoRelatorio.GetImagensPersonalizadas()
                : new List<ImagemRelatorio>();
        }
        #endregion
    }
}
