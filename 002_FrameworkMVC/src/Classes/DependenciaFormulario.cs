using System.Xml.Serialization;
using FrameworkMVC.Classes.Consulta;
using FrameworkMVC.Classes.ComandoServer;

namespace FrameworkMVC.Classes
{
    /// <summary>
    /// Classe de Dependencia de Formularios
    /// </summary>
    public class DependenciaFormulario
    {
        /// <summary>
        /// Enum para descrever o tipo de objeto da dependencia.
        /// </summary>
        public enum TipoObjetoEnum
        {
            Formulario,
            Consulta,
            ComandoServer,
        };

        /// <summary>
        /// Not written to XML; it only marks state while the dependency is held in memory.
        /// </summary>
        [XmlIgnore]
        public virtual bool ItemSalvo { get; set; }
        public virtual int IdDependencia { get; set; }
        /// <summary>
        /// Left out of XML, since the parent form is known from where the dependency is nested.
        /// </summary>
        [XmlIgnore]
        public virtual Formulario FormularioPai { get; set; }
        /// <summary>
        /// Only the dependent matching this type is meant to be read; the setters below keep the
        /// two in step.
        /// </summary>
        public virtual TipoObjetoEnum TipoObjetoDependencia { get; set; }
        public virtual Formulario FormularioDependente { get; set; }
        public virtual ConsultaSimples ConsultaDependente { get; set; }
        public virtual ComandoServer.ComandoServer ComandoServerDependente { get; set; }

        /// <summary>
        /// Sets o formulario dependente de uma dependenica
        /// </summary>
        /// <param name="formulario">Formulario.</param>
        public virtual void SetFormularioDependente(Formulario formulario)
        {
            // Setting the target and its type together keeps them consistent; other dependent
            // references are not cleared.
            FormularioDependente = formulario;
            TipoObjetoDependencia = TipoObjetoEnum.Formulario;
        }

        /// <summary>
        /// Sets a consulta dependente de uma dependenica
        /// </summary>
        /// <param name="consulta">Consulta.</param>
        public virtual void SetConsultaDependente(ConsultaSimples consulta)
        {
            ConsultaDependente = consulta;
            TipoObjetoDependencia = TipoObjetoEnum.Consulta;
        }

        /// <summary>
        /// Sets o comando Server dependente de uma dependenica.
        /// </summary>
        /// <param name="comandoServer">Comando Server.</param>
        public virtual void SetComandoServerDependente(ComandoServer.ComandoServer comandoServer)
        {
            ComandoServerDependente = comandoServer;
            TipoObjetoDependencia = TipoObjetoEnum.ComandoServer;
        }

        public DependenciaFormulario()
        {

        }
        /// <summary>
        /// Construtor da dependencia que sets o formulario pai.
        /// </summary>
        /// <param name="formularioPai">Formulario pai.</param>
        public DependenciaFormulario(Formulario formularioPai)
        {
            // The parent is set at creation; the dependent target and type are chosen later
            // through one of the setters.
            FormularioPai = formularioPai;
        }
    }
}
