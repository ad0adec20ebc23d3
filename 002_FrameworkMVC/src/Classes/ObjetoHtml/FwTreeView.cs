/*
 * Builds a tree view container: an empty div that always carries the treeView class. The public
 * constructor chains to the protected template setup, which also sets a column size of 100, then
 * assigns the id.
 */
namespace FrameworkMVC.Classes.ObjetoHtml
{
    public class FwTreeView : ObjetoHtml
    {
        protected FwTreeView()
        {
            this.TipoObjetoHtml = new TipoObjetoHtml
                                  {
                                      Id = "TreeView",
                                      Descricao = "TreeView",
                                      Html = "<div id='@id' class='treeView @class' style='@estilo'></div>",
                                      TagHtml = "div",
                                      FlagObjetoSistema = false,
                                      FlagSuportaCampos = false
                                  };
            this.TamanhoColuna = 100;
        }

        public FwTreeView(string id) : this()
        {
            this.IdObjeto = id;
            this.IdHtml = id;
        }
    }
}
