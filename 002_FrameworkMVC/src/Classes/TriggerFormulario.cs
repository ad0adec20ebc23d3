using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using FrameworkMVC.Models;

namespace FrameworkMVC.Classes
{
    /// <summary>
    /// Comando SQL executado antes ou depois da gravação de um formulário. Se o comando retornar
    /// registros, a trigger é disparada e a mensagem é devolvida ao usuário.
    /// </summary>
    public class TriggerFormulario
    {
        public enum ETipoAcao
        {
            Before = 0,
            After = 1
        }

        public enum EAcao
        {
            Insert = 0,
            Update = 1,
            Delete = 2,
            InsertUpdate = 3
        }

        public enum EMensagem
        {
            Aviso = 0,
            Erro = 1
        }

        public virtual string IdTrigger { get; set; }

        [XmlIgnore]
        public virtual Formulario Formulario { get; set; }

        public virtual EAcao Acao { get; set; }

        public virtual ETipoAcao MomentoAcao { get; set; }

        public virtual string ComandoSql { get; set; }

        public virtual int Ordem { get; set; }

        public virtual EMensagem TipoMensagem { get; set; }

        /// <summary>
        /// Mensagem exibida quando a trigger dispara; {0}, {1}... recebem as colunas do registro retornado.
        /// </summary>
        public virtual string MensagemFormatada { get; set; }

        public virtual bool FlagAtiva { get; set; }

        /// <summary>
        /// Cada registro retornado pelo comando gera uma mensagem; sem registros a trigger não dispara.
        /// </summary>
        public virtual ConfirmResult AnalisaRetornoTrigger(DataTable resultado)
        {
            var confirm = new ConfirmResult();
            if (resultado == null || resultado.Rows.Count == 0)
                return confirm;

            var triggerResult = new TriggerResult
            {
                IdFormulario = Formulario != null ? Formulario.Id : null,
                IdTrigger = IdTrigger
            };

            foreach (DataRow linha in resultado.Rows)
            {
                var valores = linha.ItemArray.Select(x => x == DBNull.Value ? "" : x).ToArray();
                triggerResult.Mensagens.Add(string.Format(MensagemFormatada ?? string.Empty, valores));
            }

            confirm.Sucesso = false;
            confirm.TipoMensagem = TipoMensagem.ToString();
            confirm.Mensagem = string.Join("<br />", triggerResult.Mensagens);
            confirm.TriggerResultado.Add(triggerResult);

            return confirm;
        }
    }
}
