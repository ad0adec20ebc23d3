using System.Xml.Serialization;
using DevExpress.Data.PivotGrid;
using DevExpress.Utils;
using DevExpress.XtraPivotGrid;

namespace FrameworkMVC.Classes.Relatorio.ValueObjects
{
    /// <summary>
    /// Campo de um cubo (pivot grid / grid) salvo no XML de GridRelatorio.XmlCampos.
    /// </summary>
    public class CampoRelatorio
    {
        public string IdCampo { get; set; }

        /// <summary>
        /// Nome da coluna (FieldName do campo na pivot grid).
        /// </summary>
        public string Name { get; set; }

        public string Caption { get; set; }

        public int Ordem { get; set; }

        public bool Visible { get; set; }

        public PivotArea PivotArea { get; set; }

        public PivotSummaryType? PivotSummaryType { get; set; }

        public PivotSummaryDisplayType? PivotSummaryDisplayType { get; set; }

        public FormatType? FormatType { get; set; }

        public string FormatString { get; set; }

        /// <summary>
        /// Mesmo valor de Name.
        /// </summary>
        [XmlIgnore]
        public string Campo
        {
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>
        /// Mesmo valor de Name (nome usado pela tela de configuração dos campos).
        /// </summary>
        [XmlIgnore]
        public string NomePropriedade
        {
            get { return Name; }
            set { Name = value; }
        }
    }
}
