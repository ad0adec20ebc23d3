/*
 * Models a named server command (SQL text, help text, command and search kinds, transaction flag,
 * initial ordering) together with its named parameters. AddParametros keeps parameter names unique
 * in ListaParametros by updating an existing entry instead of adding a second one, and marks each
 * entry it touches as saved so RemoverParametrosNaoSalvos can drop the rest. ListaParametros is
 * skipped by XML serialization: PrepararDadosExportacao copies it into ListaParametrosExportacao
 * before writing, and ImportarDados restores it after reading and links each parameter back to its
 * command.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace FrameworkMVC.Classes.ComandoServer
{
    public class ComandoBase : ObjetoBase
    {
        #region Construtores

        public ComandoBase()
        {
            // The list is created here so AddParametros and RemoverParametrosNaoSalvos can use it
            // right away; the two-argument constructor reaches it through this().
            ListaParametros = new List<ParametroBase>();
        }

        public ComandoBase(string grupoComando, string nomeComando) : this()
        {
            NomeComando = nomeComando;
        }
        #endregion

        #region Propriedades

        public virtual string NomeComando { get; set; }
        public virtual string ComandoSql { get; set; }
        public virtual string DescricaoHelp { get; set; }
        public virtual TipoComandoEnum TipoComando { get; set; }
        public virtual Formulario.ETipoPesquisa TipoPesquisa { get; set; }
        public virtual bool FlagUtilizaTransacao { get; set; }
        public virtual string OrdemSqlInicial { get; set; }

        [XmlIgnore]
        public virtual IList<ParametroBase> ListaParametros { get; set; }

        [XmlElement]
        public virtual List<ParametroBase> ListaParametrosExportacao { get; set; }
        #endregion

        #region Métodos
        public virtual ParametroBase AddParametros(ParametroBase parametro)
        {
            // A null argument yields a fresh parameter that is neither stored nor marked saved;
            // the name-and-type overload relies on this and adds that parameter to the list
            // itself.
            if (parametro == null) return new ParametroBase();
            // Names match by exact, case-sensitive string equality. Adding Valor 5 under an
            // existing name overwrites that entry's type and value and returns the existing
            // instance, not the argument.
            if (ListaParametros.Any(x => x.NomeParametro == parametro.NomeParametro))
            {
                var resultado = ListaParametros.FirstOrDefault(x => x.NomeParametro == parametro.NomeParametro);
                if (resultado != null)
                {
                    resultado.TipoCampoBanco = parametro.TipoCampoBanco;
                    resultado.Valor = parametro.Valor;
                    resultado.ItemSalvo = true;
                }
                return resultado;
            }
            parametro.ItemSalvo = true;
            ListaParametros.Add(parametro);
            return parametro;
        }

        public virtual ParametroBase AddParametros(string nomeParametro, CampoFormulario.TipoBanco tipoBanco)
        {
            var param = ListaParametros.FirstOrDefault(x => x.NomeParametro == nomeParametro);
            if (param == null)
            {
                param = AddParametros(null);
                param.NomeParametro = nomeParametro;
                param.TipoCampoBanco = tipoBanco;
                param.ItemSalvo = true;
                ListaParametros.Add(param);
            }
            return param;
        }

        public virtual void RemoverParametrosNaoSalvos()
        {
            // The unsaved items are copied into a separate list first, because removing from
            // ListaParametros while enumerating a Where query over it would break the enumeration.
            var itens = ListaParametros.Where(x => x.ItemSalvo == false).ToList();
            foreach (var item in itens)
            {
                ListaParametros.Remove(item);
            }
        }

        public virtual void PrepararDadosExportacao()
        {
            // ToList gives the export list its own list of the same parameter objects, so
            // parameters added to ListaParametros later do not appear in it.
            ListaParametrosExportacao = ListaParametros.ToList();
        }

        public virtual void ImportarDados()
        {
            ListaParametros = ListaParametrosExportacao;
            foreach (var parametroBase in ListaParametros)
            {
                // The back-reference is XmlIgnore, so it stays unset after deserializing until
                // this loop restores it.
                parametroBase.ComandoBase = this;
            }
        }
        #endregion

        #region Class ParametroBase
        public class ParametroBase
        {
            #region Propriedades
            [XmlIgnore]
            public virtual ComandoBase ComandoBase { get; set; }
            [XmlIgnore]
            public virtual bool ItemSalvo { get; set; }
            [XmlElement]
            public virtual string NomeParametro { get; set; }
            [XmlElement]
            public virtual CampoFormulario.TipoBanco TipoCampoBanco { get; set; }
            public virtual object Valor { get; set; }
            #endregion

            #region Construtores

            public ParametroBase()
            {
            }

            public ParametroBase(ComandoBase comandoBase, string nomeParametro) : this()
            {
                ComandoBase = comandoBase;
                NomeParametro = nomeParametro;
            }
            #endregion
        }
        #endregion

        #region Enums


        public enum TipoComandoEnum
        {
            Select,
            ExecucaoSql,
        }
        #endregion
    }

}
