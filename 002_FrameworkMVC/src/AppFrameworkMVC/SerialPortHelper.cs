/*
 * XML-serializable settings that hold a list of named connection strings, where one root object
 * contains Conexao entries that each pair a name with a connection string.
 */
using System;
using System.Collections.Generic;

namespace AppFrameworkMVC
{
    [System.Xml.Serialization.XmlRootAttribute()]
    public class ConfiguracaoConexao
    {
        public ConfiguracaoConexao()
        {
            // Start with an empty list so Conexoes is not null before any entries are added.
            Conexoes = new List<Conexao>();
        }
        [System.Xml.Serialization.XmlElementAttribute()]
        public System.Collections.Generic.List<Conexao> Conexoes { get; set; }
    }
    [System.Xml.Serialization.XmlRootAttribute()]
    public class Conexao
    {
        [System.Xml.Serialization.XmlElementAttribute()]
        public String Nome { get; set; }
        [System.Xml.Serialization.XmlElementAttribute()]
        public String ConnectionString { get; set; }
    }
}
