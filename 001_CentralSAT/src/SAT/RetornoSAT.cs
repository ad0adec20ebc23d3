/*
 * Holds one parsed SAT reply and turns the raw pipe-separated text into named fields.
 * decodificaRetorno keeps both the raw text and the split array, which the operation classes read
 * later by index. It returns false when parsing throws or when the operation code is 10001.
 */
using CentralSAT.Suporte;
using System;
using System.Windows.Forms;

namespace CentralSAT.SAT
{
    public class RetornoSAT
    {
        public String NumeroSessao;
        public String CodigoRetornoOperacao;
        public String MensagemRetornoOperacao;
        public String CodigoAlerta;
        public String CodigoMensagemSEFAZ;
        public String MensagemSEFAZ;
        public String DadosComplementares;
        public String MensagemRetorno;
        /// <summary>
        /// Raw split of the last reply; the operations index into it directly, so it keeps the
        /// device's layout rather than the shifted one used by the named fields.
        /// </summary>
        public String[] camposResp;

        public RetornoSAT()
        {
            this.limpar();
        }

        /// <summary>
        /// Resets six of the text fields to empty; CodigoAlerta, MensagemRetorno and camposResp
        /// keep their previous values.
        /// </summary>
        public void limpar()
        {
            NumeroSessao = "";
            CodigoRetornoOperacao = "";
            MensagemRetornoOperacao = "";
            CodigoMensagemSEFAZ = "";
            MensagemSEFAZ = "";
            DadosComplementares = "";
        }

        public virtual bool decodificaRetorno(String mensagem, LogFile log)
        {
            try
            {
                MensagemRetorno = mensagem;
                log.write("RESPOSTA XXX: " + mensagem);
                camposResp = mensagem.Split('|');
                NumeroSessao = camposResp[0];
                CodigoRetornoOperacao = camposResp[1];

                // A field 3 longer than five characters is taken as a message, which means the
                // reply carries an alert code at index 2 and every later field shifts by one. For
                // "1|06000|Ok|0|Texto", field 3 is "0", so the short layout applies and
                // MensagemSEFAZ becomes "Texto".
                if ((camposResp[3].Length > 5))
                {
                    CodigoAlerta = camposResp[2];
                    MensagemRetornoOperacao = camposResp[3];
                    CodigoMensagemSEFAZ = camposResp[4];
                    MensagemSEFAZ = camposResp[5];
                }
                else
                {
                    MensagemRetornoOperacao = camposResp[2];
                    CodigoMensagemSEFAZ = camposResp[3];
                    MensagemSEFAZ = camposResp[4];
                }

                // Every field from index 5 onward is wrapped in angle brackets and joined; for
                // example, fields "A" and "B" give "<A><B>".
                if (camposResp.Length > 5)
                {
                    String complementares="";
                    for (int i = 5; i < camposResp.Length; i++)
                    {
                        complementares += "<" + camposResp[i] + ">";
                    }
                    DadosComplementares = complementares;
                }

                // 10001 shows a blocking warning box and returns false. Any other code returns
                // true, so true means the reply was parsed, not that the operation succeeded.
                if (CodigoRetornoOperacao.Equals("10001"))
                {
                    MessageBox.Show("Código de ativação inválido, verifique as configurações",
                        "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                else
                {
                    log.write("RETORNO SUCESSO: " + CodigoRetornoOperacao);
                    return true;
                }

            }
            catch (Exception e)
            {
                // Too few fields (five for the short layout, six for the long one) or a null
                // message end here and return false, leaving set any fields already parsed.
                log.write("FALHA [decodificaRetorno]", e);
            }
            return false;
        }

    }
}
