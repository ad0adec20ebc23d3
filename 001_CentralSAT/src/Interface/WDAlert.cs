/*
 * Shows a progress alert window driven by static fields that other code writes to. iniciar resets
 * that state and starts a one-shot timer, which runs ComecaMensagem away from the calling thread.
 * That loop polls mensagem every 50 ms and shows titles and messages in FormAlertaExec until a
 * message contains [FIM]. It then closes the form and clears ligado.
 */
using CentralSAT.Suporte;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace CentralSAT.Interface
{
    public class WDAlert
    {
        public static bool ligado;
        public static string mensagem = "";
        public static int etapa = 0;

        public static void iniciar()
        {
            mensagem = "";
            etapa = 0;
            ligado = true;
            WDAlert wa = new WDAlert();
            var autoEvent = new AutoResetEvent(false);
            // A due time of 1 ms with period 0 means the callback runs once.
            var timer = new System.Threading.Timer(wa.ComecaMensagem, autoEvent, 1, 0);
        }

        public void ComecaMensagem(Object stateInfo)
        {
            ligado = true;
            FormAlertaExec fae = TelaPrincipal.Mostra(() => new FormAlertaExec());
            TelaPrincipal.Mostra(fae.Show);
            while (!mensagem.Contains("[FIM]"))
            {
                string msg = Interlocked.Exchange(ref mensagem, "");
                // Each message is taken and cleared in one step, so a value written meanwhile is kept
                // for the next pass.
                if (msg.Contains("[FIM]"))
                {
                    break;
                }
                // The stage is read and reset on every pass, so a value set in etapa applies only
                // to the message taken in that pass.
                int etp = etapa;
                etapa = 0;
                // [tit] marks a title: '[tit]Enviando' sets the title to 'Enviando'.
                if(msg.Contains("[tit]"))
                {
                    msg = msg.Replace("[tit]","");
                    TelaPrincipal.Mostra(() => fae.mudaTitulo(msg));
                }
                else
                {
                    if (msg.Length > 0)
                    {
                        TelaPrincipal.Mostra(() => fae.setMensagemAlerta(msg, etp));
                    }
                }
                Thread.Sleep(50);
                Application.DoEvents();
            }
            TelaPrincipal.Mostra(fae.Hide);
            TelaPrincipal.Mostra(fae.Close);
            fae=null;
            ligado = false;
        }
    }
}
