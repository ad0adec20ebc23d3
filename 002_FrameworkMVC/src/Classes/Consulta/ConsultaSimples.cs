/*
 * Holds the definition of a simple query form: its select command and ordering, grid columns, key
 * columns and filter parameters, plus defaults set in the constructor. The live collections
 * CamposGrid, CamposChave and Parametros are excluded from XML. PrepararDadosExportacao copies
 * them into the serializable *Exportacao lists, and ImportarDados rebuilds the live collections
 * from those lists, restoring the back-references to this query. So preparation has to run before
 * the XML is written, and import after it is read. The Add* methods get or add by id: they return
 * an existing entry instead of adding a duplicate, and some copy the incoming Valor onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace FrameworkMVC.Classes.Consulta
{
   public class ConsultaSimples : ObjetoBase, IFormulario
   {
      private string _id;
      private TipoFormulario _tipoFormulario;
      private string _titulo;
      private string _comandoSelect;
      private string _ordemSelect;
      private bool _flagCarregaGridAutomaticamente;
      private Formulario.EFormaPesquisa _formaPesquisa;
      private string _comandoSelectPorId;
      private Formulario.ETipoPesquisa _tipoPesquisa;
      private string _idCampoDescricao;
      private string _idFormulario;
      private string _idFormularioManutencao;
      private IList<CampoConsulta> _campos;
      private IList<CampoConsultaChave> _camposChave;
      private IList<ParametroConsulta> _parametros;

      /// <summary>
      /// These concrete lists are not XmlIgnore, so they carry the collections in XML. They stay
      /// null until PrepararDadosExportacao or deserialization fills them.
      /// </summary>
      private List<CampoConsulta> _camposGridExportacao;
      private List<CampoConsultaChave> _camposChaveExportacao;
      private List<ParametroConsulta> _parametrosExportacao;

      /// <summary>
      /// Creates the three live lists empty, so the Add* methods work on a new instance. The export
      /// lists are left null.
      /// </summary>
      public ConsultaSimples()
      {
         CamposGrid = new List<CampoConsulta>();
         CamposChave = new List<CampoConsultaChave>();
         Parametros = new List<ParametroConsulta>();

         TipoFormulario = TipoFormulario.Pesquisa;
         TipoPesquisa = Formulario.ETipoPesquisa.BancoExterno;
         FormaPesquisa = Formulario.EFormaPesquisa.Unificada;
         FlagCarregaGridAutomaticamente = true;
      }

      public virtual String Id
      {
         get { return _id; }
         set { _id = value; }
      }

      public virtual TipoFormulario TipoFormulario
      {
         get { return _tipoFormulario; }
         set { _tipoFormulario = value; }
      }

      public virtual String Titulo
      {
         get { return _titulo; }
         set { _titulo = value; }
      }

      public virtual String ComandoSelect
      {
         get { return _comandoSelect; }
         set { _comandoSelect = value; }
      }

      public virtual String OrdemSelect
      {
         get { return _ordemSelect; }
         set { _ordemSelect = value; }
      }

      public virtual bool FlagCarregaGridAutomaticamente
      {
         get { return _flagCarregaGridAutomaticamente; }
         set { _flagCarregaGridAutomaticamente = value; }
      }

      /// <summary>
      /// Not written to XML, so a deserialized query keeps the constructor default Unificada.
      /// </summary>
      [XmlIgnore]
      public virtual Formulario.EFormaPesquisa FormaPesquisa
      {
         get { return _formaPesquisa; }
         set { _formaPesquisa = value; }
      }

      public virtual String ComandoSelectPorId
      {
         get { return _comandoSelectPorId; }
         set { _comandoSelectPorId = value; }
      }

      public virtual Formulario.ETipoPesquisa TipoPesquisa
      {
         get { return _tipoPesquisa; }
         set { _tipoPesquisa = value; }
      }

      public virtual String IdCampoDescricao
      {
         get { return _idCampoDescricao; }
         set { _idCampoDescricao = value; }
      }

      [XmlIgnore]
      public virtual String IdFormulario
      {
         get { return _idFormulario; }
         set { _idFormulario = value; }
      }

      [XmlIgnore]
      public virtual String IdFormularioManutencao
      {
         get { return _idFormularioManutencao; }
         set { _idFormularioManutencao = value; }
      }

      /// <summary>
      /// Matches IdCampoDescricao against column ids without regard to case, for example "Nome"
      /// finds "NOME". Returns null when no column matches. A null IdCampoDescricao or IdCampo
      /// throws as soon as a column is compared.
      /// </summary>
      [XmlIgnore]
      public virtual CampoConsulta CampoDescricao
      {
         get
         {
            CampoConsulta campo =
               CamposGrid.FirstOrDefault(
                  x => x.IdCampo.ToLower() == IdCampoDescricao.ToLower());
            return campo;
         }
      }

      [XmlIgnore]
      public virtual IList<CampoConsulta> CamposGrid
      {
         get { return _campos; }
         set { _campos = value; }
      }

      [XmlIgnore]
      public virtual IList<CampoConsultaChave> CamposChave
      {
         get { return _camposChave; }
         set { _camposChave = value; }
      }

      [XmlIgnore]
      public virtual IList<ParametroConsulta> Parametros
      {
         get { return _parametros; }
         set { _parametros = value; }
      }

      public virtual List<CampoConsulta> CamposGridExportacao
      {
         get { return _camposGridExportacao; }
         set { _camposGridExportacao = value; }
      }

      public virtual List<CampoConsultaChave> CamposChaveExportacao
      {
         get { return _camposChaveExportacao; }
         set { _camposChaveExportacao = value; }
      }

      public virtual List<ParametroConsulta> ParametrosExportacao
      {
         get { return _parametrosExportacao; }
         set { _parametrosExportacao = value; }
      }

      /// <summary>
      /// ToList creates new lists that share the same item objects. Every key must have a
      /// CampoConsulta: its IdCampo is stored as plain text on the key, so the link survives
      /// serialization. For example, a key on column "CODIGO" gets IdCampoConsulta "CODIGO".
      /// </summary>
      public virtual void PrepararDadosExportacao()
      {
         CamposGridExportacao = CamposGrid.ToList();
         CamposChaveExportacao = CamposChave.ToList();
         foreach (CampoConsultaChave campoChave in CamposChaveExportacao)
         {
            campoChave.IdCampoConsulta = campoChave.CampoConsulta.IdCampo;
         }
         ParametrosExportacao = Parametros.ToList();
      }

      /// <summary>
      /// Assigns the export lists themselves, not copies, so afterwards the live and export lists
      /// are the same objects. The export lists must be non-null. Consulta references are restored
      /// here because that property is not serialized.
      /// </summary>
      public virtual void ImportarDados()
      {
         CamposGrid = CamposGridExportacao;
         foreach (CampoConsulta campo in CamposGrid)
         {
            campo.Consulta = this;
         }

         CamposChave = CamposChaveExportacao;
         foreach (CampoConsultaChave campoChave in CamposChave)
         {
            // Key columns are re-attached by exact, case-sensitive id. When no grid column
            // matches, the key keeps whatever CampoConsulta it was deserialized with.
            var campoConsulta = CamposGrid.FirstOrDefault(x => x.IdCampo == campoChave.IdCampoConsulta);
            if (campoConsulta != null)
               campoChave.CampoConsulta = campoConsulta;
         }

         Parametros = ParametrosExportacao;
         foreach (ParametroConsulta param in Parametros)
         {
            param.Consulta = this;
         }
      }

      /// <summary>
      /// When a column with the same IdCampo exists, only its Valor is updated and the argument is
      /// discarded. Otherwise the argument object itself is added, owned by this query, with
      /// FlagFiltro forced to false.
      /// </summary>
      public virtual CampoConsulta AddCampoConsulta(CampoConsulta campoConsulta)
      {

         CampoConsulta campoObtido = null;

         if (CamposGrid.Any(x => x.IdCampo == campoConsulta.IdCampo))
         {
            campoObtido = CamposGrid.FirstOrDefault(x => x.IdCampo == campoConsulta.IdCampo);

            campoObtido.Valor = campoConsulta.Valor;

            return campoObtido;
         }

         campoObtido = campoConsulta;
         campoObtido.Consulta = this;

         campoObtido.FlagFiltro = false;

         CamposGrid.Add(campoObtido);
         return campoObtido;
      }

      /// <summary>
      /// An existing id returns that column unchanged, so campoTabela and label are ignored in that
      /// case.
      /// </summary>
      public virtual CampoConsulta AddCampo(string id, string campoTabela, string label)
      {
         CampoConsulta campoObtido = CamposGrid.FirstOrDefault(x => x.IdCampo == id);

         if (campoObtido != null)
         {
            return campoObtido;
         }

         campoObtido = new CampoConsulta();
         campoObtido.Consulta = this;
         campoObtido.IdCampo = id;
         campoObtido.CampoTabela = campoTabela;
         campoObtido.Label = label;

         campoObtido.FlagFiltro = false;

         CamposGrid.Add(campoObtido);

         return campoObtido;
      }

      /// <summary>
      /// Uses the id as the table column as well. For example, AddCampo("NOME", "Nome") gives
      /// IdCampo and CampoTabela "NOME".
      /// </summary>
      public virtual CampoConsulta AddCampo(string id, string label)
      {
         return AddCampo(id, id, label);
      }

      /// <summary>
      /// Starts from a clone of campoConsulta, or from a blank column when it is null, then
      /// overrides id, table column, label and owner. Unlike AddCampo, FlagFiltro keeps the
      /// source's value.
      /// </summary>
      public virtual CampoConsulta AddCampoClone(CampoConsulta campoConsulta, string id, string campoTabela, string label)
      {
         CampoConsulta campoObtido = CamposGrid.FirstOrDefault(x => x.IdCampo == id);

         if (campoObtido != null)
         {
            return campoObtido;
         }

         CampoConsulta campoClone = new CampoConsulta();

         if (campoConsulta != null)
         {
            campoClone = (CampoConsulta)campoConsulta.Clone();

            // A visible source places the clone one column to its right, for example position 3
            // gives 4. Other columns' positions are not shifted.
            if (campoConsulta.Visivel)
            {
               campoClone.PosicaoColuna = campoConsulta.PosicaoColuna + 1;
            }
         }

         campoClone.Consulta = this;
         campoClone.IdCampo = id;
         campoClone.CampoTabela = campoTabela;
         campoClone.Label = label;

         CamposGrid.Add(campoClone);

         return campoClone;
      }

      public virtual CampoConsulta AddCampoClone(CampoConsulta campoConsulta, string id, string label)
      {
         return AddCampoClone(campoConsulta, id, id, label);
      }

      /// <summary>
      /// Duplicates are detected through the linked column's IdCampo, so both this key and every
      /// stored key need a CampoConsulta. On a match, only Valor is copied into the existing key's
      /// column.
      /// </summary>
      public virtual CampoConsultaChave AddCampoConsultaChave(CampoConsultaChave campoConsultaChave)
      {
         CampoConsultaChave campoChaveObtido =
            CamposChave.FirstOrDefault(x => x.CampoConsulta.IdCampo == campoConsultaChave.CampoConsulta.IdCampo);

         if (campoChaveObtido != null)
         {
            campoChaveObtido.CampoConsulta.Valor = campoConsultaChave.CampoConsulta.Valor;
            return campoChaveObtido;
         }

         CamposChave.Add(campoConsultaChave);
         return campoConsultaChave;
      }

      /// <summary>
      /// Same duplicate rule as AddCampoConsultaChave. Otherwise the column is wrapped in a new key
      /// and added.
      /// </summary>
      public virtual CampoConsultaChave AddCampoChave(CampoConsulta campoConsulta)
      {
         CampoConsultaChave campoChaveObtido =
            CamposChave.FirstOrDefault(x => x.CampoConsulta.IdCampo == campoConsulta.IdCampo);

         if (campoChaveObtido != null)
         {
            campoChaveObtido.CampoConsulta.Valor = campoConsulta.Valor;
            return campoChaveObtido;
         }

         campoChaveObtido = new CampoConsultaChave(campoConsulta);
         campoChaveObtido.CampoConsulta.Valor = campoConsulta.Valor;
         CamposChave.Add(campoChaveObtido);

         return campoChaveObtido;
      }

      /// <summary>
      /// The key type is applied even when the key already existed, overwriting its previous
      /// TipoChaveBanco.
      /// </summary>
      public virtual CampoConsultaChave AddCampoChave(CampoConsulta campoConsulta, CampoConsultaChave.TipoChave tipoChave)
      {
         CampoConsultaChave campoChave = AddCampoChave(campoConsulta);
         campoChave.TipoChaveBanco = tipoChave;
         return campoChave;
      }

      /// <summary>
      /// An existing IdParametro returns the stored parameter untouched. Unlike the column methods,
      /// no value is copied onto it.
      /// </summary>
      public virtual ParametroConsulta AddParametroConsulta(ParametroConsulta parametroConsulta)
      {
         ParametroConsulta parametroObtido = null;
         if (Parametros.Any(x => x.IdParametro == parametroConsulta.IdParametro))
         {
            parametroObtido = Parametros.FirstOrDefault(x => x.IdParametro == parametroConsulta.IdParametro);
            return parametroObtido;
         }

         parametroObtido = parametroConsulta;
         parametroObtido.Consulta = this;

         Parametros.Add(parametroObtido);
         return parametroObtido;
      }
   }
}
