/*
 * Carries three values through plain get/set properties with no checks: a view name, a search-mode
 * flag and a model held as object, so any type can be stored and readers must cast it.
 */
using System.Web;

namespace FrameworkMVC.Models
{
    public class ViewGenericaModel
    {
        private string nomeview;
        private bool modoPesquisa;
        private object objmodel;

        public string NomeView
        {
            get { return nomeview; }
            set { nomeview = value; }
        }
        public bool ModoPesquisa
        {
            get { return modoPesquisa; }
            set { modoPesquisa = value; }
        }
        public object ObjModel
        {
            get { return objmodel; }
            set { objmodel = value; }
        }
    }
}
