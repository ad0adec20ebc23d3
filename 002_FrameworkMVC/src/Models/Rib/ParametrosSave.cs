using System.Collections.Generic;

namespace FrameworkMVC.Models.Rib
{
    /// <summary>
    /// Objeto ou campo posicionado no editor de formulários (Rib) ao salvar o layout.
    /// </summary>
    public class ParametrosSave
    {
        public string Id { get; set; }

        /// <summary>
        /// "campo" para campos do formulário; os demais são objetos HTML.
        /// </summary>
        public string Tipo { get; set; }

        public string Label { get; set; }

        public string Classe { get; set; }

        public string ConsultaRef { get; set; }

        public string FormularioRef { get; set; }

        public string ParametrosRef { get; set; }

        public string LocalRender { get; set; }

        public string IdTipoObjetoHtml { get; set; }

        public int Linha { get; set; }

        public int Coluna { get; set; }

        public int Pct { get; set; }

        public int TamanhoLinha { get; set; }

        public bool Invisivel { get; set; }

        public bool ApenasLeitura { get; set; }

        public bool Requerido { get; set; }

        public bool ExibeGrid { get; set; }

        public List<ParametrosEventosSave> Eventos { get; set; }

        public List<ObjetoEnvolvido> ObjetosEnvolvidos { get; set; }
    }
}
