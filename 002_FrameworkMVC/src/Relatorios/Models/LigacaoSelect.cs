using System.Collections.Generic;

namespace FrameworkMVC.Relatorios.Models
{
    /// <summary>
    /// Master-detail link between two commands, named by ComandoPai and ComandoFilho, which should
    /// match a Nome in the request's DataSet.
    /// </summary>
    public class LigacaoSelect
    {
        #region Campos

        private string _ComandoPai;
        private string _ComandoFilho;
        private List<ItemLigacao> _ItemsLigacao;

        #endregion
        #region Propriedades

        /// <summary>
        /// Comando sql pai referencia a outro, obrigatoriamente este comando sql precisa estar dentro da lista de DataSet
        /// </summary>
        public virtual string ComandoPai
        {
            get { return _ComandoPai; }
            set { _ComandoPai = value; }
        }

        /// <summary>
        /// Comando sql filho que é referencia a um item do comando pai, obrigatoriamente este comando sql precisa estar dentro da lista de DataSet
        /// </summary>
        public virtual string ComandoFilho
        {
            get { return _ComandoFilho; }
            set { _ComandoFilho = value; }
        }

        /// <summary>
        /// Each item pairs one parent field with one child field; several items make a composite
        /// key. Starts empty, never null.
        /// </summary>
        public virtual List<ItemLigacao> ItemsLigacao
        {
            get { return _ItemsLigacao; }
            set { _ItemsLigacao = value; }
        }

        #endregion
        #region Construtores

        public LigacaoSelect()
        {
            ItemsLigacao = new List<ItemLigacao>();
        }
        #endregion
    }

    /// <summary>
    /// One field pair of a link: CampoPai in the parent command's result matches CampoFilho in the
    /// child's.
    /// </summary>
    public class ItemLigacao
    {
        #region Campos

        private string _CampoPai;
        private string _CampoFilho;

        #endregion
        #region Propriedades

        public virtual string CampoPai
        {
            get { return _CampoPai; }
            set { _CampoPai = value; }
        }

        public virtual string CampoFilho
        {
            get { return _CampoFilho; }
            set { _CampoFilho = value; }
        }

        #endregion
    }
}
