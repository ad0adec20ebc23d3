/*
 * Describes one message read through XmlSerializer, with code, description and type as XML
 * attributes; TipoStr gives the type's enum member name, or null when the value matches no member.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;

namespace FrameworkMVC.Configs
{
    public class Mensagem
    {
        [XmlAttribute("Codigo")]
        public virtual string Codigo { get; set; }

        [XmlAttribute("Descricao")]
        public virtual string Descricao { get; set; }

        [XmlAttribute("Tipo")]
        public virtual TipoMensagemEnum Tipo { get; set; }

        public virtual string TipoStr
        {
            get
            {
                return Enum.GetName(typeof(TipoMensagemEnum), this.Tipo);
            }
        }
    }
}
