/*
 * Runs the printer setup end to end on a freshly reloaded test environment. It deletes the saved
 * printer file, starts an ObGestor, and lets ConfigurarImpressora run with its dialog answered OK.
 * It then reads the printer name back from the file and looks for that name in the spool.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CentralSAT.Objetos;
using CentralSAT.Relatorio;
using Xunit;

namespace CentralSAT.Tests
{
    // RelatorioRep.ConfigurarImpressora prints the sample receipt on the printer the user confirms and keeps
    // that printer in ..\impConf.prt.
    public class RelatorioRepTests
    {
        [Fact]
        public void ConfiguraAImpressoraPadrao()
        {
            IntegracaoSATTests.Recarrega();
            IntegracaoSATTests.Inicia();
            string conf = Path.Combine(Directory.GetParent(Directory.GetCurrentDirectory()).FullName, "impConf.prt");
            // The delete comes first so that the later read can only see what this run wrote;
            // File.Delete does nothing when the file is absent.
            File.Delete(conf);
            var gestor = new ObGestor();
            Assert.True(gestor.inicializar());
            gestor.DefineConfiguracaoEmitente();
            Dialogos.Fechando(() => { new RelatorioRep().ConfigurarImpressora(gestor); return 0; }, DialogResult.OK);
            gestor.finalizar();
            string impressora = File.ReadAllText(conf);
            Assert.NotEqual("", impressora);
            // Single fails unless exactly one spooled file starts with the saved printer name and
            // an underscore.
            Assert.Contains("NroCupom=", File.ReadAllText(Directory.GetFiles(IntegracaoSATTests.spool, impressora + "_*").Single()));
        }
    }
}
