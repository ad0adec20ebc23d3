/*
 * Holds one report filter parameter as plain data: a user id, a string parameter id and a list of
 * comparison entries, each pairing a comparison kind with two string values. No logic runs beyond
 * the constructor, so callers fill the properties directly.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace FrameworkMVC.Classes.Relatorio.ValueObjects
{
    public class ParametroFiltroRelatorio
    {
        private int _IdUsuario;
        private String _IdParametro;
        private List<CampoValoresFiltro> _Valores;

        public int IdUsuario
        {
            get { return _IdUsuario; }
            set { _IdUsuario = value; }
        }

        public String IdParametro
        {
            get { return _IdParametro; }
            set { _IdParametro = value; }
        }

        public List<CampoValoresFiltro> Valores
        {
            get { return _Valores; }
            set { _Valores = value; }
        }

        public ParametroFiltroRelatorio()
        {
            // Starts the list empty so entries can be added right after construction; the public
            // setter can still replace it with null.
            Valores = new List<CampoValoresFiltro>();
        }

        public class CampoValoresFiltro
        {
            private TipoComparacaoEnum _TipoComparacao;
            private String _Valor1;
            private String _Valor2;

            public TipoComparacaoEnum TipoComparacao
            {
                get { return _TipoComparacao; }
                set { _TipoComparacao = value; }
            }
            public String Valor1
            {
                get { return _Valor1; }
                set { _Valor1 = value; }
            }
            public String Valor2
            {
                get { return _Valor2; }
                set { _Valor2 = value; }
            }
        }

        /// <summary>
        /// Members are numbered from 0 in declaration order (Igual is 0, Between is 5), so
        /// reordering them changes the numbers any cast relies on.
        /// </summary>
        public enum TipoComparacaoEnum
        {
            Igual,
            Maior,
            MaiorIgual,
            Menor,
            MenorIgual,
            Between
        }
    }
}
