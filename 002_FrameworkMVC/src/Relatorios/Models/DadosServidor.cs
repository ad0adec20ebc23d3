using System;
using System.Runtime.Serialization;

namespace FrameworkMVC.Relatorios.Models
{
    /// <summary>
    /// Dados (codificados) do servidor de banco e do relatório passados ao gerador de relatórios.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DadosServidor
    {
        [DataMember(EmitDefaultValue = false)]
        public string Server { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Database { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Usuario { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Senha { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string IdRelatorio { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string IdLayout { get; set; }

        /// <summary>
        /// Pasta onde o gerador grava os arquivos temporários do relatório.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string PastaTempRelatorio { get; set; }
    }
}
