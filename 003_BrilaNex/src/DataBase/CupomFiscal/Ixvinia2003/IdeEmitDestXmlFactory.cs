/*
 * Base for loading the identification, emitter and recipient data of a SAT coupon, with the API or
 * database variant picked by getInstancia. GetDados stores the document and model, then runs the
 * three abstract loaders.
 */
using CentralSAT.Objetos;
using BrilaNex.Objetos.CupomFiscal;
using BrilaNex.SatFrame;
using System;
namespace BrilaNex.DataBase.CupomFiscal.Ixvinia2003
{
    public abstract class IdeEmitDestXmlFactory
    {
        protected ObGestor gestor;
        protected ObNotaFiscal obnf;
        protected String UfEmitente;
        protected SatModel satModel;
        protected object dj;

        public static IdeEmitDestXmlFactory getInstancia(ObGestor gestor)
        {
            if (gestor.IsWebApi)
            {
                return new BrilaNex.DataBase.CupomFiscal.IxviniaWeb.IdeEmitDestXmlAPI(gestor);
            }
            else
            {
                return new IdeEmitDestXmlDAO(gestor);
            }
        }

        public IdeEmitDestXmlFactory(ObGestor gestor)
        {
            this.gestor = gestor;
        }

        protected abstract Boolean GetDadosEmitente();
        protected abstract Boolean GetDadosDestinatario();
        protected abstract Boolean GetDadosEntrega();

        /// <summary>
        /// Runs the emitter, recipient and delivery loaders in that order and stops at the first
        /// one that returns false. Later loaders are skipped, and the result is false.
        /// </summary>
        public Boolean GetDados(ObNotaFiscal obnf, SatModel satModel)
        {
            Boolean sucesso = false;
            this.obnf = obnf;
            this.satModel = satModel;

            if ((GetDadosEmitente()) && 
                (GetDadosDestinatario()) &&
                (GetDadosEntrega()))
            {
                sucesso = true;
            }
            return sucesso;
        }

    }
}
