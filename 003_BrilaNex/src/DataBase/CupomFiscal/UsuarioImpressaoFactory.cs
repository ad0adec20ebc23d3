/*
 * Abstract source of users and SAT print settings. getInstancia picks the web-API or the database
 * implementation from gestor.IsWebApi.
 */
using CentralSAT.Objetos;
using BrilaNex.DataBase.CupomFiscal.Ixvinia2003;
using BrilaNex.Objetos;
using BrilaNex.Objetos.CupomFiscal;
using BrilaNex.SatFrame;
using System.Collections.Generic;

namespace BrilaNex.DataBase.CupomFiscal
{
    public abstract class UsuarioImpressaoFactory
    {
        protected ObGestor gestor;
        protected ObNotaFiscal obNotaFiscal;
        protected SatModel satModel;

        
        public abstract List<ObUsuario> AdquireUsuarios();

        /// <summary>
        /// Takes one print setting to change and returns a list of print settings built by the
        /// implementation.
        /// </summary>
        public abstract List<ObSatImpressao> AlteraUsuarioImpressao(ObSatImpressao obsi);

        public abstract List<ObSatImpressao> AdquireSatImpressao();

       

        /// <summary>
        /// API class when gestor.IsWebApi is true, DAO class otherwise.
        /// </summary>
        public static UsuarioImpressaoFactory getInstancia(ObGestor gestor)
        {
            if (gestor.IsWebApi)
            {
                return new UsuarioImpressaoAPI(gestor);
            }
            else
            {
                return new UsuarioImpressaoDAO(gestor);
            }
        }

        public UsuarioImpressaoFactory(ObGestor gestor)
        {
            this.gestor = gestor;
        }




    }


}
